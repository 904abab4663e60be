/*
 * Lookup reached from the menu that only displays an asset: it locates the barcode without
 * touching the shopping bag. A match opens AssetDetailActivity; no match shows the not-found
 * message. A found or not-found sound plays in every case.
 */
namespace MelraVia.MT.Android
{
	using global::Android.App;
	using global::Android.OS;
	using global::Android.Widget;
    using MelraVia.MT.Entity;
	using System;
    using global::Android.Util;
    using global::Android.Content.PM;

    [Activity(Label = "LookupForMenuActivity"
    , Theme = "@android:style/Theme.NoTitleBar"
    , Icon = "@drawable/Icon"
    , ScreenOrientation = ScreenOrientation.Portrait //forces portrait
    )]
    public class LookupForMenuActivity : LookupBaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Microsoft.AppCenter.AppCenter.Start("<app-center-secret>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
        }

        protected override void LookupButton_ClickHandler(object sender, System.EventArgs e)
        {
            Log.Debug("LookupForMenuActivity.LookupButton_ClickHandler", "Starting");
            try
            {
                bool isItemFound = false;
				string barcode = FindViewById<EditText>(Resource.Id.txtBarcode).Text;
				if (!String.IsNullOrEmpty(barcode))
				{
					// Runs on every non-empty lookup, before LocateItem.
					MTApp.Engine.ClearCache();
					Item item = MTApp.Engine.LocateItem(barcode);
					TextView lookupMessage = FindViewById<TextView>(Resource.Id.lblMessage);
					if (item != null)
					{
                        isItemFound = true;
						// No intent extras are passed, so the item reaches the detail screen only
						// through CurrentAsset.
						MelraviaApp.Instance.CurrentAsset = item;
						StartActivity(typeof(AssetDetailActivity));
					}
					else
					{
						isItemFound = false;
						// Only this branch shows the message line, which OnResume in the base
						// hides again.
						lookupMessage.Visibility = global::Android.Views.ViewStates.Visible;
						lookupMessage.Text = Constants.FEEDBACK_BARCODE_NOT_FOUND;
					}
				}

				// An empty barcode leaves isItemFound false, so it plays the not-found sound with
				// no message shown.
				if (isItemFound)
				{
                    PlayFound();
				}
				else
				{
                    PlayNotFound();
				}
            }
            catch (System.Exception exception)
            {
                Log.Error("LookupForMenuActivity.LookupButton_ClickHandler", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LookupForMenuActivity.LookupButton_ClickHandler", "Exiting");
        }

    }
}
