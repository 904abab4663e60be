/*
 * Shows a menu of buttons for the signed-in user's role. It first lists the role's events, then
 * the chosen event's actions; a role with exactly one event skips straight to its actions. Tapping
 * an action opens a lookup or action screen, depending on the engine's CanNavigate result. The
 * ShowingActions flag records which list is on screen, and every button's click handler reads it
 * to decide whether its menu object is an MTAction or an MTEvent. Scan results arrive as
 * barcodescanner.RECVRMenu intents, reach OnNewIntent, and are passed to handleGlobalDecodeData,
 * which locates the scanned item and opens its detail screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MelraVia.MT.Entity;
using MelraVia.MT.Android.Wrappers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MelraVia.MT.Android
{
    /// <summary>
    /// SingleTask keeps one instance, so a matching intent reaches an existing menu through
    /// OnNewIntent instead of creating a second menu.
    /// </summary>
    [Activity(Name = "barcodescanner.barcodescanner.MenuScanActivity", Label = "Menu", Icon = "@drawable/Icon", Theme = "@android:style/Theme.NoTitleBar", LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    [IntentFilter(new[] { "barcodescanner.RECVRMenu" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class MenuActivity : MelraViaBaseActivity
    {
        // Extra keys read from incoming scan intents. A missing source is treated as the scanner.
        private static String SOURCE_TAG = "com.motorolasolutions.emdk.datawedge.source";
        private static String DATA_STRING_TAG = "com.motorolasolutions.emdk.datawedge.data_string";
        // Must equal the action in the IntentFilter above, or scan intents are passed to the base
        // class instead of being handled here.
        private static string ourIntentAction = "barcodescanner.RECVRMenu";

        //To trigger the scanner
        private static string ACTION_SOFTSCANTRIGGER = "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER";
        // Extra key and value sent with the soft-trigger broadcast. Each tap toggles scanning
        // rather than starting it.
        private static string EXTRA_PARAM = "com.motorolasolutions.emdk.datawedge.api.EXTRA_PARAMETER";
        private static string DWAPI_TOGGLE_SCANNING = "TOGGLE_SCANNING";
        // True while the menu lists actions and false while it lists events. Handlers read it at
        // click time to choose the cast for their menu object, so it must match whatever list was
        // built last.
        private bool ShowingActions = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Started before the try block so that failures inside it can be reported through
            // Crashes.TrackError.
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET",
             typeof(Analytics), typeof(Crashes));
            Log.Debug("MenuActivity.OnCreate", "Starting");
            try
            {
                // The layout must be set before PopulateEvents, which looks up MenuButtonsArea to
                // add buttons.
                SetContentView(Resource.Layout.MenuPage);

                // Sets the title too: the event's name with exactly one event, else MAIN MENU.
                this.PopulateEvents();

                MelraviaApp.Instance.CurrentActivity = this;

                FindViewById<Button>(Resource.Id.GlobalScanButton).Click += delegate
                {
                    Intent i = new Intent();
                    i.SetAction(ACTION_SOFTSCANTRIGGER);
                    i.PutExtra(EXTRA_PARAM, DWAPI_TOGGLE_SCANNING);

                    this.SendBroadcast(i);   //send the Broadcast
                };
            }
            catch (Exception ex)
            {
                Log.Debug("MenuActivity.OnCreate", ex.ToString());
                Crashes.TrackError(ex);
                // Logged and reported, then rethrown so the activity still fails to start.
                throw;
            }
            Log.Debug("MenuActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.PopulateHeader();

            MelraviaApp.Instance.CurrentActivity = this;

            //we came back after confirming and uploading cart, reset to beginning
            if (MTApp.Engine.ShoppingBag.Items.Count > 0)
            {
                // Runs on every resume, so any items left in the bag are discarded whenever the
                // menu returns to the foreground.
                this.ResetCart();
            }
        }


        // Replaces the menu's buttons with one button per action of the user's role.
        private void PopulateActions(Boolean HideBackButton)
        {
            Log.Debug("MenuActivity.PopulateActions", "Starting");
            try
            {
                // CurrentEvent must already be set; both callers call SetCurrentEvent first.
                SetFormTitle(MTApp.Engine.CurrentEvent.Name);
                // Removes the event buttons so the action buttons replace them instead of being
                // appended.
                FindViewById<LinearLayout>(Resource.Id.MenuButtonsArea).RemoveAllViews();

                foreach (MelraViaAction a in MTApp.Engine.CurrentUser.Role.Actions)
                {
                    MTAction mta = new MTAction();
                    mta.MelraViaAction = a;
                    AddToMenu(a.Name, mta);
                    // Sends one analytics event per action, naming the user, the device serial,
                    // the action and the current location group.
                    Analytics.TrackEvent("User Assigned Action: (" + MTApp.Engine.CurrentUser.Name + "-" + MelraviaApp.AndroidOSBuildSerial() + ") " + a.Name + ") " + MelraviaApp.Instance.CurrentLocationGroup);
                }

                // Set after every button exists. Handlers read the flag only when clicked, so all
                // of them see true.
                this.ShowingActions = true;
            }
            catch (Exception ex)
            {
                Log.Error("MenuActivity.PopulateActions", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("MenuActivity.PopulateActions", "Exiting");
        }

        protected virtual void OnScanClicked(object sender, EventArgs e)
        {
            this.StartActivity(typeof(ActionActivity));
        }


        private void PopulateEvents()
        {
            Log.Debug("MenuActivity.PopulateEvents", "Starting");
            // With exactly one event, it is selected and its actions are shown, and the method
            // returns before the Exiting log. With zero events the title is MAIN MENU over an
            // empty list.
            if (MTApp.Engine.CurrentUser.Role.Events.Count == 1)
            {
                MTApp.Engine.SetCurrentEvent(MTApp.Engine.CurrentUser.Role.Events[0]);
                this.PopulateActions(true);
                return;
            }

            SetFormTitle("MAIN MENU");
            foreach (Event anEvent in MTApp.Engine.CurrentUser.Role.Events)
            {
                MTEvent mte = new MTEvent();
                mte.MelraViaEvent = anEvent;
                AddToMenu(anEvent.Name, mte);
            }
            this.ShowingActions = false;
            Log.Debug("MenuActivity.PopulateEvents", "Exiting");
        }

        // Fills a template button with the title and tags it with the title as a Java string.
        // Unlike the other overload, it attaches no click handler.
        private void AddToMenu(Button btn, String title)
        {
            Log.Debug("MenuBasicButton.AddToMenu", "Starting");
            System.Console.WriteLine("Adding Basic Button to Menu");
            try
            {
                LinearLayout allButtons = FindViewById<LinearLayout>(Resource.Id.MenuButtonsArea);
                btn = (Button)this.LayoutInflater.Inflate(Resource.Layout.nav_button_template, null);

                btn.SetText(title, TextView.BufferType.Normal);
                btn.Tag = new Java.Lang.String(title);

                // Add the button to the menu
                allButtons.AddView(btn);
            }
            catch (System.Exception ex)
            {
                Log.Error("MenuBasicButton.AddToMenu", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
        }

        private void AddToMenu(String Description, Java.Lang.Object menuObject)
        {
            Log.Debug("MenuActivity.AddToMenu", "Starting");
            System.Console.WriteLine(Description);
            try
            {
                LinearLayout allButtons = FindViewById<LinearLayout>(Resource.Id.MenuButtonsArea);
                // Each button gets a fresh template inflated with no parent, then is added to
                // MenuButtonsArea at the end.
                Button btn = (Button)this.LayoutInflater.Inflate(Resource.Layout.nav_button_template, null);

                btn.SetText(Description, TextView.BufferType.Normal);
                btn.Tag = menuObject;
                btn.Click += delegate
                {
                    if (this.ShowingActions)
                    {
                        var action = ((MTAction)menuObject).MelraViaAction;
                        MTApp.Engine.CurrentAction = action;

                        // ToLookupScreen opens LookupForMenuActivity with the action name. Any
                        // other option falls through to ActionActivity with the same extra.
                        MaterialTrackerEngine.NavigateOption navigateOption = MTApp.Engine.CanNavigate(action);
                        if (navigateOption == MaterialTrackerEngine.NavigateOption.ToLookupScreen)
                        {
                            Intent lookupIntent = new Intent(this, typeof(LookupForMenuActivity));
                            lookupIntent.PutExtra(Constants.INTENT_EXTRA_ACTION_NAME, action.Name);
                            this.StartActivity(lookupIntent);
                            return;
                        }

                        try
                        {
                            Intent actionIntent = new Intent(this, typeof(ActionActivity));
                            actionIntent.PutExtra(Constants.INTENT_EXTRA_ACTION_NAME, action.Name);
                            this.StartActivity(actionIntent);
                        }
                        catch (Exception ex)
                        {
                            ex.InnerException?.ToString();
                        }
                    }
                    else
                    {
                        // ChangeStatus rebuilds the menu with the event's actions. LookupItem
                        // opens the lookup screen with no action name. Any other EventAction only
                        // sets the current event and leaves the menu unchanged.
                        Event evt = ((MTEvent)menuObject).MelraViaEvent;
                        MTApp.Engine.SetCurrentEvent(evt);
                        if (evt.EventAction == EventActions.ChangeStatus)
                        {
                            this.PopulateActions(false);
                        }
                        else if (evt.EventAction == EventActions.LookupItem)
                        {
                            StartActivity(new Intent(this, typeof(LookupForMenuActivity)));
                        }
                    }
                };

                // Add the button to the menu
                allButtons.AddView(btn);
            }
            catch (System.Exception ex)
            {
                Log.Error("MenuActivity.AddToMenu", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("MenuActivity.AddToMenu", "Exiting");
        }

        //broadcast receiver work
        private void handleGlobalDecodeData(Intent i)
        {
            // Intents with any other action are ignored.
            if (i.Action.Equals(ourIntentAction))
            {
                String source = i.GetStringExtra(SOURCE_TAG);
                if (source == null)
                    source = "scanner";

                // Line breaks are removed, so "A123\r\n" becomes "A123". A missing extra stays
                // null through the null-conditional operator.
                String dataString = i.GetStringExtra(DATA_STRING_TAG)?.Replace("\n", "").Replace("\r", "");

                // [V1.3] Decoded date must not be null nor empty.
                if (source.Equals("scanner") && dataString != null && dataString.Length > 0 && !string.IsNullOrEmpty(dataString))
                {
                    // Runs only for scanner data that is not empty. The located item is stored on
                    // the app instance before the detail screen starts.
                    MTApp.Engine.ClearCache();

                    MelraviaApp.Instance.CurrentAsset = MTApp.Engine.LocateItem(dataString);

                    StartActivity(typeof(AssetDetailActivity));
                }
            }
        }

        // Called when starting from the intent filter
        protected override void OnNewIntent(Intent i)
        {
            // Intents without an action, or with a different one, go straight to the base class.
            if (i.Action != null)
            {
                try
                {
                    if (i.Action.Equals(ourIntentAction))
                        handleGlobalDecodeData(i);
                    else
                        base.OnNewIntent(i);
                }
                catch (Exception ex)
                {
                    // A failed scan is passed to the base class and reported but not rethrown, so
                    // the menu stays open.
                    base.OnNewIntent(i);
                    Crashes.TrackError(ex);
                }
            }
            else
            {
                base.OnNewIntent(i);
            }

            // The header is refreshed after every new intent, whichever branch ran.
            this.PopulateHeader();
        }
    

    }
}
