/*
 * Android Application subclass that holds process-wide state and starts the material-tracking
 * engine. OnCreate publishes the running instance through Instance, and the other static helpers
 * reach the current activity, engine and comm controller through it. InitApplication fills the
 * comm controller's configuration, opens a DAL from the default connection string, builds a
 * RestClient from the stored server URI, wires the engine events, then runs Load and StartTask
 * before the comm steps. Engine handlers that show dialogs post them to CurrentActivity's UI
 * thread. RestartApp schedules LoginActivity with an alarm and then kills the process.
 */
using System;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

using MelraVia.MT.Android.Wrappers;
using MelraVia.MT.Communication;
using MelraVia.MT.Entity;
using MelraVia.MT.Interfaces;
using MelraVia.MT.Mobile.Data;
using MelraVia.MT.Mobile.Web;
using MelraVia.MT.Shared;
using Log = Android.Util.Log;

namespace MelraVia.MT.Android
{
	/// <summary>
	/// Sets android:debuggable to false in the generated manifest's application element.
	/// </summary>
	[global::Android.App.ApplicationAttribute(Debuggable=false)]
	internal class MelraviaApp: Application
	{
		/// <summary>
		/// Cache for AndroidOSBuildSerial. An empty value means the ID has not been worked out yet.
		/// </summary>
		static string UniqueAndroidID = string.Empty;

		/// <summary>
		/// Shared by every Engine_MessageEvent call, so only one of them checks the sender and
		/// posts its message box at a time.
		/// </summary>
		static object MessageEventLock = new object();

		public static bool MessageHasDisplayed = false;

		/// <summary>
		/// Set in OnCreate and cleared in OnTerminate. Outside that window Instance returns null,
		/// and the static helpers that use it will fail.
		/// </summary>
		static MelraviaApp _instance = null;

		static ProcessCommunicator _melraviaPackagePuller;

		public override void OnCreate()
		{
			base.OnCreate();

			_instance = this;
		}

		public override void OnTerminate()
		{
			_instance = null;

			base.OnTerminate();
		}

