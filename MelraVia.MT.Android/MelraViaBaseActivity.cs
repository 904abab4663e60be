using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using MelraVia.MT.Entity;
using MelraVia.MT;
using MelraVia.MT.Android.Wrappers;

namespace MelraVia.MT.Android
{
	/// <summary>
	/// MelraVia android activity base class - all android activities inherit this class.
	/// </summary>
	public class MelraViaBaseActivity : Activity
    {
		/// <summary>
		/// Protected attribute for player.
		/// </summary>
		protected MediaPlayer player;
		
		/// <summary>
		/// Private attribute for alertdialog.
		/// </summary>
		private AlertDialog alertDialog;
		
		/// <summary>
		/// On create the class is called first.
		/// </summary>
		/// <param name="bundle">The bundle passed to the class</param>
		protected override void OnCreate(Bundle bundle)
		{
			// Base setup runs before App Center starts, so the window and state exist before any
			// analytics or crash reporting begins.
			base.OnCreate(bundle);

			// Every activity repeats this start call in its own OnCreate, so subclasses that call
			// base.OnCreate reach it twice.
			Microsoft.AppCenter.AppCenter.Start("YOUR_APP_CENTER_SECRET",
				  typeof(Microsoft.AppCenter.Analytics.Analytics),
				  typeof(Microsoft.AppCenter.Crashes.Crashes));
		}

		/// <summary>
		/// Called when an activity is paused (another activity is about to start)
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();

			// Only the most recent player is tracked here; a sound started earlier and replaced in
			// the field is not released by this step.
			if(player != null) 
			{
				player.Release();
				// Clearing the field lets the next PlayFound or PlayNotFound create a fresh player
				// instead of using a released one.
				player = null;
			}
		}

