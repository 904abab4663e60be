/*
 * Shared base for screens that scan barcodes into the shopping bag. It builds a CODE_39 scanner
 * when asked, drops it on pause, adds located items to the bag and saves the bag for the current
 * action. SaveCart subscribes ShoppingBagSaveEvent only around the Save call. That handler shows
 * errors; on warnings it refuses the save and asks the user. OK calls SaveCart again with
 * warningsAccepted set, so the second pass skips the prompt. enterAttributes is set per scan by
 * SetAttributeFlag and read by subclasses.
 */
namespace MelraVia.MT.Android
{
    using System;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Runtime;
    using global::Android.Views;
    using global::Android.Widget;
    using MelraVia.MT.Entity;
    using ZXing.Mobile;
    using ZXing;
    using System.Collections.Generic;
	using global::Android.Media;
    using global::Android.Util;
    using MelraVia.MT.Shared;
    using MelraVia.MT.Mobile.Data;
    using global::Android.Content.PM;

    [Activity(Label = "ScannerBaseActivity"
    , Theme = "@android:style/Theme.NoTitleBar"
    , Icon = "@drawable/Icon"
    , ScreenOrientation = ScreenOrientation.Portrait //forces portrait
    )]
    public class ScannerBaseActivity : MelraViaBaseActivity
    {
        /// <summary>
        /// Null between OnPause and the next InitializeScanner call, so subclasses rebuild it on
        /// resume before use.
        /// </summary>
        protected MobileBarcodeScanner scanner;
        protected MobileBarcodeScanningOptions scanneroptions;

        #region Constants
        /// <summary>
        /// Vertical offset passed to ToastBox for item and seal toasts.
        /// </summary>
        protected const int TOAST_BOX_OFFSET = 160;
        #endregion

        #region Fields
        /// <summary>
        /// True when the last scanned item needs attributes for the current action; left unchanged
        /// when there is no current action. LookupBaseActivity.ProcessSuccessfulLookup clears it.
        /// </summary>
        protected bool enterAttributes;

        /// <summary>
        /// Set while a save runs again after the user accepted its warnings.
        /// </summary>
        private bool warningsAccepted;
        #endregion
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Microsoft.AppCenter.AppCenter.Start("<app-center-secret>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (scanner != null)
            {
                // Dropped on pause so each resume gets a new instance from InitializeScanner.
                scanner = null;
            }
            if (scanneroptions != null)
            {
                scanneroptions = null;
            }
        }

        #region Helper Methods