		/// <summary>
		/// Xamarin.Android calls this (IntPtr, JniHandleOwnership) constructor when it creates the
		/// managed peer for the Java application object.
		/// </summary>
		public MelraviaApp(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public static MelraviaApp Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// The ProcessCommunicator is created on the first get. If the setter stores null, the next
		/// get builds a new one.
		/// </summary>
		public static ProcessCommunicator MelraViaPackagePuller
		{
			get
			{
				if ( _melraviaPackagePuller == null )
					_melraviaPackagePuller = new ProcessCommunicator();
				return _melraviaPackagePuller;
			}
			set
			{
				_melraviaPackagePuller = value;
			}
		}

		#region TemporaryAddress
		static string _temporaryServerAddress = string.Empty;
		public static string TemporaryServerAddress
		{
			get
			{
				return _temporaryServerAddress;
			}
			set
			{
				_temporaryServerAddress = value;
			}
		}
		#endregion

		#region Accessing App information using PackageInfo APIs
		public static int VersionCode
		{
			get
			{
				// Queries PackageManager on every read, with no flags.
				return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionCode;
			}
		}

		public static string VersionName
		{
			get
			{
				return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
			}
		}
		#endregion

		/// <summary>
		/// 1 = Voter Search
		/// 2 = Address Search
		/// 98 = About
		/// 99 = Exit
		/// </summary>
		/// <param name="MenuID"></param>
		/// <returns></returns>
		public static string MenuText(int MenuID)
		{
			// Any ID that matches none of the four constants falls through to "?".
			if (MenuID == Constants.MNU_VOTER_SEARCH)
			{
				return "Voter Search";
			}
			else if (MenuID == Constants.MNU_ADDRESS_SEARCH)
			{
				return "Address Search";
			}
			else if (MenuID == Constants.MNU_ABOUT)
			{
				return "About";
			}
			else if (MenuID == Constants.MNU_EXIT)
			{
				return "Exit";
			}

			return "?";
		}

		public static void HandleOptionsMenuChoice(Context context, IMenuItem item)
		{
			string Message = string.Empty;

			// Shows About as a long, centred toast. Every other item ID, not only Exit, goes to
			// ConfirmExit, and only when an activity is registered.
			if ( item.ItemId == Constants.MNU_ABOUT )
			{
				Message = "MelraVia Materials Tracker - Version: " + MelraviaApp.VersionName;
				Toast t = Toast.MakeText(context, Message, ToastLength.Long);
				t.SetGravity(GravityFlags.Center, 0, 0);
				t.Show();
			}
			else
			{
				if (MelraviaApp.Instance.CurrentActivity != null)
					MelraviaApp.Instance.CurrentActivity.ConfirmExit();
			}
		}

		public static string AndroidOSBuildSerial()
		{
			// Worked out once per process and then served from the cache. Build.Serial is tried
			// first. ANDROID_ID is used when the serial is empty or reads "unknown" in any case,
			// and "NO_ID" is used when both are empty.
			if (string.IsNullOrEmpty(UniqueAndroidID))
			{
				// Only works for Android versions prior to Oreo (API 26)
				UniqueAndroidID = Build.Serial;

				if (string.IsNullOrEmpty(UniqueAndroidID) || UniqueAndroidID.ToUpper() == "UNKNOWN")
				{
					// Backup, may change on Factory Reset (but better than nothing)
					UniqueAndroidID = Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
				}

				if ( string.IsNullOrEmpty(UniqueAndroidID) )
				{
					UniqueAndroidID = "NO_ID";
				}

				// The result is always upper case; for example an ID of "a1b2" is returned as
				// "A1B2".
				UniqueAndroidID = UniqueAndroidID.ToUpper();
			}

			return UniqueAndroidID;
		}


		/// <summary>
		/// Target for the UI work done by the engine handlers and HandleOptionsMenuChoice. Null
		/// means no activity is registered.
		/// </summary>
		MelraViaBaseActivity currentActivity;
		public MelraViaBaseActivity CurrentActivity
		{
			get
			{
				return currentActivity;
			}
			set
			{
				currentActivity = value;
			}
		}

		Item currentAsset;
		public Item CurrentAsset
		{
			get
			{
				return currentAsset;
			}
			set
			{
				currentAsset = value;
			}
		}

		LocationGroup currentLocationGroup;
		public LocationGroup CurrentLocationGroup
		{
			get
			{
				return currentLocationGroup;
			}
			set
			{
				currentLocationGroup = value;
			}
		}

		/// <summary>
		/// Guards InitApplication. It becomes true only after Load and StartTask succeed, and
		/// RestartApp sets it back to false.
		/// </summary>
		bool engineInitialized = false;
		public bool AllDone = false;

		public void InitApplication()
		{
			Log.Debug("MelraviaApp.InitApplication", "Starting");
			if ( ! engineInitialized )
			{
				CommController MyComm;

				try
				{
					// ToString(4) gives all four version parts, such as 1.2.0.0. The exception is
					// rethrown, so initialization stops with the flag still false.
					MTApp.Engine.MTVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
				}
				catch (Exception exp)
				{
					Log.Debug("MelraviaApp.InitApplication", exp.ToString());
					throw;
				}

				// Now we setup all the various details in the Engine...
				MyComm = MTApp.Engine.Comm;

				// The build serial keeps every device unique; Settings.Secure is only the fallback.
				MyComm.CFG.DeviceESN = AndroidOSBuildSerial();
				MyComm.CFG.DeviceDALConnectString = string.Empty;

				MyComm.CFG.RestClientAssemblyName = "MelraVia.MT.Mobile.Data.dll";
				MyComm.CFG.RestClientModuleName = "MelraVia.MT.Mobile.Data.dll";
				MyComm.CFG.RestClientClassTypName = "MelraVia.MT.Mobile.Data.RestClient";

				MyComm.CFG.DeviceDALAssemblyName = "MelraVia.MT.Mobile.Data.dll";
				MyComm.CFG.DeviceDALModuleName = "MelraVia.MT.Mobile.Data.dll";
				MyComm.CFG.DeviceDALClassTypName = "MelraVia.MT.Mobile.Data.DAL";

				try
				{
					// A failure to get the connection string is logged and rethrown, so nothing
					// past this point runs.
					MyComm.CFG.DeviceDALConnectString = DataContext.GetDefaultConnectionString();
				}
				catch (MTAndroidException exp)
				{
					Log.Error("MelraviaApp.InitApplication", exp.ToString());
					throw;
				}

				// The engine's errors go to this file, beside the database; the gateway may ask for it.
				MyComm.CFG.LocalLogfile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "data", "MelraViaMT.log");
				if (!System.IO.File.Exists(MyComm.CFG.LocalLogfile))
				{
					// Create returns an open stream. Disposing it at once releases the handle so
					// later appends can open the file.
					System.IO.File.Create(MyComm.CFG.LocalLogfile).Dispose();
				}

				// now instantiate a temporary dal to get the configuration information from
				try
				{
					// Filled in by GetDeviceStatus through its ref parameter.
					int ReturnCode = 0;
					MelraVia.MT.Mobile.Data.DAL MyDAL = new MelraVia.MT.Mobile.Data.DAL();

					MyDAL.SetConnectionString(MyComm.CFG.DeviceDALConnectString);

					try
					{
						// NOTE: the GetDeviceConfiguration() method doesn't return a value, but sets the attribute on the DAL object
						MyDAL.GetDeviceConfiguration(new DeviceConfiguration());
					}
					catch (Exception)
					{
						// Here we stay silent because it's ok if this fails.
					}

					// Read even when GetDeviceConfiguration failed above. DeviceID and ServerURI
					// then come from whatever DeviceConfig the DAL holds.
					MyComm.CFG.DeviceID = MyDAL.DeviceConfig.DeviceID;

					MyComm.SetDeviceDAL(MyDAL);

					// The same URI is stored in the configuration and also given directly to the
					// new RestClient.
					MyComm.CFG.RestClientBaseAddress = MyDAL.DeviceConfig.ServerURI;
					RestClient MyRestClient = new RestClient();
					MyRestClient.SetBaseAddress(MyDAL.DeviceConfig.ServerURI);

					MyComm.SetRestClient(MyRestClient);

                    // Initialize the engine AFTER everything else is done
                    MTApp.Engine.StatusEvent += new MaterialTrackerEngine.OnStatusHandler(Engine_StatusEvent);
                    MTApp.Engine.InactivityEvent += new MaterialTrackerEngine.OnInactivityHandler(Engine_InactivityEvent);
                    MTApp.Engine.ErrorEvent += new MaterialTrackerEngine.OnEngineErrorHandler(Engine_ErrorEvent);
                    MTApp.Engine.LockoutEvent += new MaterialTrackerEngine.OnLockoutHandler(Engine_LockoutEvent);
                    MTApp.Engine.RebootEvent += new MaterialTrackerEngine.OnRebootHandler(Engine_RebootEvent);
					MTApp.Engine.MessageEvent += new MaterialTrackerEngine.OnMessageHandler(Engine_MessageEvent);
					MTApp.Engine.ProgressEvent += new MaterialTrackerEngine.OnProgressHandler(Engine_ProgressEvent);

					// Load and StartTask come after the subscriptions, so any events they raise
					// reach the handlers above. StartTask is given true.
					MTApp.Engine.Load();
					MTApp.Engine.StartTask(true);

					// at this point the engine is initialized properly; after an error before it the
					// next call tries again (the comm steps below may fail while offline)
					engineInitialized = true;

                    // once all this is setup, then we are ready to fire up the comm controller
                    try
                    {
                        // Send any cached messages (Cached Message Queue)
                        MyComm.InitiateCommController(CommController.InitiateSections.SendCachedMessages);
                    }
					catch (Exception exp)
					{
						// Each comm section fails on its own. Errors are only logged so that the
						// device-status section, the download listener and the update check still
						// run.
						Log.Error("MelraviaApp.InitApplication", exp.ToString());
					}

					try
					{
						MyComm.InitiateCommController(CommController.InitiateSections.DeviceStatus);
					}
					catch (Exception exp)
					{
						Log.Error("MelraviaApp.InitApplication", exp.ToString());
					}

					// Blocks the calling thread for about five seconds.
					StartDownloadListener();

					DeviceStatusTransaction devstat = new DeviceStatusTransaction();
					object o = new object();
					try
					{
						// Only the Download and DownloadData flags of the returned status are
						// used, and only for logging.
						MyComm.GetDeviceStatus(ref devstat, o, ref ReturnCode);

						Console.WriteLine("The download flag is = " + devstat.Download.ToString());
						Console.WriteLine("The download data flag is = " + devstat.DownloadData.ToString());
						if (devstat.Download)
						{
							Log.Debug("MelraviaApp.InitApplication", "The download flag on the comm is set to true. We should see a download package shortly.");
						}
					}
					catch (Exception exp)
					{
						Log.Debug("MelraviaApp.InitApplication", exp.ToString());
					}

					o = null;

                    // Check for updates
                    MyComm.CheckForUpdates();

					MyRestClient = null;
				}
				catch (Exception exp)
				{
					// Errors from the DAL, RestClient or engine setup are logged, not rethrown. If
					// they happen before the flag is set, the next call runs the whole sequence
					// again.
					Log.Error("MelraviaApp.InitApplication", exp.ToString());
				}
			}
		}

