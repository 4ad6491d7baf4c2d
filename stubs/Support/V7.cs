// Stand-in for the Android Support v7 libraries (Xamarin.Android.Support.v7.AppCompat, RecyclerView, CardView): AppCompatActivity, ActionBar, AlertDialog, Toolbar, RecyclerView binding through the app's adapters, PopupMenu, SearchView
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        readonly Android.Support.V7.Widget.Toolbar toolbar;
        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar) { this.toolbar = toolbar; }
        public string Title { get => toolbar.Title; set => toolbar.Title = value; }
        /// <summary>
        /// This value is kept only on this ActionBar and never passed to the toolbar, unlike
        /// AppCompat, where a toolbar-backed action bar shows its subtitle on the Toolbar.
        /// </summary>
        public string Subtitle { get; set; }
        public bool IsShowing => toolbar.Visibility == ViewStates.Visible;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { toolbar.HomeAsUp = showHomeAsUp; }
        /// <summary>
        /// This call and SetHomeButtonEnabled do nothing here, whereas AppCompat changes the action
        /// bar's display options.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayShowTitleEnabled(bool showTitle) { toolbar.ShowTitle = showTitle; }
        public void Hide() { toolbar.Visibility = ViewStates.Gone; }
        public void Show() { toolbar.Visibility = ViewStates.Visible; }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        string title;
        public ActionBar SupportActionBar { get; private set; }

        public override string Title
        {
            get => title;
            set
            {
                title = value;
                if (SupportActionBar != null)
                {
                    SupportActionBar.Title = value;
                }
            }
        }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null)
            {
                string label = title ?? (GetType().GetCustomAttributes(typeof(ActivityAttribute), false).FirstOrDefault() as ActivityAttribute)?.Label;
                try
                {
                    toolbar.Title = Resources.ResolveText(label);
                }
                catch (Android.Content.Res.Resources.NotFoundException)
                {
                    toolbar.Title = label;
                }
                toolbar.NavigationClick += (s, e) => OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, "home"));
            }
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        protected AlertDialog(Context context) : base(context) { }

        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context) { }
            protected override Android.App.AlertDialog NewDialog(Context context) => new AlertDialog(context);
            public new AlertDialog Create() => (AlertDialog)base.Create();
            public new AlertDialog Show() => (AlertDialog)base.Show();
        }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        internal bool HomeAsUp, ShowTitle = true;
        public event EventHandler NavigationClick;
        internal override bool Tappable => HomeAsUp || base.Tappable;
        internal override string ScreenLine() => HomeAsUp || (ShowTitle && !string.IsNullOrEmpty(Title)) ? (HomeAsUp ? "<- " : "") + (ShowTitle ? Title : "") : null;

        public override bool PerformClick()
        {
            if (HomeAsUp && NavigationClick != null)
            {
                NavigationClick(this, EventArgs.Empty);
                return true;
            }
            return base.PerformClick();
        }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public float CardElevation { get; set; }
        public float Radius { get; set; }
        public bool UseCompatPadding { get; set; }
        public Color CardBackgroundColor { get; private set; }
        public void SetCardBackgroundColor(int color) { CardBackgroundColor = new Color(color); }
        public void SetCardBackgroundColor(Color color) { CardBackgroundColor = color; }
    }

    public class AppCompatSeekBar : SeekBar
    {
        public AppCompatSeekBar(Context context) : base(context) { }
        public AppCompatSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }
    }

    public class PopupMenu : Java.Lang.Object, IHostShown, IHostOwned
    {
        readonly Context context;
        Context IHostOwned.Owner => context;
        public PopupMenu(Context context, View anchor) { this.context = context; Anchor = anchor; }
        public View Anchor { get; }
        public IMenu Menu { get; } = new Android.Views.Menu();
        public MenuInflater MenuInflater => new MenuInflater(context);
        public bool Showing { get; private set; }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;
        public void Inflate(int menuRes) { MenuInflater.Inflate(menuRes, Menu); }
        public void Show() { Showing = true; Host.Show(this); }

        public void Dismiss()
        {
            if (Showing)
            {
                Showing = false;
                DismissEvent?.Invoke(this, new DismissEventArgs(this));
            }
        }

        public string ScreenText => string.Join("\n", ((Android.Views.Menu)Menu).Items.Where(i => i.IsVisible).Select(i => "- " + i.Title + " [" + Host.ResourceName("id", i.ItemId) + "]"));

        public bool Press(string label)
        {
            var item = ((Android.Views.Menu)Menu).Find(label);
            if (item == null)
            {
                return false;
            }
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            return true;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu) { Menu = menu; }
            public PopupMenu Menu { get; }
        }
    }

    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        LayoutManager layout;
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        public readonly List<ItemDecoration> ItemDecorations = new List<ItemDecoration>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override bool IsList => true;
        public bool HasFixedSize { get; set; }
        public bool NestedScrollingEnabled { get; set; } = true;
        public Adapter GetAdapter() => adapter;
        public LayoutManager GetLayoutManager() => layout;
        public void SetLayoutManager(LayoutManager layout) { this.layout = layout; }
        public void AddItemDecoration(ItemDecoration decor) { ItemDecorations.Add(decor); }
        /// <summary>
        /// Both scroll methods do nothing in this stub, while RecyclerView scrolls to the given
        /// position.
        /// </summary>
        public void ScrollToPosition(int position) { }
        public void SmoothScrollToPosition(int position) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Views.Remove(this);
            this.adapter = adapter;
            adapter?.Views.Add(this);
            Bind();
        }

        /// <summary>
        /// A holder is created and bound for every item, with or without a layout manager.
        /// RecyclerView creates holders only for visible items, recycles them, and lays out nothing
        /// when no layout manager is set.
        /// </summary>
        internal void Bind()
        {
            lock (holders)
            {
                RemoveAllViews();
                holders.Clear();
                for (int i = 0; adapter != null && i < adapter.ItemCount; i++)
                {
                    var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                    holder.Position = i;
                    holder.ItemViewType = adapter.GetItemViewType(i);
                    adapter.OnBindViewHolder(holder, i);
                    holders.Add(holder);
                    AddView(holder.ItemView);
                }
            }
        }

        internal void Rebind(int position)
        {
            lock (holders)
            {
                if (position < 0 || position >= holders.Count || holders.Count != adapter.ItemCount)
                {
                    Bind();
                    return;
                }
                adapter.OnBindViewHolder(holders[position], position);
            }
        }

        public ViewHolder FindViewHolderForAdapterPosition(int position) { lock (holders) return position >= 0 && position < holders.Count ? holders[position] : null; }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            /// <summary>
            /// This can be set at any time here, whereas RecyclerView throws IllegalStateException
            /// if it changes while observers are registered.
            /// </summary>
            public bool HasStableIds { get; set; }
            public void NotifyDataSetChanged() { foreach (var v in Views.ToArray()) v.Bind(); }
            public void NotifyItemChanged(int position) { foreach (var v in Views.ToArray()) v.Rebind(position); }
            /// <summary>
            /// These three rebuild every holder through Bind, so any ViewHolder a caller holds is
            /// replaced, unlike RecyclerView, which keeps the holders of unaffected items.
            /// </summary>
            public void NotifyItemInserted(int position) { NotifyDataSetChanged(); }
            public void NotifyItemRemoved(int position) { NotifyDataSetChanged(); }
            public void NotifyItemRangeChanged(int positionStart, int itemCount) { NotifyDataSetChanged(); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView) { ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }
            public View ItemView { get; }
            public int Position { get; internal set; } = -1;
            public int AdapterPosition => Position;
            public int LayoutPosition => Position;
            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public virtual void ScrollToPosition(int position) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        /// <summary>
        /// Orientation is not checked here, whereas LinearLayoutManager throws
        /// IllegalArgumentException for a value other than Horizontal or Vertical.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; ReverseLayout = reverseLayout; }
        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// A span count below 1 is accepted here, while GridLayoutManager throws
        /// IllegalArgumentException.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public DividerItemDecoration(Context context, int orientation) { Orientation = orientation; }
        public int Orientation { get; }
        public Drawable Drawable { get; private set; }
        /// <summary>
        /// Null is accepted here, while DividerItemDecoration throws IllegalArgumentException for a
        /// null drawable.
        /// </summary>
        public void SetDrawable(Drawable drawable) { Drawable = drawable; }
    }
}
