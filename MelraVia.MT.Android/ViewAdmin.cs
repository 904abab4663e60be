/*
 * Accepts a server address, stores it in MelraviaApp.TemporaryServerAddress, opens
 * SoftwareUpdateActivity and closes itself; Back only closes the screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;

namespace MelraVia.MT.Android
{
    [Activity(Label = "AdminActivity", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ViewAdmin : MelraViaBaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
            SetContentView(Resource.Layout.ViewAdmin);

            var backButton = FindViewById<ImageButton>(Resource.Id.btnAdminBackRight);
            backButton.SetImageResource(Resource.Drawable.backButtonB);
            backButton.Click += btnBack_Click;

            var SaveButton = FindViewById<Button>(Resource.Id.btnSASave);

            SaveButton.Click += btnSaveServerAddress_Click;
        }

        void btnSaveServerAddress_Click(object sender, EventArgs e)
        {
            EditText txtServerAddress = FindViewById<EditText>(Resource.Id.txtSAServerAddress);

            // Input made only of spaces is rejected, but accepted text is stored as typed,
            // surrounding spaces included.
            if (!string.IsNullOrEmpty(txtServerAddress.Text.Trim()))
            {
                MelraviaApp.TemporaryServerAddress = txtServerAddress.Text;

                StartActivity(typeof(SoftwareUpdateActivity));
                // Finishing here means pressing back from the update screen does not return to
                // this one.
                Finish();
            }
            else
            {
                ToastBox("Address cannot be blank.");
            }
        }

        void btnBack_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
