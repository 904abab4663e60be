/*
 * Lookup screen used during an action. A barcode that is found goes into the cart, may open
 * attribute entry, and then this screen closes. When the barcode is not found and the bag requires
 * a seal, the user is asked whether it is a seal: YES tries to add it as a seal and NO shows the
 * not-found message and sound. Otherwise a "No barcode" toast is shown. OnCreate only adds the App
 * Center start to the base setup.
 */
namespace MelraVia.MT.Android
{
    using global::Android.App;
    using global::Android.OS;
    using global::Android.Widget;
    using System;
    using System.Linq;
    using global::Android.Util;
    using global::Android.Content.PM;

    [Activity(Label = "LookupForActionActivity"
    , Theme = "@android:style/Theme.NoTitleBar"
    , Icon = "@drawable/Icon"
    , ScreenOrientation = ScreenOrientation.Portrait //forces portrait
    )]
    public class LookupForActionActivity : LookupBaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Microsoft.AppCenter.AppCenter.Start("<app-center-secret>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
        }

        protected override void LookupButton_ClickHandler(object sender, System.EventArgs e)
        {
            Log.Debug("LookupForActionActivity.LookupButton_ClickHandler", "Starting");
            try
            {
                string barcode = FindViewById<EditText>(Resource.Id.txtBarcode).Text;
                TextView lookupMessage = FindViewById<TextView>(Resource.Id.lblMessage);
                lookupMessage.Visibility = global::Android.Views.ViewStates.Visible;
                //puts asset found into shopping bag (or repeated assets count)
                if (AddItemToCart(barcode))
                {
                    // Runs before Finish so AttributeActivity is started, when needed, before this
                    // screen closes.
                    ProcessSuccessfulLookup();
                    lookupMessage.Text = "Item found: " + barcode;
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Lookup Asset: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + barcode);
                    PlayFound();
                    // Closes the screen after each successful find, so each launch handles one
                    // found asset.
                    this.Finish();
                }
                else if (MTApp.Engine.ShoppingBag.RequireSeal)
                {
                    AlertDialog alert = new AlertDialog.Builder(this).Create();
                    alert.SetMessage("Asset was not found. Is this a seal?");
                    // The button handlers run later, after Show has returned and this method has
                    // logged Exiting; they capture barcode and lookupMessage. If AddSeal returns
                    // false, nothing is shown or played.
                    alert.SetButton("YES", (s, ev) =>
                    {
                        if (MTApp.Engine.ShoppingBag.AddSeal(barcode, true))
                        {
                            ToastBox("SEAL", TOAST_BOX_OFFSET);
                            lookupMessage.Text = string.Empty;
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Add Seal: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + barcode);
                        }
                    });
                    alert.SetButton2("NO", (s, ev) =>
                    {
                        lookupMessage.Text = Constants.FEEDBACK_BARCODE_NOT_FOUND;
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Asset not found: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + barcode);
                        PlayNotFound();
                    });
                    alert.Show();
                }
                else //require seal false (not required) then nothing added, item or seal
                {
                    // Reached when the barcode was not found and no seal is required; for an empty
                    // barcode AddItemToCart has already shown the same toast.
                    ToastBox("No barcode");
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("LookupForActionActivity.LookupButton_ClickHandler", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LookupForActionActivity.LookupButton_ClickHandler", "Exiting");
        }
    }
}
