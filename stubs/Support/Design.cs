// Stand-in for the Android Support Design and ConstraintLayout libraries (Xamarin.Android.Support.Design, .Constraint.Layout): BottomNavigationView with its menu, AppBarLayout, TabLayout, BottomSheetDialog, Snackbar, MaterialButton, ConstraintLayout
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.BottomNavigation
{
    public static class LabelVisibilityMode
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
        public const int LabelVisibilityUnlabeled = 2;
    }
}

namespace Android.Support.Design.Widget
{
    public class BottomNavigationView : FrameLayout
    {
        readonly Android.Views.Menu menu = new Android.Views.Menu();
        int selected;

        public BottomNavigationView(Context context) : base(context) { }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var menuRef = attrs?.GetAttributeValue(null, "menu");
            if (menuRef != null)
            {
                InflateMenu(Host.ResourceId("menu", menuRef.Substring(menuRef.IndexOf('/') + 1)));
            }
        }

        public IMenu Menu => menu;
        public int LabelVisibilityMode { get; set; } = -1;
        public bool ItemHorizontalTranslationEnabled { get; set; } = true;
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void InflateMenu(int resId)
        {
            new MenuInflater(Context).Inflate(resId, menu);
            RemoveAllViews();
            foreach (var item in menu.Items)
            {
                var view = new Item(Context, this, item);
                AddView(view);
            }
            selected = menu.Items.FirstOrDefault()?.ItemId ?? 0;
        }

        public int SelectedItemId
        {
            get => selected;
            set => Select(menu.Items.FirstOrDefault(i => i.ItemId == value));
        }

        void Select(MenuItem item)
        {
            if (item == null)
            {
                return;
            }
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (args.Handled)
            {
                selected = item.ItemId;
            }
        }

        sealed class Item : TextView
        {
            readonly BottomNavigationView owner;
            readonly MenuItem item;

            public Item(Context context, BottomNavigationView owner, MenuItem item) : base(context)
            {
                this.owner = owner;
                this.item = item;
                Id = item.ItemId;
                Text = item.Title;
                Click += (s, e) => owner.Select(item);
            }

            internal override string ScreenLine() => (owner.selected == item.ItemId ? "* " : "  ") + item.Title;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TabLayout : HorizontalScrollView
    {
        Android.Support.V4.View.ViewPager pager;
        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int TabCount => ChildCount;
        public int SelectedTabPosition => pager?.CurrentItem ?? -1;

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            // A null pager throws here; the library accepts null and clears its tabs.
            pager.PageChanged += Build;
            Build();
        }

        void Build()
        {
            RemoveAllViews();
            for (int i = 0; pager?.Adapter != null && i < pager.Adapter.Count; i++)
            {
                int position = i;
                var tab = new TextView(Context) { Text = (i == pager.CurrentItem ? "* " : "  ") + pager.Adapter.GetPageTitle(i) };
                tab.Click += (s, e) => pager.SetCurrentItem(position, true);
                AddView(tab);
            }
        }
    }

    public class BottomSheetDialog : Android.Support.V7.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context) : base(context) { }
    }

    public class Snackbar : Java.Lang.Object, IHostShown, IHostOwned
    {
        Context IHostOwned.Owner => Anchor?.Context;
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;
        static Snackbar current;
        string actionText;
        Action<View> action;

        Snackbar(View view, string text, int duration) { Anchor = view; Text = text; Duration = duration; View = new FrameLayout(view?.Context); }
        public View Anchor { get; }
        public View View { get; }
        public string Text { get; private set; }
        public int Duration { get; set; }
        public bool IsShown => current == this;
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);
        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view, view.Context.GetString(resId), duration);
        public Snackbar SetText(string message) { Text = message; return this; }
        public Snackbar SetAction(string text, Action<View> listener) { actionText = text; action = listener; return this; }
        public Snackbar SetAction(int resId, Action<View> listener) => SetAction(Anchor.Context.GetString(resId), listener);
        /// <summary>
        /// The color is ignored; the library applies it to the action text.
        /// </summary>
        public Snackbar SetActionTextColor(Color color) => this;
        public Snackbar SetDuration(int duration) { Duration = duration; return this; }
        /// <summary>
        /// Duration is never read, so a shown snackbar stays current until it is dismissed or
        /// replaced, while the library hides short and long ones after their time.
        /// </summary>
        public void Show() { current = this; Host.Show(this); }
        public void Dismiss() { if (current == this) current = null; }
        public string ScreenText => Text + (actionText == null ? "" : " <" + actionText + ">");
        public bool Showing => current == this;

        public bool Press(string label)
        {
            if (actionText == null || label != actionText)
            {
                return false;
            }
            Dismiss();
            action?.Invoke(View);
            return true;
        }
    }
}

namespace Android.Support.Design.Button
{
    public class MaterialButton : Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.Constraints
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Guideline : View
    {
        public Guideline(Context context) : base(context) { }
        public Guideline(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public float Percent { get; internal set; } = -1;
        public int End { get; internal set; } = -1;
    }

    public class ConstraintSet : Java.Lang.Object
    {
        readonly Dictionary<int, Tuple<float, int>> guides = new Dictionary<int, Tuple<float, int>>();
        /// <summary>
        /// Copies nothing; the library clones the constraints of every child of the layout into the
        /// set.
        /// </summary>
        public void Clone(ConstraintLayout constraintLayout) { }
        public void SetGuidelinePercent(int guidelineId, float ratio) { guides[guidelineId] = Tuple.Create(ratio, -1); }
        public void SetGuidelineEnd(int guidelineId, int margin) { guides[guidelineId] = Tuple.Create(-1f, margin); }

        /// <summary>
        /// Only guideline percent and end values reach the layout; the library applies every
        /// constraint the set holds.
        /// </summary>
        public void ApplyTo(ConstraintLayout constraintLayout)
        {
            foreach (var g in guides)
            {
                if (constraintLayout.FindViewById(g.Key) is Guideline line)
                {
                    line.Percent = g.Value.Item1;
                    line.End = g.Value.Item2;
                }
            }
        }
    }
}
