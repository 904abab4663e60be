// A stand-in for Android (Mono.Android), not Android itself: no Android runs on these machines.
// It holds only the members the app calls, each doing plainly what Android does for that call;
// the device itself (activities, the UI thread, the screen) is run by StandIn.Device (Host.cs).
// The device is this machine's user: its Personal folder is $HOME, its external storage
// $HOME/sdcard, and the app's assets and resources are the folders beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using StandIn;

namespace Android.App
{
    /// <summary>
    /// Imitates the Mono.Android and Java types the app calls. Activity lifecycle, dialogs, alarms,
    /// logging and UI-thread posting are handed to StandIn.Device and Looper. Assets, resources,
    /// the manifest and the storage folders are read from folders beside the program or under the
    /// user's Personal folder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Android.Content.Context
    {
        internal static Android.Content.Context context = new Application();

        public Application()
        {
        }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        /// <summary>The application's context: the [Application] object once the host made it.</summary>
        public static Android.Content.Context Context
        {
            get { return context; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

    public class Activity : Android.Content.Context
    {
        internal Android.Views.View content;
        internal bool finishing;
        internal readonly List<Android.Views.View> contextMenuViews = new List<Android.Views.View>();

        public Android.Content.Intent Intent { get; set; }

        public bool IsTaskRoot
        {
            get { return Device.IsTaskRoot(this); }
        }

        public Android.Views.LayoutInflater LayoutInflater
        {
            get { return new Android.Views.LayoutInflater(this); }
        }

        public Android.Views.IWindowManager WindowManager
        {
            get { return new Android.Views.WindowManager(); }
        }

        internal Result ResultCode { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Android.Content.Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnCreateContextMenu(Android.Views.IContextMenu menu, Android.Views.View v, Android.Views.IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(Android.Views.IMenuItem item)
        {
            return false;
        }

        internal void Create() { OnCreate(null); }
        internal void Resume() { OnResume(); }
        internal void Pause() { OnPause(); }
        internal void Stop() { OnStop(); }
        internal void Destroy() { OnDestroy(); }
        internal void NewIntent(Android.Content.Intent intent) { OnNewIntent(intent); }

        public void RegisterForContextMenu(Android.Views.View view)
        {
            contextMenuViews.Add(view);
        }

        public void SetContentView(int layoutResID)
        {
            content = LayoutInflater.Inflate(layoutResID, null);
        }

        public Android.Views.View FindViewById(int id)
        {
            return content == null ? null : content.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : Android.Views.View
        {
            return (T)FindViewById(id);
        }

        /// <summary>Runs the action now on the UI thread, else posts it to the UI thread.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.OnUiThread)
                action();
            else
                Looper.Post(action, 0);
        }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
        }

        /// <summary>
        /// The data intent is dropped, so a caller's result handling never receives it, whereas
        /// Android delivers this intent to the starting activity with the result code.
        /// </summary>
        public void SetResult(Result resultCode, Android.Content.Intent data)
        {
            ResultCode = resultCode;
        }

        public void Finish()
        {
            finishing = true;
            Device.Finish(this);
        }
    }

    public class AlertDialog
    {
        internal readonly Android.Content.Context owner;
        internal string message;
        internal readonly List<KeyValuePair<string, EventHandler<Android.Content.DialogClickEventArgs>>> buttons = new List<KeyValuePair<string, EventHandler<Android.Content.DialogClickEventArgs>>>();
        string positive, negative;

        internal AlertDialog(Android.Content.Context owner)
        {
            this.owner = owner;
        }

        public bool IsShowing { get; private set; }

        public void SetMessage(string message)
        {
            this.message = message;
        }

        /// <summary>The positive button.</summary>
        public void SetButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
        {
            SetButton(ref positive, text, handler);
        }

        /// <summary>The negative button.</summary>
        public void SetButton2(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
        {
            SetButton(ref negative, text, handler);
        }

        void SetButton(ref string which, string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
        {
            string old = which;
            buttons.RemoveAll(b => b.Key == old);
            which = text;
            buttons.Add(new KeyValuePair<string, EventHandler<Android.Content.DialogClickEventArgs>>(text, handler));
        }

        public void Show()
        {
            IsShowing = true;
            Device.ShowDialog(this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            Device.DismissDialog(this);
        }

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Android.Content.Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetMessage(string message)
            {
                dialog.SetMessage(message);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
            {
                dialog.SetButton(text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
            {
                dialog.SetButton2(text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                return dialog;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class Fragment
    {
        public virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000
    }

    public class PendingIntent
    {
        internal Android.Content.Intent intent;

        /// <summary>
        /// The requestCode and flags are ignored, so CancelCurrent cancels nothing. In Android that
        /// flag cancels a matching pending intent before the new one is made.
        /// </summary>
        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { intent = intent };
        }
    }

    public enum AlarmType
    {
        Rtc = 1
    }

    public class AlarmManager
    {
        /// <summary>Starts the pending intent's activity when the time comes.</summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            // The AlarmType argument is ignored, and the trigger time goes to the device as given.
            // Android also honours other alarm types and replaces an earlier alarm set with the
            // same pending intent.
            Device.Alarm(triggerAtMillis, operation.intent);
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Android.Content.Res.AssetManager Assets
        {
            get { return new Android.Content.Res.AssetManager(); }
        }

        public Android.Content.Res.Resources Resources
        {
            get { return new Android.Content.Res.Resources(); }
        }

        public Android.Content.PM.PackageManager PackageManager
        {
            get { return new Android.Content.PM.PackageManager(); }
        }

        public string PackageName
        {
            get { return Android.Content.PM.PackageManager.Manifest(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Properties", "AndroidManifest.xml")).Attribute("package").Value; }
        }

        public ContentResolver ContentResolver
        {
            get { return new ContentResolver(); }
        }

        public object GetSystemService(string name)
        {
            // Only "alarm" yields a service here, and each call makes a new AlarmManager. Android
            // returns its system services for many other names as well.
            return name == "alarm" ? new Android.App.AlarmManager() : null;
        }

        public void StartActivity(Intent intent)
        {
            Device.StartActivity(intent);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        /// <summary>A broadcast no receiver of this app takes (the scanner's soft trigger): logged.</summary>
        public void SendBroadcast(Intent intent)
        {
            Android.Util.Log.Info("ActivityManager", "broadcast " + intent.Action);
        }
    }

    public class ContentResolver
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        ClearTop = 0x4000000,
        ReorderToFront = 0x20000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Type Component { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object value;
            return extras.TryGetValue(name, out value) && value is int ? (int)value : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            object value;
            return extras.TryGetValue(name, out value) ? value as string : null;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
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
            return File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", fileName));
        }
    }

    public class Resources
    {
        /// <summary>The string of the app's values XML whose Resource.String field has this id.</summary>
        public string GetString(int id)
        {
            // An id or name not found makes this throw (through ResourceTable or First's
            // InvalidOperationException), whereas Android throws Resources.NotFoundException.
            string name = ResourceTable.Name("String", id);
            return Directory.GetFiles(Path.Combine(ResourceTable.Folder, "values"), "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                .First(e => (string)e.Attribute("name") == name).Value;
        }

        public Android.Util.DisplayMetrics DisplayMetrics
        {
            get { return new Android.Util.DisplayMetrics(); }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo
    {
        public int VersionCode { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifest(string path)
        {
            return XDocument.Load(path).Root;
        }

        static PackageInfo Info(XElement manifest)
        {
            return new PackageInfo { VersionCode = (int)manifest.Attribute(android + "versionCode"), VersionName = (string)manifest.Attribute(android + "versionName") };
        }

        /// <summary>The installed app's versionCode and versionName, from its AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The package name is ignored, so any name gets this app's info. Android throws
            // PackageManager.NameNotFoundException for a package that is not installed.
            return Info(Manifest(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Properties", "AndroidManifest.xml")));
        }

        /// <summary>The versionCode of the AndroidManifest.xml inside an apk (a zip).</summary>
        public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags)
        {
            using (ZipArchive apk = ZipFile.OpenRead(archiveFilePath))
            using (Stream manifest = apk.GetEntry("AndroidManifest.xml").Open())
                return Info(XDocument.Load(manifest).Root);
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Build
    {
        /// <summary>The device's serial: the variable DEVICE_SERIAL, empty when unset.</summary>
        public static string Serial
        {
            get { return System.Environment.GetEnvironmentVariable("DEVICE_SERIAL") ?? string.Empty; }
        }
    }

    public class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "sdcard")); }
        }

        public static Java.IO.File DataDirectory
        {
            get { return new Java.IO.File(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "data")); }
        }
    }

    public class Message
    {
        public int What { get; set; }
    }

    /// <summary>Delivers messages to HandleMessage on the UI thread.</summary>
    public class Handler
    {
        public Handler()
        {
            if (!Looper.OnUiThread)
                throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
        }

        public virtual void HandleMessage(Message msg)
        {
        }

        public bool SendEmptyMessageDelayed(int what, long delayMillis)
        {
            Looper.Post(() => HandleMessage(new Message { What = what }), delayMillis);
            return true;
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        /// <summary>Ends the app's process, which is the host's.</summary>
        public static void KillProcess(int pid)
        {
            // The pid is ignored and the host's whole process ends, whereas Android kills only the
            // process with that id.
            Device.Kill();
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>ANDROID_ID comes from the variable DEVICE_ANDROID_ID.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Every other setting name gives null here, while Android returns the stored value
                // of that secure setting.
                return name == AndroidId ? System.Environment.GetEnvironmentVariable("DEVICE_ANDROID_ID") : null;
            }
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        static bool updated;

        /// <summary>Gives the libraries' resource fields the app's ids, once.</summary>
        public static void UpdateIdValues()
        {
            if (updated)
                return;
            updated = true;
            ResourceTable.Designer.GetMethod("UpdateIdValues").Invoke(null, null);
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density
        {
            // Always 1, the baseline density, whatever the screen; Android reports the real
            // device's scale factor.
            get { return 1f; }
        }
    }

    /// <summary>Writes to the device's logcat.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) { return Device.Log("D", tag, msg); }
        public static int Info(string tag, string msg) { return Device.Log("I", tag, msg); }
        public static int Warn(string tag, string msg) { return Device.Log("W", tag, msg); }
        public static int Error(string tag, string msg) { return Device.Log("E", tag, msg); }
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0
    }

    public class Typeface
    {
        public static Typeface Default
        {
            get { return new Typeface(); }
        }
    }
}

namespace Android.Media
{
    public class MediaPlayer
    {
        string name;

        /// <summary>A player for one of the app's raw sounds.</summary>
        public static MediaPlayer Create(Android.Content.Context context, int resid)
        {
            return new MediaPlayer { name = ResourceTable.Name("Raw", resid) };
        }

        public void Start()
        {
            // No sound is played; the device only records the raw resource's name. Release frees
            // nothing either, while Android plays the audio and frees the player's resources.
            Device.Note("sound", name);
        }

        public void Release()
        {
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        internal string path;

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri { path = file.AbsolutePath };
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }

    public class String : Object
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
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

// Namespaces the app names in its using directives and calls nothing of.
namespace Android.Text { class Unused { } }
namespace Android.Views.InputMethods { class Unused { } }
namespace Android.Views.Animations { class Unused { } }
namespace Android.Webkit { class Unused { } }