        private enum TypeOfAdd { Nothing, Item, Seal }
        /// <summary>
        /// Returns true whenever the barcode matches an item, even if AddItem returns false; in
        /// that case the item is not selected, but the attribute flag and toast still happen. An
        /// empty barcode toasts "No barcode" and returns false; an unknown barcode returns false
        /// with no toast.
        /// </summary>
        protected virtual bool AddItemToCart(string barcode)
        {
            Log.Debug("ScannerBaseActivity.AddItemToCart", "Starting");
            bool isSuccess = false;
            try
            {
                if (!String.IsNullOrEmpty(barcode))
                {
                    var item = MTApp.Engine.LocateItem(barcode);
                    if (item != null)
                    {
                        bool success = MTApp.Engine.ShoppingBag.AddItem(item, true);
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Asset Scanned:(" + MelraviaApp.AndroidOSBuildSerial() + ") " + item.Name);

                        if (success)
                        {
                            MTApp.Engine.ShoppingBag.SelectItem(item);
                        }

                        // Set before returning, so callers that check enterAttributes after this
                        // call see the value for this item.
                        SetAttributeFlag(item);
                        // The toast shows STAG when present, else the item name; an item with an
                        // empty STAG shows its Name.
                        if (!String.IsNullOrEmpty(item.STAG))
                        {
                            ToastBox(item.STAG, TOAST_BOX_OFFSET);
                        }
                        else
                        {
                            ToastBox(item.Name, TOAST_BOX_OFFSET);
                        }
                        isSuccess = true;
                    }
                }
                else
                {
                    ToastBox("No barcode");
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("ScannerBaseActivity.AddItemToCart", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("ScannerBaseActivity.AddItemToCart", "Exiting");
            return isSuccess;
        }

        protected virtual void InitializeScanner()
        {
            Log.Debug("ScannerBaseActivity.InitializeScanner", "Starting");
            try
            {
                // Restricts decoding to CODE_39 only; TryHarder asks ZXing for a more thorough
                // decode.
                this.scanneroptions = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.CODE_39 },
                    TryHarder = true,
                };

                this.scanner = new MobileBarcodeScanner();
            }
            catch (System.Exception exception)
            {
                Log.Error("ScannerBaseActivity.InitializeScanner", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("ScannerBaseActivity.InitializeScanner", "Exiting");
        }

        protected virtual void SaveCart()
        {
            Log.Debug("ScannerBaseActivity.SaveCart", "Starting");
            try
            {
                // Subscribed only for this Save call and removed right after, so the handler runs
                // for saves started here and is not added twice across saves.
                MTApp.Engine.ShoppingBag.OnShoppingBagSaveEvent += this.ShoppingBagSaveEvent;
                var successful = MTApp.Engine.ShoppingBag.Save(MTApp.Engine.CurrentAction);
                MTApp.Engine.ShoppingBag.OnShoppingBagSaveEvent -= this.ShoppingBagSaveEvent;
                if (successful)
                {
                    // Captured before ResetCart runs, so the decision uses the bag's value from
                    // the save that just succeeded.
                    var repeatable = MTApp.Engine.ShoppingBag.RepeatableAction;
                    PlayFound();
                    this.ResetCart();
                    // A repeatable action keeps the screen open with an emptied cart for the next
                    // scan; any other action leaves it.
                    if (!repeatable)
                    {
                        this.GoBack();
                        this.Finish();
                    }
                }
                else
                {
                    // Also runs when the warning prompt refused the save, before the user answers;
                    // the dialog text was already built from the list, so clearing it here does
                    // not empty the prompt.
                    MTApp.Engine.ShoppingBag.Errors.Clear();
                    MTApp.Engine.ShoppingBag.Warnings.Clear();
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("ScannerBaseActivity.SaveCart", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("ScannerBaseActivity.SaveCart", "Exiting");
        }

        protected virtual void SetAttributeFlag(Item scannedItem)
        {
            try
            {
                // Set the attribute flag
                if (MTApp.Engine.CurrentAction != null)
                {
                    enterAttributes = EntityExtensions.RequireAttributes(scannedItem, MTApp.Engine.CurrentAction);
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("ScannerBaseActivity.SetAttributeFlag", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// ClientAccepted is only ever set to false here; with no errors, and no warnings still
        /// waiting for an answer, the caller's value is left as it was.
        /// </summary>
        protected virtual void ShoppingBagSaveEvent(ref bool ClientAccepted)
        {
            Log.Debug("ScannerBaseActivity.ShoppingBagSaveEvent", "Starting");
            if (MTApp.Engine.ShoppingBag.Errors.Count > 0)
            {
                // Each error gets its own message box, one per entry.
                foreach (string item in MTApp.Engine.ShoppingBag.Errors)
                {
                    MessageBox(item, false);
                }

                ClientAccepted = false;
            }

            // Warnings are only looked at when errors have not already refused the save. Show
            // does not wait for the user, so the save is refused until the warnings are answered:
            // OK saves again with them accepted (and the location the refusal cleared), CANCEL
            // keeps the cart.
            if (MTApp.Engine.ShoppingBag.Errors.Count == 0 && MTApp.Engine.ShoppingBag.Warnings.Count > 0 && !warningsAccepted)
            {
                ClientAccepted = false;
                Location location = MTApp.Engine.ShoppingBag.SelectedLocation;
                AlertDialog alert = new AlertDialog.Builder(this).Create();
                alert.SetMessage(string.Join("\n", MTApp.Engine.ShoppingBag.Warnings));
                // CANCEL does nothing more: SaveCart has already cleared the errors and warnings
                // and left the cart as it was.
                alert.SetButton("CANCEL", (dialogSender, dialogEvent) => { });
                alert.SetButton2("OK", (dialogSender, dialogEvent) =>
                {
                    // Set only around the nested SaveCart so its save-event pass skips this
                    // prompt, then cleared so later saves ask again. The nested call subscribes
                    // the handler anew, since the outer call already removed it.
                    warningsAccepted = true;
                    MTApp.Engine.ShoppingBag.SelectedLocation = location;
                    SaveCart();
                    warningsAccepted = false;
                });
                alert.Show();
            }
            Log.Debug("ScannerBaseActivity.ShoppingBagSaveEvent", "Exiting");
        }
        #endregion
    }
}
