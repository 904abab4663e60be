/*
 * Collects one attribute value for the item ActionActivity has just scanned. ActionActivity stores
 * that item in CurrentAsset before starting this screen. On Continue, the value must be non-empty;
 * it is then written to the bag's selected item, and GoBack returns to the previous screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelraVia.MT.Entity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MelraVia.MT.Android
{
    [Activity(Label = "AttributeActivity", Theme = "@android:style/Theme.NoTitleBar", Icon = "@drawable/Icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AttributeActivity : MelraViaBaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
            Log.Debug("AttributeActivity.OnCreate", "Starting");
            try
            {
                SetContentView(Resource.Layout.Attribute1Entry);

                SetFormTitle("Attribute");
            }
            catch (Exception ex)
            {
                Log.Error("AttributeActivity.OnCreate", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("AttributeActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();

            PopulateHeader();
            InitializeButtons();

            MelraviaApp.Instance.CurrentActivity = this;
        }

        /// <summary>
        /// The typed value is written to the cart's selected item's attribute that is required on
        /// scan, and only when the current asset has at least one attribute.
        /// </summary>
        private void AttributeContinueButton_ClickHandler(object sender, EventArgs e)
        {
            // CurrentAsset decides whether the write happens, but the value goes into
            // ShoppingBag.SelectedItem, the same item ActionActivity copied into CurrentAsset.
            if (EntryValidated())
            {
                if (MelraviaApp.Instance.CurrentAsset != null)
                {
                    if (MelraviaApp.Instance.CurrentAsset.Attributes != null)
                    {
                        // only one entry    

                        if (MelraviaApp.Instance.CurrentAsset.Attributes.Count > 0)
                        {
                            EditText txtAtt1Value = FindViewById<EditText>(Resource.Id.txtAtt1Value);
                            // Find returns the first attribute flagged RequiredOnScan, and only
                            // that one receives the text.
                            MTApp.Engine.ShoppingBag.SelectedItem.Attributes.Find(a => a.RequiredOnScan).Value = txtAtt1Value.Text;



                            GoBack();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty entry fails validation, which shows the validation message.
        /// </summary>
        private bool EntryValidated()
        {
            bool blnReturn = false;
            ViewStates visibility;

            EditText txtAtt1Value = FindViewById<EditText>(Resource.Id.txtAtt1Value);

            // Only null or empty text fails, so a value of just spaces passes.
            if (string.IsNullOrEmpty(txtAtt1Value.Text))
            {
                visibility = ViewStates.Visible;
            }
            else
            {
                visibility = ViewStates.Gone;
                blnReturn = true;
            }

            // The message is hidden again as soon as a later Continue finds text in the field.
            FindViewById<TextView>(Resource.Id.lblregChangeAssetMessage).Visibility = visibility;

            return blnReturn;
        }

        /// <summary>
        /// Called from OnResume, so the click handler is removed before it is attached and a tap
        /// acts once.
        /// </summary>
        private void InitializeButtons()
        {
            Log.Debug("AttributeActivity.InitializeButtons", "Starting");
            try
            {
                Button attributeButton = FindViewById<Button>(Resource.Id.btnAttEnterName);
                attributeButton.Click -= AttributeContinueButton_ClickHandler;
                attributeButton.Click += AttributeContinueButton_ClickHandler;

                TextView validationMessage = FindViewById<TextView>(Resource.Id.lblregChangeAssetMessage);
                validationMessage.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                Log.Error("AttributeActivity.InitializeButtons", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("AttributeActivity.InitializeButtons", "Exiting");
        }
    }
}
