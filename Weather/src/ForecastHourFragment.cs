/*
 * Shows the hourly forecast as a vertical list with dividers, filled from the current weather kept
 * by PreferenceUtils. OnCreateView builds the RecyclerView and an adapter that starts empty, then
 * UpdateForecastHour pushes the stored forecast into that adapter before it is attached. Each time
 * the page becomes the selected one, SetMenuVisibility refreshes the list again and tells the
 * listener given to the constructor. UpdateForecastHour does nothing until OnCreateView has
 * created the adapter.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using WeatherPortableLibrary.Data;
using Weather.Adapter;
using Weather.Interfaces;

namespace Weather
{
    /// <summary>
    /// A fragment representing a list of Items.
    /// </summary>
    public class ForecastHourFragment : Fragment
    {
        RecyclerView recycleview;
        ForecastHourAdapter theAdapter;
        ForecastTouchListener callback;

        public ForecastHourFragment() { }

        public ForecastHourFragment(ForecastTouchListener incallback)
        {
            callback = incallback;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Returns null until OnCreateView has run, since only that method assigns the field.
        /// </summary>
        public RecyclerView GetRecyclerView()
        {
            return recycleview;
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_forecasthour_list, container, false);

            recycleview = view.FindViewById<RecyclerView>(Resource.Id.list);
            recycleview.Visibility = ViewStates.Visible;

            LinearLayoutManager linearLayoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            recycleview.SetLayoutManager(linearLayoutManager);

            DividerItemDecoration itemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical);
            itemDecoration.SetDrawable(Context.GetDrawable(Resource.Drawable.recycler_hor_divider));
            recycleview.AddItemDecoration(itemDecoration);

            // The adapter starts with an empty list and is given real data by the
            // UpdateForecastHour call below; HOURS puts it in its hourly mode.
            theAdapter = new ForecastHourAdapter(Glide.With(Activity.ApplicationContext), Activity, new List<Forecast>(), ForecastHourAdapter.forecastType.HOURS);

            // Filling the adapter before SetAdapter lets the first layout pass already show the
            // stored hours.
            UpdateForecastHour();

            recycleview.SetAdapter(theAdapter);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // Called when this page becomes the selected one, so the list is refreshed each time
            // it comes into view; callback is only set by the one-argument constructor, so a
            // fragment the system rebuilt with the empty constructor tells no one.
            if (menuVisible == true)
            {
                callback?.OnForecastVisible(FragmentsType.HOURS);
                UpdateForecastHour();
            }
        }

        /// <summary>
        /// Reads the saved current weather and hands its forecast list to the adapter; calls made
        /// before OnCreateView only read the weather, because theAdapter is still null. If
        /// currWeatherInfo is null, reading its forecast throws, the empty catch swallows it, and
        /// the list keeps whatever items it had.
        /// </summary>
        public void UpdateForecastHour()
        {
            try
            {
                WeatherInfo currWeatherInfo = Weather.General.PreferenceUtils.Instance.GetCurrentWeather();

                if (theAdapter != null)
                {
                    theAdapter.Updata(currWeatherInfo.forecast);
                }
            }
            catch (Exception ex)
            {

            }
        }


    }
}
