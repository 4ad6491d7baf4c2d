/*
 * Feeds a view pager three fixed tabs, hourly, 5-day and 16-day forecasts, whose fragments are
 * built once in the constructor and returned again by each GetItem call. The adapter passes itself
 * to each fragment as its ForecastTouchListener, and the fragments report which tab is showing
 * through OnForecastVisible. That recorded tab, starting at HOURS, decides which fragment
 * UpdateForecastHour refreshes and which view GenerateForecastImage renders for sharing.
 */
using Android.App;

using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Weather.General;
using Weather.Interfaces;
using WeatherPortableLibrary.Data;
using String = System.String;

namespace Weather.Adapter
{
    class ForecastAdapter : FragmentPagerAdapter, ForecastTouchListener
    {
        ForecastHourFragment forecasthourfragment;
        ForecastdaysFragment forecast5days, forecast16days;
        Activity activity;
        FragmentsType visibleType;
        public ForecastAdapter(Android.Support.V4.App.FragmentManager fm, Activity inActivity) : base(fm)
        {
            // The two day fragments differ only in the number passed, 5 or 16.
            forecasthourfragment = new ForecastHourFragment(this);
            forecast5days = new ForecastdaysFragment(this, 5);
            forecast16days = new ForecastdaysFragment(this, 16);
            visibleType = FragmentsType.HOURS;
            activity = inActivity;
        }

        /// <summary>
        /// Must agree with the cases in GetItem and GetPageTitleFormatted, where positions 0 to 2
        /// map to hours, 5 days and 16 days.
        /// </summary>
        public override int Count => 3;

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return forecasthourfragment;
                case 1:
                    return forecast5days;
                case 2:
                    return forecast16days;
                default:
                    // Not reached while Count is 3, since the pager asks only for positions below
                    // Count.
                    return null;
            }
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    // The first tab's title differs between the paid and free versions.
                    if (PreferenceUtils.Instance.IsPayedVersion())
                    {
                        return new Java.Lang.String(activity.GetString(Resource.String.today));
                    }
                    else
                    {
                        return new Java.Lang.String(activity.GetString(Resource.String.freetoday));
                    }
                case 1:
                    return new Java.Lang.String(activity.GetString(Resource.String.next4days));
                case 2:
                    return new Java.Lang.String(activity.GetString(Resource.String.extendedforecast));
                default:
                    return new Java.Lang.String("");
            }
        }

        /// <summary>
        /// Called by the fragments; after construction the adapter never sets visibleType itself.
        /// </summary>
        public void OnForecastVisible(FragmentsType visible)
        {
            visibleType = visible;
        }


        public FragmentsType Visible()
        {
            return visibleType;
        }

        /// <summary>
        /// Despite the name, refreshes whichever tab was last reported visible, and does nothing
        /// for an unlisted type.
        /// </summary>
        public void UpdateForecastHour()
        {
            switch (visibleType)
            {
                case FragmentsType.HOURS:
                    forecasthourfragment.UpdateForecastHour();
                    break;
                case FragmentsType.DAYS5:
                    forecast5days.updateForecast();
                    break;
                case FragmentsType.DAYS16:
                    forecast16days.updateForecast();
                    break;
            }
        }
        /// <summary>
        /// Returns the result of GenerateImageToShare for the visible tab's view, or an empty
        /// string for an unlisted type.
        /// </summary>
        public String GenerateForecastImage()
        {
            switch (visibleType)
            {
                case FragmentsType.HOURS:
                    return WeatherUtils.Instance.GenerateImageToShare(forecasthourfragment.GetRecyclerView());
                // The 5-day tab has no recycler view; its whole page is rendered.
                case FragmentsType.DAYS5:
                    return WeatherUtils.Instance.GenerateImageToShare(forecast5days.View);
                case FragmentsType.DAYS16:
                    return WeatherUtils.Instance.GenerateImageToShare(forecast16days.GetRecyclerView());
                default:
                    return "";
            }
        }

    }



}
