// Stand-in for ViewPagerIndicator (Com.Viewpagerindicator, Naxam.Controls.ViewPagerIndicator.Enums): page indicators bound to a ViewPager.
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Com.Viewpagerindicator
{
    public interface IIconPagerAdapter
    {
        int GetIconResId(int p0);
    }

    public class CirclePageIndicator : View
    {
        public CirclePageIndicator(Context context) : base(context) { }
        public CirclePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ViewPager ViewPager { get; private set; }
        public int CurrentItem { get; private set; }

        /// <summary>
        /// Binds without the library's adapter check or page listener, so CurrentItem follows only
        /// SetCurrentItem and not swiped pages.
        /// </summary>
        public void SetViewPager(ViewPager view) { ViewPager = view; }

        public void SetCurrentItem(int item)
        {
            if (ViewPager == null)
                throw new Java.Lang.Exception("ViewPager has not been bound.");
            ViewPager.SetCurrentItem(item, true);
            CurrentItem = item;
        }
    }

    public class TabPageIndicator : LinearLayout
    {
        public TabPageIndicator(Context context) : base(context) { }
        public TabPageIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ViewPager ViewPager { get; private set; }
        public int CurrentItem { get; private set; }

        public void SetViewPager(ViewPager view)
        {
            ViewPager = view;
            view.PageChanged += Build;
            Build();
        }

        void Build()
        {
            RemoveAllViews();
            for (int i = 0; ViewPager.Adapter != null && i < ViewPager.Adapter.Count; i++)
            {
                int position = i;
                var tab = new TextView(Context) { Text = (i == ViewPager.CurrentItem ? "* " : "  ") + ViewPager.Adapter.GetPageTitle(i) };
                tab.Click += (s, e) => ViewPager.SetCurrentItem(position, true);
                AddView(tab);
            }
        }

        public void SetCurrentItem(int item)
        {
            if (ViewPager == null)
                throw new Java.Lang.Exception("ViewPager has not been bound.");
            ViewPager.SetCurrentItem(item, true);
            CurrentItem = item;
        }
    }
}

namespace Naxam.Controls.ViewPagerIndicator.Enums
{
    public enum IndicatorStyle { None, Triangle, Underline }
}
