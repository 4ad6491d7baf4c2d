/*
 * Hosts a tabbed ViewPager of forecast pages. OnCreateView inflates the layout, builds a
 * ForecastAdapter over the child fragment manager, attaches it to the pager and binds the
 * TabPageIndicator to that pager. UpdateForecast, SwitchToDays and GenerateForecastImage act
 * through the pager or adapter, and SetTheme recolours the indicator from the current theme.
 * UpdateForecast and SetTheme do nothing until OnCreateView has set adapter and view.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Weather.Adapter;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather
{
    public class ForecastFragment : Fragment
    {
        private ForecastAdapter adapter;
        private View view;
        private ViewPager pager;

        public ForecastFragment() : base()
        { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_forecast, container, false);
            adapter = new ForecastAdapter(ChildFragmentManager, Activity);
            pager = view.FindViewById<ViewPager>(Resource.Id.pager);
            pager.Adapter = adapter;
            // Keeps up to three pages on each side of the current one alive, so switching tabs
            // does not recreate their fragments.
            pager.OffscreenPageLimit = 3;

            var indicator = view.FindViewById<Com.Viewpagerindicator.TabPageIndicator>(Resource.Id.indicator);
            UpdateForecast();
            SetTheme();

            // The pager already has its adapter here, which the indicator needs to build its tabs.
            indicator.SetViewPager(pager);

            return view;
        }

        public void UpdateForecast()
        {
            if (adapter != null)
            {
                adapter.UpdateForecastHour();
            }
        }

        public void SwitchToDays()
        {
            // Jumps without animation to adapter page index 2, the third tab.
            pager.SetCurrentItem(2, false);
        }

        public void SetTheme()
        {
            if (view != null)
            {
                var indicator = view.FindViewById<Com.Viewpagerindicator.TabPageIndicator>(Resource.Id.indicator);
                ThemeItem theme = SingletonBase<PreferenceUtils>.Instance.CurrentTheme();
                indicator.SetBackgroundColor(new Android.Graphics.Color(theme.startColor));
            }
        }

        public string GenerateForecastImage()
        {
            return adapter.GenerateForecastImage();
        }
    }
}
