/*
 * Fetches a content package from the delivery server and installs its files into the data folder
 * on external storage, one background job at a time. StartDownloadTask and StartInstallTask each
 * refuse to start while the static RunningDownloadTask is set; otherwise they create a fresh
 * instance and run Download or InstallNow on the thread pool, and both jobs clear that field in
 * finally. Download configures a ContentDeliveryServicePackageManager, loads or fetches the
 * DownloadPackage.info manifest, validates it, sets the static ready flag and reports the file
 * count. InstallNow loads the manifest again, compares its Version with the .installed marker,
 * copies the files, writes a new marker and may launch an APK install or restart the app. IsNewer
 * and DeployFiles read the instance field cds, so it must be set before they run.
 */
using Microsoft.AppCenter.Analytics;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Util;
using MelraVia.Client.DownloadManager;
using MelraVia.Client.Download;

namespace MelraVia.MT.Android.Tasks
{
    public class DownloadTask
    {
        #region Construction

        /// <summary>
        /// Every path is rooted in the data folder on external storage. With storage at /sdcard,
        /// the manifest is /sdcard/data/DownloadPackage.info and the installed marker is that name
        /// plus ".installed".
        /// </summary>
        public DownloadTask()
        {
            // Local paths

            localPath = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/data";
            localDataPath = localPath + "/";
            localPackageFilename = "DownloadPackage.info";
            localPackageFile = localDataPath + localPackageFilename;
            localPackageFileInstalled = localPackageFile + ".installed";
            localPackageFileCompressed = localPackageFile + ".cmp";

            // Remote path

            remotePackageFile = MelraviaApp.AndroidOSBuildSerial() + "." + localPackageFilename;
        }

        #endregion

        #region Download

        private const string calmezoDomain = "http://203.0.113.10";
        private const string NoUpdateMessage = "There are no updates";

        private string localPackageFile = string.Empty;
        private string localPackageFilename = string.Empty;
        private string localPackageFileInstalled = string.Empty;
        private string remotePackageFile = string.Empty;
        private string localPackageFileCompressed = string.Empty;
        private string localPath = string.Empty;
        private string localDataPath = string.Empty;

        /// <summary>
        /// Index and Count come from the manager's per-file start callback, and PCT comes from its
        /// copy-progress callback.
        /// </summary>
        public delegate void DownloadingEvent(string Filename, int Index, int Count, int PCT);
        public DownloadingEvent OnDownloadingEvent;

        /// <summary>
        /// Receives the number of files ready to install, or 0 when there is nothing to install.
        /// </summary>
        public delegate void DownloadStatusEvent(int DownloadedCount);
        public DownloadStatusEvent OnDownloadStatusEvent;

        /// <summary>
        /// InstallNow sends StatusCode 0 when the install completes, and 1 when fewer files were
        /// deployed than the manifest lists.
        /// </summary>
        public delegate void InstallStatusEvent(int StatusCode, string DisplayMessage);
        public InstallStatusEvent OnInstallStatusEvent;

        /// <summary>
        /// Manager for the current download or install. It is null between runs, and IsNewer and
        /// DeployFiles read it.
        /// </summary>
        private ContentDeliveryServicePackageManager cds;
        /// <summary>
        /// Passed to CleanUpPackage so that the APK is removed along with the package's other
        /// files.
        /// </summary>
        private const bool CLEAN_ALL = true;

        /// <summary>
        /// Non-null while a download or an install is running. Both start methods check it, so the
        /// two kinds of job also exclude each other.
        /// </summary>
        public static DownloadTask RunningDownloadTask;
        /// <summary>
        /// Static so ReadyToInstall can be called without an instance. It becomes true only after a
        /// download whose manifest passed Validate.
        /// </summary>
        static bool _readyToInstall;

        /// <summary>
        /// Set by callback_DownloadStart and combined with the per-file percentage in
        /// callback_DownloadProgress.
        /// </summary>
        private int CurrentFileIndexDownloading;
        private int CurrentFileCountDownloading;

