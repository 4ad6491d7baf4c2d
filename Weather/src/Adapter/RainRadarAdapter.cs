/*
 * Pages between a live rain radar and, when the weather supports it, a rain forecast radar. Both
 * fragments are created once and reused for the adapter's life. The fragments report which radar
 * is visible through RainRadarTouchListener, and that choice drives GetTitle and
 * GetCurrentImageView. Update stores new weather data, resizes the pager and pushes the data into
 * the fragments.
 */
using Android.Support.V4.App;
using Android.Widget;
using Weather.Interfaces;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    class RainRadarAdapter : FragmentPagerAdapter, RainRadarTouchListener
    {
        WeatherInfo currentWeather;
        RainRadarAnimFragment rainradarforecast;
        RainRadarAnimFragment rainlive;
        /// <summary>
        /// Starts as LIVE and is changed only by OnRainRadarTouchListener.
        /// </summary>
        RainRadarType visibleradar;
        Android.App.Activity activity;
        public RainRadarAdapter(FragmentManager fm,Android.App.Activity inActivity) : base(fm)
        {
            rainradarforecast = new RainRadarAnimFragment(this, RainRadarType.FORECAST);
            rainlive = new RainRadarAnimFragment(this, RainRadarType.LIVE);
            visibleradar = RainRadarType.LIVE;
            activity = inActivity;
        }

        /// <summary>
        /// There is one page until weather data with rainforecast set arrives, and then two.
        /// </summary>
        public override int Count
        {
            get
            {
                if (currentWeather != null && currentWeather.rainforecast) return 2;
                else return 1;
            }
        }

        /// <summary>
        /// Position 0 is the live radar and position 1 is the forecast radar. Any other position
        /// returns null.
        /// </summary>
        public override Fragment GetItem(int position)
        {

            switch (position)
            {
                case 0:
                    {
                        return rainlive;
                    }
                case 1:
                    {
                        return rainradarforecast;
                    }
            }

            return null;
        }

        public void OnRainRadarTouchListener(RainRadarType visible)
        {
            visibleradar = visible;
        }

        /// <summary>
        /// Returns an empty string for a radar type other than LIVE or FORECAST.
        /// </summary>
        public string GetTitle() {
           switch(visibleradar)
            {
                case RainRadarType.LIVE: return activity.GetString(Resource.String.liveradar);
                case RainRadarType.FORECAST:return activity.GetString(Resource.String.rainforecastradar);
            }

            return "";
        }

        /// <summary>
        /// Returns the image view of whichever radar the fragments last reported as visible.
        /// </summary>
        public ImageView GetCurrentImageView()
        {
            switch (visibleradar)
            {
                case RainRadarType.LIVE: return rainlive.GetImageView();
                case RainRadarType.FORECAST: return rainradarforecast.GetImageView();
            }
            return null;
        }

        /// <summary>
        /// The weather is stored first so that NotifyDataSetChanged and Count see the new page
        /// count. The forecast fragment is updated only while its page exists.
        /// </summary>
        public void Update(WeatherInfo info)
        {
            currentWeather = info;
                   
            NotifyDataSetChanged();
            rainlive.Update(info);
            if (Count == 2)
                rainradarforecast.Update(info);

        }
    }
}
