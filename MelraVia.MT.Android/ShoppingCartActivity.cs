/*
 * Lists the assets in the shopping bag, earliest scan first, and wires the remove button. The list
 * is built once in OnCreate from a copy of the bag's items. OnResume only refreshes the header and
 * records this screen as the current activity. Changes to the bag made while this screen exists
 * therefore do not show until the screen is created again.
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
    using System.Linq;
    using System.Collections.Generic;
    using global::Android.Util;
    using global::Android.Content.PM;

    [Activity(Label = "ShoppingCartActivity"
    , Theme = "@android:style/Theme.NoTitleBar"
    , Icon = "@drawable/Icon"
    , ScreenOrientation = ScreenOrientation.Portrait //forces portrait
    )]
    public partial class ShoppingCartActivity : MelraViaBaseActivity
    {
        /// <summary>
        /// Assigned in PopulateCart.
        /// </summary>
        ListView cartList;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Microsoft.AppCenter.AppCenter.Start("<app-center-secret>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            Log.Debug("ShoppingCartActivity.OnCreate", "Starting");
            try
            {
                // Set first because PopulateCart and InitializeButtons both find views in this
                // layout.
                SetContentView(Resource.Layout.ShoppingCart);

                PopulateCart();
                InitializeButtons();
                // A fixed title, unlike other screens, which read it from an intent extra.
                SetFormTitle("Scanned Assets");
            }
            catch (System.Exception exception)
            {
                Log.Error("ShoppingCartActivity.OnCreate", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("ShoppingCartActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();
            PopulateHeader();
            MelraviaApp.Instance.CurrentActivity = this;
        }

        #region Helper Methods
        private void InitializeButtons()
        {
            Log.Debug("ShoppingCartActivity.InitializeButtons", "Starting");
            try
            {
                var removeButton = FindViewById<Button>(Resource.Id.btnRemove);
                removeButton.Click += RemoveButton_ClickHandler;
            }
            catch (System.Exception exception)
            {
                Log.Error("ShoppingCartActivity.InitializeButtons", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("ShoppingCartActivity.InitializeButtons", "Exiting");
        }

        private void PopulateCart()
        {
            Log.Debug("ShoppingCartActivity.PopulateCart", "Starting");
            try
            {
                cartList = FindViewById<ListView>(Resource.Id.lstScannedAssets);
                // Each bag entry is mapped to its ScannedItem and sorted ascending by LastScan, so
                // an item with an earlier LastScan comes before one scanned later. ToList builds a
                // new list, so later additions to or removals from the bag do not change what the
                // adapter holds.
                List<Item> scannedAssets = MTApp.Engine.ShoppingBag.Items.Select(x => x.ScannedItem).OrderBy(item => item.LastScan).ToList();
                cartList.Adapter = new ShoppingCartAdapter(this, scannedAssets);
            }
            catch (System.Exception exception)
            {
                Log.Error("ShoppingCartActivity.PopulateCart", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("ShoppingCartActivity.PopulateCart", "Exiting");
        }
        #endregion
    }
}