		#region CheckForDownloads
		public void CheckForDownloads()
		{
			Log.Debug("MelraviaApp.CheckForDownloads", "Starting");
			try
			{
				// First we need to pause the Engine so that tasks aren't being worked on...
				MTApp.Engine.PauseTask();

				string s = MelraViaPackagePuller.CheckServer();
				if (!string.IsNullOrEmpty(s))
				{
					Log.Info("MelraviaApp.CheckForDownloads", "The call to CheckServer() returned a result: " + s);

					// Then we start the download...
					Intent i = new Intent(CurrentActivity, typeof(SoftwareUpdateActivity));
					// StartActivity is called on the Application context rather than on an
					// activity, and Android requires NewTask in that case.
					i.AddFlags(ActivityFlags.NewTask);
					StartActivity(i);
				}
				else
				{
					Log.Info("MelraviaApp.CheckForDownloads", "The call to CheckServer() did NOT return a result.");
					MTApp.Engine.ResumeTask();
				}
			}
			catch (Exception exp)
			{
				Log.Error("MelraviaApp.CheckForDownloads", exp.ToString());
			}
		}
		#endregion
		#region StartDownloadListener
		void StartDownloadListener()
		{
			Log.Debug("MelraviaApp.StartDownloadListener", "Starting");
			try
			{
				// Starts the server only once per ProcessCommunicator instance, but the
				// five-second sleep happens on every call.
				if ( ! MelraViaPackagePuller.ServerStarted )
				{
					MelraViaPackagePuller.StartServer();
				}
				Thread.Sleep(5000);
			}
			catch (Exception exp)
			{
				Log.Error("MelraviaApp.StartDownloadListener", exp.ToString());
			}
			Log.Debug("MelraviaApp.StartDownloadListener", "Exiting");
		}
		#endregion

