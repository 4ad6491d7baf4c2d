/*
 * Shows either a 5-day expandable list or a 16-day list of daily forecasts, chosen by the nrOfDays
 * passed to the constructor. When the fragment becomes the visible pager page, SetMenuVisibility
 * notifies the callback and starts updateForecast; when hidden it cancels an in-flight download
 * through cts. updateForecast uses the forecast cached in preferences under WEATHER_FORECAST
 * unless that is empty or older than 60 minutes by FORECAST_16DAYSTIME, in which case it fetches
 * for the current city and refreshes the cache. update then fills the adapter on the UI thread,
 * for the 5-day view grouping three-hour slots under their matching day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Com.Wang.Avi;
using Newtonsoft.Json;
using Weather.Adapter;
using Weather.General;
using Weather.Interfaces;
using WeatherPortableLibrary.Data;
using static Android.Support.V7.Widget.RecyclerView;
using static Weather.General.JsonResultHandler;
using Utils = Weather.General.Utils;

namespace Weather
{
    public class ForecastdaysFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// 5 selects the expandable 5-day list; any other value selects the RecyclerView daily
        /// list.
        /// </summary>
        private int nrOfDays;

        private City currentCity;

        private RecyclerView recycleview;
        private ForecastExpandableAdapter expandableAdapter;
        ExpandableListView expandableListview;
        private ForecastHourAdapter theAdapter;
        private AVLoadingIndicatorView progress;

        /// <summary>
        /// Holds the task started on each visibility change; it is not awaited.
        /// </summary>
        private Task runningTask;

        private ForecastTouchListener callback;
        /// <summary>
        /// Created only just before a network fetch, so hiding the page cancels only that request.
        /// </summary>
        private CancellationTokenSource cts;

        public ForecastdaysFragment()
        {
        }

        public ForecastdaysFragment(ForecastTouchListener incallback, int nrofdays) : base()
        {
            nrOfDays = nrofdays;
            currentCity = null;

            callback = incallback;

            // Seeds the timestamp on first use so the age check in updateForecast has a value; an
            // empty cache still forces a fetch regardless.
            if (!Xamarin.Essentials.Preferences.ContainsKey("FORECAST_16DAYSTIME"))
            {
                Xamarin.Essentials.Preferences.Set("FORECAST_16DAYSTIME", DateTime.Now);
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public RecyclerView GetRecyclerView()
        {
            return recycleview;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_forecastdays, container, false);

            // Only the adapter for the chosen mode is created, so the other stays null; the
            // clearing step in updateForecast relies on those null checks.
            if (nrOfDays == 5)
            {
                expandableAdapter = new ForecastExpandableAdapter(Glide.With(Activity.ApplicationContext), Activity, new List<Forecast>());
                expandableListview = view.FindViewById<ExpandableListView>(Resource.Id.expandableListView);
                expandableListview.Visibility = ViewStates.Visible;
                expandableListview.SetAdapter(expandableAdapter);
            }
            else
            {
                recycleview = view.FindViewById<RecyclerView>(Resource.Id.recycleview);

                var layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
                recycleview.SetLayoutManager(layoutManager);

                theAdapter = new ForecastHourAdapter(Glide.With(Activity.ApplicationContext), Activity, new List<Forecast>(), ForecastHourAdapter.forecastType.DAYS);
                recycleview.SetAdapter(theAdapter);

                recycleview.Visibility = ViewStates.Visible;

                var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical);
                dividerItemDecoration.SetDrawable(Context.GetDrawable(Resource.Drawable.divider_forecast));
                recycleview.AddItemDecoration(dividerItemDecoration);
            }

            progress = view.FindViewById<AVLoadingIndicatorView>(Resource.Id.progress);
            // The spinner starts hidden and is shown only while a fetch runs.
            progress.Visibility = ViewStates.Invisible;

            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            if (menuVisible)
            {
                SingletonBase<PreferenceUtils>.Instance.UpdateAdsCount();

                // fragment is visible with this specific fragment page
                if (nrOfDays == 5)
                {
                    callback?.OnForecastVisible(FragmentsType.DAYS5);
                }
                else
                {
                    callback?.OnForecastVisible(FragmentsType.DAYS16);
                }

                // Cleared so a cache-only run leaves nothing to cancel; a fetch creates a new
                // source.
                cts = null;
                runningTask = updateForecast();

                // trigger network task
            }
            else
            {
                if (cts != null)
                {
                    try
                    {
                        // Exceptions from Cancel are ignored so hiding the page never fails.
                        cts.Cancel();
                    }
                    catch (Exception)
                    {
                      
                    }
                }
                // cancel ongoing task if any...
            }
        }

        public async Task updateForecast()
        {
            try
            {
                // Read on every call so a change of city is picked up.
                currentCity = SingletonBase<PreferenceUtils>.Instance.GetCurrentCity();

                bool cleared = false;

                String forecastJson = Xamarin.Essentials.Preferences.Get("WEATHER_FORECAST", "");
                // An empty cache clears whichever list exists and forces a fetch.
                if (forecastJson.Length == 0)
                {
                    cleared = true;
                    Activity.RunOnUiThread(() =>
                    {
                        if (expandableAdapter != null)
                        {
                            expandableAdapter.Update(new List<Forecast>());
                        }

                        if (theAdapter != null)
                        {
                            theAdapter.Updata(new List<Forecast>());
                        }

                    });
                }

                // The DateTime.Now fallback makes a missing timestamp look fresh, with a span near
                // zero.
                DateTime lastTime = Xamarin.Essentials.Preferences.Get("FORECAST_16DAYSTIME", DateTime.Now);
                TimeSpan span = DateTime.Now - lastTime;

                // Example: a last fetch 61 minutes ago gives TotalMinutes 61 > 60, so the forecast
                // is downloaded again; at 30 minutes the cached JSON is reused.
                if (cleared || span.TotalMinutes > 60)
                {
                    Activity.RunOnUiThread(() =>
                            {
                                progress.Visibility = ViewStates.Visible;
                                progress.Show();
                            });
                    // Commas become dots so a culture that formats 45,5 still yields 45.5 in the
                    // URL, which ends in latitude/longitude.
                    string latitude = currentCity.latitude.ToString() ?? "";
                    latitude = latitude.Replace(",", ".");
                    string longitude = currentCity.longitude.ToString() ?? "";
                    longitude = longitude.Replace(",", ".");

                    string url = SingletonBase<Globals>.Instance.ForecastURL() + latitude + "/" + longitude;

                    cts = new CancellationTokenSource();
                    // ConfigureAwait(false) lets the code after the await run off the UI thread,
                    // which is why update marshals back with RunOnUiThread.
                    ForecastResponse forecast = await SingletonBase<Utils>.Instance.DeserializeOptimizedFromStreamCallAsync<
                        ForecastResponse>(url, cts.Token).ConfigureAwait(false);

                    // A null response leaves cache and timestamp unchanged, so the next time the
                    // page becomes visible the fetch is tried again.
                    if (forecast != null)
                    {
                        // Timestamp and JSON are stored together so a call within the next 60
                        // minutes reads this response from the cache.
                        Xamarin.Essentials.Preferences.Set("FORECAST_16DAYSTIME", DateTime.Now);
                        forecastJson = JsonConvert.SerializeObject(forecast);
                        Xamarin.Essentials.Preferences.Set("WEATHER_FORECAST", forecastJson);

                        update(forecast.forecast3hours, forecast.forecastdays);
                    }
                }
                else
                {
                    forecastJson = Xamarin.Essentials.Preferences.Get("WEATHER_FORECAST", "");
                    ForecastResponse forecast = JsonConvert.DeserializeObject<ForecastResponse>(forecastJson);
                    update(forecast.forecast3hours, forecast.forecastdays);
                }
            }
            catch (Exception)
            {
                // Any failure hides the spinner; the lists keep what they were showing.
                Activity.RunOnUiThread(() =>
                {
                    progress.Hide();
                });
            }

        }

        /// <summary>
        /// Touches views and adapters, so all work runs on the UI thread even when called from a
        /// pool thread after the fetch.
        /// </summary>
        void update(List<Forecast> forecast3hours, List<Forecast> forecastdays)
        {
            Activity.RunOnUiThread(() =>
            {
                progress.Hide();

                try
                {
                    if (nrOfDays == 5)
                    {
                        List<Forecast> fullforecast = new List<Forecast>();

                        string current = "";
                        Forecast fullforecastday = new Forecast();

                        // Slots are taken in order: consecutive slots with the same date join the
                        // current day, and a new date starts a lookup in forecastdays.
                        for (int i = 0; i < forecast3hours.Count; i++)
                        {
                            Forecast daytime = forecast3hours.ElementAt(i);
                            string day = daytime.localtime.ToString("MM/dd/yyyy");

                            // Example: slots at 09:00 and 12:00 on 05/02, then 00:00 on 05/03; the
                            // first starts day 05/02, the second joins it, the third starts 05/03.
                            if (day.Equals(current))
                            {
                                fullforecastday.childs.Add(daytime);
                            }
                            else
                            {
                                // iterate and get the day params
                                for (int iday = 0; iday < forecastdays.Count; iday++)
                                {
                                    Forecast dayparams = forecastdays.ElementAt(iday);
                                    // current is overwritten on each iteration, so when no day
                                    // matches it ends as the last day's date and the slot is not
                                    // added.
                                    current = dayparams.localtime.ToString("MM/dd/yyyy");
                                    if (current.Equals(day))
                                    {
                                        fullforecastday = dayparams;
                                        // The matched daily entry itself becomes the group header,
                                        // marked with partofday "d", and the slot becomes its
                                        // first child.
                                        dayparams.partofday = "d";
                                        fullforecastday.childs.Add(daytime);
                                        fullforecast.Add(fullforecastday);
                                        break;
                                    }
                                }
                            }
                        }

                        // A trailing day with fewer than 4 slots is dropped as incomplete;
                        // example: only 00:00, 03:00 and 06:00 of the last day gives 3 children,
                        // so it is removed.
                        if(fullforecast.Count > 0 && fullforecast.ElementAt(fullforecast.Count - 1).childs.Count < 4)
                        {
                            fullforecast.RemoveAt(fullforecast.Count - 1);
                        }

                        expandableAdapter.Update(fullforecast);
                    }
                    else
                    {
                        // The 16-day list shows the daily entries directly, without grouping.
                        theAdapter.Updata(forecastdays);
                    }
                }
                catch (Exception)
                {
                    
                }
            });
        }
    }
}