		/// <summary>
		/// Create a contextual menu for the app
		/// </summary>
		/// <param name="menu">The menu</param>
		/// <param name="v">The current view</param>
		/// <param name="info">Extra info about the menu</param>
		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo info)
		{
			IContextMenu cmenu = menu;
			
			cmenu.SetHeaderTitle("MENU");

			// Order starts at 1 and rises only for items that are shown, so hidden items leave no
			// gaps in the order.
			int order = 1;

			// An empty text hides the item; subclasses override GetMenutext to turn on the search
			// entries.
			if(GetMenutext(Constants.MNU_VOTER_SEARCH) != string.Empty) 
			{
				cmenu.Add(0, Constants.MNU_VOTER_SEARCH, order++, GetMenutext(Constants.MNU_VOTER_SEARCH)); 
			}

			if(GetMenutext(Constants.MNU_ADDRESS_SEARCH) != string.Empty) 
			{
				cmenu.Add(0, Constants.MNU_ADDRESS_SEARCH, order++, GetMenutext(Constants.MNU_ADDRESS_SEARCH)); 
			}

			if(GetMenutext(Constants.MNU_ABOUT) != string.Empty) 
			{
				cmenu.Add(0, Constants.MNU_ABOUT, order++, GetMenutext(Constants.MNU_ABOUT)); 
			}

			if(GetMenutext(Constants.MNU_EXIT) != string.Empty) 
			{
				cmenu.Add(0, Constants.MNU_EXIT, order++, GetMenutext(Constants.MNU_EXIT)); 
			}
		}

		/// <summary>
		/// Handles the selection of a contextual menu item.
		/// </summary>
		/// <returns><c>true</c>, if context item selected was handled, <c>false</c> otherwise.</returns>
		/// <param name="item">The menu item</param>
		public override bool OnContextItemSelected(IMenuItem item)
		{
			// An item the handler took is reported as handled; others go to the base class.
			return this.MenuSelectionHandler(item) || base.OnContextItemSelected(item);
		}

		/// <summary>
		/// Handles the click event on a back button.
		/// </summary>
		/// <param name="sender">The object calling the handler</param>
		/// <param name="e">Extra event info</param>
		protected virtual void BackButton_ClickHandler(object sender, EventArgs e)
		{
			this.GoBack();
		}
		
		/// <summary>
		/// Handles the click event on a menu button.
		/// </summary>
		/// <param name="sender">The object calling the event</param>
		/// <param name="e">Extra event info</param>
		protected virtual void MenuButton_ClickHandler(object sender, EventArgs e)
		{
			// The current activity stays on the stack, so Back from the menu returns here.
			base.StartActivity(typeof(MenuActivity));
		}
		
		/// <summary>
		/// Handles the click event on a settings button.
		/// </summary>
		/// <param name="sender">The object calling the handler</param>
		/// <param name="e">Extra event info</param>
		protected virtual void SettingsButton_ClickHandler(object sender, EventArgs e)
		{
			// This activity is finished after starting settings, so Back from settings does not
			// return to it.
			base.StartActivity(typeof(SettingsActivity));
			Finish();
		}
		
		/// <summary>
		/// Performs the logic when a menu item is selected.
		/// </summary>
		/// <returns>The selection handler</returns>
		/// <param name="item">The selected menu item</param>
		protected bool MenuSelectionHandler(IMenuItem item)
		{
			// The base HandleOptionsMenu always returns true, so the fallback call below runs only
			// when a subclass returns false.
			bool handled = this.HandleOptionsMenu(item);
			if(!handled)
			{
				MelraviaApp.HandleOptionsMenuChoice(this, item);
			}	

			return handled;
		}

		/// <summary>
		/// Checks the key press to see if a max number of characters has been entered.
		/// </summary>
		/// <returns>Flag indicating if a max value is reached</returns>
		/// <param name="sender">The object that was called</param>
		/// <param name="MaxLength">The max length for a given object</param>
		/// <param name="FocusControl">The focus control that should receive focus next</param>
		/// <param name="key">The key that was pressed</param>
		protected bool Check_KeyPress(object sender, int MaxLength, int FocusControl, Keycode key)
        {
			EditText ctl = (EditText)sender;

			// The check is for an exact length, not at least that length; text already longer than
			// MaxLength does not move focus.
			bool maxReached = (ctl.Text.Length == MaxLength);

			// Delete and Back keys never count as reaching the limit, so deleting at full length
			// keeps focus in the same field.
			if(key == Keycode.Del || key == Keycode.Back)
			{
				maxReached = false;
			}

			if(maxReached)
			{
				// Zero means there is no next control, so focus stays where it is.
				if(FocusControl != 0)
				{
					this.FindViewById<EditText>(FocusControl).RequestFocus();
				}
			}

			return maxReached;
		}
		
		/// <summary>
		/// Gets the activity alert dialog.
		/// </summary>
		/// <value>The activity alert dialog</value>
		public AlertDialog ActivityAlertDialog
		{
			get
			{
				return this.alertDialog;
			}
		}
		
		/// <summary>
		/// Plays a beep to designate the item was found.
		/// </summary>
		protected void PlayFound()
		{
			// The previous player is released before the field is replaced; OnPause releases the
			// last one.
			if (player != null) player.Release();
			player = MediaPlayer.Create(this, Resource.Raw.found);
			player.Start();
		}
		
		/// <summary>
		/// Plays a beep to designate the item was not found.
		/// </summary>
		protected void PlayNotFound()
		{
			if (player != null) player.Release();
			player = MediaPlayer.Create(this, Resource.Raw.notfound);
			player.Start();
		}
		
		/// <summary>
		/// Populates the header.
		/// </summary>
		protected void PopulateHeader()
		{
			Log.Debug("MelraViaBaseActivity.PopulateHeader", "Starting");
			try
			{
				// Layouts without a title bar skip the whole header, including the button wiring.
				if (FindViewById(Resource.Id.TitleLayout) != null
					&& MTApp.Engine != null)
				{
					// A long press on the header opens the context menu (About, Exit).
					RegisterForContextMenu(FindViewById(Resource.Id.TitleLayout));
					TextView content = (TextView)FindViewById(Resource.Id.ScreenTitle);
					content.Text = MTApp.Engine.CurrentElection.Name;

					TextView devLoc = (TextView)FindViewById(Resource.Id.DeviceLocation);
					string curText = devLoc.Text;

					// Only update location name if the TextView does not already hold the correct value.
					if (MTApp.Engine.CurrentUser != null)
					{
						string precName = MTApp.Engine.CurrentUser.Precinct?.Name;
						// Comparing against the raw precinct name: once the text carries the
						// "Device Location: " prefix this is never equal, so the text is rewritten
						// on every call.
						if (!curText.Equals(precName))
							devLoc.Text = "Device Location: " + precName;
					}

					// OnResume calls this method, so each handler is removed before it is added and
					// a button acts once per tap.
					FindViewById<Button>(Resource.Id.BackButton).Click -= new EventHandler(this.BackButton_ClickHandler);
					FindViewById<Button>(Resource.Id.BackButton).Click += new EventHandler(this.BackButton_ClickHandler);
					FindViewById<Button>(Resource.Id.MenuButton).Click -= new EventHandler(this.MenuButton_ClickHandler);
					FindViewById<Button>(Resource.Id.MenuButton).Click += new EventHandler(this.MenuButton_ClickHandler);
					FindViewById<ImageButton>(Resource.Id.SettingsButton).Click -= new EventHandler(this.SettingsButton_ClickHandler);
					FindViewById<ImageButton>(Resource.Id.SettingsButton).Click += new EventHandler(this.SettingsButton_ClickHandler);
				}
			}
			catch (Exception e)
			{
				Log.Error("MelraViaBaseActivity.PopulateHeader", e.ToString());
				Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
				// The error is logged and reported, then rethrown so the caller still sees the
				// failure.
				throw;
			}
			Log.Debug("MelraViaBaseActivity.PopulateHeader", "Exiting");
		}

		/// <summary>
		/// Sets the form title.
		/// </summary>
		/// <param name="title">The form title</param>
		protected void SetFormTitle(string title)
		{
			((TextView)FindViewById(Resource.Id.ItemName)).Text = title;	
		}

		/// <summary>
		/// Called to confirm the user wants to exit.
		/// </summary>
		public void ConfirmExit()
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetMessage("Do you want to Exit the application?")
				   .SetPositiveButton("YES", (s, e) =>
				   {
					   ExitApp();
				   })
				   .SetNegativeButton("NO", (s, e) =>
				   {
					   // do nothing...
				   });
			
			// Show the message
			builder.Show();
		}
		
		/// <summary>
		/// Helper method to exit the app.
		/// </summary>
		void ExitApp()
		{
			// AllDone is set before the process is killed; LoginActivity.OnStop sets it back to
			// false.
			MelraviaApp.Instance.AllDone = true;
			Finish();
			// Killing the process ends the whole app, not just this activity, so no other activity
			// on the stack gets to run.
			global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
		}
		
		/// <summary>
		/// Goes to the previous android activity screen.
		/// </summary>
		protected void GoBack()
		{
			// Canceled tells a caller that used StartActivityForResult that no choice was made.
			this.SetResult(Result.Canceled);
			Finish();
		}

		/// <summary>
		/// Called when a new menu selection is made.
		/// </summary>
		/// <returns>Flag indicating if the selection was handled</returns>
		/// <param name="item">The menu item that was selected</param>
		public virtual bool HandleOptionsMenu(IMenuItem item)
		{
			MelraviaApp.HandleOptionsMenuChoice(this, item);
			// Always reports the item as handled.
			return true;
		}

		/// <summary>
		/// Gets the menu text for a given menu item.
		/// </summary>
		/// <returns>The menu text</returns>
		/// <param name="MenuID">The menu item</param>
		public virtual string GetMenutext(int MenuID)
		{
			// The base class shows only About and Exit; any other id gets empty text, which hides
			// it in the context menu.
			if(MenuID == Constants.MNU_ABOUT || MenuID == Constants.MNU_EXIT)
			{
				return MelraviaApp.MenuText(MenuID);
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// Clears a control's text.
		/// </summary>
		/// <param name="ControlID">The control whose text is to be cleared</param>
		protected void ClearText(int ControlID)
		{
			this.FindViewById<EditText>(ControlID).Text = string.Empty;
		}
		
		/// <summary>
		/// Displays the message box.
		/// </summary>
		/// <param name="message">The message to be displayed.</param>
		/// <param name="goBack">Indicator if the activity should return to the previous activity on "OK" click (true) or if it should return to the Menu Activity (false)</param>
		public void MessageBox(string message, bool goBack)
		{
			Log.Info("MelraViaBaseActivity.MessageBox", "Thread ID: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
			
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			// The dialog is kept in the field so ActivityAlertDialog can reach the one showing
			// now; a later call replaces it.
			alertDialog = builder.Create();
			
            alertDialog.SetMessage(message);
			
			if(goBack == true) 
			{
            	alertDialog.SetButton2("OK", (s, e) => 
					{
						// The flag is set only when OK is tapped; a dismissal by timeout leaves it
						// unchanged.
						MelraviaApp.MessageHasDisplayed = true;
						this.GoBack();
					});
			}
			else
			{
				alertDialog.SetButton2("OK", (s, e) => 
					{
						MelraviaApp.MessageHasDisplayed = true;
						// Downloads are checked only when someone is logged in.
						if(MTApp.Engine.CurrentUser != null)
						{
							MelraviaApp.Instance.CheckForDownloads();
						}
					});
			}
			
            alertDialog.Show();
			MTHandler h = new MTHandler(this.alertDialog);
			// The dialog is dismissed after MESSAGE_TIME_OUT milliseconds (20000, i.e. 20 seconds)
			// if the user has not tapped OK.
			h.SendEmptyMessageDelayed(Constants.MESSAGE_DISMISS_DIALOG, Constants.MESSAGE_TIME_OUT);
		}
		
		/// <summary>
		/// Displays the message box.
		/// </summary>
		/// <param name="message">The message to be displayed.</param>
		/// <param name="okActivity">The activity to be run on "OK" click</param>
		public void MessageBox(string message, Intent okActivity)
		{
			// This overload sets no automatic dismissal, so the dialog stays until the user taps
			// OK.
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			alertDialog = builder.Create();
			
            alertDialog.SetMessage(message);
			
            alertDialog.SetButton2("OK", (s, e) => 
			{
				StartActivity(okActivity);
			});
			
            alertDialog.Show();
	    }
		
		/// <summary>
		/// Resets the cart.
		/// </summary>
		protected virtual void ResetCart()
		{
			// The cart is emptied, and the engine cache is then cleared as well.
			MTApp.Engine.ShoppingBag.Clear(ScannerDevice.ClearShoppingBagOptions.Full);
			MTApp.Engine.ClearCache();
		}
		
		
		/// <summary>
		/// Toasts the box - center midway on the screen.
		/// </summary>
		/// <param name="message">The message to be displayed</param>
		protected void ToastBox(string message)
		{
			Toast t = Toast.MakeText(this, message, ToastLength.Long);
			t.SetGravity(GravityFlags.Center, 0, 0);
			t.Show();
		}

		/// <summary>
		/// Toasts the box - center above/below the screen.
		/// </summary>
		/// <param name="message">The message to be displayed</param>
		/// <param name="offset">The offset value to the Y axis. Positive values is lower on the screen, negative values are higher on the screen.</param>
		protected void ToastBox(string message, int offset)
		{
			Toast t = Toast.MakeText(this, message, ToastLength.Long);
			t.SetGravity(GravityFlags.Center, 0, offset);
			t.Show();
		}

		/// <summary>
		/// Converts the value of device independent pixels to display pixels
		/// </summary>
		/// <returns>The dp value to pixels</returns>
		/// <param name="pixelValue">The dp value to be converted</param>
		protected int ConvertPixelsToDp(float pixelValue)
		{
			// Despite the name, this divides by the density and so turns pixels into dp: 300 px at
			// density 2.0 gives 150, with the fraction cut off.
			return (int)((pixelValue) / Resources.DisplayMetrics.Density);
		}
    }
}
