using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace MelraVia.Client.Download
{
    public enum CompressionMethod
    {
        None = 0,
        Deflate = 1,
        GZip = 2,
        Zip = 3
    }

    public class ContentDeliveryClient
    {
        #region Properties

        /// <summary>
        /// DeviceID
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// RemoteClipDownloadService Host
        /// </summary>
        public string RCDShost { get; set; }

        /// <summary>
        /// Keep compressed file boolean
        /// </summary>
        public bool KeepCompressedFile { get; set; }

        /// <summary>
        /// Compression method
        /// </summary>
        public CompressionMethod Compression { get; set; }

        /// <summary>
        /// When deployed to local drive, there is no need for server rendering, use local path
        /// </summary>
        public bool HostIsLocalDrive { get; set; }

        #endregion
        
        #region Members
        
        string DefaultRCDShost = "";

        private int LastPct = 0;
        public static int Percent = 0;
        public static bool Error = false;
        private static bool Completed = false;

        public delegate void CopyProgressEvent(string Filename, Int32 Pct);
        public CopyProgressEvent OnCopyProgressEvent;

        #endregion

        #region Methods

        /// <summary>
        /// Download file from Remote Content Delivery Service input
        /// </summary>
        /// <param name="RemoteFile"></param>
        /// <param name="LocalFile"></param>
        /// <returns>bool</returns>
        public bool Download(string RemoteFile, string LocalFile)
        {
            string _host = RCDShost.Replace("/api", "");
            string _deviceid = "0000000000";
            string addr = string.Empty;

            ContentDeliveryClient.Percent = 0;
            ContentDeliveryClient.Error = false;
            ContentDeliveryClient.Completed = false;

            // A non-empty DefaultRCDShost overrides RCDShost.
            if (!string.IsNullOrEmpty(DefaultRCDShost)) _host = DefaultRCDShost;

            // When no DeviceID is set, a fixed placeholder ID is sent instead.
            if (!string.IsNullOrEmpty(this.DeviceID)) _deviceid = this.DeviceID;

            if (!HostIsLocalDrive)
            {
                addr = _host + "/home/Download?DeviceID=" + _deviceid + "&FileName=" + Uri.EscapeDataString(RemoteFile);
                if (Compression == CompressionMethod.None)
                {
                    // Without this flag the service sends compressed content.
                    addr += "&Compression=False";
                }

                ContentDeliveryClient.InitiateSSLTrust();
            }
            else
            {
                // On a local drive the host is a folder path and the file is read directly;
                // compressed files there carry the ".cmp" suffix.
                addr = _host + @"\" + RemoteFile;
                if (Compression == CompressionMethod.Deflate) addr += ".cmp";
            }

            using (var client = new WebClient())
            {
                LastPct = 0;
                ContentDeliveryClient.Percent = 0;
                client.Encoding = Encoding.UTF8;
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);

                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        client.DownloadFileAsync(new Uri(addr), LocalFile);
                    }
                    catch
                    {
                        // A download that cannot start never reaches the completed handler, so
                        // the wait below is ended here.
                        Error = true;
                        Percent = 100;
                        Completed = true;
                    }
                });
            }

            RaiseProgress(LocalFile, LastPct);

            // Blocks the caller until the completed handler has run, on both success and error (or
            // a start that throws, above): progress events may still come after it, so Percent does
            // not end the wait. It polls every 10 ms so progress is only raised when the value grows.
            while (!Completed)
            {
                if (LastPct < Percent)
                {
                    LastPct = Percent;
                    RaiseProgress(LocalFile, LastPct);
                }
                System.Threading.Thread.Sleep(10);
            }


            // With Deflate the downloaded file holds compressed bytes; Decompress writes the
            // unpacked content back over the same path. A failed download is not decompressed.
            if (Compression == CompressionMethod.Deflate && !Error)
            {
                Decompress(LocalFile);
            }
            else
            {
                WaitForFileLock(LocalFile);
            }

            // Raised once more after decompression or the lock wait, so the caller sees 100 only
            // when the file can be used.
            this.RaiseProgress(LocalFile, Percent);

            return !Error;
        }

        private void RaiseProgress(string filename, int pct)
        {
            if (OnCopyProgressEvent != null)
            {
                OnCopyProgressEvent(filename, pct);
            }
        }

        private void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null) // could be a timeout
            {
                // Percent is set to 100 here as well, and the method returns false once the wait
                // loop in Download ends.
                Error = true;
                Percent = 100;
            }

            Percent = 100;
            Completed = true;
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;
            // For example, 512 of 2048 bytes gives 25. This value is shared by all instances
            // because Percent is static.
            ContentDeliveryClient.Percent = Convert.ToInt32((bytesIn / totalBytes) * 100);
        }

        private void Decompress(string localfile)
        {
            string tmp = localfile + ".cmp";
            // The download is copied to a ".cmp" file first so that the original path can be
            // recreated as the decompressed output.
            File.Copy(localfile, tmp, true);
            FileInfo fi = new FileInfo(tmp);
            using (FileStream tmpFile = fi.OpenRead())
            {
                string currentFileName = fi.FullName;
                // Removing the ".cmp" extension gives back the path the download was saved to, for
                // example "clip.mp4.cmp" becomes "clip.mp4".
                string newFileName = currentFileName.Substring(0, currentFileName.Length - fi.Extension.Length);
                // The destination must be free before File.Create truncates it.
                WaitForFileLock(newFileName);
                using (FileStream destFile = File.Create(newFileName))
                {
                    using (var decompressionStream = new DeflateStream(tmpFile, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[4097];
                        int numRead;
                        numRead = decompressionStream.Read(buffer, 0, buffer.Length);

                        while (numRead != 0)
                        {
                            destFile.Write(buffer, 0, numRead);
                            numRead = decompressionStream.Read(buffer, 0, buffer.Length);
                        }

                    }
                }
            }

            if (!KeepCompressedFile)
            {
                // The compressed copy is kept only when KeepCompressedFile is set.
                File.Delete(tmp);
            }
        }
        
        private void WaitForFileLock(string filename)
        {
            // wait up to 100 seconds for file to be unlocked
            int maxRetry = 1000;
            while (maxRetry-- > 0)
            {
                if (!ContentDeliveryClient.IsFileLocked(filename)) break;

                System.Threading.Thread.Sleep(100);
            }
        }

        public static bool IsFileLocked(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Opening for write succeeds only if no other handle blocks writing; an
                    // IOException means the file is locked. A missing file counts as unlocked.
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    {
                    }
                }

            }
            catch (IOException)
            {
                return true;
            }

            return false;
        }

        public static void InitiateSSLTrust()
        {
            try
            {
                // The callback is installed only when none is set, so a handler registered
                // elsewhere in the process is kept. This one accepts a certificate only if there
                // are no policy errors.
                if (ServicePointManager.ServerCertificateValidationCallback == null)
                {
                    ServicePointManager.ServerCertificateValidationCallback =
                        delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                        {
                            return sslPolicyErrors == SslPolicyErrors.None;
                        };
                }
                ServicePointManager.MaxServicePoints = Int32.MaxValue;
            }
            catch { }
        }

        #endregion

    }
}