        public void Download()
        {
            Log.Debug("DownloadTask.Download", "Starting");
            bool hasUpdates = false;

            try
            {
                // Cleared first, so a run that fails part-way reports the package as not ready.
                _readyToInstall = false;

                cds = new ContentDeliveryServicePackageManager();
                cds.OnFileDownloadEvent += callback_DownloadStart;
                cds.OnFileDownloadedEvent += callback_DownloadFinish;
                cds.OnCopyProgressEvent += callback_DownloadProgress;
                cds.OnPackageFileDownloadedEvent += callback_DownloadedPackageFile;
                cds.RCDSHost = GetServer();
                cds.DeviceID = MelraviaApp.AndroidOSBuildSerial(); ;
                cds.Compression = CompressionMethod.None;
                cds.HostIsLocalDrive = false;
                cds.DownloadPath = localDataPath;
                cds.KeepCompressedFiles = false;
                // Old APK files in the data folder are removed before loading, so only an APK
                // fetched by this run remains there. If the data folder does not exist,
                // Directory.GetFiles throws and the outer catch ends the run.
                CleanupAPKs();                

                // Load, Download and Process the main manifest file (DownloadPackage.info)

                hasUpdates = cds.LoadFromFile(localPackageFile);
                // A manifest already on the device counts as updates; a download is attempted only
                // when none loads.
                if (hasUpdates == false)
                {
                    // Access the Calmezo null package
                    try
                    {
                        Log.Debug("DownloadTask.Download", $"There is no DownloadPackage.info file on the device. Downloading it now.");
                        // During this download, callback_DownloadedPackageFile sets Cancel
                        // whenever IsNewer finds the package no newer than the installed marker.
                        cds.DownloadPackage(ContentDeliveryServicePackageManager.DownloadSpecialActions.DoNotMoveFiles);
                    }
                    catch (System.Exception ex) 
                    { 
                        // Download errors are only logged; the outcome is judged from
                        // DownloadedCount below.
                        Log.Error("DownloadTask.Download", ex.ToString()); 
                    }
                    // For example, 3 fetched files give true, while a cancelled or failed fetch
                    // with 0 files gives false.
                    hasUpdates = cds.DownloadedCount > 0;
                    Log.Debug("DownloadTask.Download", $"hasUpdates = {hasUpdates.ToString()}");
                    // The timestamp is written whether or not anything was fetched, but only when
                    // no manifest was on the device beforehand.
                    CreateTimestampFile();
                }

                if (hasUpdates)
                {
                    Log.Debug("DownloadTask.Download", $"DownloadPackage.info file downloaded.");
                    // A manifest that was already present and one that was just fetched must both
                    // pass Validate before the package counts as ready.
                    _readyToInstall = cds.Validate();
                }

                // Cleared after every check, with or without a package (or, below, an error), so the
                // engine handles the device's status again.
                ClearDownloadFlag();

                if (_readyToInstall)
                {
                    // This is raised while RunningDownloadTask is still set, so a listener that
                    // calls Downloading() synchronously still gets true.
                    RaiseDownloadStatusEvent(cds.Files.Count);
                }
                else
                {
                    // A package that is not ready is removed, APK included, and listeners receive
                    // 0.
                    CleanUpPackage(CLEAN_ALL);
                    RaiseDownloadStatusEvent(0);
                }
                
                // We cannot work with the database at this point.
                // What we need to do is have the next activity that runs reset Engine with
                // a new config - that will fire a trigger to move the database from the download
                // to the real location. 
            }
            catch (System.Exception ex)
            {
                Log.Error("DownloadTask.Download", ex.ToString());
                // No status event is raised on this path; only the server flag and
                // DownloadInProgress are cleared.
                ClearDownloadFlag();
            }
            finally
            {
                // If we don't do this, then we can never start another task
                cds = null; 
                // this is the one that we are checking on the activity to see if it is null, DB download is done, otherwise we show "installing"
                RunningDownloadTask = null; // downloading flag

            }
            Log.Debug("DownloadTask.Download", "Exiting");
        }
        /// <summary>
        /// The delegates are public fields combined with +=, and each Raise method does nothing
        /// when no handler is attached.
        /// </summary>
        protected void RaiseDownloadingEvent(string Filename, int Index, int Count, int PCT)
        {
            if (OnDownloadingEvent != null)
                OnDownloadingEvent(Filename, Index, Count, PCT);
        }
        protected void RaiseDownloadStatusEvent(int DownloadedCount)
        {
            if (OnDownloadStatusEvent != null)
                OnDownloadStatusEvent(DownloadedCount);
        }
        protected void RaiseInstallStatusEvent(int StatusCode, string DisplayMessage)
        {
            if (OnInstallStatusEvent != null)
                OnInstallStatusEvent(StatusCode, DisplayMessage);
        }
        /// <summary>
        /// Count is this file's position and CountOf is the total; both are kept for the progress
        /// callback.
        /// </summary>
        private void callback_DownloadStart(string Filename, int Count, int CountOf)
        {
            CurrentFileIndexDownloading = Count;
            CurrentFileCountDownloading = CountOf;
        }
        private void callback_DownloadFinish(string Filename, int Count, int CountOf)
        {
            // We don't use CDS status display
            Log.Debug("DownloadTask.callback_DownloadFinish", $"Downloaded file: {Filename}");
        }
        private void callback_DownloadProgress(string Filename, int Pct)
        {
            // For example, file 2 of 5 at 40 percent raises RaiseDownloadingEvent(name, 2, 5, 40).
            RaiseDownloadingEvent(Filename, CurrentFileIndexDownloading, CurrentFileCountDownloading, Pct);
        }
        /// <summary>
        /// IsNewer compares with the .installed marker and returns true when there is no marker, so
        /// a first download is never cancelled.
        /// </summary>
        private void callback_DownloadedPackageFile(ContentDeliveryServicePackageManager Package, ref bool Cancel)
        {
            // CDS will download this file only if *isn't* cancelled
            Cancel = !IsNewer();
        }
        public static string StartDownloadTask(DownloadingEvent callbackDownloading, DownloadStatusEvent callbackStatus)
        {
            // Start a new task if one isn't already running

            if (DownloadTask.RunningDownloadTask != null)
            {
                // A non-empty return means nothing was started; the empty string at the end means
                // a new download was queued.
                return "Downloading. When done, a message will be displayed on the status bar.";
            }

            // Set before the task starts; ClearDownloadFlag resets it when the download ends,
            // whether normally or through the catch.
            MTApp.Engine.DownloadInProgress = true;
            DownloadTask.RunningDownloadTask = new DownloadTask();
            DownloadTask.RunningDownloadTask.OnDownloadingEvent += callbackDownloading;
            DownloadTask.RunningDownloadTask.OnDownloadStatusEvent += callbackStatus;
            // The lambda reads the static field when it runs. The field is assigned before
            // Task.Run, so it refers to this new instance.
            Task.Run(() => { DownloadTask.RunningDownloadTask.Download(); });
            return string.Empty;
        }
        /// <summary>
        /// The order of choice is the engine's configured REST base address if set, else
        /// TemporaryServerAddress, else the built-in default domain. For example, an empty
        /// configured address with a temporary address set returns the temporary address.
        /// </summary>
        public static string GetServer()
        {
            Log.Debug("DownloadTask.GetServer", "Starting");
            string server = MelraviaApp.TemporaryServerAddress;

            // Extract RCGDS base address
            if (!String.IsNullOrEmpty(MTApp.Engine.Comm.CFG.RestClientBaseAddress))
                server = MTApp.Engine.Comm.CFG.RestClientBaseAddress;

            // If none then default to CalmezoDomain;
            if (String.IsNullOrEmpty(server))
                server = calmezoDomain;
            Log.Debug("DownloadTask.GetServer", $"Exiting. Return value is: {server}");

            return server;
        }
        private bool PackageFileExists()
        {
            return File.Exists(localPackageFile);
        }
        /// <summary>
        /// Uses its own local manager rather than the field, so it works while cds is null, for
        /// example when called from CleanupAtStartup.
        /// </summary>
        private void CleanUpPackage(bool CleanAll)
        {
            // Remove local files and directories

            var cds = new ContentDeliveryServicePackageManager();
            cds.DownloadPath = localDataPath;
            if (cds.LoadFromFile(localPackageFile))
            {
                // Clean all files
                if (!CleanAll)
                {
                    // With CleanAll false, the APK entry is dropped from the list before Cleanup,
                    // so the APK stays on disk for InstallNow to pass to the installer.
                    var apkFile = cds.Files.FirstOrDefault(p => p.Name.Equals(Constants.ApkFile, StringComparison.OrdinalIgnoreCase));
                    if (apkFile != null)
                        cds.Files.Remove(apkFile);
                }
                cds.Cleanup();
            }
            try
            {
                // The manifest is deleted even when it could not be loaded, and failures here are
                // ignored.
                if (File.Exists(localPackageFile))
                    File.Delete(localPackageFile);
            }
            catch (Exception) { }
            cds = null;
        }
        #endregion