		void StartTcpTest()
		{
			TcpTest test = new TcpTest();
			test.Test();
		}

		void SendTcpMessage()
		{
			TcpTest test = new TcpTest();
			test.SendToServer("Hello from Connecticut");
		}

		// The Restart function
		public static void RestartApp()
		{
			Log.Debug("MelraviaApp.RestartApp", "Starting");

			// Clearing the flag lets InitApplication run in full again after the restart.
			Instance.engineInitialized = false;

			Context ctx = global::Android.App.Application.Context;

			// CancelCurrent replaces any earlier restart intent for LoginActivity, so only the
			// latest alarm fires.
			PendingIntent restartIntent = PendingIntent.GetActivity(ctx, 0, new Intent(ctx, typeof(LoginActivity)), PendingIntentFlags.CancelCurrent);
			// "alarm" is the Context.AlarmService name for AlarmManager.
			global::Android.App.AlarmManager mgr = (global::Android.App.AlarmManager)ctx.GetSystemService("alarm");
			// Rtc uses wall-clock time and does not wake the device, so a sleeping device runs the
			// restart when it next wakes.
			mgr.Set(AlarmType.Rtc, (Java.Lang.JavaSystem.CurrentTimeMillis() + 5000), restartIntent); // Restart after 5 seconds

			Log.Debug("MelraviaApp.RestartApp", "Exiting");
			// The process ends, as Exit does, so the alarm starts the app afresh at LoginActivity.
			global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
		}

