/*
 * Holds one file entry from a package description: its name, a write-only location, a target path,
 * and download and move flags.
 */
namespace MelraVia.Client.DownloadManager
{
    public class PackageFile
    {
        public string Name { set; get; }
        string _location;
        public string Location
        {
            set { _location = value; }
        }
        public string Target { get; set; }
        public bool Downloaded { get; set; }
        public bool Done { get; set; }
    }
}
