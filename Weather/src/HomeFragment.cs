/*
 * Shows the current weather for one city on the home screen and lets the user share parts of it.
 * OnCreateView inflates the layout and wires the adapters, pagers and click handlers, then
 * repaints from the city and weather cached as JSON in preferences. Later data arrives through
 * UpdateWeather, which stores the city and weather in fields that the hour timer and the share
 * handlers read. Two timers run on background threads and post their UI work with RunOnUiThread:
 * one refreshes the local-time label and the other rotates the chart pager. OnResume and OnPause
 * start and stop both timers, and navigation and pull-to-refresh go through the MainActivity
 * callback when one was supplied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Com.Viewpagerindicator;
using Weather.Adapter;
using Weather.General;
using Weather.Listeners;
using WeatherPortableLibrary.Data;
using static Android.Support.V4.View.ViewPager;
using static Android.Support.V4.Widget.SwipeRefreshLayout;
using static Weather.General.WeatherUtils;

namespace Weather
{
    /// <summary>
    /// Serves as its own page-change listener for the chart pager and as its own refresh listener
    /// for the pull-to-refresh layout.
    /// </summary>
    public class HomeFragment : Android.Support.V4.App.Fragment, IOnPageChangeListener, IOnRefreshListener
    {
        /// <summary>
        /// Path returned by the radar download. It is cleared before each download so that
        /// WebClient_DownloadFileCompleted can tell whether a file path was obtained.
        /// </summary>
        private String downloadpath = "";
        public HomeFragment(MainActivity callback)
        {
            this.callback = callback;
        }
        /// <summary>
        /// Leaves callback null, so the "more" links, the info image and pull-to-refresh then do no
        /// navigation or loading.
        /// </summary>
        public HomeFragment()
        {
        }

        private WeatherPageAdapter adapter;
        TextView tempText;
        TextView feelsLikeTemp;
        TextView weatherDescription;
        TextView lastupdateText;
        TextView humydityText;
        TextView pressureText;
        TextView windText;
        TextView highLow;
        TextView hourtext;
        TextView tempunit;

        ImageView weatherSymbol;
        ImageView infoImage;

        View view;
        private CardView raincard;
        /// <summary>
        /// Repeats every 30 seconds and rewrites hourtext with the city's local time.
        /// </summary>
        private System.Timers.Timer hourtimer;
        /// <summary>
        /// Repeats every 10 seconds and advances the chart pager; OnPageSelected restarts it after
        /// a manual swipe.
        /// </summary>
        private System.Timers.Timer graphswitchertimer;

        /// <summary>
        /// Id of the shown city, taken from the cached preference or from UpdateWeather, and
        /// appended to the radar URL when sharing.
        /// </summary>
        private String cityid;

        private RecyclerView weathercardsview;
        private RecyclerView weathercardsdayview;

        private WeatherCardAdapter cardadapter;
        private WeatherCardDayAdapter daysadapter;
        ScrollView root;

        private City currentCity;

        WeatherInfo currentWeather;
        private ViewPager graphPager;
        private ViewPager rainradarPager;
        /// <summary>
        /// Chart page currently shown. The switcher timer and OnPageSelected both read and write
        /// it, which is how they tell timer moves from user swipes.
        /// </summary>
        private int selectedChartIndex;
        private RainRadarAdapter rainradaradapter;
        private CirclePageIndicator indicatorrain;

        private TextView rainradartext;
        private ImageView share24s;

        private TextView sunriseText;
        private TextView sunsetText;
        private TextView daylighttext;
        private TextView daylightdiff;
        private TextView more24hours;
        private TextView more5days;
        MainActivity callback;
        private SwipeRefreshLayout pullToRefresh;
        private ImageView alertImage;
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Builds the radar animation URL for the current city and starts the download; the share
        /// sheet appears later, from WebClient_DownloadFileCompleted. Without write permission
        /// nothing happens, and an exception here shows the failure snackbar.
        /// </summary>
        private async void ShareRadar_Click(object sender, EventArgs e)
        {
            try
            {
                if (await Utils.Instance.RequestWritePermissions().ConfigureAwait(false))
                {
                    downloadpath = "";
                    String weathertext = currentCity.name + ", " + currentCity.countryCode + " " + rainradaradapter.GetTitle();
                    ImageView iw = rainradaradapter.GetCurrentImageView();

                    String imageurl = "";
                    String mapstyle = "";
                    // mapstyle stays empty unless the stored map style is the satellite value.
                    if (Xamarin.Essentials.Preferences.Get("mapstyle_key", (int)PreferenceUtils.MapGIFBackgroundStyle.DEFAULT) == (int)PreferenceUtils.MapGIFBackgroundStyle.SATTELITE)
                    {
                        mapstyle = "satellite";
                    }

                    City c = PreferenceUtils.Instance.GetCurrentCity();
                    // The coordinates come from PreferenceUtils' current city, while the path
                    // segment uses the cityid field. Replacing commas forces a period decimal
                    // separator under cultures that print doubles with a comma, so 52,37 becomes
                    // 52.37.
                    String querystring = "?lat=" + c.latitude.ToString().Replace(",", ".") + "&lon=" + c.longitude.ToString().Replace(",", ".") + "&style=" + mapstyle;
                    imageurl = Globals.Instance.RadarURL() + cityid + querystring;
                    // This fragment is passed to the download. The returned path is kept in
                    // downloadpath for the completion handler, which shares the file only when
                    // that path is non-empty.
                    downloadpath = WeatherUtils.Instance.DownloadLatestAnimation(imageurl, weathertext, this);
                }
            }
            catch (Exception z)
            {
                Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.failed_to_save));
            }
        }
    
        /// <summary>
        /// Cycles the charts 0, 1, 2 and back to 0. This must agree with the number of pages in the
        /// chart adapter. It runs on a timer thread, so the page change is posted to the UI thread.
        /// </summary>
        private void Graphswitchertimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            selectedChartIndex++;
            if (selectedChartIndex > 2)
            {
                selectedChartIndex = 0;
            }
            Activity.RunOnUiThread(() => graphPager.SetCurrentItem(selectedChartIndex, true));
        }

        /// <summary>
        /// Hides the alert icon first, then shows it with the image for the first alert only when
        /// the list has entries, so a null or empty list leaves it hidden. Because it posts to the
        /// UI thread, any thread may call it. Exceptions are swallowed, such as when Activity is
        /// null after the fragment detaches.
        /// </summary>
        public void UpdateSevereAlert(List<WeatherAlertInfo> info)
        {
            try
            {
                Activity.RunOnUiThread(() =>
                {
                    alertImage.Visibility = ViewStates.Invisible;
                    if (info != null && info.Count > 0)
                    {
                        alertImage.Visibility = ViewStates.Visible;
                        int imageresource = WeatherUtils.Instance.AlarmCodeToImage(info.ElementAt(0));
                        Glide.With(Activity.ApplicationContext).Load(imageresource).Into(alertImage);
                    }
                });
            }
            catch (Exception z)
            {
            }
        }

        /// <summary>
        /// Opens AlertActivity; no alert data is put in the intent.
        /// </summary>
        public void alertImage_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(AlertActivity));
            StartActivity(intent);
        }

        private void More24hours_Click(object sender, EventArgs e)
        {
            if (callback != null)
            {
                callback.MoveToForecastHours();
            }
        }

        private void Moredays_Click(object sender, EventArgs e)
        {
            if (callback != null)
            {
                callback.MoveToForecastDays();
            }
        }
        /// <summary>
        /// Asks the host activity to spotlight the info image and the 24-hour share button.
        /// </summary>
        public void InfoImage_Click(object sender, EventArgs e)
        {
            if (callback != null)
            {
                callback.ShowSpotLight(infoImage,share24s);
            }
        }
        /// <summary>
        /// Runs before any weather update can reach this fragment. Every view field used by
        /// UpdateWeather and the handlers is bound here, so those methods rely on this having
        /// completed.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.HomeFragment, container, false);
            adapter = new WeatherPageAdapter(ChildFragmentManager, Activity);
            graphPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            graphPager.Adapter = adapter;
            // Keeps up to three pages on each side of the current one created when they scroll off
            // screen, instead of destroying them.
            graphPager.OffscreenPageLimit = 3;
            var indicatorgraph = view.FindViewById<CirclePageIndicator>(Resource.Id.indicator);
            // The dot indicator follows the chart pager's current page.
            indicatorgraph.SetViewPager(graphPager);

      
            pullToRefresh = (SwipeRefreshLayout) view.FindViewById(Resource.Id.pullToRefresh);
            pullToRefresh.SetOnRefreshListener(this);
            // Colours the refresh spinner; OnRefresh is the listener that SetOnRefreshListener
            // registers.
            pullToRefresh.SetColorSchemeResources(new[] { Resource.Color.primary });
            pullToRefresh.SetProgressBackgroundColorSchemeResource(Resource.Color.color_tertiary);

            rainradaradapter = new RainRadarAdapter(ChildFragmentManager, Activity);
            rainradarPager = view.FindViewById<ViewPager>(Resource.Id.viewpager2);
            rainradarPager.Adapter = rainradaradapter;
            indicatorrain = view.FindViewById<CirclePageIndicator>(Resource.Id.indicator2);
            indicatorrain.SetViewPager(rainradarPager);
            rainradartext = view.FindViewById<TextView>(Resource.Id.rainradartext);

            // Keeps rainradartext in step with the selected radar page.
            RainPageTitleUpdateListener rainpagetitleupdatelistener = new RainPageTitleUpdateListener(Activity,rainradartext);
            rainradarPager.AddOnPageChangeListener(rainpagetitleupdatelistener);

            // Rain card whose height UpdateWeather sets from the live-rain data.
            raincard = view.FindViewById<CardView>(Resource.Id.ageIndicatorCard);


            alertImage = view.FindViewById<ImageView>(Resource.Id.alertImage);
            alertImage.Click += alertImage_Click;

            tempText = view.FindViewById<TextView>(Resource.Id.temp);
            tempText.Text = "";


            weatherSymbol = view.FindViewById<ImageView>(Resource.Id.weather);
            feelsLikeTemp = view.FindViewById<TextView>(Resource.Id.bodyTemp);
            feelsLikeTemp.Text = "";
            weatherDescription = view.FindViewById<TextView>(Resource.Id.description);
            weatherDescription.Text = "";

            lastupdateText = view.FindViewById<TextView>(Resource.Id.lastUpdated);
            tempunit = view.FindViewById<TextView>(Resource.Id.tempunit);

            humydityText = view.FindViewById<TextView>(Resource.Id.humidityV);
            pressureText = view.FindViewById<TextView>(Resource.Id.pressureV);
            windText = view.FindViewById<TextView>(Resource.Id.windV);
            highLow = view.FindViewById<TextView>(Resource.Id.hightlow);
            sunsetText = view.FindViewById<TextView>(Resource.Id.sunsetV);
            sunriseText = view.FindViewById<TextView>(Resource.Id.sunriseV);
            daylighttext = view.FindViewById<TextView>(Resource.Id.daylengthV);
            daylightdiff = view.FindViewById<TextView>(Resource.Id.daylengthdiff);

            // The timer is created here but not enabled, so chart rotation starts only when
            // OnResume enables it.
            graphswitchertimer = new System.Timers.Timer(10000);
            graphswitchertimer.Elapsed += Graphswitchertimer_Elapsed;
            graphswitchertimer.AutoReset = true;
  
            hourtext = view.FindViewById<TextView>(Resource.Id.hourV);
            
            infoImage = view.FindViewById<ImageView>(Resource.Id.infoImage);
            infoImage.Click += InfoImage_Click;
            root = view.FindViewById<ScrollView>(Resource.Id.homeroot);
            weathercardsview = view.FindViewById<RecyclerView>(Resource.Id.weathercards);
            weathercardsdayview = view.FindViewById<RecyclerView>(Resource.Id.weathercardsdays);


            // Shows five day cards per row; the adapter starts empty and UpdateWeather fills it.
            GridLayoutManager manager = new GridLayoutManager(Context, 5);
            weathercardsdayview.SetLayoutManager(manager);
            daysadapter = new WeatherCardDayAdapter(Glide.With(Activity.ApplicationContext), Activity, new List<Forecast>());
            weathercardsdayview.SetAdapter(daysadapter);


            // Shows four hourly cards per row; this adapter also starts empty.
            GridLayoutManager layoutmanager = new GridLayoutManager(Context, 4);
            weathercardsview.SetLayoutManager(layoutmanager);
            cardadapter = new WeatherCardAdapter(Glide.With(Activity.ApplicationContext), Activity, new List<Tuple<DayType, Forecast>>());
            weathercardsview.SetAdapter(cardadapter);

            more24hours = (TextView)view.FindViewById(Resource.Id.morehourtext);
            more24hours.Click += More24hours_Click;

            more5days = (TextView)view.FindViewById(Resource.Id.more5daytext);
            more5days.Click += Moredays_Click;

            share24s = (ImageView)view.FindViewById(Resource.Id.share24s);
            share24s.Click += Share24s_Click;
            ImageView share5days = (ImageView)view.FindViewById(Resource.Id.share5days);
            share5days.Click += Share5days_Click;

            ImageView rainradarshare = (ImageView)view.FindViewById(Resource.Id.rainradarshare);
            rainradarshare.Click += ShareRadar_Click;


            try
            {
                // Restores the last city from preferences. If "CURRENT_CITY" is empty, currentCity
                // is a blank City and cityid stays null.
                String currentcity = Xamarin.Essentials.Preferences.Get("CURRENT_CITY", "");
                currentCity = new City();
                if (currentcity.Length > 0)
                {
                    currentCity = Newtonsoft.Json.JsonConvert.DeserializeObject<City>(currentcity);
                    cityid = currentCity.Id;
                }


                // Repaints at once from the cached weather. A parse or display failure is
                // swallowed, leaving the cleared text fields.
                String currentweather = Xamarin.Essentials.Preferences.Get("CURRENT_WEATHER", "");
                if (currentweather.Length > 0)
                {
                    currentWeather = Newtonsoft.Json.JsonConvert.DeserializeObject<WeatherInfo>(currentweather);
                    UpdateWeather(currentWeather, currentCity);
                }
            }
            catch (Exception x)
            {
            }


            // Unlike the chart timer, this one is enabled right away, so the first time label
            // appears about 30 seconds after the view is created.
            hourtimer = new System.Timers.Timer();
            hourtimer.Interval = 30000;
            hourtimer.Elapsed += Hourtimer_Elapsed;
            hourtimer.AutoReset = true;
            hourtimer.Enabled = true;

            graphPager.AddOnPageChangeListener(this);
            // Matches the pager's first page, so the first timer tick moves to page 1.
            selectedChartIndex = 0;

            return view;
        }
        
        public override void OnResume()
        {
            base.OnResume();
            hourtimer.Enabled = true;
            // Restarts both timers that OnPause stopped.
            graphswitchertimer.Enabled = true;
        }

        public override void OnPause()
        {
            base.OnPause();
            hourtimer.Enabled = false;
            // Stops background ticks while the fragment is not visible, so no UI posts are made
            // from them.
            graphswitchertimer.Enabled = false;
        }

        /// <summary>
        /// Completion of the radar download. A failed download, or an empty downloadpath (no path
        /// obtained), shows a failure message instead of the share sheet.
        /// </summary>
        public async void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null && downloadpath.Length > 0)
            {
                Xamarin.Essentials.ExperimentalFeatures.Enable(Xamarin.Essentials.ExperimentalFeatures.ShareFileRequest);
                await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
                {
                    Title = currentCity.name + ", " + currentCity.countryCode + " " + rainradaradapter.GetTitle(),
                    File = new Xamarin.Essentials.ShareFile(downloadpath)
                });
            }
            else
            {
                Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.failed_to_save));
            }
        }

        /// <summary>
        /// Runs on a timer thread. It formats the current time in the weather's time zone, for
        /// example "Mon 14:05", or "Mon 02:05 PM" with the 12-hour setting, and posts the text to
        /// the UI thread.
        /// </summary>
        private void Hourtimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            String datestr = "";
            try
            {
                WeatherUtils.TimeUnits usinghourformat = PreferenceUtils.Instance.CurrentTimeUnit();
                String format = "ddd HH:mm";
                if (usinghourformat == WeatherUtils.TimeUnits.HOUR_12)
                {
                    format = "ddd hh:mm tt";
                }

                // If currentWeather is null or its zone id is unknown to the system, the exception
                // is swallowed and the label keeps its previous text.
                TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(currentWeather.timezone);
                DateTime t = DateTime.Now;
                DateTime dateDestinationZone = TimeZoneInfo.ConvertTime(t, timeZone);
                datestr = dateDestinationZone.ToString(format);
                // When the city's zone is the device's own zone, the unconverted local time is
                // formatted instead.
                if (timeZone.Id.Equals(TimeZoneInfo.Local.Id, StringComparison.OrdinalIgnoreCase))
                {
                    datestr = t.ToString(format);
                }
                Activity.RunOnUiThread(() =>
                {
                    hourtext.Text = datestr;
                });

            }
            catch (Exception z)
            {
            }
        }

        /// <summary>
        /// Renders the five-day card grid to an image and opens the share sheet for it. Without
        /// write permission nothing happens.
        /// </summary>
        private async void Share5days_Click(object sender, EventArgs e)
        {
            try
            {
                if (await Utils.Instance.RequestWritePermissions().ConfigureAwait(false))
                {
                    String weathertext = currentCity.name + ", " + currentCity.countryCode + " " + GetString(Resource.String.weather_5_days);
                    String result = WeatherUtils.Instance.GenerateImageToShare(weathercardsdayview, weathertext);
                    // An empty result means no image was produced, so the failure snackbar is
                    // shown instead. Exceptions are swallowed silently, unlike in
                    // ShareRadar_Click.
                    if (result.Length > 0)
                    {
                        Xamarin.Essentials.ExperimentalFeatures.Enable(Xamarin.Essentials.ExperimentalFeatures.ShareFileRequest);
                        await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
                        {
                            Title = weathertext,
                            File = new Xamarin.Essentials.ShareFile(result)
                        });
                        return;
                    }
                    Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.failed_to_save));
                }
            }
            catch (Exception z)
            {
            }
        }

        /// <summary>
        /// Same flow as Share5days_Click, but it renders the hourly card grid with the
        /// next-24-hours title.
        /// </summary>
        private async void Share24s_Click(object sender, EventArgs e)
        {
            try
            {
                if (await Utils.Instance.RequestWritePermissions().ConfigureAwait(false))
                {
                    String weathertext = currentCity.name + ", " + currentCity.countryCode + " " + GetString(Resource.String.forecast_next_24h);
                    String result = WeatherUtils.Instance.GenerateImageToShare(weathercardsview, weathertext);
                    if (result.Length > 0)
                    {
                        Xamarin.Essentials.ExperimentalFeatures.Enable(Xamarin.Essentials.ExperimentalFeatures.ShareFileRequest);
                        await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
                        {
                            Title = weathertext,
                            File = new Xamarin.Essentials.ShareFile(result)
                        });
                        return;
                    }
                    Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.failed_to_save));
                }
            }catch(Exception z)
            {
            }
        }

        /// <summary>
        /// Toggles the pull-to-refresh spinner from any thread by posting to the UI thread. A null
        /// Activity throws inside the try and is ignored.
        /// </summary>
        public void ShowProgress(bool show)
        {
            try
            {
                Activity.RunOnUiThread(() =>
                {
                    if (show)
                        pullToRefresh.Refreshing = true;
                    else
                        pullToRefresh.Refreshing = false;

                });
            }
            catch (Exception z) { }
        }

        /// <summary>
        /// Writes the weather directly into the views without posting to the UI thread, unlike
        /// UpdateSevereAlert, so it must run on the UI thread. A null weather returns and leaves
        /// the old display. Any exception stops the update part-way and is swallowed.
        /// </summary>
        public void UpdateWeather(WeatherInfo inWeather, City inCurrentCity)
        {
            try
            {
                if (inWeather == null)
                {
                    return;
                }
                WeatherUtils.TempUnits ts = PreferenceUtils.Instance.CurrentTempUnit();
                String tunit = "°C";
                if (ts == WeatherUtils.TempUnits.FAHRENHEIT)
                {
                    tunit = "°F";
                }
                String windunit = WeatherUtils.Instance.GetWindUnitString(Activity);
                // The city and weather are stored before any view is touched, so the hour timer
                // and share handlers see the new values even if a later step throws.
                currentCity = inCurrentCity;
                currentWeather = inWeather;
                cityid = inCurrentCity.Id;
                String displaytemp = WeatherUtils.Instance.GetDisplayTemperature(inWeather.temperature, 1);
                tempunit.Text = tunit;
                tempText.Text = displaytemp;
                String feelslike = WeatherUtils.Instance.GetDisplayTemperature(inWeather.feelslike, 1);

                String usingpressureunit = WeatherUtils.Instance.GetPressureUnitString(Activity);
                feelsLikeTemp.Text = feelslike + tunit;
                weatherDescription.Text = WeatherUtils.Instance.WeatherCodeToDescription(Activity, inWeather.weathercode);
              
                pressureText.Text = WeatherUtils.Instance.GetDisplayPressure(inWeather.pressure) + " " + usingpressureunit;
                humydityText.Text = WeatherUtils.Instance.GetDisplayHumidity(inWeather.humidity) + " " + GetString(Resource.String.percent);
                String direction = WeatherUtils.Instance.TranslateWindDirection(inWeather.winddirection, Activity);
                windText.Text = direction + " " + WeatherUtils.Instance.GetDisplayWind(inWeather.windspeed, 1) + " " + windunit;
                // High and low are shown with zero decimals and a bare degree sign, for example
                // "21°/12°", while the main temperature uses one decimal.
                highLow.Text = WeatherUtils.Instance.GetDisplayTemperature(inWeather.hightemp, 0) + "°/" + WeatherUtils.Instance.GetDisplayTemperature(inWeather.lowtemp, 0) + "°";

                // The card is 380 dp tall, or 525 dp when live rain data exists. At density 2.0
                // that is 760 or 1050 pixels.
                float density = Resources.DisplayMetrics.Density;
                raincard.LayoutParameters.Height = (int)(380 * density);
                if (inWeather.liverain!=null && inWeather.liverain.Count > 0)
                {
                    raincard.LayoutParameters.Height = (int)(525 * density);
                }

                // Defaults to now when nothing is stored, and is replaced by DateTime.Now whenever
                // a time zone is present.
                DateTime lastUpdate = Xamarin.Essentials.Preferences.Get("WEATHERUPDATE_TIME", DateTime.Now);
                if (inWeather.timezone != null)
                {
                    TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(inWeather.timezone);

                    WeatherUtils.TimeUnits usinghourformat = PreferenceUtils.Instance.CurrentTimeUnit();
                    String format = "HH:mm";
                    if (usinghourformat == WeatherUtils.TimeUnits.HOUR_12)
                    {
                        format = "hh:mm tt";
                    }
                    lastUpdate = DateTime.Now;
                    DateTime dateDestinationZone = TimeZoneInfo.ConvertTime(lastUpdate, timeZone);
                    // The day name is kept only for a foreign zone, for example "Mon 14:05", while
                    // the device's own zone gives just "14:05".
                    String datestr = dateDestinationZone.ToString("ddd " + format);
                    if (timeZone.Id.Equals(TimeZoneInfo.Local.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        datestr = lastUpdate.ToString(format);
                    }

                    hourtext.Text = datestr;
                    // The last-update label shows device time, not the city's time.
                    lastupdateText.Text = GetString(Resource.String.last_update) + " " + lastUpdate.ToString(format);

                    try
                    {
                        // Sunrise and sunset come as UTC and are converted to the city's zone.
                        // Failures in this block are caught separately, so the alerts, cards and
                        // graphs below still update.
                        DateTime sunsetDateTime = TimeZoneInfo.ConvertTimeFromUtc(inWeather.sunsetutc.DateTime, timeZone);
                        DateTime sunriseDateTime = TimeZoneInfo.ConvertTimeFromUtc(inWeather.sunriseutc.DateTime, timeZone);
                        sunriseText.Text = sunriseDateTime.ToString(format);
                        sunsetText.Text = sunsetDateTime.ToString(format);

                        // For sunrise 06:10 and sunset 19:25 the span is 13 h 15 min. D2 pads
                        // single digits, so 5 minutes shows as "05".
                        TimeSpan daylength = sunsetDateTime - sunriseDateTime;
                        daylighttext.Text = daylength.Hours.ToString("D2") + " " + GetString(Resource.String.hour) + " " + daylength.Minutes.ToString("D2") + " " + GetString(Resource.String.minute);
                        // daylengthdiff is divided by 60 and rounded to even, so 95 gives 2, 150
                        // (2.5) gives 2, and -180 gives -3.
                        int diffminutes = (int)Math.Round(inWeather.daylengthdiff / 60.0);
                        String wording = "";
                        // Only positive values get a "+" sign; zero shows as "0", and negative
                        // numbers already carry their "-".
                        if (diffminutes > 0)
                        {
                            wording = "+" + diffminutes.ToString() + " " + GetString(Resource.String.minute);
                        }
                        else
                        {
                            wording = diffminutes.ToString() + " " + GetString(Resource.String.minute);
                        }
                        daylightdiff.Text = wording;
                    }catch(Exception z) { }
                }


                UpdateSevereAlert(inWeather.severeAlerts);

                // Builds the hourly card list from the weather and replaces the grid's contents;
                // the five-day forecast replaces the day grid next.
                List<Tuple<DayType, Forecast>> allData = WeatherUtils.Instance.GenerateWeatherCards(inWeather);
                cardadapter.Update(allData);

                daysadapter.Update(inWeather.forecast5d);



                // A part-of-day value of "d" selects the day image and anything else the night
                // image. A null partofday throws here and skips the rest of the update.
                int resource = WeatherUtils.Instance.WeatherCodeToImageResourceId(inWeather.weathercode, inWeather.partofday.Equals("d"));
                Bumptech.Glide.Glide.With(Activity.ApplicationContext).Load(resource).Into(weatherSymbol);

                // Returns the radar indicator to the first page before the radar adapter receives
                // new data.
                indicatorrain.SetCurrentItem(0);

                rainradaradapter.Update(inWeather);

                // The graph fragments may not exist yet, so each is redrawn only when the adapter
                // returns one.
                if (adapter.GetForecastTemperatureFragment() != null)
                {
                    adapter.GetForecastTemperatureFragment().GenerateGraph(inWeather);
                }
                if (adapter.GetRainFragment() != null)
                {
                    adapter.GetRainFragment().GenerateGraph(inWeather);
                }

                if (adapter.GetWindFragment() != null)
                {
                    adapter.GetWindFragment().GenerateGraph(inWeather);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        /// <summary>
        /// A page change caused by the timer already matches selectedChartIndex, so only a user
        /// swipe restarts the timer. Swiping from 0 to 2 stops and restarts it, giving a full 10
        /// seconds on page 2 before it wraps to 0.
        /// </summary>
        public void OnPageSelected(int position)
        {
            if (position != selectedChartIndex)
            {
                //it's change by me
                graphswitchertimer.Stop();
                graphswitchertimer.Start();
            }
            selectedChartIndex = position;
        }

        /// <summary>
        /// Called by the SwipeRefreshLayout. With no callback, the spinner is turned off at once.
        /// </summary>
        public async void OnRefresh()
        {
            //This method performs the actual data-refresh operation.
            //The method calls setRefreshing(false) when it's finished.

            if (callback != null)
            {
                await callback.LoadWeatherData(true);
            }
            pullToRefresh.Refreshing = false;
        }
    }
}
