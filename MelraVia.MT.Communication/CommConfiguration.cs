/*
 * Holds the settings that CommController reads. The assembly, class-name, address and
 * connection-string values tell it which REST client and device data-access implementation to load
 * by reflection and how to set each one up. The device identity and version values are sent to the
 * server in status queries, diagnostics and downloads. Callers fill this object through
 * CommController.CFG before asking the controller to load anything.
 */
using System;

namespace MelraVia.MT.Communication
{
    public class CommConfiguration
    {
        #region MemberVars

        private string restModuleName;
        private string dalModuleName;
        private string osName;
        private string osVersion;
        private string mtdbVersion;
        private string sqlEngineName;
        private string sqlEngineVersion;
        private string apploaderVersion;

        private string localLogfile;

        #endregion MemberVars

        #region Properties

        public string RestClientAssemblyName { get; set; }
        public string RestClientModuleName {  set { restModuleName = value; } }
        public string RestClientClassTypName { get; set; }
        public string RestClientBaseAddress { get; set; }

        public string DeviceDALAssemblyName { get; set; }
        public string DeviceDALModuleName { set { dalModuleName = value; } }
        public string DeviceDALClassTypName { get; set; }
        public string DeviceDALConnectString { get; set; }

        public int DeviceID { get; set; }
        public string DeviceESN { get; set; }
        public string OSName { get { return this.osName; } }
        public string OSVersion { get { return this.osVersion; } }
        /// <summary>
        /// DownloadUpdates reads Revision from this value without checking for null, so it has to
        /// be set before any download. A revision of 16 or more switches on batched downloads.
        /// </summary>
        public System.Version GatewayVersion { get; set; }
        public string MTDBVersion { get { return this.mtdbVersion; } }
        public string SQLEngineName { get { return this.sqlEngineName; } }
        public string SQLEngineVersion { get { return this.sqlEngineVersion; } }
        public string ApploaderVersion { get { return this.apploaderVersion; } }
        public string LocalLogfile { get { return this.localLogfile; } set { this.localLogfile = value; } }
        /// <summary>
        /// DownloadUpdates treats a value of 1 or less as unset and overwrites it here with 100,
        /// but only in batched mode.
        /// </summary>
        public int MaxDownloadCount { get; set; }

        #endregion Properties


    }
}
