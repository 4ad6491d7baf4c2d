// Stand-in for Android.Views (Mono.Android): View, ViewGroup, LayoutInflater (inflates Resources/layout XML), menus, motion and key events, window
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0, Invisible = 4, Gone = 8
    }

    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0, Exactly = 1073741824, AtMost = int.MinValue
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x = 0, float y = 0) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public class KeyEvent : Java.Lang.Object
    {
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        /// <summary>
        /// This stub ignores the attribute set and style arguments, whereas Android views read
        /// their XML attributes in these constructors.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        int width, height;
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focused { get; private set; }
        public object Tag { get; set; }
        internal string Name { get; set; }
        public float Alpha { get; set; } = 1;
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public Java.Lang.Object WindowToken { get; } = new Java.Lang.Object();
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        /// <summary>
        /// Android reports 0 for Width and Height until the view has been laid out, but this stub
        /// falls back first to the layout params' positive size. After that it uses the size set by
        /// Layout, and finally the display width (or ContentHeight for Height).
        /// </summary>
        public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : width > 0 ? width : Android.Content.Res.Resources.Instance.DisplayMetrics.WidthPixels;
        public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : height > 0 ? height : ContentHeight();
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        internal virtual int ContentHeight() => 60;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        internal virtual bool Tappable => Click != null || LongClick != null;
        internal virtual string ScreenLine() => null;

        public virtual bool PerformClick()
        {
            if (Click == null || !Enabled)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            if (LongClick == null)
            {
                return false;
            }
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Here an Up event on its own triggers PerformClick, whereas Android clicks only when
            // a press that began with Down inside a clickable view is released.
            if (e.Action == MotionEventActions.Up)
            {
                return PerformClick();
            }
            return Tappable;
        }

        public View FindViewById(int id) => FindById(id);

        public T FindViewById<T>(int id) where T : View
        {
            var v = FindById(id);
            if (v != null && !(v is T))
            {
                throw new InvalidCastException("Unable to convert instance of type '" + v.GetType().FullName + "' to type '" + typeof(T).FullName + "'.");
            }
            return (T)v;
        }

        internal virtual View FindById(int id) => Id == id && id != -1 ? this : null;

        public void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }
        public void SetBackgroundResource(int resid) { Background = new GradientDrawable { Source = Host.Describe("drawable", resid) }; }
        public void SetBackgroundDrawable(Drawable d) { Background = d; }
        /// <summary>
        /// This stub always grants focus and returns true, unlike Android, which returns false for
        /// a view that is not focusable.
        /// </summary>
        public bool RequestFocus() { Focused = true; return true; }
        public void ClearFocus() { Focused = false; }
        public void Invalidate() { }
        public void RequestLayout() { }
        /// <summary>
        /// Padding is discarded in this stub, whereas Android stores it and applies it during
        /// measure, layout and drawing.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public bool Post(Action action) { Host.Post(action); return true; }
        /// <summary>
        /// The delay is ignored here and the action is queued like Post, whereas Android waits at
        /// least delayMillis before running it.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis) { Host.Post(action); return true; }
        /// <summary>
        /// Measure does nothing in this stub, so MeasuredWidth and MeasuredHeight just mirror Width
        /// and Height instead of a computed measure pass.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public virtual bool CanScrollHorizontally(int direction) => false;

        public void Layout(int l, int t, int r, int b)
        {
            int ow = width, oh = height;
            width = r - l;
            height = b - t;
            if (ow != width || oh != height)
            {
                OnSizeChanged(width, height, ow, oh);
            }
        }

        /// <summary>
        /// This stub's Draw only calls OnDraw, whereas Android also draws the background and, for a
        /// ViewGroup, its children.
        /// </summary>
        public void Draw(Canvas canvas) { OnDraw(canvas); }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public int ChildCount { get { lock (children) return children.Count; } }
        public View GetChildAt(int index) { lock (children) return index >= 0 && index < children.Count ? children[index] : null; }
        internal View[] Children { get { lock (children) return children.ToArray(); } }
        internal virtual IEnumerable<View> ScreenChildren => Children;
        internal virtual bool IsList => false;
        internal override int ContentHeight() => Math.Max(1, Children.Where(c => c.Visibility != ViewStates.Gone).Sum(c => c.Height));

        public void AddView(View child) { AddView(child, -1); }
        public void AddView(View child, ViewGroup.LayoutParams layoutParams) { child.LayoutParameters = layoutParams; AddView(child, -1); }
        public void AddView(View child, int width, int height) { AddView(child, new LayoutParams(width, height)); }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = child.LayoutParameters ?? GenerateLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            lock (children)
            {
                children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            }
        }

        public virtual void RemoveView(View view)
        {
            lock (children)
            {
                if (children.Remove(view))
                {
                    view.Parent = null;
                }
            }
        }

        public void RemoveViewAt(int index) { RemoveView(GetChildAt(index)); }

        public virtual void RemoveAllViews()
        {
            foreach (var c in Children)
            {
                RemoveView(c);
            }
        }

        internal virtual LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);
        /// <summary>
        /// This stub's ViewGroup does not override DispatchTouchEvent, so its touches are not
        /// routed to children and this hook is not consulted there, unlike Android.
        /// </summary>
        public virtual bool OnInterceptTouchEvent(MotionEvent e) => false;

        internal override View FindById(int id)
        {
            if (Id == id && id != -1)
            {
                return this;
            }
            foreach (var c in Children)
            {
                var v = c.FindById(id);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin, TopMargin, RightMargin, BottomMargin;
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    public sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly XAttribute[] attributes;
        internal XmlAttributeSet(XElement element) { attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray(); }
        public int AttributeCount => attributes.Length;
        public string GetAttributeName(int index) => attributes[index].Name.LocalName;
        public string GetAttributeValue(int index) => attributes[index].Value;
        public string GetAttributeValue(string namespaceUri, string name) => attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
        public string this[string name] => GetAttributeValue(null, name);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Host.LoadXml("layout", resource).Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                AddChildren(element, root);
                return root;
            }
            var view = Build(element, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        void AddChildren(XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "include")
                {
                    var id = Host.ResourceId("layout", Host.RefName(child.Attribute("layout")?.Value));
                    var included = Host.LoadXml("layout", id).Root;
                    if (included.Name.LocalName == "merge")
                    {
                        AddChildren(included, group);
                        continue;
                    }
                    var v = Build(included, group);
                    Apply(v, new XmlAttributeSet(child));
                    group.AddView(v);
                    continue;
                }
                group.AddView(Build(child, group));
            }
        }

        View Build(XElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(element);
            var type = Host.ViewType(element.Name.LocalName);
            if (type == null)
            {
                throw new InflateException("Error inflating class " + element.Name.LocalName);
            }
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            var view = (View)(ctor != null ? ctor.Invoke(new object[] { Context, attrs }) : Activator.CreateInstance(type, Context));
            int w = Size(attrs["layout_width"]), h = Size(attrs["layout_height"]);
            view.LayoutParameters = parent != null ? parent.GenerateLayoutParams(w, h) : new ViewGroup.LayoutParams(w, h);
            Apply(view, attrs);
            if (view is ViewGroup group)
            {
                AddChildren(element, group);
            }
            return view;
        }

        static int Size(string value)
        {
            if (value == null || value == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            if (value == "match_parent" || value == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            // Every unit other than px, including sp, is multiplied by Density in this stub,
            // whereas Android scales sp by ScaledDensity. Example: "16dp" at density 2 gives 32.
            return float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f)
                ? (int)(value.EndsWith("px") ? f : f * Android.Content.Res.Resources.Instance.DisplayMetrics.Density) : ViewGroup.LayoutParams.WrapContent;
        }

        /// <summary>
        /// This stub applies only id, visibility, background, text, hint, src or srcCompat, max and
        /// orientation, whereas Android views read every attribute they support.
        /// </summary>
        void Apply(View view, XmlAttributeSet attrs)
        {
            var id = attrs["id"];
            if (id != null)
            {
                view.Id = Host.ResourceId("id", Host.RefName(id), true);
            }
            var visibility = attrs["visibility"];
            if (visibility != null)
            {
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
            var background = attrs["background"];
            if (background != null)
            {
                view.Background = background.StartsWith("@drawable") ? new GradientDrawable { Source = "drawable/" + Host.RefName(background) } : new ColorDrawable(new Color(Android.Content.Res.Resources.Instance.ParseColorValue(background)));
            }
            if (view is Android.Widget.TextView text)
            {
                var t = attrs["text"];
                if (t != null)
                {
                    text.Text = Android.Content.Res.Resources.Instance.ResolveText(t);
                }
                var hint = attrs["hint"];
                if (hint != null)
                {
                    text.Hint = Android.Content.Res.Resources.Instance.ResolveText(hint);
                }
            }
            var src = attrs["src"] ?? attrs["srcCompat"];
            if (src != null && view is Android.Widget.ImageView image)
            {
                image.ImageSource = "drawable/" + Host.RefName(src);
            }
            if (view is Android.Widget.SeekBar seek && attrs["max"] != null)
            {
                seek.Max = int.Parse(attrs["max"]);
            }
            if (view is Android.Widget.LinearLayout linear && attrs["orientation"] != null)
            {
                linear.Orientation = attrs["orientation"] == "vertical" ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;
            }
        }
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsChecked { get; }
        bool IsVisible { get; }
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void RemoveItem(int id);
        void Clear();
    }

    public sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, string title, int groupId = 0) { ItemId = itemId; Title = title ?? ""; GroupId = groupId; }
        public int ItemId { get; }
        public int GroupId { get; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public bool IsChecked { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public override string ToString() => Title;
    }

    public sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        /// <summary>
        /// The order argument is ignored and items simply keep insertion order, whereas Android
        /// sorts menu items by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem(itemId, title, groupId); Items.Add(i); return i; }
        public void RemoveItem(int id) { Items.RemoveAll(i => i.ItemId == id); }
        public void Clear() { Items.Clear(); }

        internal MenuItem Find(string label) => Items.FirstOrDefault(i => i.IsVisible && (i.Title == label || Host.Describe("id", i.ItemId) == label));
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu)
        {
            // Every item element at any depth is added flat with group 0, whereas Android builds
            // submenus and groups from the nesting.
            foreach (var item in Host.LoadXml("menu", menuRes).Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var a = new XmlAttributeSet(item);
                var mi = (MenuItem)menu.Add(0, Host.ResourceId("id", Host.RefName(a["id"]), true), 0, Android.Content.Res.Resources.Instance.ResolveText(a["title"]));
                mi.Icon = a["icon"];
            }
        }
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            var m = Android.Content.Res.Resources.Instance.DisplayMetrics;
            outMetrics.Density = m.Density;
            outMetrics.ScaledDensity = m.ScaledDensity;
            outMetrics.DensityDpi = m.DensityDpi;
            outMetrics.WidthPixels = m.WidthPixels;
            outMetrics.HeightPixels = m.HeightPixels;
        }

        public int Width => Android.Content.Res.Resources.Instance.DisplayMetrics.WidthPixels;
        public int Height => Android.Content.Res.Resources.Instance.DisplayMetrics.HeightPixels;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool Showing { get; private set; }
        public void ShowSoftInputFromInputMethod(Java.Lang.Object token, int flags) { Showing = true; }
        public bool ShowSoftInput(View view, int flags) { Showing = true; return true; }
        /// <summary>
        /// The token and flags are not checked in this stub, which only toggles Showing.
        /// </summary>
        public bool HideSoftInputFromWindow(Java.Lang.Object windowToken, int flags) { Showing = false; return true; }
    }
}
