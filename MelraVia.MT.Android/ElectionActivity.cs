using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Util;

using MelraVia.MT.Entity;
using MelraVia.MT;

namespace MelraVia.MT.Android
{
	/// <summary>
	/// Election activity - lets the user select the current election.
	/// </summary>
	[Activity(Label = "ElectionActivity"
	, Theme = "@android:style/Theme.NoTitleBar"
	, Icon = "@drawable/Icon"
	, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class ElectionActivity : MelraViaBaseActivity
	{
		/// <summary>
		/// Attribute for the elections list
		/// </summary>
		ListView electionsList;
		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);
            Log.Debug("ElectionActivity.OnCreate", "Starting");

            // This repeats the start call already made in base.OnCreate.
            Microsoft.AppCenter.AppCenter.Start("YOUR_APP_CENTER_SECRET",
                      typeof(Microsoft.AppCenter.Analytics.Analytics),
                      typeof(Microsoft.AppCenter.Crashes.Crashes));

            // Set our view from the election list layout resource
            try
			{
				SetContentView(Resource.Layout.ElectionList);

                SetFormTitle("Select Election");    
				// PopulateElections runs once here, so its ItemClick handler is attached only
				// once, unlike the header buttons.
				PopulateElections();
			}
			catch (Exception e)
			{
				Log.Error("ElectionActivity.OnCreate", e.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                throw;
			}
            Log.Debug("ElectionActivity.OnCreate", "Exiting");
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
            Log.Debug("ElectionActivity.OnListItemClick", "Starting");
			try
			{
				ListView listView = (ListView)sender;
				ElectionsAdapter adapter = (ElectionsAdapter)listView.Adapter;

				// The position indexes the adapter, which is built from the engine's election
				// list.
				MTApp.Engine.CurrentElection = adapter.GetElection(e.Position);

                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Change Scanner Election.. (" + MelraviaApp.AndroidOSBuildSerial() + ") " + MTApp.Engine.CurrentElection.Name);

                ToastBox("Election set to " + MTApp.Engine.CurrentElection.Name);
				// Finishing with Canceled returns to the caller even though an election was set.
				GoBack();
			}
			catch (Exception exc)
			{
				Log.Error("ElectionActivity.OnListItemClick", exc.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                throw;
			}
            Log.Debug("ElectionActivity.OnListItemClick", "Exiting");
        }
        
        /// <summary>
        /// Populates the elections.
        /// </summary>
        void PopulateElections()
        {
            Log.Debug("ElectionActivity.PopulateElections", "Starting");
			try
			{
				electionsList = FindViewById<ListView>(Resource.Id.electionList);
				electionsList.Adapter = new ElectionsAdapter(this, MTApp.Engine.Elections);
				electionsList.ItemClick += OnListItemClick;
			}
			catch (Exception ex)
			{
				Log.Error("ElectionActivity.PopulateElections", ex.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                throw;
			}
            Log.Debug("ElectionActivity.PopulateElections", "Exiting");
        }
	}
}
