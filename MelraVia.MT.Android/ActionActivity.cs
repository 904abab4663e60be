/*
 * Runs the scan-to-cart screen for the engine's current action. A barcode arrives in one of two
 * ways. On camera devices the ZXing scanner is used; on devices that CameraScanner excludes, a
 * hardware scan comes back as an intent to OnNewIntent. Both paths post the text to HandleSafeScan
 * on the UI thread. HandleSafeScan first tries to add the barcode as an item, then tries it as a
 * location when the bag requires one. Shared state lives in MTApp.Engine (ShoppingBag,
 * CurrentAction) and MelraviaApp.Instance. OnResume rebuilds the header, buttons, count,
 * instructions and location every time the screen comes back, for example from the cart or the
 * location picker.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MelraVia.MT.Communication;
using MelraVia.MT.Entity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ZXing.Mobile;

namespace MelraVia.MT.Android
{
    /// <summary>
    /// SingleTop together with the intent filter means that a scan intent for this action reaches
    /// OnNewIntent of the instance already on top, instead of opening a second copy of the screen.
    /// </summary>
    [Activity(Name = "barcodescanner.barcodescanner.MainActivity", Label = "ActionActivity", MainLauncher = false, Theme = "@android:style/Theme.NoTitleBar", Icon = "@drawable/Icon", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new String[] { "barcodescanner.RECVRMain" }, Categories = new string[] { "android.intent.category.DEFAULT" })]

    public class ActionActivity : ScannerBaseActivity
    {
        // These are the extra keys read from incoming scan intents. When the source extra is
        // missing, handleDecodeData treats the scan as coming from "scanner".
        private static String SOURCE_TAG = "com.motorolasolutions.emdk.datawedge.source";
        private static String DATA_STRING_TAG = "com.motorolasolutions.emdk.datawedge.data_string";
        // Only intents with this action are decoded as scans, and it matches the IntentFilter on
        // the class.
        private static String ourIntentAction = "barcodescanner.RECVRMain";
        // The scan button sends this broadcast on non-camera devices. TOGGLE_SCANNING as its
        // parameter starts or stops the hardware scan.
        private static String ACTION_SOFTSCANTRIGGER = "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER";
        private static String EXTRA_PARAM = "com.motorolasolutions.emdk.datawedge.api.EXTRA_PARAMETER";
        private static String DWAPI_TOGGLE_SCANNING = "TOGGLE_SCANNING";

        // This is the torch button inside the ZXing custom overlay. A new one replaces it each
        // time a camera scan starts.
        private Button torchButton;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
            Log.Debug("ActionActivity.OnCreate", "Starting");
            try
            {
                SetContentView(Resource.Layout.Action);

                SetFormTitle();
                InitializeButtons();

                // ResetCart is called only when the bag is empty, so a bag that already holds
                // items when the screen is created is left as it is.
                if (MTApp.Engine.ShoppingBag.Items.Count == 0)
                {
                    ResetCart();
                }
            }
            catch (Exception ex)
            {
                Log.Error("ActionActivity.OnCreate", ex.ToString());
                Crashes.TrackError(ex);
                // The error is logged and reported to App Center, then rethrown, so creation still
                // fails.
                throw;
            }
            Log.Debug("ActionActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Only camera devices prepare the ZXing scanner here; broadcast devices receive their
            // scans through OnNewIntent.
            if (CameraScanner())
            {
                InitializeScanner();
            }

            PopulateHeader();
            UpdateButtonVisibility();
            UpdateCartCount();
            UpdateInstructions();
            UpdateLocation();

            MelraviaApp.Instance.CurrentActivity = this;
        }

        protected override void BackButton_ClickHandler(object sender, EventArgs e)
        {
            // Back calls ResetCart before leaving, whereas Done calls SaveCart and stays on this
            // screen.
            ResetCart();
            GoBack();
        }

        private void CartCountButton_ClickHandler(object sender, EventArgs e)
        {
            StartActivity(typeof(ShoppingCartActivity));
        }

        private void DoneButton_ClickHandler(object sender, EventArgs e)
        {
            SaveCart();
            // The count is refreshed after saving so the button shows whatever SaveCart left in
            // the bag.
            UpdateCartCount();
        }

        private void InstructionsButton_ClickHandler(object sender, EventArgs e)
        {
            // The explanation toast appears only when the action has non-empty text; otherwise the
            // tap does nothing.
            if (!string.IsNullOrEmpty(MTApp.Engine.CurrentAction.nExplanation))
            {
                ToastBox(MTApp.Engine.CurrentAction.nExplanation);
            }
        }

        private void LocationButton_ClickHandler(object sender, EventArgs e)
        {
            Intent i = new Intent(this, typeof(LocationGroupActivity));
            // SelectFor.ShoppingBag tells the location picker that the choice is for this action's cart.
            i.PutExtra(Constants.INTENT_EXTRA_SELECT_FOR_NAME, (int)LocationActivity.SelectFor.ShoppingBag);
            StartActivity(i);
        }

        // The handler is async void so it can await the camera scan. An exception rethrown here is
        // not caught by any caller and surfaces as unhandled.
        private async void ScanButton_ClickHandler(object sender, EventArgs e)
        {
            Log.Debug("ActionActivity.ScanButton_ClickHandler", "Starting");
            try
            {
                // Each tap inflates a fresh overlay and attaches a new Click handler to its torch
                // button, so no earlier overlay is reused.
                scanner.UseCustomOverlay = true;

                View customUI = LayoutInflater.FromContext(this).Inflate(Resource.Layout.TorchButton, null);

                torchButton = customUI.FindViewById<Button>(Resource.Id.torchButton);

                scanner.CustomOverlay = customUI;

                scanner.TopText = "Hold the device up to the barcode\nAbout 6 inches away";
                scanner.BottomText = "Wait for the barcode to scan automatically!";
                scanner.CancelButtonText = "Cancel";

                torchButton.Click += (button, args) =>
                {
                    scanner.ToggleTorch();
                };

                // Scan completes when a code is read or the user cancels, and its result, which
                // may be null, goes straight to HandleScanResultZxing.
                HandleScanResultZxing(await scanner.Scan(scanneroptions));
            }
            catch (Exception ex)
            {
                Log.Error("ActionActivity.ScanButton_ClickHandler", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("ActionActivity.ScanButton_ClickHandler", "Exiting");
        }

        // Reads the scanned text from a broadcast intent and removes CR and LF, so "A123\r\n"
        // becomes "A123". The text is forwarded only when the source is "scanner"; a missing
        // source counts as "scanner", and other sources are ignored.
        private void handleDecodeData(Intent i)
        {
            if (i.Action.Equals(ourIntentAction))
            {
                String decodeSource = i.GetStringExtra(SOURCE_TAG);
                if (decodeSource == null)
                    decodeSource = "scanner";

                String data = i.GetStringExtra(DATA_STRING_TAG);
                data = data.Replace("\n", "");
                data = data.Replace("\r", "");

                if (decodeSource.Equals("scanner"))
                {
                    if (data != null && data.Length > 0)
                        HandleScanResult(data);
                }
            }
        }

        // On camera devices every intent is passed to the base class. On broadcast devices only
        // RECVRMain intents are decoded and all others fall through to the base. If decoding
        // throws, the intent still goes to the base and the error is reported. The header is
        // refreshed in every case.
        protected override void OnNewIntent(Intent i)
        {
            if (!CameraScanner())
            {
                if (i.Action != null)
                {
                    try
                    {
                        if (i.Action.Equals(ourIntentAction))
                        {
                            handleDecodeData(i);
                        }
                        else
                        {
                            base.OnNewIntent(i);
                        }
                    }
                    catch (Exception ex)
                    {
                        base.OnNewIntent(i);
                        Crashes.TrackError(ex);
                    }
                }
                else
                {
                    base.OnNewIntent(i);
                }
            }
            else
            {
                base.OnNewIntent(i);
            }
            PopulateHeader();
        }

        private void SearchButton_ClickHandler(object sender, EventArgs e)
        {
            StartActivity(typeof(LookupForActionActivity));
        }

        // This is the broadcast path. Non-empty text is handed on, while null or empty text shows
        // "Scanning canceled".
        private void HandleScanResult(string result)
        {
            Log.Debug("ActionActivity.HandleScanResult", "Starting");
            try
            {
                string barcode = string.Empty;

                if (result != null && !string.IsNullOrEmpty(result))
                {
                    barcode = result;

                    // The lookup and the view updates are posted to the UI thread, because Android
                    // allows view changes only there.
                    RunOnUiThread(() =>
                    {
                        HandleSafeScan(barcode);
                    });
                }
                else
                {
                    ToastBox("Scanning canceled");
                }
            }
            catch (Exception ex)
            {
                Log.Error("ActionActivity.HandleScanResult", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("ActionActivity.HandleScanResult", "Exiting");
        }

        // This is the camera path, the counterpart of HandleScanResult, and it works on
        // result.Text. A null result or empty text shows the cancel toast.
        private void HandleScanResultZxing(ZXing.Result result)
        {
            Log.Debug("ActionActivity.HandleScanResult", "Starting");
            try
            {
                string barcode = string.Empty;

                if (result != null && !string.IsNullOrEmpty(result.Text))
                {
                    barcode = result.Text;

                    RunOnUiThread(() =>
                    {
                        HandleSafeScan(barcode); 
                    });
                }
                else
                {
                    ToastBox("Scanning canceled");
                }
            }
            catch (Exception ex)
            {
                Log.Error("ActionActivity.HandleScanResult", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("ActionActivity.HandleScanResult", "Exiting");
        }

        // The barcode is tried as an item first. If AddItemToCart rejects it and the bag requires
        // a location, the barcode is looked up as a location and a match becomes the selected
        // location. Either success plays the found sound; every other outcome plays the not-found
        // sound. For example, scanning a location label for an action that needs no location gives
        // PlayNotFound. Exceptions are reported but not rethrown, so a bad scan does not end the
        // screen.
        private void HandleSafeScan(string barcode)
        {
            try
            {
                Log.Debug("ActionActivity.HandleSafeScan", "Starting");

                bool blnValid = false;

                if (AddItemToCart(barcode))
                {
                    ProcessSuccessfulLookup();
                    blnValid = true;
                }
                else
                {
                    Log.Debug("ActionActivity.HandleSafeScan", "Checking locations");
                    if (MTApp.Engine.ShoppingBag.RequireLocationSelect)
                    {
                        Entity.Location l = MTApp.Engine.LocateLocation(barcode);

                        if (l != null)
                        {
                            Log.Debug("ActionActivity.HandleSafeScan", "Setting as Location");
                            MTApp.Engine.ShoppingBag.SelectedLocation = l;
                            UpdateCartCount();
                            UpdateLocation();

                            // If attribute entry is pending, it opens after a location scan as
                            // well as after an item scan, once.
                            if (enterAttributes)
                            {
                                enterAttributes = false;
                                MelraviaApp.Instance.CurrentAsset = MTApp.Engine.ShoppingBag.SelectedItem;
                                StartActivity(typeof(AttributeActivity));
                            }

                            blnValid = true;
                        }
                    }
                }

                if (blnValid)
                {
                    PlayFound();
                }
                else
                {
                    PlayNotFound();
                }

                Log.Debug("ActionActivity.HandleSafeScan", "Exiting");
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        // This runs once from OnCreate, so each handler is attached only once. How the scan button
        // is wired depends on CameraScanner.
        private void InitializeButtons()
        {
            Log.Debug("ActionActivity.InitializeButtons", "Starting");
            try
            {
                Button next = FindViewById<Button>(Resource.Id.btnActionBarContinueC);
                next.Click += DoneButton_ClickHandler;

                Button locationButton = FindViewById<Button>(Resource.Id.btnActionBarLocationC);
                locationButton.Click += LocationButton_ClickHandler;

                Button scanButton = FindViewById<Button>(Resource.Id.btnActionBarScanC);
                if (CameraScanner())
                {
                    scanButton.Click += ScanButton_ClickHandler;
                }
                else
                {
                    // On broadcast devices the button only sends the soft trigger. The barcode
                    // returns later as an intent handled by OnNewIntent.
                    scanButton.Click += (e, i) =>
                    {
                        Intent intent = new Intent();
                        intent.SetAction(ACTION_SOFTSCANTRIGGER);
                        intent.PutExtra(EXTRA_PARAM, DWAPI_TOGGLE_SCANNING);
                        SendBroadcast(intent);
                    };
                }
                Button searchButton = FindViewById<Button>(Resource.Id.btnActionBarLookupC);
                searchButton.Click += SearchButton_ClickHandler;

                ImageButton instrButton = FindViewById<ImageButton>(Resource.Id.btnActionBarInstructionsC);
                instrButton.Click += InstructionsButton_ClickHandler;

                Button cartCountButton = FindViewById<Button>(Resource.Id.btnActionCartCountC);
                cartCountButton.Click += CartCountButton_ClickHandler;
            }
            catch (Exception ex)
            {
                Log.Error("ActionActivity.InitializeButtons", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("ActionActivity.InitializeButtons", "Exiting");
        }

        // Returns true for every device except those whose build serial equals one of the four
        // listed values; those devices use the broadcast scanner. The serial is checked again on
        // each call rather than cached.
        private bool CameraScanner()
        {
            bool IsCameraScanner = true;

            switch (MelraviaApp.AndroidOSBuildSerial())
            {
                case "16336521405240":
                    IsCameraScanner = false;
                    break;
                case "17077521401750":
                    IsCameraScanner = false;
                    break;
                case "15343521403151":
                    IsCameraScanner = false;
                    break;
                case "16056521650024":
                    IsCameraScanner = false;
                    break;
                default:
                    IsCameraScanner = true;
                    break;
            }

            return IsCameraScanner;
        }

        // When attribute entry is pending, the flag is cleared before AttributeActivity starts, so
        // later scans do not reopen it. The selected item becomes CurrentAsset, which is what that
        // screen checks before saving. After that the count, instructions and location are
        // refreshed.
        private void ProcessSuccessfulLookup()
        {
            Log.Debug("ActionActivity.ProcessSuccessfulLookup", "Starting");

            try
            {
                if (enterAttributes)
                {
                    enterAttributes = false;
                    MelraviaApp.Instance.CurrentAsset = MTApp.Engine.ShoppingBag.SelectedItem;
                    StartActivity(typeof(AttributeActivity));
                }

                UpdateCartCount();
                UpdateInstructions();
                UpdateLocation();
            }
            catch (Exception ex)
            {
                Log.Error("ActionActivity.ProcessSuccessfulLookup", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("ActionActivity.ProcessSuccessfulLookup", "Exiting");
        }

        private void SetFormTitle()
        {
            try
            {
                // A null action name falls back to the default title.
                SetFormTitle(MTApp.Engine.CurrentAction.Name ?? Constants.DEFAULT_ACTION_TITLE);

                Analytics.TrackEvent("Current Action: (" + MelraviaApp.AndroidOSBuildSerial() + ")" + MTApp.Engine.CurrentAction.Name);
            }
            catch (Exception ex)
            {
                Log.Error("ActionActivity.SetFormTitle", ex.ToString());
                // Unlike the other setup steps, this error is not rethrown, so OnCreate continues
                // with the rest of the setup.
                Crashes.TrackError(ex);
            }
        }

        private void UpdateButtonVisibility()
        {
            Button locationButton = FindViewById<Button>(Resource.Id.btnActionBarLocationC);

            // Gone removes the location button from the layout entirely when the bag needs no
            // location.
            if (MTApp.Engine.ShoppingBag.RequireLocationSelect)
            {
                locationButton.Visibility = ViewStates.Visible;
            }
            else
            {
                locationButton.Visibility = ViewStates.Gone;
            }
        }

        // Rotation 0 or 180 uses the portrait styles with a maximum height of 360 and padding of
        // 10; other rotations use the landscape styles with 160 and 1. With items present the
        // button shows the count, for example "3" in the green count style. An empty bag shows the
        // scan-or-search prompt in the empty style.
        private void UpdateCartCount()
        {
            int emptyStyle = 0;
            int countStyle = 0;
            int iSize = 360;
            int padding = 10;
            var orientation = this.WindowManager.DefaultDisplay.Rotation;

            if (orientation == SurfaceOrientation.Rotation0 || orientation == SurfaceOrientation.Rotation180)
            {
                emptyStyle = Resource.Style.btnJobEmpty;
                countStyle = Resource.Style.btnJobGreenCount;
            }
            else
            {
                emptyStyle = Resource.Style.btnJobEmptyLandscape;
                countStyle = Resource.Style.btnJobGreenCountLandscape;
                iSize = 160;
                padding = 1;
            }

            Button button = FindViewById<Button>(Resource.Id.btnActionCartCountC);
            button.SetMaxHeight(iSize);
            button.SetPadding(padding, padding, padding, padding);

            if (MTApp.Engine.ShoppingBag.Items.Count > 0)
            {
				button.SetTextAppearance(this, countStyle);
                button.Text = MTApp.Engine.ShoppingBag.Items.Count.ToString();
            }
            else
            {
				button.SetTextAppearance(this, emptyStyle);
                button.Text = "Please scan or search for assets";
            }
        }

        private void UpdateInstructions()
        {
            try
            {
                TextView guiMessage = FindViewById<TextView>(Resource.Id.lblActionInstructions2);
                TextView inst = FindViewById<TextView>(Resource.Id.lblActionInstructions);

                if (MTApp.Engine.CurrentAction != null)
                {
                    // Empty instruction text leaves the label's previous text in place.
                    if (!string.IsNullOrEmpty(MTApp.Engine.CurrentAction.nInstructions))
                    {
                        inst.Text = MTApp.Engine.CurrentAction.nInstructions;
                    }

                    // Only the first GUI message, at index 0, is shown, and the label is hidden
                    // when there are none.
                    if (!MTApp.Engine.HasGuiMessages)
                    {
                        guiMessage.Visibility = ViewStates.Gone;
                        guiMessage.Text = string.Empty;
                    }
                    else
                    {
                        guiMessage.Visibility = ViewStates.Visible;
                        guiMessage.Text = MTApp.Engine.GetGuiMessage(0);
                    }
                }
                else
                {
                    // With no current action the GUI message is cleared and a generic prompt
                    // replaces the instructions.
                    guiMessage.Text = string.Empty;
                    inst.Text = "Scan an item or tap Search";
                }
            }
            catch(Exception ex)
            {
                Log.Error("ActionActivity.UpdateInstructions", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
        }

        private void UpdateLocation()
        {
            TextView locationLbl = FindViewById<TextView>(Resource.Id.txtActionWhere);

            // The label shows a location only when the bag requires one. The text puts the device
            // build serial in parentheses before the location name, and every such refresh sends
            // that text as an Analytics event.
            if (MTApp.Engine.ShoppingBag.RequireLocationSelect)
            {
                if (MTApp.Engine.ShoppingBag.SelectedLocation == null)
                {
                    locationLbl.Text = "Location:";
                }
                else
                {
                    locationLbl.Text = "Location: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + MTApp.Engine.ShoppingBag.SelectedLocation.Name;
                }

                Analytics.TrackEvent("Location: " + locationLbl.Text);
            }
            else
            {
                locationLbl.Text = string.Empty;
            }
        }
    }
}
