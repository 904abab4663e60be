/*
 * Sends GET, POST and DELETE requests to a REST service by joining a stored base address with
 * entity names, IDs and query text, and returns each response body as a string. SetBaseAddress
 * must run first, because every request method reads m_BaseAddress. Each request method first
 * passes that address to CheckCertificate, which for an HTTPS address installs
 * TrustAllCertificatePolicy for the whole process. QueryServerDownloadFile saves a
 * deflate-compressed file to disk, then calls Decompress to write the expanded copy beside it.
 * Only the base address is kept between calls.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using MelraVia.MT.Entity;
using MelraVia.MT.Interfaces;

namespace MelraVia.MT.Mobile.Web
{
    public class RestClient : IRestClient
    {
        /// <summary>
        /// Null until SetBaseAddress runs, and CheckCertificate then throws on it. Each method
        /// appends "/" itself, so the address should have no trailing slash.
        /// </summary>
        private string m_BaseAddress;

        public void SetBaseAddress(string BaseAddress)
        {
            this.m_BaseAddress = BaseAddress;
        }

        public string QueryServer(string EntityName, string EntityID, string EntityParameters)
        {
            string Address = null;
            HttpWebRequest oRequest = null;
            string data = string.Empty;
            this.CheckCertificate(this.m_BaseAddress);

            // For entity Orders, ID 5 and parameters a=1, the address is the base followed by
            // /Orders/5?a=1.
            Address = this.m_BaseAddress + "/" + EntityName + "/" + EntityID;

            // A null EntityParameters throws here on Length; DeleteEntity accepts null instead.
            if (EntityParameters.Length > 0)
            {
                Address = Address + "?" + EntityParameters;
            }

            oRequest = (HttpWebRequest)WebRequest.Create(Address);
            // Timeout is in milliseconds, so each request waits up to 30 seconds.
            oRequest.Timeout = 30000;
            oRequest.Method = "GET";

            // As in WriteServer and DeleteEntity, network and HTTP errors reach the caller.
            HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();

            Stream stream = oResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            data = reader.ReadToEnd();

            reader.Close();
            reader.Dispose();
            reader = null;
            stream.Close();
            stream.Dispose();
            stream = null;
            oResponse.Close();
            oResponse = null;
            oRequest = null;

            return data;
        }

        public string WriteServer(string EntityName, string SerializedEntity)
        {
            string Address = null;
            HttpWebRequest oRequest = null;
            string data = string.Empty;
            byte[] bytes = null;
            StringBuilder bodyparameters = null;
            Stream outputstream = null;

            // Any failure, including a non-success HTTP status, reaches the caller, so an empty
            // string is always an empty body.
            try
            {
                this.CheckCertificate(this.m_BaseAddress);
                Address = this.m_BaseAddress + "/" + EntityName;
                oRequest = (HttpWebRequest)WebRequest.Create(Address);
                oRequest.Timeout = 30000;
                oRequest.Method = "POST";
                oRequest.ContentType = "application/json; charset=utf-8";

                bodyparameters = new StringBuilder();
                bodyparameters.Append(SerializedEntity);
                // ContentLength is the UTF-8 byte count, not the character count, so a body
                // containing one é is one byte longer than its length in characters.
                bytes = Encoding.UTF8.GetBytes(bodyparameters.ToString());
                // HttpWebRequest needs ContentLength set before GetRequestStream is called.
                oRequest.ContentLength = bytes.Length;

                try
                {
                    outputstream = oRequest.GetRequestStream();
                    outputstream.Write(bytes, 0, bytes.Length);
                }
                finally
                {
                    // Closing the request stream ends the body before the response is requested,
                    // and it runs even when Write fails.
                    if (outputstream != null)
                        outputstream.Close();
                }

                HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();

                Stream stream = oResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                data = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
                reader = null;
                stream.Close();
                stream.Dispose();
                stream = null;
                oResponse.Close();
                oResponse = null;
                oRequest = null;
            }
            catch
            {
                throw;
            }


            return data;
        }

        public string DeleteEntity(string EntityName, string EntityID, string EntityParameters)
        {
            string Address = null;
            HttpWebRequest oRequest = null;
            string data = string.Empty;

            try
            {
                this.CheckCertificate(this.m_BaseAddress);
                // Null or empty parameters both give an address without a query string.
                if (string.IsNullOrEmpty(EntityParameters))
                    Address = this.m_BaseAddress + "/" + EntityName + "/" + EntityID;
                else
                    Address = this.m_BaseAddress + "/" + EntityName + "/" + EntityID + "?" + EntityParameters;

                oRequest = (HttpWebRequest)WebRequest.Create(Address);
                oRequest.Timeout = 30000;
                oRequest.Method = "DELETE";

                HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();

                Stream stream = oResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                data = reader.ReadToEnd();

                reader.Dispose();
                reader = null;
                stream.Dispose();
                stream = null;
                oResponse.Close();
                oResponse = null;
                oRequest = null;
            }
            catch
            {
                throw;
            }

            return data;
        }

        public bool QueryServerDownloadFile(string FileURL, string DownloadTo)
        {
            HttpWebRequest request = null;
            int iSize = 256;
            // Reads are capped at 256 bytes by iSize, so the buffer's last byte is never filled.
            byte[] buffer = new byte[257];
            int bytesRead;
            int totalBytes;
            bool blnResponse = false;

            // The HTTPS check uses the base address, not FileURL.
            this.CheckCertificate(this.m_BaseAddress);

            // FileMode.Create overwrites any existing file at DownloadTo.
            using (FileStream destFile = new FileStream(DownloadTo, FileMode.Create))
            {

                request = (HttpWebRequest)WebRequest.Create(FileURL);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream reader = response.GetResponseStream();
                totalBytes = 0;
                iSize = 256;

                bytesRead = reader.Read(buffer, 0, iSize);

                // The read size is cut using ContentLength. With 1000 bytes, after 768 bytes 768 +
                // 256 > 1000, so the next read asks for 232. A length of -1 (not sent) reads to the
                // end of the stream.
                int contentLength = (int)response.ContentLength;

                while (bytesRead > 0)
                {
                    destFile.Write(buffer, 0, bytesRead);
                    totalBytes += bytesRead;

                    // Once totalBytes equals contentLength, iSize becomes 0 and the next Read
                    // returns 0, which ends the loop. In the 1000-byte case this happens after the
                    // 232-byte read.
                    if (contentLength >= 0 && totalBytes + iSize > contentLength)
                    {
                        iSize = (contentLength - totalBytes);
                    }

                    bytesRead = reader.Read(buffer, 0, iSize);
                }
                // Closing first flushes the download and releases the file, so Decompress can open
                // it.
                destFile.Close();
                FileInfo fileToDecompress = new FileInfo(DownloadTo);
                Decompress(fileToDecompress);
                // Any failure throws before this point, so a returned value is always true.
                blnResponse = true;
                reader.Dispose();
                reader = null;
                response.Close();
                response = null;
                request = null;
            }

            return blnResponse;
        }

        public static void Decompress(FileInfo fi)
        {
            using (FileStream inFile = fi.OpenRead())
            {
                string curFile = fi.FullName;
                // The output path drops the last extension, so data.bin.z becomes data.bin.
                // Without an extension, the output path would be the same as the input file still
                // open for reading.
                string origName = curFile.Substring(0, curFile.Length - fi.Extension.Length);

                using (FileStream outFile = File.Create(origName))
                {
                    // DeflateStream expects raw deflate data, so the downloaded file must be
                    // compressed in that format.
                    using (DeflateStream decompress = new DeflateStream(inFile, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[4097];
                        int numRead = 0;
                        numRead = decompress.Read(buffer, 0, buffer.Length);
                        // Read returns 0 only at the end of the data. Shorter reads are written as
                        // they arrive.
                        while (numRead != 0)
                        {
                            outFile.Write(buffer, 0, numRead);
                            numRead = decompress.Read(buffer, 0, buffer.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validate if is necessary call the TrustAllCertificatePolicy Class
        /// </summary>
        /// <param name="UriString">Server URL</param>
        private void CheckCertificate(string UriString)
        {
            // Matches HTTPS anywhere in the address, in any letter case. The type check stops an
            // installed policy being replaced on every call, and the setting affects every request
            // in the process.
            if (UriString.ToUpper().Contains("HTTPS") && ServicePointManager.CertificatePolicy.GetType() != typeof(TrustAllCertificatePolicy))
            {
                ServicePointManager.CertificatePolicy = new TrustAllCertificatePolicy();
            }
        }
    }
}
