/*
 * Drives a package download: a package description XML is fetched through a ContentDeliveryClient
 * into DownloadPath, parsed into settings and a list of PackageFile entries, and then each listed
 * file is fetched and moved to its target. DownloadPackage runs these steps in order and lets a
 * subscriber cancel after parsing. LoadFromFile, Validate, MoveFiles and Cleanup let a caller
 * rebuild the state from a local description, check which files exist, move them, and delete the
 * local copies. The settings dictionary, the file list and the counters hold the shared state, and
 * each load resets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Threading;

namespace MelraVia.Client.DownloadManager
{
    public class ContentDeliveryServicePackageManager
    {
        //Events
        //file downloaded count
        public delegate void FileDownloadedEvent(string Filename, int Count, int CountOf);
        /// <summary>
        /// Raised after a package file is fetched, with its 1-based position and the total entry
        /// count.
        /// </summary>
        public FileDownloadedEvent OnFileDownloadedEvent;
        //file to be downloaded count
        public delegate void FileDownloadEvent(string Filename, int Count, int CountOf);
        /// <summary>
        /// Raised before each package file is fetched, with the same position and total as the
        /// downloaded event.
        /// </summary>
        public FileDownloadEvent OnFileDownloadEvent;
        //client event of copying progress - called by client
        public delegate void CopyProgressEvent(string Filename, int Pct);
        /// <summary>
        /// Relays the client's copy progress to the caller.
        /// </summary>
        public CopyProgressEvent OnCopyProgressEvent;
        //package download event - fires after downloading the package.info
        public delegate void PackageFileDownloadedEvent(ContentDeliveryServicePackageManager Package, ref bool Cancel);
        /// <summary>
        /// Raised once the description has been parsed; a handler that sets Cancel to true stops
        /// the file downloads and moves.
        /// </summary>
        public PackageFileDownloadedEvent OnPackageFileDownloadedEvent;

        public MelraVia.Client.Download.CompressionMethod Compression { get; set; }
        public string DeviceID { get; set; }
        public string DownloadPath { get; set; }
        public string RCDSHost { get; set; }
        public bool KeepCompressedFiles { get; set; }
        public bool HostIsLocalDrive { get; set; }        

        private MelraVia.Client.Download.ContentDeliveryClient cdc = new Download.ContentDeliveryClient();
        /// <summary>
        /// Keys are stored upper-cased, so lookups through Setting ignore case.
        /// </summary>
        private Dictionary<string, string> _settings = new Dictionary<string, string>();
        private List<PackageFile> _files = new List<PackageFile>();

        protected void RaiseOnFileDownloadedEvent(string Filename, int Count, int CountOf)
        {
            if (OnFileDownloadedEvent != null)
            {
                OnFileDownloadedEvent(Filename, Count, CountOf);
            }
        }
        protected void RaiseOnFileDownloadEvent(string Filename, int Count, int CountOf)
        {
            if (OnFileDownloadEvent != null)
            {
                OnFileDownloadEvent(Filename, Count, CountOf);
            }
        }
        private void RaiseProgress(string filename, int pct)
        {
            if (OnCopyProgressEvent != null)
            {
                OnCopyProgressEvent(filename, pct);
            }
        }
        private void RaisePackageFileDownloaded()
        {
            // The flag is overwritten on every call, so a cancel from an earlier run does not
            // carry over.
            bool cancel = false;
            if (OnPackageFileDownloadedEvent != null)
            {
                OnPackageFileDownloadedEvent(this, ref cancel);
            }
            _cancelDownload = cancel;
        }


        public ContentDeliveryServicePackageManager()
        {
            Compression = Download.CompressionMethod.Deflate;
            DeviceID = string.Empty;
            RCDSHost = string.Empty;
            KeepCompressedFiles = false;
        }
        /// <summary>
        /// A missing key yields an empty string because the lookup exception is swallowed.
        /// </summary>
        public string Setting(string key)
        {
            string Retval = string.Empty;
            key = key.ToUpper();
            try
            {
                Retval = _settings[key];
            }
            catch { }
            return Retval;
        }
        /// <summary>
        /// An empty or non-numeric setting gives 0, because TryParse leaves its output at zero on
        /// failure.
        /// </summary>
        public int SettingIntValue(string key)
        {
            int Retval = 0;
            key = key.ToUpper();
            string str = Setting(key);
            int.TryParse(str, out Retval);
            return Retval;
        }
        public List<PackageFile> Files
        {
            get
            {
                return _files;
            }
        }
        /// <summary>
        /// DoNotMoveFiles makes DownloadPackage stop after downloading, leaving the files in
        /// DownloadPath for a later MoveFiles call.
        /// </summary>
        public enum DownloadSpecialActions
        {
            None = 1,
            DoNotMoveFiles = 2,
        }
        int downloadedCount = 0;
        public int DownloadedCount
        {
            get
            {
                return downloadedCount;
            }
        }
        int movedCount = 0;
        public void DownloadPackage(DownloadSpecialActions SpecialDownloadAction)
        {
            string lf = string.Empty;
            string package = string.Empty;
            if (DeviceID == string.Empty)
            {
                throw new Exception("Device ID has not been set");
            }
            if (DownloadPath == string.Empty)
            {
                throw new Exception("Download path has not been set");
            }

            // The handler is removed before it is added, so repeated calls keep exactly one
            // subscription instead of raising progress several times.
            cdc.OnCopyProgressEvent -= new MelraVia.Client.Download.ContentDeliveryClient.CopyProgressEvent(cdc_copyprogress);
            cdc.OnCopyProgressEvent += new MelraVia.Client.Download.ContentDeliveryClient.CopyProgressEvent(cdc_copyprogress);
            cdc.Compression = Compression;
            cdc.DeviceID = DeviceID;
            cdc.RCDShost = RCDSHost;
            cdc.KeepCompressedFile = KeepCompressedFiles;
            cdc.HostIsLocalDrive = HostIsLocalDrive;
            
            // Clearing the state first keeps entries from an earlier package out of this run.
            _settings.Clear();
            _files.Clear();
            downloadedCount = 0;
            movedCount = 0;
            
            lf = Path.Combine(DownloadPath, "DownloadPackage.info");
            // A remote host gets a device-specific name, e.g. DeviceID "A1" asks for
            // "A1.DownloadPackage.info"; a local drive uses the plain name.
            if (!HostIsLocalDrive)
            { package = DeviceID + ".DownloadPackage.info"; }
            else
            { package = "DownloadPackage.info"; }

            if (cdc.Download(package, lf))
            {
                // Pauses half a second before reading the downloaded description.
                Thread.Sleep(500);
                ProcessPackage(lf);
                RaisePackageFileDownloaded();
                if (!_cancelDownload)
                {
                    DownloadFiles();
                    if (SpecialDownloadAction != DownloadSpecialActions.DoNotMoveFiles)
                    {
                        MoveFiles();
                    }
                }
            }
        }
        /// <summary>
        /// Does the same reset and parse as DownloadPackage but from a file already on disk, and
        /// downloads nothing. Any failure returns false, and entries parsed before the failure
        /// remain.
        /// </summary>
        public bool LoadFromFile(string LocalFile)
        {
            bool Retval = false;
            try
            {
                _settings.Clear();
                _files.Clear();
                downloadedCount = 0;
                movedCount = 0;
                ProcessPackage(LocalFile);
                Retval = true;
            }
            catch { }
            return Retval;
        }
        private bool _cancelDownload = false;


        private void cdc_copyprogress(string Filename, int Pct)
        {
            RaiseProgress(Filename, Pct);
        }
        /// <summary>
        /// Resolves a package entry name inside DownloadPath and refuses names that escape it. For
        /// example, with DownloadPath "C:\dl", the name "..\x" resolves to "C:\x", which does not
        /// start with "C:\dl\", so an exception is thrown.
        /// </summary>
        private string LocalFilePath(string name)
        {
            string localfile = Path.Combine(DownloadPath, name);
            string basePath = Path.GetFullPath(Path.Combine(DownloadPath, "."));
            // The trailing separator keeps a sibling folder such as "C:\dl2" from passing the
            // prefix test for "C:\dl".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            if (!Path.GetFullPath(localfile).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Package file name is outside the download path: " + name);
            }
            return localfile;
        }
        private void ProcessPackage(string LocalFile)
        {

            XmlDocument doc = new XmlDocument();
            doc.Load(LocalFile);
            XmlNodeList nl;

            //get package file settings
            nl = doc.SelectNodes("//configuration/PackageSettings/add");
            foreach (XmlElement el in nl)
            {
                XmlAttribute xk = el.Attributes["key"];
                XmlAttribute xv = el.Attributes["value"];
                if (xk != null && xv != null)
                {
                    if (!_settings.ContainsKey(xk.Value.ToUpper()))
                    {
                        _settings.Add(xk.Value.ToUpper(), xv.Value);
                    }
                }
            }

            //get files to download from server
            int fileCount = SettingIntValue("FileCount");
            for (int x = 1; x <= fileCount; x++)
            {
                nl = doc.SelectNodes("//configuration/File-" + x.ToString() + "/add");
                PackageFile pf = new PackageFile();
                foreach (XmlElement el in nl)
                {
                    XmlAttribute xk = el.Attributes["key"];
                    XmlAttribute xv = el.Attributes["value"];
                    if (xk != null && xv != null)
                    {
                        // Key names are matched case-insensitively; any other keys in the section
                        // are ignored.
                        if (string.Compare(xk.Value, "Name", true) == 0)
                        {
                            pf.Name = xv.Value.Trim();
                        }
                        else if (string.Compare(xk.Value, "Location", true) == 0)
                        {
                            pf.Location = xv.Value;
                        }
                        else if (string.Compare(xk.Value, "Target", true) == 0)
                        {
                            pf.Target = xv.Value;
                        }
                    }
                }
                // A section whose Name trims to empty is not added.
                if (pf.Name != string.Empty)
                {
                    _files.Add(pf);
                }
            }

        }
        /// <summary>
        /// The entry Name serves both as the name requested from the client and as the local file
        /// name under DownloadPath.
        /// </summary>
        private void DownloadFiles()
        {
            string lf;
            int cnt = 0;
            foreach (PackageFile pf in _files)
            {
                cnt++;
                lf = LocalFilePath(pf.Name);
                // For example, with three entries the events carry positions 1, 2 and 3, each with
                // a total of 3.
                RaiseOnFileDownloadEvent(pf.Name, cnt, _files.Count);
                if (cdc.Download(pf.Name, lf))
                {
                    downloadedCount++;
                    pf.Downloaded = true;
                    RaiseOnFileDownloadedEvent(pf.Name, cnt, _files.Count);
                }
                else { pf.Downloaded = false; try { if (File.Exists(lf)) File.Delete(lf); } catch { } }
            }
        }
        
        /// <summary>
        /// Moves each downloaded entry that is not yet done to its Target. Setting Done stops a
        /// later call from moving the same file again.
        /// </summary>
        public void MoveFiles()
        {
            string srcfile, destfile, destpath;
            int i;
            foreach (PackageFile pf in _files)
            {
                if (!pf.Done)
                {
                    if (pf.Downloaded == true)
                    {
                        srcfile = LocalFilePath(pf.Name);
                        // The destination directory is created when missing, and an existing
                        // destination file is deleted before the move.
                        destfile = Path.Combine(Path.GetDirectoryName(pf.Target), Path.GetFileName(pf.Target));
                        destpath = Path.GetDirectoryName(destfile);
                        if (!Directory.Exists(destpath))
                        {
                            Directory.CreateDirectory(destpath);
                        }
                        // When the source and destination strings are equal, nothing is moved, but
                        // the entry is still marked done.
                        if (destfile != srcfile)
                        {
                            if (File.Exists(destfile))
                            {
                                File.Delete(destfile);
                            }
                            // Up to three attempts, one second apart; the third failure throws
                            // with the last error as the inner exception.
                            for (i = 0; i < 3; i++)
                            {
                                try
                                {
                                    File.Move(srcfile, destfile);
                                    break;
                                }
                                catch (Exception Ex)
                                {
                                    if (i >= 2)
                                    {
                                        throw new Exception("Copy failed:", Ex);
                                    }
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                        pf.Done = true;
                        movedCount++;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes each entry's local file and its ".cmp" companion, then the description and its
        /// companion. Returns true only when every entry was removed and the description file is
        /// gone.
        /// </summary>
        public bool Cleanup()
        {
            bool Retval = false;

            string localfile;
            string localcompress;
            
            int idx = _files.Count - 1;
            
            // The loop walks backwards, so removing an entry does not shift the indexes still to
            // be visited.
            for (int i = idx; i >= 0; i--)
            {
                PackageFile pf = _files[i];
                localfile = LocalFilePath(pf.Name);
                localcompress = localfile + ".cmp";
                if (File.Exists(localfile))
                {
                    File.Delete(localfile);
                }
                if (File.Exists(localcompress))
                {
                    File.Delete(localcompress);
                }
                // An entry stays in the list only if its local file still exists after the delete.
                if (!File.Exists(localfile))
                {
                    _files.Remove(pf);
                }
            }

            localfile = Path.Combine(DownloadPath, "DownloadPackage.info");
            localcompress = localfile + ".cmp";
            if (File.Exists(localfile))
            {
                File.Delete(localfile);
            }
            if (File.Exists(localcompress))
            {
                File.Delete(localcompress);
            }


            Retval = (_files.Count == 0 && !File.Exists(localfile));
            return Retval;
        }
        /// <summary>
        /// Rechecks which entries exist locally and recounts them. Present files get Done cleared,
        /// so a following MoveFiles moves them again. Returns true when every entry exists,
        /// including when the list is empty (0 equals 0).
        /// </summary>
        public bool Validate()
        {
            downloadedCount = 0;
            string localfile;
            foreach (PackageFile pf in _files)
            {
                localfile = LocalFilePath(pf.Name);
                pf.Downloaded = File.Exists(localfile);
                if (pf.Downloaded)
                {
                    downloadedCount++;
                    pf.Done = false;
                }
            }
            return (downloadedCount == _files.Count);
        }
    }
}