        #region Install

        /// <summary>
        /// Returns without notice while a download or install is running, and the callback is then
        /// never called.
        /// </summary>
        public static void StartInstallTask(InstallStatusEvent callbackStatus)
        {
            if (DownloadTask.RunningDownloadTask != null)
            {
                return;
            }

            DownloadTask.RunningDownloadTask = new DownloadTask();
            DownloadTask.RunningDownloadTask.OnInstallStatusEvent += callbackStatus;
            Task.Run(() => { DownloadTask.RunningDownloadTask.InstallNow(); });
        }
        /// <summary>
        /// CopyCount counts files that reached their target or already were the target; InstallNow
        /// compares it with the manifest's file count.
        /// </summary>
        private void DeployFiles(ref int CopyCount, ref bool UpgradeApp, ref bool RestartApp)
        {
            Log.Debug("DownloadTask.DeployFiles", "Starting");
            foreach (PackageFile af in cds.Files)
            {
                string source = localDataPath + af.Name;
                string target = af.Target;
                target = localPath + target;
                // Backslashes become slashes and doubled slashes are collapsed. For example,
                // localPath "/sdcard/data" with Target "\db\x.db" gives "/sdcard/data/db/x.db".
                target = target.Replace(@"\", "/");
                target = target.Replace("//", "/");

                try
                {
                    // Copy only if source != target. This was added because the current engineering solution
                    // includes pushing files down from the Gateway to a Gateway local cache
                    // from the mobile solutions. Doing an actual "CopyFile" on the same file
                    // with forceOverwrite as true fails.
                    // Further: Although we skip the actual COPY, all the other features are
                    // still needed to work, targeting the files.
                    // Updated code to compare the files using case insensitive and 
                    // remember the slashes are different in Linux!

                    if (!IsUnderLocalPath(source) || !IsUnderLocalPath(target))
                    {
                        // Skipped files are not counted, so any one of them makes InstallNow
                        // report failure.
                        Log.Error("DownloadTask.DeployFiles", $"Skipping file outside of {localPath}: {af.Name}");
                        continue;
                    }

                    // A file whose source and target match, ignoring case, is not copied, but it
                    // is still counted and still checked below.
                    if (!source.Equals(target, StringComparison.OrdinalIgnoreCase))
                    {
                        if (File.Exists(target))
                        {
                            File.Delete(target);
                        }
                        File.Copy(source, target, true);
                    }
                    // Count copies
                    CopyCount++;
                    // Check for upgrade file
                    if (source.Contains(Constants.ApkFile))
                        UpgradeApp = true;
                }
                catch (Exception)
                { }
                finally
                {
                    // This sits in finally, which also runs on the continue above, so RestartApp
                    // is set for a database file even if it was skipped or its copy failed. Copy
                    // errors are swallowed and show up only as a lower CopyCount.
                    if (source.Contains(Constants.DatabaseName))
                    {
                        RestartApp = true;
                    }
                }
            }
            Log.Debug("DownloadTask.DeployFiles", "Exiting");
        }
        private bool IsUnderLocalPath(string path)
        {
            // The trailing slash stops a sibling folder from matching. With base "/sdcard/data/",
            // "/sdcard/database/x" is rejected even though it starts with "/sdcard/data".
            // GetFullPath also resolves ".." segments before the comparison.
            string basePath = Path.GetFullPath(localPath).TrimEnd('/') + "/";
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        private void InstallNow()
        {
            Log.Debug("DownloadTask.InstallNow", "Starting");
            Analytics.TrackEvent($"Starting install task... ({MelraviaApp.AndroidOSBuildSerial()}");
            int _deployedCount = 0;
            bool _upgradeApp = false;
            bool _restartApp = false;

            try
            {
                Thread.Sleep(500); //Give time for the GC to collect the database connections. This is ugly, but we need to let other threads release the database
                cds = new ContentDeliveryServicePackageManager();

                // If no manifest loads, nothing is deployed and no status event is raised.
                if (cds.LoadFromFile(localPackageFile))
                {
                    Log.Debug("DownloadTask.InstallNow", "cds.LoadFromFile(localPackageFile) succeeded. We will next check to see if the downloaded APK is newer than the installed one, and, if so, deploy the files.");
                    // A package that is not newer is reported complete without any files being
                    // copied.
                    if (IsNewer())
                    {
                        DeployFiles(ref _deployedCount, ref _upgradeApp, ref _restartApp);
                        // For example, if 4 files are listed but 3 are deployed, status 1 is
                        // raised and the old marker stays in place.
                        if (_deployedCount != cds.Files.Count)
                        {
                            RaiseInstallStatusEvent(1, "Installation Failed");
                        }
                        else
                        {
                            // The marker records the manifest's Version, and the next IsNewer call
                            // compares against it.
                            CreateInstalledFile(localPackageFileInstalled, cds.Setting("Version"));
                            RaiseInstallStatusEvent(0, "Installation complete");
                        }
                    }
                    else
                    {
                        RaiseInstallStatusEvent(0, "Installation complete");
                        Analytics.TrackEvent($"Install complete! ({MelraviaApp.AndroidOSBuildSerial()}");
                    }

                    // Cleared once a manifest has been processed, whether the install succeeded or
                    // failed.
                    _readyToInstall = false;

                    // Clean up
                    CleanUpPackage(false);

                    // Deploy APK and restart
                    if (_upgradeApp)
                    {
                        // CleanUpPackage(false) above kept the APK on disk. The installer is
                        // launched only if the APK's VersionCode is higher than the running app's,
                        // for example 42 against 41.
                        string fileInstallLocation = Path.Combine(localDataPath, Constants.ApkFile);
                        if (File.Exists(fileInstallLocation) && GetVersionOfNewAPK(fileInstallLocation) > MelraviaApp.VersionCode)
                        {
                            // Opens the file URI with the package-archive MIME type. NewTask is
                            // needed because the intent is started from the application context
                            // rather than from an activity.
                            Intent intent = new Intent(Intent.ActionView).SetDataAndType(global::Android.Net.Uri.FromFile(new Java.IO.File(fileInstallLocation)), "application/vnd.android.package-archive");
                            intent.AddFlags(ActivityFlags.NewTask);
                            Application.Context.StartActivity(intent);
                        }
                    }

                    if (_restartApp)
                    {
                        // Runs after any installer intent, when a database file was among the
                        // manifest's files.
                        MelraviaApp.RestartApp();
                    }
                }
            }
            catch (ActivityNotFoundException e)
            {
                Log.Error("DownloadTask.InstallNow", e.ToString());   //Never trapped here
            }
            catch (Exception ex)
            {
                // Errors are only logged; no status event is raised.
                Log.Error("DownloadTask.InstallNow", ex.ToString());
            }
            finally
            {
                // If we don't do this, then we can never start another task
                RunningDownloadTask = null; // downloading flag
                cds = null;
            }
            Log.Debug("DownloadTask.InstallNow", "Exiting");
        }
        private static void CreateInstalledFile(string Filename, string VersionStr)
        {
            try
            {
                string[] lines = {
                    "<?xml version=\"1.0\" encoding=\"utf-8\" ?>",
                    "<configuration>",
                    "<PackageSettings>",
                    " <add key=\"Version\" value=\"REPLACEWITHVERSION\" />",
                    "</PackageSettings>",
                    "</configuration>",
                };
                // For example, VersionStr "12" gives ` <add key="Version" value="12" />`, the key
                // that IsNewer reads back.
                lines[3] = lines[3].Replace("REPLACEWITHVERSION", VersionStr);
                // An empty name falls back to the default marker path in the data folder on
                // external storage.
                if (Filename == string.Empty)
                {
                    Filename = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/data/DownloadPackage.info.installed";
                }
                // Remove the file if it already exists
                if (File.Exists(Filename))
                {
                    File.Delete(Filename);
                }

                // Any old file is deleted and then the new one is written; errors are swallowed,
                // so the marker may remain unchanged.
                File.WriteAllLines(Filename, lines);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Timestamp and Reset to Zero Version

        /// <summary>
        /// Writing Version 0 makes any downloaded package with a Version above 0 count as newer.
        /// </summary>
        public static void ResetPackage()
        {
            CreateInstalledFile(string.Empty, "0");
        }
        /// <summary>
        /// Called only from Download, and only when no manifest was on the device.
        /// </summary>
        private void CreateTimestampFile()
        {
            try
            {
                string timestampFile = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/data/LastDownloadCheck.Timestamp";

                string[] lines = {
                    "<?xml version=\"1.0\" encoding=\"utf-8\" ?>",
                    "<configuration>",
                    "<PackageSettings>",
                    " <add key=\"Timestamp\" value=\"REPLACEWITHTIMESTAMP\" />",
                    "</PackageSettings>",
                    "</configuration>",
                };
                // Records the local time in yyyy/MM/dd HH:mm:ss form.
                lines[3] = lines[3].Replace("REPLACEWITHTIMESTAMP", string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now));
                // Remove the file if it already exists
                if (File.Exists(timestampFile))
                {
                    File.Delete(timestampFile);
                }

                File.WriteAllLines(timestampFile, lines);
            }
            catch (Exception)
            {
            }
        }
        public static string GetLastDownloadTimestamp()
        {
            string Timestamp = string.Empty;
            string timestampFile = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/data/LastDownloadCheck.Timestamp";
            
            return Timestamp;
        }
        public static string GetCurrentPackageRevision()
        {
            string Version = string.Empty;
            string VersionToUse = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/data/DownloadPackage.info.installed";
            
            return Version;
        }
        #endregion
        // ************************************************          Support    
        private bool IsNewer()
        {
            // Starts as true, so with no installed marker every package counts as newer.
            bool isNewer = true;
            ContentDeliveryServicePackageManager installedVersion = new ContentDeliveryServicePackageManager();
            if (installedVersion.LoadFromFile(localPackageFileInstalled))
            {
                int revisionInstalled = installedVersion.SettingIntValue("Version");
                // Reads the field cds, so the caller must have loaded a package into it first.
                int revisionDownloaded = cds.SettingIntValue("Version");
                // For example, installed 5 and downloaded 6 give true, while 5 and 5 give false
                // unless ForceInstall is "YES" in any letter case.
                isNewer = revisionInstalled < revisionDownloaded;
                bool forceInstall = cds.Setting("ForceInstall").Equals("YES", System.StringComparison.OrdinalIgnoreCase);
                isNewer = isNewer || forceInstall;
            }
            installedVersion = null;
            return isNewer;
        }
        private void ShowInstallScreen()
        {
            Application.Context.StartActivity(typeof(SoftwareUpdateActivity));
        }
        private void CleanupAPKs()
        {
            Log.Debug("DownloadTask.CleanupAPK", "Starting");
            // Every file in the data folder whose full path contains the APK name is deleted.
            string[] filePaths = Directory.GetFiles(localDataPath);
            string apkInstallFile = Constants.ApkFile;

            foreach (string filePath in filePaths)
            {
                //Only remove if it is a package going to overwrite the installed on
                if (filePath.Contains(apkInstallFile))
                {
                    File.Delete(filePath);
                    Log.Debug("DownloadTask.CleanupAPK", $"Will delete the file {filePath}");
                    File.Delete(filePath);
                }
            }
            Log.Debug("DownloadTask.CleanupAPK", "Exiting");
        }
        private int GetVersionOfNewAPK(string filename)
        {
            Log.Debug("DownloadTask.GetVersionOfNewAPK", "Starting");
            // Reads the archive's VersionCode without installing it.
            int returnValue = Application.Context.PackageManager.GetPackageArchiveInfo(filename, 0).VersionCode;
            Log.Debug("DownloadTask.GetVersionOfNewAPK", $"Exiting. Return value is {returnValue.ToString()}");
            return returnValue;
        }
        /// <summary>
        /// Also returns true during an install, since both jobs use the same field.
        /// </summary>
        public static bool Downloading()
        {
            return DownloadTask.RunningDownloadTask != null;
        }
        public static bool ReadyToInstall()
        {
            return _readyToInstall;
        }
        /// <summary>
        /// Clean files that may have been left over from downloads that failed in the middle of the run
        /// Just wipe the temp db and package file. Deleting the package file is actually redundant,
        /// because CleanupAtStartup is not being called.
        /// </summary>
        public static void CleanupAtStartup()
        {
            // A throwaway instance supplies the paths. With CLEAN_ALL the manifest's APK is
            // removed too, and any leftover APK files in the data folder are then deleted.
            DownloadTask task = new DownloadTask();
            task.CleanUpPackage(CLEAN_ALL);
            task.CleanupAPKs();
        }
        private void ClearDownloadFlag()
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Log.Debug(methodName, "Starting");
            // The server call comes first; DownloadInProgress, which StartDownloadTask sets,
            // becomes false only after that call returns.
            MTApp.Engine.CallServerAPI(MaterialTrackerEngine.ServerAPI.ClearDownloadFlag);
            MTApp.Engine.DownloadInProgress = false;
            Log.Debug(methodName, "Exiting");
        }
    }
}
