/*
 * Drives a software update screen. On creation it lays out the progress, status and install
 * controls, then SetupViews asks DownloadTask whether an update is ready to install, already
 * downloading, or neither, and shows the matching panel; in the last case it starts a download.
 * DownloadTask reports back through the registered callbacks, which update the progress bar, file
 * name and status text on the UI thread and log analytics events. When the last file reaches 100%
 * and DownloadTask reports ready, SetupViews runs again to switch to the install panel. Install
 * passes an install-status callback to DownloadTask and hides both buttons, and Cancel behaves
 * like the back button.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MelraVia.MT.Android.Tasks;
using ZXing;
using ZXing.Mobile;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MelraVia.MT.Android
{
	[Activity (Label = "Software Update", Theme="@android:style/Theme.NoTitleBar", Icon="@drawable/Icon", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SoftwareUpdateActivity : MelraViaBaseActivity
	{
        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));

            Log.Debug ("SoftwareUpdateActivity.OnCreate", "Starting");

			// Any failure while building the layout is logged and reported to Crashes instead of
			// ending the activity, which can leave the screen partly set up.
			try
			{
				SetContentView (Resource.Layout.SoftwareUpdateScreen);

				Button install = FindViewById<Button>(Resource.Id.InstallButton);
				install.Click += new EventHandler(InstallButton_ClickHandler);

                Button cancel = FindViewById<Button>(Resource.Id.CancelButton);
				cancel.Click += new EventHandler(CancelButton_ClickHandler);

				ProgressBar downloadProgress = FindViewById<ProgressBar>(Resource.Id.DownloadProgress);
				downloadProgress.Progress = 0;
				// The progress bar stays hidden until a download callback with a nonzero Count
				// arrives.
				downloadProgress.Visibility = ViewStates.Gone;

				TextView downloadStatus = FindViewById<TextView> (Resource.Id.DownloadStatus);
				downloadStatus.Text = Constants.CheckingForUpdates;
				downloadStatus.Visibility = ViewStates.Visible;

				TextView downloading = FindViewById<TextView> (Resource.Id.Downloading);
				downloading.Text = string.Empty;
				downloading.Visibility = ViewStates.Gone;
				// Called last so the choice between the download and install panels is made with
				// the views already initialised.
				SetupViews();
			}
			catch (Exception ex)
			{
				Log.Error ("SoftwareUpdateActivity.OnCreate", ex.ToString());
                Crashes.TrackError(ex);
            }

			Log.Debug ("SoftwareUpdateActivity.OnCreate", "Exiting");
		}

		protected override void OnResume()
		{
			base.OnResume ();

			PopulateHeader();

            // Set on each resume so the app-wide instance points at the visible activity.
            MelraviaApp.Instance.CurrentActivity = this;
        }

        protected override void OnPause()
        {
            base.OnPause();

            MTApp.Engine.ResumeTask();
        }

        protected void OnDownloadingEvent (string Filename, int Index, int Count, int percentDone)
		{
			// Views are only touched inside RunOnUiThread, since Android views must be changed
			// from the UI thread.
			this.RunOnUiThread (() =>
				{
					ProgressBar downloadProgress = FindViewById<ProgressBar>(Resource.Id.DownloadProgress);
					TextView downloadStatus = FindViewById<TextView> (Resource.Id.DownloadStatus);
					TextView downloading = FindViewById<TextView> (Resource.Id.Downloading);
					// With Count zero, the screen is reset to its checking-for-updates text with
					// progress at zero.
					if (Count == 0)
					{
						downloadStatus.Text = Constants.CheckingForUpdates;
						downloading.Text = string.Empty;
						downloadProgress.Progress = 0;
					}
					else
					{
						downloadStatus.Text = string.Format("Downloading {0} of {1}", Index, Count);
						downloading.Text = Path.GetFileName(Filename);

                        Analytics.TrackEvent("Download Label: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + downloadStatus.Text + " [" + percentDone + "% complete]");
                        Analytics.TrackEvent("Download Details: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + downloading.Text);

                        downloadProgress.Visibility = ViewStates.Visible;
						downloadProgress.Progress = percentDone;

						// For example, Index 3, Count 3, percentDone 100 with ReadyToInstall true
						// switches to the install panel; the same figures with ReadyToInstall
						// false leave the download panel showing.
						if (Index == Count && percentDone == 100 && MelraVia.MT.Android.Tasks.DownloadTask.ReadyToInstall())
						{
							SetupViews();

                            Analytics.TrackEvent("Download Completed: (" + MelraviaApp.AndroidOSBuildSerial());
                        }
                    }
				});
		}

		protected void OnDownloadStatusEvent (int DownloadedCount)
		{
			this.RunOnUiThread (() =>
				{
					// A positive count re-evaluates the panels; zero or a negative count hides the
					// progress bar and reports that there are no updates.
					if (DownloadedCount > 0)
						SetupViews();
					else
					{
						FindViewById<ProgressBar>(Resource.Id.DownloadProgress).Visibility = ViewStates.Gone;
						TextView downloadStatus = FindViewById<TextView> (Resource.Id.DownloadStatus);
						downloadStatus.Text = @"There are no updates.";

                        Analytics.TrackEvent("Download Details: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + downloadStatus.Text);
                    }
				});
		}

		protected void OnInstallStatusEvent (int StatusCode, string DisplayMessage)
		{
			this.RunOnUiThread (() =>
				{
					TextView message = FindViewById<TextView> (Resource.Id.InstallMessage);
					message.Text = DisplayMessage;

                    Analytics.TrackEvent("Install Status: (" + MelraviaApp.AndroidOSBuildSerial() + ") " + message.Text);
                });
		}

		private void InstallButton_ClickHandler(object sender, EventArgs e)
		{
			// The install is started before the buttons are hidden, and its results arrive through
			// OnInstallStatusEvent into InstallMessage.
			MelraVia.MT.Android.Tasks.DownloadTask.StartInstallTask(new MelraVia.MT.Android.Tasks.DownloadTask.InstallStatusEvent(OnInstallStatusEvent) );
			Button install = FindViewById<Button>(Resource.Id.InstallButton);
			Button cancel = FindViewById<Button>(Resource.Id.CancelButton);

			install.Visibility = ViewStates.Gone;
			cancel.Visibility = ViewStates.Gone;

			TextView message = FindViewById<TextView> (Resource.Id.InstallMessage);
			message.Text = Constants.WatchAndWait;
		}

		private void CancelButton_ClickHandler(object sender, EventArgs e)
		{
			BackButton_ClickHandler ( sender, e );
		}

		private void SetupViews()
		{
			Log.Debug ("SoftwareUpdateActivity.SetupViews", "Starting");

			LinearLayout download = FindViewById<LinearLayout>(Resource.Id.DownloadLayout);
			LinearLayout install = FindViewById<LinearLayout> (Resource.Id.InstallLayout);

			download.Visibility = ViewStates.Gone;
			install.Visibility = ViewStates.Gone;

			// ReadyToInstall is checked first, so this method never restarts a finished download;
			// a running download only gets its panel shown, and a new download starts only when
			// neither condition holds.
			if (DownloadTask.ReadyToInstall())
			{
				install.Visibility = ViewStates.Visible;
			}
			else
				if (DownloadTask.Downloading())
				{
					download.Visibility = ViewStates.Visible;
				}
				else
				{
					download.Visibility = ViewStates.Visible;
					MelraVia.MT.Android.Tasks.DownloadTask.StartDownloadTask (new MelraVia.MT.Android.Tasks.DownloadTask.DownloadingEvent (OnDownloadingEvent),
						new MelraVia.MT.Android.Tasks.DownloadTask.DownloadStatusEvent (OnDownloadStatusEvent));
				}

			Log.Debug ("SoftwareUpdateActivity.SetupViews", "Exiting");
		}
	}
}
