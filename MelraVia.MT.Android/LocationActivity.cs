using System;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Views;

using MelraVia.MT.Entity;
using MelraVia.MT;

namespace MelraVia.MT.Android
{
	/// <summary>
	/// Location activity.  This activity allows users to select a location 
	/// for a given location group. 
	/// </summary>
    [Activity(Label = "LocationActivity"
		, Theme = "@android:style/Theme.NoTitleBar"
		, Icon = "@drawable/Icon"
		, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class LocationActivity : MelraViaBaseActivity
    {
		/// <summary>
		/// Attribute for the locations list
		/// </summary>
        ListView locationsList;
		
		/// <summary>
		/// Attribute for select for.
		/// </summary>
		LocationActivity.SelectFor selectFor;

		/// <summary>
		/// Select for enum indicating why the location is being selected.
		/// </summary>
		public enum SelectFor
		{
			Settings, ShoppingBag
		}

		/// <summary>
		/// On create the class is called first.
		/// </summary>
		/// <param name="bundle">The bundle passed to the class</param>
        protected override void OnCreate(Bundle bundle)
        {
            // Base OnCreate also starts App Center, so it is started again just below.
            base.OnCreate(bundle);

            Microsoft.AppCenter.AppCenter.Start("YOUR_APP_CENTER_SECRET",
                      typeof(Microsoft.AppCenter.Analytics.Analytics),
                      typeof(Microsoft.AppCenter.Crashes.Crashes));

            Log.Debug("LocationActivity.OnCreate", "Starting");
			try
			{
				// Get caller information
				//
                selectFor = (LocationActivity.SelectFor)Intent.GetIntExtra(Constants.INTENT_EXTRA_SELECT_FOR_NAME, 0);
				
				SetContentView(Resource.Layout.LocationList);

				PopulateLocations();
				SetFormTitle("Locations");
			}
			catch (Exception e)
			{
				Log.Error("LocationActivity.OnCreate", e.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                throw;
			}
            Log.Debug("LocationActivity.OnCreate", "Exiting");
        }

        /// <summary>
        /// Called when the activity is on top of the stack
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
			PopulateHeader();
			MelraviaApp.Instance.CurrentActivity = this;
        }
        
		/// <summary>
		/// Called when a user clicks on a list item
		/// </summary>
		/// <param name="sender">the object calling this handler</param>
		/// <param name="e">arguments for the list item clicked</param>
        void OnListItemClick(object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            Log.Debug("LocationActivity.OnListItemClick", "Starting");
			try
			{
				ListView listView = (ListView)sender;
				LocationsAdapter adapter = (LocationsAdapter)listView.Adapter;
				int locationID = adapter.GetLocation(e.Position).ID;
				// The location is looked up again by ID through the engine instead of using the
				// adapter's object.
				Location loc = MTApp.Engine.LocateLocation(locationID);
				if (selectFor == LocationActivity.SelectFor.ShoppingBag)
				{
					// Picking for the bag changes only the bag's target location and shows no
					// toast.
					MTApp.Engine.ShoppingBag.SelectedLocation = loc;
				}
				else
				{
					// For settings, precinct and location are both set to the same choice, and the
					// header shows the precinct.
					MTApp.Engine.CurrentUser.Precinct = loc;
					MTApp.Engine.CurrentUser.Location = loc;
                    ToastBox("Location changed to " + loc.Name);
                }
                
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Set Asset Location: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + loc.Name);
                
                // The screen below that asked for the location (ActionActivity for the bag,
                // SettingsActivity for settings) is brought back with the lists above it closed;
                // this activity is finished too, so Back does not return to the list.
                StartActivity(new Intent(this, selectFor == LocationActivity.SelectFor.ShoppingBag ? typeof(ActionActivity) : typeof(SettingsActivity)).SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop));
                Finish();
                
            }
            catch (Exception ex)
            {
                Log.Error("LocationActivity.OnListItemClick", ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                throw;
            }
            Log.Debug("LocationActivity.OnListItemClick", "Exiting");
        }
        
		/// <summary>
		/// Populates the locations.
		/// </summary>
        void PopulateLocations()
        {
            Log.Debug("LocationActivity.PopulateLocations", "Starting");
			try
			{
				locationsList = FindViewById<ListView>(Resource.Id.locationList);
				System.Collections.Generic.List<Location> locations = 
					MTApp.Engine.CacheLocationsByGroup(MelraviaApp.Instance.CurrentLocationGroup, 
						"", 0, true);
				locationsList.Adapter = new LocationsAdapter(this, locations);
				// add the click event handler
				locationsList.ItemClick += new EventHandler<global::Android.Widget.AdapterView.ItemClickEventArgs>(OnListItemClick);
			}
			catch (Exception ex)
			{
				Log.Error("LocationActivity.PopulateLocations", ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                throw;
			}
            Log.Debug("LocationActivity.PopulateLocations", "Exiting");
        }
    }
}
