/*
 * Shows a rain radar image for the current city, either live or forecast, and for the live type it
 * can also show a line chart of recent rainfall. Update shows the loading indicator, clears the
 * image, draws the chart and starts a timer. The timer's handler runs on a background thread: it
 * asks the server whether the radar is ready, then loads the image with Glide on the UI thread. If
 * any step throws, the catch block retries every three seconds, up to a limit. For the live type,
 * when no image is shown yet, it first tries to show a rain image downloaded to a local file.
 * State shared between these steps lives in the fields: the timer, the retry count, the city id
 * and the views.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Bumptech.Glide;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Model;
using Bumptech.Glide.Request;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using Weather.General;
using Bumptech.Glide.Request.Target;
using System.Threading;
using Bumptech.Glide.Signature;
using Weather.Interfaces;
using Weather.Graphs;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MikePhil.Charting.Components;
using Android.Support.V4.Content;
using MikePhil.Charting.Highlight;
using MikePhil.Charting.Interfaces.Datasets;
using Xamarin.Essentials;

namespace Weather
{
    public class RainRadarAnimFragment : Android.Support.V4.App.Fragment
    {
        ImageView rainradar;
        Com.Wang.Avi.AVLoadingIndicatorView rainProgess;
        /// <summary>
        /// The timer fires the first time 2 s after Update and 3 s apart on retries. OnTimedEvent
        /// turns it off at once and turns it on again only on the failure path.
        /// </summary>
        System.Timers.Timer loadingTimer;
        /// <summary>
        /// This counts failed attempts since the last Update or OnResume, and allows 12 retries
        /// before polling stops.
        /// </summary>
        int retrycounter;
        string cityid;
        RainRadarTouchListener callback;
        RainRadarType rainradartype;
        LineChart chartView;


        /// <summary>
        /// When the fragment is created through this constructor, callback stays null and
        /// rainradartype keeps the enum's default value.
        /// </summary>
        public RainRadarAnimFragment() { }

        public RainRadarAnimFragment(RainRadarTouchListener incallback, RainRadarType inType)
        {
            callback = incallback;
            rainradartype = inType;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            // When the fragment is made visible as a menu page, the listener is told which radar
            // type is now showing.
            if (menuVisible && callback != null)
            {
                callback.OnRainRadarTouchListener(rainradartype);
            }
            base.SetMenuVisibility(menuVisible);
        }

        public override void OnResume()
        {
            base.OnResume();
            retrycounter = 0;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_rainanim, container, false);
            rainradar = view.FindViewById<ImageView>(Resource.Id.rainradar);
            rainProgess = view.FindViewById<Com.Wang.Avi.AVLoadingIndicatorView>(Resource.Id.rainProgress);
            rainProgess.Hide();
            loadingTimer = new System.Timers.Timer();
            loadingTimer.Interval = 2000;
            loadingTimer.Elapsed += OnTimedEvent;
            // With AutoReset on, the timer would fire again on its own, so OnTimedEvent turns it
            // off at the start of each run.
            loadingTimer.AutoReset = true;

            chartView = view.FindViewById<LineChart>(Resource.Id.rainchart1);
            chartView.SetTouchEnabled(true);
            chartView.SetScaleEnabled(true);
            chartView.SetPinchZoom(true);
            chartView.Description.Enabled = (false);
            var xaxis = chartView.XAxis;
            xaxis.Position = XAxis.XAxisPosition.Bottom;
            xaxis.TextSize = (10f);
            chartView.HighlightPerTapEnabled = (true);
            chartView.XAxis.SetDrawGridLines(false);
            chartView.XAxis.SetAvoidFirstLastClipping(true);
            var mv = new WeatherMarkerView(Activity.ApplicationContext, Resource.Layout.markerrain_layout);
            mv.ChartView = chartView;
            chartView.Marker = mv;
            chartView.SetDrawMarkers(true);
            chartView.Legend.Enabled = (false);
            chartView.XAxis.TextColor=(ContextCompat.GetColor(Context, Resource.Color.graphtext));
            YAxis leftAxis = chartView.AxisLeft;
            leftAxis.AxisMinimum = 0;
            leftAxis.TextSize = 10f;
            // The 10-unit bottom offset leaves room under the chart for the time labels on the x
            // axis.
            chartView.SetExtraOffsets(0, 0, 0, 10);
            leftAxis.TextColor = (ContextCompat.GetColor(Context, Resource.Color.graphtext));
            chartView.AxisRight.Enabled = (false);
            chartView.AnimateXY(2000, 2000);

            return view;
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
            // On a first attach OnCreateView has not run yet, so rainradar is null and Update
            // returns at once. An error while reading the saved weather is swallowed.
            try
            {
                var currentWeather = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.GetCurrentWeather();
                Update(currentWeather);
            }
            catch (Exception)
            {

            }

        }

        public ImageView GetImageView()
        {
            return rainradar;
        }
        


        /// <summary>
        /// This sizes the image and fills the chart. Forecast always hides the chart and makes the
        /// image 450 dp tall. Live uses 350 dp for the image when there are rain samples and 450 dp
        /// when there are none; at density 2.0 these come to 700 px and 900 px.
        /// </summary>
        public void GenerateGraph( WeatherPortableLibrary.Data.WeatherInfo currWeather)
        {
            
            float density = Resources.DisplayMetrics.Density;
            if (rainradartype == RainRadarType.FORECAST)
            {
                chartView.Visibility = ViewStates.Gone;
                rainradar.LayoutParameters.Height = (int)(450 * density);
            }
            else
            {
                rainradar.LayoutParameters.Height = (int)(350 * density);
                if (currWeather.liverain!=null && currWeather.liverain.Count >0)
                {
                    chartView.Visibility = ViewStates.Visible;
                    var rainunit = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.CurrentRainUnit();
                    if (chartView != null)
                    {
                        List<Entry> values = new List<Entry>();
                        NumberFormatInfo numberFormat = new NumberFormatInfo();
                        numberFormat.NumberGroupSeparator = ".";
                        float val = 0f;
                        float maxVal = 0f;

                        List<String> labels = new List<String>();
                        var timeunit = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.CurrentTimeUnit();
                        string timeFormat = "HH:mm";
                        if (timeunit == WeatherUtils.TimeUnits.HOUR_12)
                        {
                            timeFormat = "hh:mm tt";
                        }
                        // Each sample's list index is its x value, and its local time in the
                        // city's timezone becomes both the entry label and the matching x-axis
                        // label.
                        for (int i = 0; i < currWeather.liverain.Count(); i++)
                        {
                            var info = currWeather.liverain.ElementAt(i);
                            val = (float)info.rain;
                            // Values in inches are rounded to two decimals and values in
                            // millimetres to one, because inch amounts are smaller. maxVal keeps
                            // the largest rounded value to use for the y-axis limit.
                            if (rainunit == WeatherUtils.RainUnits.RAIN_IN)
                            {
                                val = (float)SingletonBase<WeatherUtils>.Instance.MMtoInches(val);
                                val = (float)Math.Round(val, 2);
                            }
                            else
                            {
                                val = (float)Math.Round(val, 1);
                            }
                            if (maxVal < val)
                            {
                                maxVal = val;
                            }
                            SingletonBase<Utils>.Instance.UnixUTCTimeToDate(info.timestamp, currWeather.timezone, out DateTime dt);
                            labels.Add(dt.ToString(timeFormat));
                            Entry rainEntry = new Entry(i, val, dt.ToString(timeFormat));
                            values.Add(rainEntry);
                        }
                        var color = ContextCompat.GetColor(Context, Resource.Color.expandbackground);

                        LineDataSet rainsSet = new LineDataSet(values, "rain");
                        rainsSet.SetColor(color, 255);
                        rainsSet.SetMode(LineDataSet.Mode.CubicBezier);
                        rainsSet.SetColor(ContextCompat.GetColor(Context, Resource.Color.dailyuvbackground), 255);
                        rainsSet.FillColor = ContextCompat.GetColor(Context, Resource.Color.dailyuvbackground);
                        rainsSet.FillAlpha = 200;
                        rainsSet.HighLightColor = ContextCompat.GetColor(Context, Resource.Color.expandbackground);
                        rainsSet.SetDrawFilled(true);
                        rainsSet.CircleRadius = 2f;
                        rainsSet.ValueFormatter = (new WeatherValueFormatter());
                        rainsSet.ValueTextColor =  (ContextCompat.GetColor(Context, Resource.Color.graphtext));
                        rainsSet.ValueTextSize = 11f;
                        // The formatter maps each x index back to its label in the list, so labels
                        // and entries must be added in the same order.
                        chartView.XAxis.ValueFormatter = (new XAsFormatter(labels));
                        if (timeunit == WeatherUtils.TimeUnits.HOUR_12)
                        {
                            // With 12-hour labels such as "03:15 PM", the label count is forced to
                            // 5, probably so the longer text fits.
                            chartView.XAxis.SetLabelCount(5, true);
                        }
                        // The top of the axis starts at max + 0.5. For inches below 0.1 it becomes
                        // max + 0.3, so 0.05 gives 0.35. For millimetres at or below 1 it is fixed
                        // at 1, so 0.6 gives 1 rather than 1.1. 2.3 mm gives 2.8.
                        chartView.AxisLeft.AxisMaximum = maxVal +0.5f;
                        chartView.AxisLeft.SetLabelCount(4, true);
                        if (rainunit == WeatherUtils.RainUnits.RAIN_IN)
                        {
                            if (maxVal < 0.1)
                            {
                                chartView.AxisLeft.AxisMaximum = maxVal + 0.3f;
                            }
                        }
                        else if (maxVal <= 1)
                        {
                            chartView.AxisLeft.AxisMaximum = 1f;
                        }
                        LineData data = new LineData(rainsSet);
                        chartView.Data = (data);
                        chartView.Invalidate();
                    }
                }
                else
                {
                    rainradar.LayoutParameters.Height = (int)(450 * density);
                    chartView.Visibility = ViewStates.Gone;
                }
                
            }
            
        }

        public void Update(WeatherPortableLibrary.Data.WeatherInfo info)
        {
            // Before the view exists there is nothing to update, so the call is ignored.
            if (rainradar == null)
                return;
           
            cityid = info.cityid;
            
            rainProgess.Show();
            // A new city or new weather starts a fresh cycle: the retry count goes back to zero
            // and the first attempt is 2 s away.
            retrycounter = 0;
            loadingTimer.Interval = 2000;
            loadingTimer.Enabled = true;
            rainradar.SetImageDrawable(null);         
            GenerateGraph(info);
        }

        /// <summary>
        /// Runs on a timer thread, so every view change goes through RunOnUiThread. The timer is
        /// off during the attempt. On success it stays off, so a new load needs another Update. If
        /// the city id is "0" it returns before any request and polling stops.
        /// </summary>
        private async void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            WeatherPortableLibrary.Data.City currCity = null;
            try
            {  
                loadingTimer.Enabled = false;
                currCity = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.GetCurrentCity();
                string style = "";
                // The map style comes from preferences as an int. Only the satellite setting adds
                // a style value; anything else sends an empty style.
                var bkstyle = (Weather.General.PreferenceUtils.MapGIFBackgroundStyle)Xamarin.Essentials.Preferences.Get("mapstyle_key", (int)Weather.General.PreferenceUtils.MapGIFBackgroundStyle.DEFAULT);
                if (bkstyle == PreferenceUtils.MapGIFBackgroundStyle.SATTELITE)
                    style = "satellite";
                var currentWeather = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.GetCurrentWeather();
                if (cityid == "0")
                {
                    return;
                }
                Activity.RunOnUiThread(() =>
                {
                    rainProgess.Visibility = ViewStates.Visible; rainProgess.Show();
                });

                DateTime dt = DateTime.UtcNow;
                string checkurl = "";
                string rainurl="";
                // Decimal commas from the current culture are replaced, so 52,37 is sent as 52.37.
                string param = "?lat=" + currCity.latitude.ToString().Replace(",", ".") + "&lon=" + currCity.longitude.ToString().Replace(",", ".") + "&style="+style;
                if (rainradartype == RainRadarType.LIVE)
                {
                    checkurl = Weather.General.SingletonBase<Weather.General.Globals>.Instance.RadarAvailableURL() + cityid + param;
                    rainurl = Weather.General.SingletonBase<Weather.General.Globals>.Instance.RadarURL() + cityid + param;

                }
                else
                {
                    checkurl = Weather.General.SingletonBase<Weather.General.Globals>.Instance.RadarForecastAvailableURL() + cityid+param;
                    rainurl = Weather.General.SingletonBase<Weather.General.Globals>.Instance.RadarForecastURL() + cityid + param;
                }
                // This availability call decides the path: if it throws, for example because the
                // radar is not ready or the network fails, control goes to the retry logic below
                // instead of loading the image.
                var response = await SingletonBase<Utils>.Instance.DeserializeOptimizedFromStreamCallAsync<WeatherPortableLibrary.Data.BaseResponse>(checkurl).ConfigureAwait(false);


                // Signing the request with the current time gives each load its own cache key, so
                // Glide fetches the newest radar and does not reuse a cached one. The timeout is
                // 90 s.
                RequestOptions requestOptions = new RequestOptions().Apply(RequestOptions.TimeoutOf(90000)).Apply(RequestOptions.SignatureOf(new ObjectKey(dt.ToFileTime())));
                var builder = new LazyHeaders.Builder();
                // The image URL needs the same bearer token as the other server calls, so it goes
                // through a GlideUrl with the header.
                builder.AddHeader("Authorization", "Bearer " + WeatherPortableLibrary.General.SingletonBase<WeatherPortableLibrary.General.ApiUtils>.Instance.ServerApiKey());
                var myheader = builder.Build();
                GlideUrl rainurlGlide = new GlideUrl(rainurl, myheader);
                Activity.RunOnUiThread(() => {
                    rainProgess.Hide();
                    Listeners.RainradarRequestListener rainmodeListener = new Listeners.RainradarRequestListener();
                    Glide.With(Activity.ApplicationContext)
                     .Load(rainurlGlide)
                     .Listener(rainmodeListener)
                     .Apply(requestOptions.FitCenter().Override(400, 500))
                     .Into(rainradar);
                });

            }
            catch (Exception)
            {
                try
                {
                    // After 12 failed attempts, about 36 s apart in total at 3 s each, the count
                    // is reset and the timer stays off until the next Update.
                    if (retrycounter < 12)
                    {
                        loadingTimer.Interval = 3000;
                        if (rainradartype == RainRadarType.FORECAST)
                        {
                            loadingTimer.Interval = 3000;
                        }

                        else if (rainradar.Drawable == null)
                        {
                            try
                            {
                                currCity = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.GetCurrentCity();
                                var bkstyle = (Weather.General.PreferenceUtils.MapGIFBackgroundStyle)Xamarin.Essentials.Preferences.Get("mapstyle_key", (int)Weather.General.PreferenceUtils.MapGIFBackgroundStyle.DEFAULT);
                                var currentWeather = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.GetCurrentWeather();
                                RequestOptions requestOptions = new RequestOptions();
                                var path = await Task.Run(() => Weather.General.SingletonBase<Weather.General.WeatherUtils>.Instance.DownloadLatestRainImage(Activity.ApplicationContext, currCity, currentWeather.timezone, bkstyle));

                                if (path.Length > 0)
                                {
                                    Activity.RunOnUiThread(() => {
                                        Glide.With(Activity.ApplicationContext)
                                         .Load(Android.Net.Uri.FromFile(new Java.IO.File(path)))
                                         .Apply(requestOptions.FitCenter().Override(400, 500))
                                         .Into(rainradar);

                                    });
                                }
                            }
                            catch (Exception downloadException)
                            {
                                Console.WriteLine(downloadException.ToString());
                            }
                        }
                        // The timer is turned on again whether or not the fallback worked, so the
                        // server check is tried once more.
                        loadingTimer.Enabled = true;
                        retrycounter++;
                    }
                    else
                    {
                        retrycounter = 0;
                    }
                }
                catch (Exception)
                {
                    // If the retry setup itself throws, polling still goes on and the failure
                    // still counts toward the limit.
                    loadingTimer.Enabled = true;
                    retrycounter++;
                }
            }

        }
    }
}
