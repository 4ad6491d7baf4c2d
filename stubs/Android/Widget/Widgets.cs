// Stand-in for Android.Widget (Mono.Android): text, image, button and layout views that keep what is set, seek/progress bars, adapters and list views, Toast
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0, Vertical = 1
    }

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The defStyleAttr argument is dropped here, whereas Android applies that default style
        /// when it builds the view.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Hint { get; set; }
        public Color TextColor { get; private set; } = Color.Black;
        public float TextSize { get; set; } = 14;
        public ComplexUnitType TextSizeUnit { get; private set; } = ComplexUnitType.Sp;
        public Typeface Typeface { get; set; }
        public TypefaceStyle TypefaceStyle { get; private set; }

        public string Text
        {
            get => text;
            set
            {
                var before = text.Length;
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.Length));
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(Text);
            set => Text = value?.ToString();
        }

        public void SetText(string value) { Text = value; }
        public void SetText(int resid) { Text = Context.GetString(resid); }
        public void SetTextColor(Color color) { TextColor = color; }
        public void SetTextSize(ComplexUnitType unit, float size) { TextSizeUnit = unit; TextSize = size; }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
        internal override string ScreenLine() => string.IsNullOrEmpty(Text) ? null : Text.Length > 300 ? Text.Substring(0, 300) + "..." : Text;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override string ScreenLine() => "\u00ab" + (Text.Length > 0 ? Text : "hint: " + Hint) + "\u00bb";
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override string ScreenLine() => "<" + Text + ">";
    }

    public class ImageView : View
    {
        public enum ScaleType
        {
            Matrix, FitXy, FitStart, FitCenter, FitEnd, Center, CenterCrop, CenterInside
        }

        Drawable drawable;
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public string ImageSource { get; set; }
        public Color? ColorFilter { get; private set; }
        public ScaleType Scale { get; private set; }
        public bool AdjustViewBounds { get; private set; }
        public Drawable Drawable => ImageSource == null ? null : drawable?.Source == ImageSource ? drawable : new BitmapDrawable((Bitmap)null) { Source = ImageSource };

        public void SetImageResource(int resId)
        {
            ImageSource = Host.Describe("drawable", resId);
            drawable = null;
        }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageSource = bm?.Source;
            drawable = bm == null ? null : new BitmapDrawable(bm);
        }

        public virtual void SetImageDrawable(Drawable d)
        {
            drawable = d;
            ImageSource = d == null ? null : d.Source ?? d.GetType().Name;
            if (d != null)
            {
                d.Source = ImageSource;
            }
        }

        public void SetImageURI(Android.Net.Uri uri) { ImageSource = uri?.ToString(); }
        /// <summary>
        /// The PorterDuff mode is ignored and only the color is kept, unlike Android, where the
        /// mode decides how the color blends with the image.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = color; }
        public void SetColorFilter(Color color) { ColorFilter = color; }
        public void ClearColorFilter() { ColorFilter = null; }
        public void SetScaleType(ScaleType scaleType) { Scale = scaleType; }
        public void SetAdjustViewBounds(bool adjustViewBounds) { AdjustViewBounds = adjustViewBounds; }
        internal override string ScreenLine() => ImageSource ?? "[image]";
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Orientation Orientation { get; set; }
        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
            public int Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Does nothing in this stub, while Android scrolls the content to the given offsets.
        /// </summary>
        public void ScrollTo(int x, int y) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
        internal virtual void OnProgress(bool fromUser) { }

        public int Progress
        {
            get => progress;
            // The value is clamped to 0..Max as on Android, but OnProgress runs on every set, even
            // when the value does not change, while Android notifies only on a real change.
            // Example: with Max 100 and progress 0, setting 150 twice stores 100 both times and
            // raises SeekBar.ProgressChanged twice here, but once on Android.
            set { progress = Math.Max(0, Math.Min(Max, value)); OnProgress(false); }
        }

        public void SetProgress(int value, bool animate) { Progress = value; }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        internal override void OnProgress(bool fromUser) { ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser)); }
        internal override string ScreenLine() => "seek " + Progress + "/" + Max;

        /// <summary>
        /// A drag on Android raises one change with fromUser true, but here SetProgress first
        /// raises ProgressChanged with fromUser false and then OnProgress raises it again with
        /// fromUser true.
        /// </summary>
        public void Slide(int progress)
        {
            SetProgress(progress, false);
            OnProgress(true);
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public virtual long GetItemId(int position) => position;
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public void NotifyDataSetChanged() { Changed?.Invoke(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly List<T> items;
        readonly int resource;
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { Context = context; resource = textViewResourceId; items = objects.ToList(); }
        public Context Context { get; }
        public override int Count => items.Count;
        public override T this[int position] => items[position];
        public override Java.Lang.Object GetItem(int position) => items[position]?.ToString();
        public void Add(T item) { items.Add(item); NotifyDataSetChanged(); }
        public void Clear() { items.Clear(); NotifyDataSetChanged(); }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is never reused, so each call inflates or creates a new view, whereas
            // Android's ArrayAdapter reuses a non-null convertView.
            View view = Host.ResourceName("layout", resource) != null ? LayoutInflater.From(Context).Inflate(resource, parent, false) : new TextView(Context);
            // With only a layout resource, Android requires the inflated root to be a TextView and
            // throws IllegalStateException otherwise. This stub instead takes the first TextView
            // anywhere in the tree and leaves the view unchanged when there is none.
            var text = view as TextView ?? Flatten(view).OfType<TextView>().FirstOrDefault();
            if (text != null)
            {
                text.Text = items[position]?.ToString();
            }
            return view;
        }

        static IEnumerable<View> Flatten(View v) => new[] { v }.Concat(v is ViewGroup g ? g.Children.SelectMany(Flatten) : new View[0]);
    }

    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        internal override bool IsList => true;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                adapter.Changed += Bind;
                Bind();
            }
        }

        /// <summary>
        /// Every item gets a view up front, and all views are rebuilt on each change, while
        /// Android's ListView creates views only for visible rows and recycles them.
        /// </summary>
        internal virtual void Bind()
        {
            RemoveAllViews();
            for (int i = 0; i < adapter.Count; i++)
            {
                int position = i;
                var view = adapter.GetView(i, null, this);
                view.Click += (s, e) => PerformItemClick(view, position, adapter.GetItemId(position));
                AddView(view);
            }
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public void NotifyDataSetChanged() { Changed?.Invoke(); }
    }

    public class ExpandableListView : ListView
    {
        BaseExpandableListAdapter adapter;
        readonly HashSet<int> expanded = new HashSet<int>();
        public ExpandableListView(Context context) : base(context) { }
        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetAdapter(BaseExpandableListAdapter expandableAdapter)
        {
            adapter = expandableAdapter;
            adapter.Changed += Bind;
            Bind();
        }

        internal override void Bind()
        {
            RemoveAllViews();
            expanded.RemoveWhere(g => g >= adapter.GroupCount);
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                int group = g;
                var view = adapter.GetGroupView(g, expanded.Contains(g), null, this);
                view.Click += (s, e) => { if (IsGroupExpanded(group)) CollapseGroup(group); else ExpandGroup(group); };
                AddView(view);
                if (!expanded.Contains(g))
                {
                    continue;
                }
                int count = adapter.GetChildrenCount(g);
                for (int c = 0; c < count; c++)
                {
                    AddView(adapter.GetChildView(g, c, c == count - 1, null, this));
                }
            }
        }

        public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);
        public bool ExpandGroup(int groupPosition) { var added = expanded.Add(groupPosition); Bind(); return added; }
        public bool CollapseGroup(int groupPosition) { var removed = expanded.Remove(groupPosition); Bind(); return removed; }
    }

    public enum ToastLength
    {
        Short = 0, Long = 1
    }

    public class Toast : Java.Lang.Object, IHostShown
    {
        static Toast current;
        Toast(string text) { Text = text; }
        public string Text { get; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        /// <summary>
        /// The duration is ignored and the toast never hides by itself: Showing stays true until
        /// Cancel or another toast's Show, whereas Android removes a toast after the short or long
        /// delay.
        /// </summary>
        public void Show() { current = this; Host.Show(this); }
        public void Cancel() { if (current == this) current = null; }
        public string ScreenText => Text;
        public bool Showing => current == this;
        public bool Press(string label) => false;
    }
}
