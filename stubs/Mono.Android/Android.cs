// A stand-in for Android (Mono.Android), not Android itself: no Android runs on these machines.
// It holds only the members the app calls, each doing plainly what Android does for that call.
// The device is this machine's user: its Personal folder is $HOME, its external storage
// $HOME/sdcard, and the app's assets are the Assets folder beside the program.
using System.IO;

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        static Android.Content.Context context = new Application();

        /// <summary>The application's context.</summary>
        public static Android.Content.Context Context
        {
            get { return context; }
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Android.Content.Res.AssetManager Assets
        {
            get { return new Android.Content.Res.AssetManager(); }
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        /// <summary>Opens a file of the app's assets for reading.</summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Assets", fileName));
        }
    }
}

namespace Android.OS
{
    public class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "sdcard")); }
        }
    }
}

namespace Java.IO
{
    public class File
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(path); }
        }
    }
}
