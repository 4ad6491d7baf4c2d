/*
 * Draws a line chart of the next ten forecast temperatures, taken from the current weather cached
 * as JSON under the "CURRENT_WEATHER" preference. OnCreateView inflates the layout, styles the
 * axes and then deserializes that cache and hands it to GenerateGraph; any exception there is
 * swallowed, leaving the chart without data. GenerateGraph sets the unit title, converts and
 * rounds each temperature, attaches a weather icon and a time label per point, and pads the y axis
 * around the observed range. GenerateGraph relies on OnCreateView having already set both title
 * and chartView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using MikePhil.Charting.Interfaces.Datasets;
using MikePhil.Charting.Util;
using Newtonsoft.Json;
using Weather.General;
using Weather.Graphs;
using WeatherPortableLibrary.Data;

namespace Weather
{
    class ForecastTemperatureFragment : Fragment
    {
        /// <summary>
        /// Assigned only in OnCreateView and read by GenerateGraph, which writes title before it
        /// checks chartView for null.
        /// </summary>
        private LineChart chartView;
        private TextView title;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_forecast_temp, container, false);

            title = view.FindViewById<TextView>(Resource.Id.title);
            chartView = view.FindViewById<LineChart>(Resource.Id.chart);

            chartView.Description.Enabled = false;
            chartView.AnimateXY(2000, 2000);
            // A small negative minimum keeps the first point and its icon from being clipped at
            // the left edge.
            chartView.XAxis.AxisMinimum = -0.1f;
            chartView.XAxis.Position = XAxis.XAxisPosition.Bottom;
            chartView.XAxis.TextSize = 10;
            chartView.XAxis.SetDrawGridLines(true);
            chartView.XAxis.SetAvoidFirstLastClipping(true);
            chartView.SetScaleEnabled(false);
            chartView.SetPinchZoom(false);
            chartView.SetExtraOffsets(0, 0, 0, 10);
            chartView.XAxis.TextColor = ContextCompat.GetColor(Context, Resource.Color.off_white);
            var left = chartView.AxisLeft;
            // A granularity of 1 keeps the y-axis labels on whole degrees, matching the rounded
            // values being plotted.
            left.Granularity = 1;
            left.GranularityEnabled = true;
            left.TextSize = 10;
            left.TextColor = ContextCompat.GetColor(Context, Resource.Color.off_white);
            chartView.AxisRight.Enabled = false;
            chartView.Legend.Enabled = false;

            // An empty string is the default for a missing key, so with nothing cached
            // GenerateGraph is never called and the title keeps its layout text.
            try
            {
                String curWeatherJSon = Xamarin.Essentials.Preferences.Get("CURRENT_WEATHER", "");
                if (curWeatherJSon.Length > 0)
                {
                    var weather = JsonConvert.DeserializeObject<WeatherInfo>(curWeatherJSon);
                    GenerateGraph(weather);
                }
            }
            catch (Exception)
            {

            }

            return view;
        }

        public void GenerateGraph(WeatherInfo currWeather)
        {
            WeatherUtils.TempUnits units = SingletonBase<PreferenceUtils>.Instance.CurrentTempUnit();

            // Every unit other than Fahrenheit is labelled as Celsius.
            String temperature_metric = "°C";
            if (units == WeatherUtils.TempUnits.FAHRENHEIT)
            {
                temperature_metric = "°F";
            }

            title.Text = GetString(Resource.String.weatherview_temperature) + " ( " + temperature_metric + " ) ";

            if (chartView != null)
            {
                List<Entry> entries = new List<Entry>();

                // Only the group separator is changed, so parsing expects a dot as the decimal
                // separator in the display strings.
                var numberFormatInfo = new System.Globalization.NumberFormatInfo { NumberGroupSeparator = "." };
                float temp = 0;
                // The current temperature seeds the min and max, so the axis range always includes
                // it even though it is not plotted; a failed parse seeds them with 0.
                float.TryParse(SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currWeather.temperature), System.Globalization.NumberStyles.Float, numberFormatInfo, out temp);
                // Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
                temp = (float)Math.Round(temp);

                float minTemp = temp;
                float maxTemp = temp;

                List<string> xValues = new List<string>();

                WeatherUtils.TimeUnits timeUnits = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit();
                String timeFormat = "HH:mm";
                if (timeUnits == WeatherUtils.TimeUnits.HOUR_12)
                {
                    timeFormat = "hh:mm tt";
                }

                // With fewer than ten slots no points are added, and the axis is sized from the
                // current temperature alone; for example, 7 degrees gives an axis from 2 to 12.
                if (currWeather.forecast.Count() >= 10)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        Forecast forecast = currWeather.forecast.ElementAt(i);

                        // On a failed parse TryParse sets temp to 0, so that slot is plotted at
                        // zero degrees.
                        float.TryParse(SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(forecast.temperature), System.Globalization.NumberStyles.Float, numberFormatInfo, out temp);
                        temp = (float)Math.Round(temp);

                        // Each point carries a weather icon, day or night variant, drawn 20 px
                        // below the point by the icon offset set further down.
                        int icon = SingletonBase<WeatherUtils>.Instance.WeatherCodeToSmallImageResourceId(forecast.weathercode, forecast.partofday.Equals("d"));

                        var entry = new Entry(i, temp, ContextCompat.GetDrawable(Context, icon));

                        // Minimum and maximum are tracked on the rounded values, so both always
                        // hold whole numbers.
                        if (maxTemp < temp)
                        {
                            maxTemp = temp;
                        }

                        if (minTemp > temp)
                        {
                            minTemp = temp;
                        }

                        // Labels are appended in the same order as the entries, so label i matches
                        // the point at x = i.
                        xValues.Add(forecast.localtime.ToString(timeFormat));

                        entries.Add(entry);
                    }
                }
                
                int color = ContextCompat.GetColor(Context, Resource.Color.accent);

                var set = new LineDataSet(entries, "temp");
                set.SetColor(color, 255);
                set.FillColor = (color);
                set.SetCircleColor(color);
                set.SetDrawCircles(true);
                set.SetDrawCircleHole(true);
                set.CircleHoleColor = (ContextCompat.GetColor(Context, Resource.Color.off_white));
                set.HighlightEnabled = (false);
                set.LineWidth = (2.0f);
                set.ValueTextColor = (ContextCompat.GetColor(Context, Resource.Color.off_white));
                set.ValueTextSize = (12f);
                set.SetDrawIcons(true);
                set.SetMode(LineDataSet.Mode.CubicBezier);
                set.CircleRadius = 5;
                set.IconsOffset = new MPPointF(0, 20);
                set.ValueFormatter = new IntegerFormatter();
                chartView.XAxis.ValueFormatter = new XAsFormatter(xValues);

                // minTemp and maxTemp are already whole, so these conversions only change the
                // type.
                int mininY = (int)Math.Round(minTemp);
                int maxinY = (int)Math.Round(maxTemp);
                // Five degrees of padding above and below keep the curve, labels and icons inside
                // the chart; for example, temperatures from 3 to 11 give an axis from -2 to 16.
                chartView.AxisLeft.AxisMinimum = (mininY - 5);
                chartView.AxisLeft.AxisMaximum = (maxinY + 5);

                // The area under the curve is filled with the accent colour assigned to FillColor
                // above.
                set.SetDrawFilled(true);

                var chartData = new LineData(set);

                // Data is assigned only after the axis range is set, and Invalidate then redraws
                // the chart.
                chartView.Data = chartData;
                chartView.Description.SetPosition(chartView.Width/ 2, 30);
                chartView.Invalidate();
            }
        }
    }
}