		#region Engine Events
		void Engine_ProgressEvent(object sender, EventArgs e)
		{
			Log.Info("MelraviaApp.Engine_ProgressEvent", "The Engine has fired the ProgressEvent, but that function is not implemented yet.");
		}

		void Engine_MessageEvent(object sender, EventArgs e)
		{
			lock(MessageEventLock)
			{
                // Only string senders are shown. Any other sender is ignored, although the lock is
                // still taken.
                if (sender is string)
                {
					Log.Info("MelraviaApp.Engine_MessageEvent", "The Engine has sent a message to the client: "  + (string)sender);

                    // The message box is only posted to the UI thread, so the lock is held just
                    // while posting, not while the box is on screen.
                    CurrentActivity.RunOnUiThread(() =>
                                                {
                                                    CurrentActivity.MessageBox((string)sender, false);
                                                    return;
                                                });
                }
			}
		}

		void Engine_RebootEvent(object sender, EventArgs e)
		{
			Log.Info("MelraViaApp.Engine_RebootEvent", "Please restart the application.");
			// Ends the process, so this handler does not return to the engine.
			RestartApp();
		}

		void Engine_LockoutEvent(object sender, EventArgs e)
		{
			string Message = "The Engine has fired the LockoutEvent, but that function is not implemented yet.";

			// Shows the fixed text above on the current activity's UI thread and also logs it.
			CurrentActivity.RunOnUiThread(() => CurrentActivity.MessageBox(Message, false));
			Log.Info("MelraViaApp.Engine_LockoutEvent", Message);
		}

		void Engine_ErrorEvent(string ErrorMessage)
		{
			Log.Error("MelraviaApp.Engine_ErrorEvent", ErrorMessage);
			// Appends one line per error: the local time as yyyy-MM-dd HH:mm:ss, a space, the
			// message, then CRLF.
			System.IO.File.AppendAllText(MTApp.Engine.Comm.CFG.LocalLogfile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ErrorMessage + "\r\n");
		}

		void Engine_InactivityEvent(object sender, EventArgs e)
		{
			// Logs only when the engine passes a sender.
			if (sender != null)
			{
				Log.Info("MelraviaApp.Engine_InactivityEvent", "Event fired");
			}
		}

		void Engine_StatusEvent(object sender, EventArgs e)
		{
			// This is the heart beat of the system.
			if ( e != null )
			{
				Log.Info("MelraviaApp.Engine_StatusEvent", "Heartbeat");
			}
		}
		#endregion

	}
}
