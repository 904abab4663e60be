/*
 * Base screen for typing a barcode and looking it up. The lookup button passes the text to
 * AddItemToCart from ScannerBaseActivity, then shows a found or not-found message and plays the
 * matching sound. The continue button only goes back. Subclasses override
 * LookupButton_ClickHandler to change what a lookup does. They can call ProcessSuccessfulLookup to
 * open AttributeActivity when the last scan set enterAttributes. OnResume rebuilds the scanner,
 * refreshes the header and hides the message line each time the screen returns, so an old result
 * is not left showing.
 */
namespace MelraVia.MT.Android
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Runtime;
    using global::Android.Views;
    using global::Android.Widget;
    using global::Android.OS;
    using System.Linq;
    using global::Android.Util;
    using global::Android.Content.PM;

    [Activity(Label = "LookupBaseActivity"
    , Theme = "@android:style/Theme.NoTitleBar"
    , Icon = "@drawable/Icon"
    , ScreenOrientation = ScreenOrientation.Portrait //forces portrait
    )]
    public class LookupBaseActivity : ScannerBaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Microsoft.AppCenter.AppCenter.Start("<app-center-secret>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            Log.Debug("LookupBaseActivity.OnCreate", "Starting");
            try
            {
                SetContentView(Resource.Layout.Lookup);
                SetFormTitle();
                // Buttons are wired here rather than in OnResume, so handlers are not added again
                // on each resume.
                InitializeButtons();
            }
            catch (System.Exception exception)
            {
                Log.Error("LookupBaseActivity.OnCreate", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LookupBaseActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Needed on every resume because ScannerBaseActivity.OnPause sets scanner and options
            // to null.
            InitializeScanner();
            PopulateHeader();
            this.UpdateTextVisibility();
            MelraviaApp.Instance.CurrentActivity = this;
        }

        /// <summary>
        /// Virtual so subclasses can change what Continue does; here it only navigates back.
        /// </summary>
        protected virtual void ContinueButton_ClickHandler(object sender, System.EventArgs e)
        {
            GoBack();
        }

        protected virtual void LookupButton_ClickHandler(object sender, System.EventArgs e)
        {
            Log.Debug("LookupBaseActivity.LookupButton_ClickHandler", "Starting");
            try
            {
                // The text is passed on as typed; an empty field makes AddItemToCart toast "No
                // barcode" and return false, so the not-found message and sound follow.
                string barcode = FindViewById<EditText>(Resource.Id.txtBarcode).Text;
                TextView lookupMessage = FindViewById<TextView>(Resource.Id.lblMessage);
                lookupMessage.Visibility = ViewStates.Visible;
                // True whenever the barcode matches an item, even when the bag's AddItem reported
                // false, because AddItemToCart sets its result regardless of that value.
                if (AddItemToCart(barcode))
                {
                    lookupMessage.Text = "Item found: " + barcode;
                    PlayFound();
                }
                else
                {
                    lookupMessage.Text = Constants.FEEDBACK_BARCODE_NOT_FOUND;
                    PlayNotFound();
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("LookupBaseActivity.LookupButton_ClickHandler", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LookupBaseActivity.LookupButton_ClickHandler", "Exiting");
        }

        #region Helper Methods
        private void InitializeButtons()
        {
            Log.Debug("LookupBaseActivity.InitializeButtons", "Starting");
            try
            {
                var lookForButton = FindViewById<Button>(Resource.Id.btnLookup);
                lookForButton.Click += LookupButton_ClickHandler;
                var continueButton = FindViewById<Button>(Resource.Id.btnContinue);
                continueButton.Click += ContinueButton_ClickHandler;
            }
            catch (System.Exception exception)
            {
                Log.Error("LookupBaseActivity.InitializeButtons", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LookupBaseActivity.InitializeButtons", "Exiting");
        }

        /// <summary>
        /// enterAttributes is set by SetAttributeFlag during AddItemToCart. It is cleared before
        /// AttributeActivity starts, so a later lookup opens it again only if that item also needs
        /// attributes. The asset handed over is the bag's SelectedItem, which AddItemToCart updates
        /// only when AddItem reports success.
        /// </summary>
        protected void ProcessSuccessfulLookup()
        {
            Log.Debug("LookupBaseActivity.ProcessSuccessfulLookup", "Starting");
            try
            {
                if (enterAttributes)
                {
                    enterAttributes = false;
                    MelraviaApp.Instance.CurrentAsset = MTApp.Engine.ShoppingBag.SelectedItem;
                    StartActivity(typeof(AttributeActivity));
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("LookupBaseActivity.ProcessSuccessfulLookup", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LookupBaseActivity.ProcessSuccessfulLookup", "Exiting");
        }

        private void SetFormTitle()
        {
            try
            {
                // Same fallback pattern as the other screens, using the default action title;
                // errors are logged and reported, not rethrown.
                SetFormTitle(this.Intent.GetStringExtra(Constants.INTENT_EXTRA_ACTION_NAME) ?? Constants.DEFAULT_ACTION_TITLE);
            }
            catch (System.Exception exception)
            {
                Log.Error("LookupBaseActivity.SetFormTitle", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Called from OnResume so the message line starts hidden until the next lookup shows it.
        /// </summary>
        private void UpdateTextVisibility()
        {
            TextView lookupMessage = FindViewById<TextView>(Resource.Id.lblMessage);
            lookupMessage.Visibility = ViewStates.Gone;
        }
        #endregion
    }
}
