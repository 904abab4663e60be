using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Android.Util;

using MelraVia.MT.Android.Wrappers;

namespace MelraVia.MT.Android
{
    /// <summary>
    /// Login Activity - First activity called when the app starts.
    /// </summary>
    [Activity(Label = "Materials Tracker"
	, MainLauncher = true
	, Theme = "@android:style/Theme.NoTitleBar.Fullscreen"
	, Icon = "@drawable/Icon"
	, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginActivity : MelraViaBaseActivity
    {
		/// <summary>
		/// On create the class is called first.
		/// </summary>
		/// <param name="bundle">The bundle passed to the class</param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Microsoft.AppCenter.AppCenter.Start("YOUR_APP_CENTER_SECRET",
                      typeof(Microsoft.AppCenter.Analytics.Analytics),
                      typeof(Microsoft.AppCenter.Crashes.Crashes));

            Log.Debug("LoginActivity.OnCreate", "Starting");
			try
			{
				SetContentView(Resource.Layout.LoginScreen);
				FindViewById<Button>(Resource.Id.login).Click += LoginButton_ClickHandler;
			
				(FindViewById(Resource.Id.passwordText) as TextView).SetTypeface(Typeface.Default, TypefaceStyle.Normal);
				// Text is appended to the layout's label, so the serial follows whatever prefix
				// the layout holds.
				FindViewById<TextView>(Resource.Id.DeviceSerial).Text += MelraviaApp.AndroidOSBuildSerial();
				
				MelraviaApp.Instance.CurrentActivity = this;
				// CurrentActivity is set before InitApplication runs.
				MelraviaApp.Instance.InitApplication();
			}
			catch (MTAndroidException e)
			{
				// A missing database is reported but does not stop the screen, so the user sees
				// the form but cannot log in.
				if (e.ExType == MTAndroidException.ExceptionTypeEnum.DbNotFound)
				{
					ToastBox("Database file not found. You will not be able to log in.");
				}
				Log.Error("LoginActivity.OnCreate", e.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
			}
			catch (Exception e)
			{
				Log.Error("LoginActivity.OnCreate", e.ToString());
				ToastBox("Error: " + e.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
			Log.Debug("LoginActivity.OnCreate", "Exiting");
        }

        /// <summary>
        /// Called when the activity is on top of the stack
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            MelraviaApp.Instance.CurrentActivity = this;
        }

		protected override void OnStop()
		{
			base.OnStop();
			// Resets the flag set by ExitApp whenever the login screen is no longer visible.
			MelraviaApp.Instance.AllDone = false;
		}

		/// <summary>
		/// The restart button click event handler - not used.
		/// </summary>
		/// <param name="sender">The object calling the handler</param>
		/// <param name="e">Extra event info</param>
		private void btnRestart_Click(object sender, EventArgs e)
		{
			// Nothing attaches this handler in the code shown.
			this.SetResult(Result.Ok, new Intent("Restart"));
			Finish();
		}

		/// <summary>
		/// The login button click event handler.
		/// </summary>
		/// <param name="sender">The object calling the handler</param>
		/// <param name="e">Extra event info</param>
		private void LoginButton_ClickHandler(object sender, EventArgs e)
		{
			Log.Debug("LoginActivity.LoginButton_ClickHandler", "Starting");
			try
			{
				string user = FindViewById<EditText>(Resource.Id.userText).Text;
				string pwd = FindViewById<EditText>(Resource.Id.passwordText).Text;
				string serial = MelraviaApp.AndroidOSBuildSerial();
                // Both fields must be non-empty before the engine tries to log in.
                if (user.Length == 0 || pwd.Length == 0)
				{
					ToastBox("Please enter both username and password.");
					return;
				}
                else
                {
                    var u = MTApp.Engine.UserLogin(user, pwd);
                    if (u != null)
                    {
                        // user has successfully logged in and dialog should be displayed
                        this.StartActivity(typeof(SettingsActivity));
                        Finish();
                    }
                    else
                    {
                        // A failed login leaves the form as it is, with no message from this
                        // handler.
                        return;
                    }
                }
            }
			catch (Exception ex)
			{
				Log.Error("LoginActivity.LoginButton_ClickHandler", ex.ToString());
				// The error is logged but not sent to App Center, then rethrown.
				throw;
			}
			Log.Debug("LoginActivity.LoginButton_ClickHandler", "Exiting");
		}
	}
}
