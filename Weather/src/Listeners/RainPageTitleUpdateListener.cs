/*
 * Sets a title TextView from the selected pager page. Position 0 gets the rain radar title string,
 * and every other position gets the rain graph title.
 */
using Android.App;
using Android.Support.V4.View;
using Android.Widget;

namespace Weather.Listeners
{
    public class RainPageTitleUpdateListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        private TextView titleview;
        private Activity activity;

        public RainPageTitleUpdateListener(Activity inActivity, TextView textview)
        {
            titleview = textview;
            activity = inActivity;
        }

        /// <summary>
        /// Scroll progress and scroll state are ignored; the title changes only once a page is
        /// selected.
        /// </summary>
        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageSelected(int position)
        {
            if (position == 0)
            {
                titleview.Text = activity.GetString(Resource.String.page_title_rainradar);
                return;
            }
            titleview.Text = activity.GetString(Resource.String.page_title_raingraph);
        }
    }
}
