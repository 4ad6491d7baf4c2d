/*
 * Supplies a three-page pager with temperature, rain and wind forecast fragments at positions 0, 1
 * and 2. The fragments are created once in the constructor, and GetItem and the getters return the
 * same instances, so callers can reach a page's fragment directly. Every page uses the same
 * selector drawable as its indicator icon.
 */
using Android.Support.V4.App;
using Weather.Adapter;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    class WeatherPageAdapter : FragmentPagerAdapter, Com.Viewpagerindicator.IIconPagerAdapter
    {
        public override int Count => 3;

        ForecastRainFragment rainfragment;
        ForecastTemperatureFragment tempFragment;
        ForecastWindFragment windFragment;

        public WeatherPageAdapter(FragmentManager fm, Android.App.Activity inActivity) : base(fm)
        {
            rainfragment = new ForecastRainFragment();
            tempFragment = new ForecastTemperatureFragment();
            windFragment = new ForecastWindFragment();
        }

        public int GetIconResId(int p0)
        {
            return Resource.Drawable.selector;
        }

        public ForecastTemperatureFragment GetForecastTemperatureFragment() => tempFragment;

        public ForecastRainFragment GetRainFragment() => rainfragment;
        public ForecastWindFragment GetWindFragment() => windFragment;

        /// <summary>
        /// Positions outside 0 to 2 return null; Count keeps the pager within that range.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch ((position))
            {
                case 0:
                    return tempFragment;
                case 1:
                    return rainfragment;
                case 2:
                    return windFragment;
                default:
                    return null;
            }
        }
    }
}
