/*
 * Shows a settings screen that greets the signed-in user, shows the app version, the online state
 * and the current election, and leads on to the election, location, menu and login screens.
 * OnCreate sets the layout, relabels the shared Back button "WELCOME" and attaches the other
 * buttons' handlers once. OnResume reads the election name again on every return and registers
 * this activity as the app's current one. Every navigation handler puts "BACK" back on that button
 * before it leaves. Each step logs its start and exit; on an exception it logs it, reports it to
 * App Center Crashes and rethrows it.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;

using MelraVia.MT.Entity;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MelraVia.MT.Android
{
    /// <summary>
    /// Portrait-only, with no title bar, and not marked as a launcher entry.
    /// </summary>
    [Activity(Label="SettingsActivity", Theme = "@android:style/Theme.NoTitleBar", MainLauncher = false, Icon = "@drawable/Icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : MelraViaBaseActivity
    {
        /// <summary>
        /// Label put back on the shared Back button before leaving, replacing the "WELCOME" text
        /// that InitializeButtons sets for this screen only.
        /// </summary>
        private const string BACK_BUTTON = "BACK";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // App Center is started, with Analytics and Crashes, on every creation of this
            // activity, before anything here tracks events or errors.
            AppCenter.Start("{APPCENTER_APP_SECRET}", typeof(Analytics), typeof(Crashes));
            Log.Debug("SettingsActivity.OnCreate", "Starting");
            try
            {
                // Set our view from the "settings" layout resource
                SetContentView(Resource.Layout.Settings);
                SetFormTitle("Settings");
                // Both helpers look up views by id, so they must run after SetContentView. Running
                // them only here, not in OnResume, keeps the click handlers from being attached
                // twice.
                InitializeButtons();
                InitializeInfo();
            }
            catch (Exception ex)
            {
                Log.Error("SettingsActivity.OnCreate", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("SettingsActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();
            Log.Debug("SettingsActivity.OnResume", "Starting");
            try
            {
                PopulateHeader();
                // The election name is read on every resume, so a change made in ElectionActivity
                // shows up when the user comes back here.
                GetElectionName();
                // This is set only after both refreshes succeed; if either throws, the app's
                // current activity is not updated.
                MelraviaApp.Instance.CurrentActivity = this;
            }
            catch (System.Exception ex)
            {
                Log.Error("", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("SettingsActivity.OnResume", "Exiting");
        }
        protected override void BackButton_ClickHandler(object sender, System.EventArgs e)
        {
            // Remove custom text in this screen. Temporary fix for the back button mystery that is happening on Galaxy S5
            FindViewById<Button>(Resource.Id.Back).Text = BACK_BUTTON;
            // On Android, default behavior of android.support.v7.app.AppCompatActivity.onBackPressed
            // is to move task (us) to the back, if we are root. This is weird on this activity as 
            // users would not expect to see the menu on the back using the back button. Rather, we 
            // will start the menu activity. The other significant behavior we don't handle here 
            // are android.intent.action.ASSIST gestures. Since we are handling the back key ourselves,
            // we don't want to disable ASSIST.
            if (IsTaskRoot)
            {
                // ReorderToFront brings an existing MenuActivity instance to the front of the task
                // instead of stacking a new one; this activity itself is not finished.
                Intent i = new(this, typeof(MenuActivity));
                i.SetFlags(ActivityFlags.ReorderToFront); // If this intent is being delivered to an existing activity then instead of recreating the activity we will get a call to the newIntent 
                this.StartActivity(i);
            }
            else
            { // Not the root window
                // When this activity is not the task root, the base class's normal back navigation
                // applies.
                GoBack();
            }
        }
        private void ChangeElectionButton_ClickHandler(object sender, System.EventArgs e)
        {
            // Remove custom text in this screen because
            // we are going to the Election Activity
            FindViewById<Button>(Resource.Id.Back).Text = BACK_BUTTON;

            // This activity is not finished, so it stays under the election screen on the back
            // stack; the location and menu handlers below behave the same way.
            StartActivity(typeof(ElectionActivity));
        }

        private void ChangeLocationButton_ClickHandler(object sender, System.EventArgs e)
        {
            // Remove custom text in this screen because
            // we are going to the LocationGroup Activity
            FindViewById<Button>(Resource.Id.Back).Text = BACK_BUTTON;

            // Start a new activity...  
            StartActivity(typeof(LocationGroupActivity));
        }

        private void ContinueButton_ClickHandler(object sender, System.EventArgs e)
        {
            // Remove custom text in this screen because
            // we are going to the Menu Activity
            FindViewById<Button>(Resource.Id.Back).Text = BACK_BUTTON;

            StartActivity(typeof(MenuActivity));
        }        
        private void LogoutButton_ClickHandler(object sender, System.EventArgs e)
        {
            Log.Debug("SettingsActivity.LogoutButton_ClickHandler", "Starting");
            try
            {
                // Logout runs in the engine first; if it throws, no navigation happens and the
                // exception is reported and rethrown.
                MTApp.Engine.UserLogout();

                Intent i=new Intent(this, typeof(LoginActivity));
                // NewTask together with ClearTask empties the whole task, so Back from the login
                // screen cannot return to settings or to the menu.
                i.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                StartActivity(i);

                this.Finish();
            }
            catch (System.Exception ex)
            {
                Log.Error("SettingsActivity.LogoutButton_ClickHandler", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("SettingsActivity.LogoutButton_ClickHandler", "Exiting");
        }
        private void GetElectionName()
        {
            Log.Debug("SettingsActivity.GetElectionName", "Starting");
            try
            {
                // If the engine or the current election is missing, the label keeps whatever text
                // it already has.
                if (MTApp.Engine != null && MTApp.Engine.CurrentElection != null)
                {
                    TextView electionName = FindViewById<TextView>(Resource.Id.ElectionName);
                    electionName.Text = MTApp.Engine.CurrentElection.Name;
                }
            }
            catch (Exception ex)
            {
                Log.Error("SettingsActivity.GetElectionName", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("SettingsActivity.GetElectionName", "Exiting");
        }
        private void InitializeButtons()
        {
            Log.Debug("SettingsActivity.InitializeButtons", "Starting");
            try
            {
                // This screen labels the shared Back button "WELCOME"; each navigation handler
                // resets it to BACK_BUTTON.
                FindViewById<Button>(Resource.Id.Back).Text = "WELCOME";

                var cLocationButton = FindViewById<Button>(Resource.Id.ChangeLocationButton);
                cLocationButton.Click += ChangeLocationButton_ClickHandler;

                var cElectionButton = FindViewById<Button>(Resource.Id.ChangeElectionButton);
                cElectionButton.Click += ChangeElectionButton_ClickHandler;

                var logoutButton = FindViewById<Button>(Resource.Id.LogoutButton);
                logoutButton.Click += LogoutButton_ClickHandler;

                var continueButton = FindViewById<Button>(Resource.Id.Continue);
                continueButton.Click += ContinueButton_ClickHandler;
            }
            catch (System.Exception ex)
            {
                Log.Error("SettingsActivity.InitializeButtons", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("SettingsActivity.InitializeButtons", "Exiting");
        }
        private void InitializeInfo()
        {
            Log.Debug("SettingsActivity.InitializeButtons", "Starting");
            try
            {
                // Nothing is filled in and no analytics are sent unless both the engine and a
                // current user exist.
                if (MTApp.Engine != null && MTApp.Engine.CurrentUser != null)
                {
                    TextView tvUser = FindViewById<TextView>(Resource.Id.User);
                    tvUser.Text = $"Hello {MTApp.Engine.CurrentUser.Name}";

                    TextView tvVersion = FindViewById<TextView>(Resource.Id.Version);
                    tvVersion.Text = $"Version: {MTApp.Engine.MTVersion}";

                    TextView tvOnline = FindViewById<TextView>(Resource.Id.Online);
                    // The text is appended, so any text the layout already gives this label stays
                    // as a prefix; for example, a label of "Status: " becomes "Status: Online".
                    if (MTApp.Engine.Online)
                        tvOnline.Text += "Online";
                    else
                        tvOnline.Text += "Offline";

                    // Device ID, gateway and serial number are shown only for a fixed set of login
                    // IDs; for every other user those views keep the visibility the layout gives
                    // them.
                    if (MTApp.Engine.CurrentUser.LoginID == "diag" || MTApp.Engine.CurrentUser.LoginID == "jsmith" || MTApp.Engine.CurrentUser.LoginID == "d")
                    {
                        TextView tvDeviceID = FindViewById<TextView>(Resource.Id.DeviceID);
                        TextView tvDeviceGateway = FindViewById<TextView>(Resource.Id.DeviceGateway);
                        TextView tvDeviceSN = FindViewById<TextView>(Resource.Id.DeviceSN);

                        tvDeviceID.Text = $"Device ID: {MTApp.Engine.Comm.CFG.DeviceID.ToString()}";
                        tvDeviceGateway.Text = $"Device Gateway: {MTApp.Engine.Comm.CFG.RestClientBaseAddress}";
                        tvDeviceSN.Text = $"Device Serial#: {MTApp.Engine.Comm.CFG.DeviceESN}";

                        tvDeviceID.Visibility = ViewStates.Visible;
                        tvDeviceGateway.Visibility = ViewStates.Visible;
                        tvDeviceSN.Visibility = ViewStates.Visible;
                    }

                    // The events reuse the displayed strings, so the user event reads "Login User:
                    // Hello <name>". The device ID/serial and gateway events are sent for every
                    // user, not only for the fixed set above.
                    Analytics.TrackEvent($"Login User: {tvUser.Text}");
                    Analytics.TrackEvent($"Login Version: {tvVersion.Text}");
                    Analytics.TrackEvent($"Login Online: {tvOnline.Text}");
                    Analytics.TrackEvent($"Login Device ID/SN: {MTApp.Engine.Comm.CFG.DeviceID.ToString()}/{MTApp.Engine.Comm.CFG.DeviceESN}");
                    Analytics.TrackEvent($"Login Gateway: {MTApp.Engine.Comm.CFG.RestClientBaseAddress}");

                }
            }
            catch (System.Exception ex)
            {
                Log.Error("SettingsActivity.InitializeButtons", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("SettingsActivity.InitializeButtons", "Exiting");
        }  
    }
}
