/*
 * Shows the details of the item held in MelraviaApp.Instance.CurrentAsset, filling the labels on
 * every resume from that item and from engine lookups. Its scan button always sends the hardware
 * soft trigger broadcast; this screen has no camera path. A RECVRMenu intent arriving at
 * OnNewIntent clears the engine cache and looks the barcode up as an item. The result is stored as
 * CurrentAsset, and this screen is started again to show the newly scanned item.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MelraVia.MT.Communication;
using MelraVia.MT.Entity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Android.Content;
using Android.Util;

namespace MelraVia.MT.Android
{
    [Activity(Name = "barcodescanner.barcodescanner.AssetDetailScanActivity", Label = "AssetDetailActivity", MainLauncher = false, Theme = "@android:style/Theme.NoTitleBar", Icon = "@drawable/Icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AssetDetailActivity : ScannerBaseActivity
    {
        private static String SOURCE_TAG = "com.motorolasolutions.emdk.datawedge.source";
        private static String DATA_STRING_TAG = "com.motorolasolutions.emdk.datawedge.data_string";
        /// <summary>
        /// Only intents with this action are treated as scan results on this screen.
        /// </summary>
        private static String ourIntentAction = "barcodescanner.RECVRMenu";
        private static String ACTION_SOFTSCANTRIGGER = "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER";
        private static String EXTRA_PARAM = "com.motorolasolutions.emdk.datawedge.api.EXTRA_PARAMETER";
        private static String DWAPI_TOGGLE_SCANNING = "TOGGLE_SCANNING";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Log.Debug("AssetDetailActivity.OnCreate", "Starting");

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));

            try
            {
                SetContentView(Resource.Layout.AssetDetail);

                SetFormTitle("Item Detail");

                Button scanButton = FindViewById<Button>(Resource.Id.btnAssetDetailBarCode);

                // A tap starts or stops the hardware scan; the barcode comes back through
                // OnNewIntent.
                scanButton.Click += (e, i) =>
                {
                    Intent intent = new Intent();
                    intent.SetAction(ACTION_SOFTSCANTRIGGER);
                    intent.PutExtra(EXTRA_PARAM, DWAPI_TOGGLE_SCANNING);
                    SendBroadcast(intent);
                };
            }
            catch (Exception ex)
            {
                Log.Error("AssetDetailActivity.OnCreate", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("AssetDetailActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The labels are refilled on every resume, so a changed CurrentAsset shows up when the
            // screen returns.
            PopulateHeader();
            InitializeInfo();

            MelraviaApp.Instance.CurrentActivity = this;
        }

        /// <summary>
        /// A null assigned-location name, status or current location shows "N/A" for seals, and
        /// "Not assigned" or "Not set" for other items. The parent, seal and election labels are
        /// written only when their data exists; otherwise they keep the layout's text.
        /// </summary>
        private void InitializeInfo()
        {
            Log.Debug("AssetDetailActivity.InitializeInfo", "Starting");
            try
            {
                Item item = MelraviaApp.Instance.CurrentAsset;

                TextView stagLabel = FindViewById<TextView>(Resource.Id.txtADDataStag);
                stagLabel.Text = item.STAG;

                TextView nameLabel = FindViewById<TextView>(Resource.Id.txtADDataName);
                nameLabel.Text = item.Name;

                TextView locationLabel = FindViewById<TextView>(Resource.Id.txtADDataAssignedLoc);
                if (item.AssignedToLocation.Name == null)
                {
                    if (item.IsSeal)
                    {
                        locationLabel.Text = "N/A";
                    }
                    else
                    {
                        locationLabel.Text = "Not assigned";
                    }
                }
                else
                {
                    locationLabel.Text = item.AssignedToLocation.Name;
                }

                TextView statusLabel = FindViewById<TextView>(Resource.Id.txtADDataStatus);
                if (item.CurrentStatus == null)
                {
                    if (item.IsSeal)
                    {
                        statusLabel.Text = "N/A";
                    }
                    else
                    {
                        statusLabel.Text = "Not set";
                    }
                }
                else
                {
                    statusLabel.Text = item.CurrentStatus.Name;
                }

                TextView currentLocationLabel = FindViewById<TextView>(Resource.Id.txtADDataCurrentLoc);
                if (item.CurrentLocation == null)
                {
                    if (item.IsSeal)
                    {
                        currentLocationLabel.Text = "N/A";
                    }
                    else
                    {
                        currentLocationLabel.Text = "Not set";
                    }
                }
                else
                {
                    currentLocationLabel.Text = item.CurrentLocation.Name;
                }

                if (item.Parent != null)
                {
                    TextView parentLabel = FindViewById<TextView>(Resource.Id.txtADDataParent);
                    parentLabel.Text = item.Parent.Name;
                }

                if (!string.IsNullOrEmpty(item.Seal1))
                {
                    TextView seal1Label = FindViewById<TextView>(Resource.Id.txtADDataSeal);
                    seal1Label.Text = item.Seal1;
                }

                TextView homeLocationLabel = FindViewById<TextView>(Resource.Id.txtADDataHomeLocation);
                // The home location is resolved by ID through the engine, and no match shows "Not
                // set".
                Entity.Location l = MTApp.Engine.LocateLocation(item.HomeLocationID);
                if (l == null)
                {
                    homeLocationLabel.Text = "Not set";
                }
                else
                {
                    homeLocationLabel.Text = l.Name;
                }

                // Only the first attribute is examined. If its name is "UsedIn" in any case, its
                // value is read as an election ID, and empty or non-numeric text leaves 0, so
                // nothing is shown. For example, a value of "12" while the current election's ID
                // is 7 shows election 12's name, or "Election: 12" when Elections has no such ID.
                // A value equal to the current election's ID shows nothing.
                if (item.Attributes.Count > 0)
                {
                    if (item.Attributes[0].Name.Equals("UsedIn", StringComparison.CurrentCultureIgnoreCase))
                    {
                        int electionID = 0;
                        if (!string.IsNullOrEmpty(item.Attributes[0].Value))
                        {
                            try
                            {
                                electionID = Convert.ToInt32(item.Attributes[0].Value);
                            }
                            catch { }
                        }
                        if (electionID > 0 && electionID != MTApp.Engine.CurrentElection.ID)
                        {
                            TextView electionLabel = FindViewById<TextView>(Resource.Id.txtADDataElection);
                            Entity.Election election = MTApp.Engine.Elections.Find(el => el.ID == electionID);
                            if (election != null)
                            {
                                electionLabel.Text = election.Name;
                            }
                            else
                            {
                                electionLabel.Text = "Election: " + electionID.ToString();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("AssetDetailActivity.InitializeInfo", ex.ToString());
                Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("AssetDetailActivity.InitializeInfo", "Exiting");
        }

        /// <summary>
        /// CR and LF are stripped, and a missing source counts as "scanner". The engine cache is
        /// cleared before LocateItem, so the lookup does not reuse cached data.
        /// </summary>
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
                    if (data != null && data.Length > 0 && !string.IsNullOrEmpty(data))
                    {
                        MTApp.Engine.ClearCache();

                        MelraviaApp.Instance.CurrentAsset = MTApp.Engine.LocateItem(data);

                        StartActivity(typeof(AssetDetailActivity));
                    }
                }
            }
        }

		/// <summary>
		/// A failure during decoding still passes the intent to the base and reports the error. The
		/// header is refreshed afterwards in every case.
		/// </summary>
		protected override void OnNewIntent(Intent i)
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
			PopulateHeader();
		}
    }
}
