// A stand-in for Android's views and widgets (Mono.Android), not Android itself: views are plain
// objects made from the app's layout XML, and the host (Host.cs) prints them as the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum Keycode
    {
        Back = 4,
        Del = 67
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    public class Display
    {
        public SurfaceOrientation Rotation
        {
            // This is always Rotation0, whatever way the screen is turned. On Android the value
            // follows the display's actual rotation.
            get { return SurfaceOrientation.Rotation0; }
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : IWindowManager
    {
        public Display DefaultDisplay
        {
            get { return new Display(); }
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IContextMenuContextMenuInfo
    {
    }

    public interface IContextMenu
    {
        IContextMenu SetHeaderTitle(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    class ContextMenu : IContextMenu
    {
        internal string title;
        internal readonly List<MenuItem> items = new List<MenuItem>();

        public IContextMenu SetHeaderTitle(string title)
        {
            this.title = title;
            return this;
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The group id is dropped here. Android's menu items keep it and report it as their
            // group.
            var item = new MenuItem { ItemId = itemId, Order = order, Title = title };
            items.Add(item);
            return item;
        }
    }

    class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public int Order { get; set; }
        public string Title { get; set; }
    }

    public class View : Java.Lang.Object
    {
        internal readonly List<View> children = new List<View>();

        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public Java.Lang.Object Tag { get; set; }

        public event EventHandler Click;

        internal void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        public View FindViewById(int id)
        {
            if (Id == id)
                return this;
            return children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public bool RequestFocus()
        {
            // This always returns true and moves no focus. On Android the result says whether the
            // view actually took focus.
            return true;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        /// <summary>What the screen shows of this view.</summary>
        internal virtual string Shown
        {
            get { return null; }
        }
    }

    public class ViewGroup : View
    {
        public void AddView(View child)
        {
            children.Add(child);
        }

        public void RemoveAllViews()
        {
            children.Clear();
        }
    }

    /// <summary>Makes views from the app's layout XML (Resources/layout/NAME.xml).</summary>
    public class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal LayoutInflater(Android.Content.Context context)
        {
        }

        public static LayoutInflater FromContext(Android.Content.Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            View view = Make(XDocument.Load(Path.Combine(ResourceTable.Folder, "layout", ResourceTable.Name("Layout", resource) + ".xml")).Root);
            // Given a root, Android's Inflate attaches the view and returns the root. This stub
            // returns the inflated view itself either way.
            if (root != null)
                root.AddView(view);
            return view;
        }

        View Make(XElement e)
        {
            // Attributes written on the include element, such as android:id, are not applied here.
            // Android lets them override the included layout's root.
            if (e.Name.LocalName == "include")
                return Inflate(ResourceTable.Id("Layout", ((string)e.Attribute("layout")).Split('/')[1]), null);

            View view;
            switch (e.Name.LocalName)
            {
                case "TextView": view = new Android.Widget.TextView(); break;
                case "EditText": view = new Android.Widget.EditText(); break;
                case "Button": view = new Android.Widget.Button(); break;
                case "ImageButton": view = new Android.Widget.ImageButton(); break;
                case "ProgressBar": view = new Android.Widget.ProgressBar(); break;
                case "ListView":
                    view = new Android.Widget.ListView { ChoiceMode = (string)e.Attribute(android + "choiceMode") == "singleChoice" ? Android.Widget.ChoiceMode.Single : Android.Widget.ChoiceMode.None };
                    break;
                case "LinearLayout": view = new Android.Widget.LinearLayout(); break;
                default: throw new InvalidDataException("no such view: " + e.Name.LocalName);
            }

            string id = (string)e.Attribute(android + "id");
            if (id != null)
                view.Id = ResourceTable.Id("Id", id.Split('/')[1]);

            string text = (string)e.Attribute(android + "text");
            if (text != null)
                ((Android.Widget.TextView)view).Text = text.StartsWith("@string/")
                    ? new Android.Content.Res.Resources().GetString(ResourceTable.Id("String", text.Substring(8)))
                    : text;

            string visibility = (string)e.Attribute(android + "visibility");
            if (visibility != null)
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);

            foreach (XElement child in e.Elements())
                view.children.Add(Make(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1
    }

    public class TextView : View
    {
        string text = string.Empty;

        public enum BufferType
        {
            Normal = 0
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; }
        }

        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style)
        {
        }

        public void SetTextAppearance(Android.Content.Context context, int resId)
        {
        }

        public void SetMaxHeight(int maxHeight)
        {
        }

        internal override string Shown
        {
            get { return text; }
        }
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }

    public class ImageButton : View
    {
        public void SetImageResource(int resId)
        {
        }

        internal override string Shown
        {
            get { return string.Empty; }
        }
    }

    public class ProgressBar : View
    {
        public int Progress { get; set; }

        internal override string Shown
        {
            get { return Progress + "%"; }
        }
    }

    public class LinearLayout : ViewGroup
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; private set; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void PerformItemClick(int position)
        {
            if (ItemClick != null)
                ItemClick(this, new ItemClickEventArgs(position));
        }
    }

    public class ListView : AdapterView
    {
        public const int InvalidPosition = -1;

        BaseAdapter adapter;

        /// <summary>A new adapter leaves no row checked.</summary>
        public BaseAdapter Adapter
        {
            get { return adapter; }
            set { adapter = value; CheckedItemPosition = InvalidPosition; }
        }

        public ChoiceMode ChoiceMode { get; set; }
        public int CheckedItemPosition { get; internal set; } = -1;
    }

    public class Toast
    {
        string text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show()
        {
            // Nothing shows at once: the text waits as a note for the next printed screen, and the
            // length and gravity are ignored. Android shows the toast over the current screen for
            // its given length.
            Device.Note("toast", text);
        }
    }
}
