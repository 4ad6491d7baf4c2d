/*
 * A ViewPager whose swiping and key paging can be switched off with one flag. The flag gates touch
 * handling, touch interception, horizontal scroll reporting and key events, and it starts enabled.
 */
using Android.Content;
using Android.Views;
using Android.Util;

using Android.Support.V4.View;

namespace Weather.General
{
    public class CustomViewPager : ViewPager
    {
        public bool ScrollEnabled;

        /// <summary>
        /// This two-argument constructor is the one used when the view is inflated from a layout.
        /// </summary>
        public CustomViewPager(Context context,IAttributeSet attrs) : base(context,attrs)
        {
            ScrollEnabled = true;
        }

        public void SetScrollEnabled(bool enabled)
        {
            ScrollEnabled = enabled;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Because of short-circuit evaluation, base is not called while the flag is off, and
            // the event is reported as unhandled.
            return ScrollEnabled && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            // Returning false while disabled leaves touches to the child pages rather than the
            // pager.
            return ScrollEnabled && base.OnInterceptTouchEvent(e);
        }

        public override bool CanScrollHorizontally(int direction)
        {
            return ScrollEnabled && base.CanScrollHorizontally(direction);
        }

        public override bool ExecuteKeyEvent(KeyEvent evt)
        {
            if (!ScrollEnabled)
            {
                return false;
            }
            return base.ExecuteKeyEvent(evt);
        }
    }

}
