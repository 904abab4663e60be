/*
 * Lists the engine's location groups and, when one is tapped, stores it as the app's current
 * location group and opens LocationActivity. The select-for value read from the launching intent
 * is passed on to LocationActivity unchanged, so this screen only relays it. OnCreate reads the
 * intent, sets the layout, sets the title and fills the list, in that order, because the title and
 * list code look up views in the layout. OnResume refreshes the header and records this activity
 * as the app's current one.
 */
namespace MelraVia.MT.Android
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Runtime;
    using global::Android.Views;
    using global::Android.Widget;
    using global::Android.Util;
    using global::Android.Content.PM;

    [Activity(Label = "LocationGroupActivity"
    , Theme = "@android:style/Theme.NoTitleBar"
    , Icon = "@drawable/Icon"
    , ScreenOrientation = ScreenOrientation.Portrait //forces portrait
    )]
    public class LocationGroupActivity : MelraViaBaseActivity
    {
        ListView locationGroupsList;
        /// <summary>
        /// Read once in OnCreate and forwarded as an int in OnListItemClick.
        /// </summary>
        LocationActivity.SelectFor selectFor;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Microsoft.AppCenter.AppCenter.Start("<app-center-secret>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            Log.Debug("LocationGroupActivity.OnCreate", "Starting");
            try
            {
                // GetIntExtra returns 0 when the extra is absent, so a missing value becomes the
                // enum member with value 0.
                selectFor = (LocationActivity.SelectFor)this.Intent.GetIntExtra(Constants.INTENT_EXTRA_SELECT_FOR_NAME, 0);

                // Must come before SetFormTitle and PopulateLocationGroups, which find views in
                // this layout.
                SetContentView(Resource.Layout.LocationGroup);
                SetFormTitle();
                PopulateLocationGroups();
            }
            catch (System.Exception exception)
            {
                Log.Error("LocationGroupActivity.OnCreate", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                // Rethrown after logging and reporting, so a failure still aborts creation.
                throw;
            }
            Log.Debug("LocationGroupActivity.OnCreate", "Exiting");
        }

        protected override void OnResume()
        {
            base.OnResume();
            PopulateHeader();
            // Set on every resume so app-wide code refers to the screen currently in front.
            MelraviaApp.Instance.CurrentActivity = this;
        }

        void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Log.Debug("LocationGroupActivity.OnListItemClick", "Starting");
            try
            {

                // e.Position indexes the same LocationGroups collection the adapter was built
                // from, so this relies on list positions matching that collection.
                MelraviaApp.Instance.CurrentLocationGroup = MTApp.Engine.LocationGroups[e.Position];
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Change Scanner Location Group To.. (" + MelraviaApp.AndroidOSBuildSerial() + ") " + MelraviaApp.Instance.CurrentLocationGroup);
                var intent = new Intent(this, typeof(LocationActivity));
                intent.PutExtra(Constants.INTENT_EXTRA_SELECT_FOR_NAME, (int)selectFor);
                this.StartActivity(intent);
            }
            catch (System.Exception exception)
            {
                Log.Error("LocationGroupActivity.OnListItemClick", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LocationGroupActivity.OnListItemClick", "Exiting");
        }

        private void PopulateLocationGroups()
        {
            Log.Debug("LocationGroupActivity.PopulateLocationGroups", "Starting");
            try
            {
                locationGroupsList = FindViewById<ListView>(Resource.Id.lstLocationGroups);
                // Called only from OnCreate, so the click handler below is attached once per
                // activity instance.
                locationGroupsList.Adapter = new LocationGroupsAdapter(this, MTApp.Engine.LocationGroups);
                locationGroupsList.ItemClick += OnListItemClick;
            }
            catch (System.Exception exception)
            {
                Log.Error("LocationGroupActivity.PopulateLocationGroups", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
                throw;
            }
            Log.Debug("LocationGroupActivity.PopulateLocationGroups", "Exiting");
        }

        private void SetFormTitle()
        {
            try
            {
                // Falls back to the default location group title when the intent has no action
                // name. Errors here are logged and reported but not rethrown, so a title failure
                // does not stop the screen from opening.
                SetFormTitle(this.Intent.GetStringExtra(Constants.INTENT_EXTRA_ACTION_NAME) ?? Constants.DEFAULT_LOCATION_GROUP_TITLE);
            }
            catch (System.Exception exception)
            {
                Log.Error("LocationGroupActivity.SetFormTitle", exception.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }
    }
}
