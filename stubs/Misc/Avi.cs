// Stand-in for AVLoadingIndicatorView (Com.Wang.Avi): a loading spinner that shows and hides.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Com.Wang.Avi
{
    public class AVLoadingIndicatorView : View
    {
        public AVLoadingIndicatorView(Context context) : base(context) { }
        public AVLoadingIndicatorView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void Show() { Visibility = ViewStates.Visible; }
        public void Hide() { Visibility = ViewStates.Gone; }
        /// <summary>
        /// Shows and hides at once, where the library's smooth variants fade the view.
        /// </summary>
        public void SmoothToShow() => Show();
        public void SmoothToHide() => Hide();
    }
}
