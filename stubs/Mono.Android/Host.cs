// A stand-in for an Android device, not Android itself: the host that starts the app as Android
// does, runs its UI thread, and lets a person drive it from a terminal (see the README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    /// <summary>The UI thread's queue: work posted to it, each item when its time comes.</summary>
    public static class Looper
    {
        static readonly object gate = new object();
        static readonly List<Tuple<DateTime, long, Action>> queue = new List<Tuple<DateTime, long, Action>>();
        static long sequence;
        static Thread uiThread;

        public static bool OnUiThread
        {
            get { return Thread.CurrentThread == uiThread; }
        }

        internal static void Prepare()
        {
            uiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
        }

        public static void Post(Action action, long delayMillis)
        {
            lock (gate)
            {
                // Due times come from the wall clock, so a change of the system clock moves them.
                // Android's Handler counts its delays in uptime, which such a change leaves alone.
                queue.Add(Tuple.Create(DateTime.UtcNow.AddMilliseconds(delayMillis), sequence++, action));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the work that is due, in order, until none is; then waits up to until for more.</summary>
        internal static void Run(DateTime until)
        {
            while (true)
            {
                Tuple<DateTime, long, Action> next;
                lock (gate)
                {
                    next = queue.OrderBy(t => t.Item1).ThenBy(t => t.Item2).FirstOrDefault();
                    DateTime now = DateTime.UtcNow;
                    if (next == null || next.Item1 > now)
                    {
                        if (now >= until)
                            return;
                        DateTime wake = next == null || next.Item1 > until ? until : next.Item1;
                        Monitor.Wait(gate, wake - now);
                        continue;
                    }
                    queue.Remove(next);
                }
                next.Item3();
            }
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Looper.Post(() => d(state), 0);
            }
        }
    }

    /// <summary>The app's resources, as aapt matches them to the fields of its Resource class.</summary>
    public static class ResourceTable
    {
        static Type designer;

        /// <summary>The app's Resource class, named by its ResourceDesigner attribute.</summary>
        public static Type Designer
        {
            get
            {
                if (designer == null)
                {
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        var attr = a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                        if (attr != null && attr.IsApplication)
                            designer = a.GetType(attr.FullName);
                    }
                }
                return designer;
            }
        }

        public static string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"); }
        }

        static FieldInfo[] Fields(string kind)
        {
            return Designer.GetNestedType(kind).GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        public static string Name(string kind, int id)
        {
            return Fields(kind).First(f => (int)f.GetValue(null) == id).Name;
        }

        public static int Id(string kind, string name)
        {
            FieldInfo field = Fields(kind).FirstOrDefault(f => f.Name == name);
            if (field == null)
                throw new InvalidDataException("no resource " + kind + "." + name);
            return (int)field.GetValue(null);
        }
    }

    /// <summary>The device: its activities, dialogs, logcat and screen, driven by typed commands.</summary>
    public static class Device
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        static readonly List<string> notes = new List<string>();
        static Assembly app;
        static TextWriter logcat;
        static TextWriter screen;
        static TextWriter control;
        static ContextMenu menu;
        static Activity menuOwner;

        /// <summary>The camera scanner waiting for a barcode (ZXing.Mobile's stand-in sets it).</summary>
        public static TaskCompletionSource<string> Camera;

        /// <summary>
        /// The app's process: starts the app as Android does (at the launcher, or at the activity
        /// an alarm names), then follows the commands until quit or the end of input. It asks the
        /// device on control for each command and says when it took it, so that no command is lost
        /// with an ending process.
        /// </summary>
        public static int Run(Assembly application, TextReader input, TextWriter output, TextWriter control, string launch)
        {
            app = application;
            screen = output;
            Device.control = control;
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // External storage, with the data folder the device is provisioned with for packages.
            Directory.CreateDirectory(Path.Combine(home, "sdcard", "data"));
            logcat = TextWriter.Synchronized(new StreamWriter(Path.Combine(home, "logcat.txt"), true) { AutoFlush = true });
            Console.SetOut(logcat);
            Console.SetError(logcat);
            Looper.Prepare();

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            if (!Guard(() => Boot(launch)))
                return 1;
            Looper.Run(DateTime.UtcNow);
            Print();

            while (true)
            {
                string line;
                Control("ready");
                while (!lines.TryTake(out line, 0))
                {
                    if (lines.IsCompleted)
                        return 0;
                    Looper.Run(DateTime.UtcNow.AddMilliseconds(50));
                }
                Control("took");
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "quit")
                    return 0;
                if (!Guard(() => Command(line)))
                    return 1;
                Print();
            }
        }

        static void Boot(string launch)
        {
            Type appType = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Application.context = application;
            application.OnCreate();
            Type launcher = launch != null ? app.GetType(launch, true) : app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>() != null && t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
            StartActivity(new Intent(application, launcher).AddFlags(ActivityFlags.NewTask));
        }

        /// <summary>Runs the UI thread's work; an exception the app leaves uncaught stops the app, as on Android.</summary>
        static bool Guard(Action work)
        {
            try
            {
                work();
                Looper.Run(DateTime.UtcNow);
                return true;
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException)
                    e = e.InnerException;
                Log("E", "AndroidRuntime", "FATAL EXCEPTION: " + e);
                screen.WriteLine("* the app stopped: " + e.GetType().Name + ": " + e.Message);
                return false;
            }
        }

        static void Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            Activity top = stack.LastOrDefault();
            switch (words[0])
            {
                case "type":
                    {
                        string[] parts = rest.Split(new[] { ' ' }, 2);
                        TextView view = Find(parts[0]) as TextView;
                        if (view != null)
                            view.Text = parts.Length > 1 ? parts[1] : string.Empty;
                        break;
                    }
                case "click":
                    {
                        View view = rest.StartsWith("\"") ? Visible(top == null ? null : top.content).FirstOrDefault(v => v.Shown == rest.Trim('"')) : Find(rest);
                        if (view == null && rest.StartsWith("\""))
                            Say("no visible view shows " + rest);
                        else if (view != null)
                            view.PerformClick();
                        break;
                    }
                case "pick":
                    {
                        string[] parts = rest.Split(' ');
                        var list = Find(parts[0]) as ListView;
                        int row;
                        if (list == null || parts.Length < 2 || !int.TryParse(parts[1], out row) || row < 0 || list.Adapter == null || row >= list.Adapter.Count)
                        {
                            Say("no such list or row: " + rest);
                            break;
                        }
                        if (list.ChoiceMode != ChoiceMode.None)
                            list.CheckedItemPosition = row;
                        list.PerformItemClick(row);
                        break;
                    }
                case "longpress":
                    {
                        View view = Find(rest);
                        if (view == null)
                            break;
                        if (!top.contextMenuViews.Contains(view))
                        {
                            Say("no context menu is registered for " + rest);
                            break;
                        }
                        menu = new ContextMenu();
                        menuOwner = top;
                        top.OnCreateContextMenu(menu, view, null);
                        break;
                    }
                case "menu":
                    {
                        MenuItem item = menu == null || menuOwner != top ? null : menu.items.FirstOrDefault(i => i.Title == rest);
                        if (item == null)
                        {
                            Say("no open menu has " + rest);
                            break;
                        }
                        menu = null;
                        top.OnContextItemSelected(item);
                        break;
                    }
                case "dialog":
                    {
                        AlertDialog dialog = dialogs.LastOrDefault();
                        if (dialog == null)
                        {
                            Say("no dialog is open");
                            break;
                        }
                        var button = dialog.buttons.FirstOrDefault(b => b.Key == rest);
                        if (button.Key == null)
                        {
                            Say("the dialog has no button " + rest);
                            break;
                        }
                        dialog.Dismiss();
                        if (button.Value != null)
                            button.Value(dialog, new DialogClickEventArgs());
                        break;
                    }
                case "scan":
                    Scan(rest, top);
                    break;
                case "back":
                    if (menu != null)
                        menu = null;
                    else if (dialogs.Count > 0)
                        dialogs.Last().Dismiss();
                    else if (top != null)
                        top.OnBackPressed();
                    break;
                case "start":
                    {
                        Type type = app.GetTypes().FirstOrDefault(t => t.Name == rest && typeof(Activity).IsAssignableFrom(t));
                        if (type == null)
                            Say("no such activity: " + rest);
                        else
                            StartActivity(new Intent(Application.Context, type).AddFlags(ActivityFlags.NewTask));
                        break;
                    }
                case "wait":
                    {
                        double seconds;
                        if (double.TryParse(rest, out seconds))
                            Looper.Run(DateTime.UtcNow.AddSeconds(seconds));
                        else
                            Say("wait takes a number of seconds");
                        break;
                    }
                case "screen":
                    break;
                default:
                    Say("no such command: " + words[0]);
                    break;
            }
        }

        /// <summary>The camera scanner takes the code when it waits; otherwise the hardware scanner sends DataWedge's intent.</summary>
        static void Scan(string code, Activity top)
        {
            TaskCompletionSource<string> camera = Interlocked.Exchange(ref Camera, null);
            if (camera != null)
            {
                camera.SetResult(code.Length == 0 ? null : code);
                return;
            }
            if (code.Length == 0)
            {
                Say("no camera scan is waiting");
                return;
            }
            // The profile's action is the one of the screen on top, or of the nearest screen below it that has one.
            string action = stack.AsEnumerable().Reverse()
                .SelectMany(a => a.GetType().GetCustomAttributes<IntentFilterAttribute>().SelectMany(f => f.Actions))
                .FirstOrDefault();
            if (action == null)
            {
                Say("no scanner profile for this screen");
                return;
            }
            Intent intent = new Intent(action)
                .PutExtra("com.motorolasolutions.emdk.datawedge.source", "scanner")
                .PutExtra("com.motorolasolutions.emdk.datawedge.data_string", code);
            top.Pause();
            top.NewIntent(intent);
            top.Resume();
        }

        static void Say(string why)
        {
            screen.WriteLine("host: " + why);
        }

        static View Find(string idName)
        {
            Activity top = stack.LastOrDefault();
            int id;
            try
            {
                id = ResourceTable.Id("Id", idName);
            }
            catch (InvalidDataException)
            {
                Say("no such id: " + idName);
                return null;
            }
            View view = Visible(top == null ? null : top.content).FirstOrDefault(v => v.Id == id);
            if (view == null)
                Say("no visible view " + idName);
            return view;
        }

        static IEnumerable<View> Visible(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible)
                yield break;
            yield return root;
            foreach (View child in root.children)
                foreach (View v in Visible(child))
                    yield return v;
        }

        /// <summary>Prints the screen: the top activity's visible views, its open dialogs, then what came since the last screen.</summary>
        static void Print()
        {
            var text = new StringBuilder();
            Activity top = stack.LastOrDefault();
            text.AppendLine("=== " + (top == null ? "(no activity)" : top.GetType().Name) + " ===");
            if (top != null)
            {
                foreach (View v in Visible(top.content).Where(v => v.Shown != null || v is ListView))
                {
                    string id = v.Id == 0 ? "-" : ResourceTable.Name("Id", v.Id);
                    text.AppendLine(("[" + id + "] " + v.GetType().Name + ": " + v.Shown).TrimEnd());
                    var list = v as ListView;
                    if (list != null && list.Adapter != null)
                        for (int i = 0; i < list.Adapter.Count; i++)
                        {
                            View row = list.Adapter.GetView(i, null, list);
                            string shown = string.Join(" ", Visible(row).Select(r => r.Shown).Where(s => !string.IsNullOrEmpty(s)));
                            text.AppendLine("  " + i + ": " + shown + (list.CheckedItemPosition == i ? "  (checked)" : string.Empty));
                        }
                }
                if (menu != null && menuOwner == top)
                    text.AppendLine("* menu: " + menu.title + " " + string.Concat(menu.items.OrderBy(i => i.Order).Select(i => "[" + i.Title + "]")));
            }
            foreach (AlertDialog d in dialogs)
                text.AppendLine("* dialog: " + d.message + " " + string.Concat(d.buttons.Select(b => "[" + b.Key + "]")));
            if (Camera != null)
                text.AppendLine("* camera: waiting for a barcode");
            lock (notes)
            {
                foreach (string note in notes)
                    text.AppendLine("* " + note);
                notes.Clear();
            }
            screen.Write(text.ToString());
            screen.Flush();
        }

        public static void Note(string kind, string text)
        {
            lock (notes)
                notes.Add(kind + ": " + text);
        }

        public static int Log(string level, string tag, string msg)
        {
            if (logcat != null)
                logcat.WriteLine(DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + level + " " + tag + ": " + msg);
            return 0;
        }

        public static void ShowDialog(AlertDialog dialog)
        {
            if (!dialogs.Contains(dialog))
                dialogs.Add(dialog);
        }

        public static void DismissDialog(AlertDialog dialog)
        {
            dialogs.Remove(dialog);
        }

        public static bool IsTaskRoot(Activity activity)
        {
            return stack.Count > 0 && stack[0] == activity;
        }

        static void Control(string what)
        {
            lock (control)
            {
                control.WriteLine("device: " + what);
                control.Flush();
            }
        }

        /// <summary>An alarm starts its activity in this process when it falls due; the device keeps it too, for a process that ends before then.</summary>
        public static void Alarm(long triggerAtMillis, Intent intent)
        {
            long delay = Math.Max(0, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis());
            Looper.Post(() => StartActivity(intent.AddFlags(ActivityFlags.NewTask)), delay);
            Control("alarm " + triggerAtMillis + " " + intent.Component.FullName);
        }

        public static void Kill()
        {
            // What the process handed on before it ended (an installer's intent) still shows.
            lock (notes)
                foreach (string note in notes)
                    screen.WriteLine("* " + note);
            screen.WriteLine("* the app's process ended");
            screen.Flush();
            logcat.Flush();
            Environment.Exit(0);
        }

        /// <summary>Starts an activity once the UI thread's current work is done, as Android does.</summary>
        public static void StartActivity(Intent intent)
        {
            // An APK that ActionView would open only becomes an install note on the next printed
            // screen, and this method then returns. On Android, the package installer would handle
            // this intent.
            if (intent.Action == Intent.ActionView && intent.Type == "application/vnd.android.package-archive")
            {
                Note("install", intent.Data.path);
                return;
            }
            // An intent without a component is never checked against the activities' intent
            // filters here, so every implicit intent throws. Android resolves an implicit intent
            // and throws ActivityNotFoundException only when no activity matches.
            if (intent.Component == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
            Looper.Post(() => Launch(intent), 0);
        }

        static void Launch(Intent intent)
        {
            Type type = intent.Component;
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            // SingleInstance has no rule of its own here, so such an activity can get a second
            // instance. Android keeps at most one instance of it, in a task of its own.
            var mode = attr == null ? Android.Content.PM.LaunchMode.Multiple : attr.LaunchMode;
            Activity top = stack.LastOrDefault();
            Activity existing = stack.LastOrDefault(a => a.GetType() == type && !a.finishing);

            if ((intent.Flags & ActivityFlags.ClearTask) != 0 && (intent.Flags & ActivityFlags.NewTask) != 0)
            {
                if (top != null)
                    top.Pause();
                foreach (Activity a in stack.AsEnumerable().Reverse().ToList())
                    Remove(a);
                existing = top = null;
            }

            bool singleTop = mode == Android.Content.PM.LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0;
            bool clearTop = mode == Android.Content.PM.LaunchMode.SingleTask || (singleTop && (intent.Flags & ActivityFlags.ClearTop) != 0);
            if (existing != null && ((intent.Flags & ActivityFlags.ReorderToFront) != 0 || clearTop || (singleTop && existing == top)))
            {
                top.Pause();
                if (clearTop)
                    foreach (Activity a in stack.Skip(stack.IndexOf(existing) + 1).Reverse().ToList())
                        Remove(a);
                stack.Remove(existing);
                stack.Add(existing);
                existing.NewIntent(intent);
                existing.Resume();
                return;
            }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (top != null)
                top.Pause();
            stack.Add(activity);
            activity.Create();
            if (!activity.finishing)
                activity.Resume();
            if (top != null && stack.Contains(top))
                top.Stop();
        }

        /// <summary>Ends an activity once the UI thread's current work is done; the one below it resumes.</summary>
        public static void Finish(Activity activity)
        {
            Looper.Post(() =>
            {
                if (!stack.Contains(activity))
                    return;
                bool wasTop = stack.Last() == activity;
                if (wasTop)
                    activity.Pause();
                // The finished activity is stopped and destroyed before the one below it resumes.
                // On Android the one below resumes first, and the finished one's onStop and
                // onDestroy come after.
                Remove(activity);
                if (wasTop && stack.Count > 0)
                    stack.Last().Resume();
            }, 0);
        }

        static void Remove(Activity activity)
        {
            stack.Remove(activity);
            dialogs.RemoveAll(d => d.owner == activity);
            activity.finishing = true;
            activity.Stop();
            activity.Destroy();
        }
    }
}
