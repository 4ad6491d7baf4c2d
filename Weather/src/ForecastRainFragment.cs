/*
 * Draws a bar chart of precipitation for the next ten forecast slots. OnCreateView styles the
 * BarChart, then reads the stored CURRENT_WEATHER JSON and, if present, deserializes it and hands
 * it to GenerateGraph; any exception in that step is swallowed so the view is still returned.
 * GenerateGraph parses each slot's snow and rain strings, converts them to the chosen rain unit,
 * plots one bar per slot, labels the x axis with local times and sets the title and y-axis ceiling
 * from what it found.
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
using Newtonsoft.Json;
using Weather.Graphs;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather
{
    public class ForecastRainFragment : Fragment
    {
        private BarChart chartView;
        private TextView title;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_forecast_rain, container, false);

            chartView = view.FindViewById<BarChart>(Resource.Id.chart);
            title = view.FindViewById<TextView>(Resource.Id.title);

            chartView.Description.Enabled = false;
            // Both axes animate over 2000 ms when the chart first draws.
            chartView.AnimateXY(2000, 2000);
            chartView.XAxis.Position = XAxis.XAxisPosition.Bottom;
            chartView.XAxis.TextSize = 10;
            chartView.XAxis.SetDrawGridLines(true);
            chartView.XAxis.SetAvoidFirstLastClipping(false);
            chartView.SetScaleEnabled(false);
            chartView.SetPinchZoom(false);
            chartView.XAxis.TextColor = ContextCompat.GetColor(Context, Resource.Color.off_white);
            var left = chartView.AxisLeft;
            // Bars start from zero so their heights compare directly.
            left.AxisMinimum = 0;
            left.TextSize = 10;
            left.TextColor = ContextCompat.GetColor(Context, Resource.Color.off_white);
            chartView.AxisRight.Enabled = false;
            chartView.Legend.Enabled = false;

            try
            {
                String curWeatherJSon = Xamarin.Essentials.Preferences.Get("CURRENT_WEATHER", "");
                // An empty string means nothing has been stored yet; the chart then stays without
                // data.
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

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
        }

        public void GenerateGraph(WeatherInfo currWeather)
        {
            WeatherUtils.RainUnits runits = SingletonBase<PreferenceUtils>.Instance.CurrentRainUnit();

            // Labels default to millimetres; in inches mode the rain label and the snow label both
            // use the inch string.
            String rainvolume = GetString(Resource.String.chart_rain_volume1);
            String volumeDisplay = GetString(Resource.String.unit_mm);
            if (runits == WeatherUtils.RainUnits.RAIN_IN)
            {
                rainvolume = GetString(Resource.String.chart_rain_volume_inch1);
                volumeDisplay = rainvolume;
            }

            if (chartView != null)
            {
                List<BarEntry> entries = new List<BarEntry>();

                // A new NumberFormatInfo uses '.' as decimal separator, and NumberStyles.Float
                // allows no grouping, so "1.5" parses as 1.5 whatever the device culture is.
                var numberFormatInfo = new System.Globalization.NumberFormatInfo { NumberGroupSeparator = "." };
                float snow = 0;
                float rain = 0;
                float highest = 0;

                List<string> xValues = new List<string>();
                bool hasRain = false;
                bool hasSnow = false;

                WeatherUtils.TimeUnits units = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit();
                // In 12-hour mode the labels read like "03:00 PM"; the format is applied to each
                // slot's localtime further down.
                String timeFormat = "HH:mm";
                if (units == WeatherUtils.TimeUnits.HOUR_12)
                {
                    timeFormat = "hh:mm tt";
                }

                // Exactly the first ten slots are charted, and only when at least ten exist; with
                // fewer the chart gets an empty data set.
                if (currWeather.forecast.Count() >= 10)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        Forecast forecast = currWeather.forecast.ElementAt(i);

                        // TryParse yields 0 on failure, so a missing or unparsable value becomes a
                        // zero bar.
                        float.TryParse(forecast.snow, System.Globalization.NumberStyles.Float, numberFormatInfo, out snow);
                        float.TryParse(forecast.rain, System.Globalization.NumberStyles.Float, numberFormatInfo, out rain);
                        // Outside inches mode only snow is converted (to centimetres, one
                        // decimal); rain stays in millimetres as parsed.
                        if (runits != WeatherUtils.RainUnits.RAIN_IN)
                        {
                            snow = (float)(SingletonBase<WeatherUtils>.Instance.MMtoCM(snow));
                            snow = (float)Math.Round(snow, 1);
                        }else if (runits == WeatherUtils.RainUnits.RAIN_IN)
                        {
                            // In inches mode both values are converted and rounded to two
                            // decimals.
                            snow = (float)(SingletonBase<WeatherUtils>.Instance.MMtoInches(snow));
                            rain = (float)(SingletonBase<WeatherUtils>.Instance.MMtoInches(rain));

                            snow = (float)Math.Round(snow, 2);
                            rain = (float)Math.Round(rain, 2);
                        }
                        // highest tracks the largest converted value across the ten slots and sets
                        // the y-axis ceiling below.
                        if (highest < rain)
                        {
                            highest = rain;
                        }
                        if (highest < snow)
                        {
                            highest = snow;
                        }

                        BarEntry entry;
                        // Each slot gets one bar: its snow amount when any snow is present,
                        // otherwise its rain amount, so rain in a snowy slot is not plotted.
                        if (snow > 0)
                        {
                            entry = new BarEntry(i, snow);
                        }else { 
                            entry = new BarEntry(i, rain);
                        }

                        entries.Add(entry);

                        // A snowy slot counts only towards hasSnow even if it also has rain;
                        // hasRain is set only by slots with rain and no snow.
                        if (snow > 0)
                        {
                            hasSnow = true;
                        }
                        else if (rain > 0)
                        {
                            hasRain = true;
                        }

                        xValues.Add(forecast.localtime.ToString(timeFormat));
                    }
                }

                // The title follows which kinds of bars appeared; with neither (all zeros, or
                // fewer than ten slots) it falls back to the precipitation title.
                if (hasRain & hasSnow)
                {
                    title.Text = GetString(Resource.String.weatherview_precipitation) + " ( " + rainvolume + " ) " + GetString(Resource.String.weatherview_snow) + " ( " + volumeDisplay + " ) ";
                }
                else if (hasSnow)
                {
                    title.Text = GetString(Resource.String.weatherview_snow) + " ( " + volumeDisplay + " ) ";
                }
                else
                {
                    title.Text = GetString(Resource.String.weatherview_precipitation) + " ( " + rainvolume + " ) ";
                }

                int color = ContextCompat.GetColor(Context, Resource.Color.accent);

                var set = new BarDataSet(entries, "rain");
                set.SetColor(color, 255);
                set.HighlightEnabled = (false);
                set.SetColor(ContextCompat.GetColor(Context, Resource.Color.forecast_text100), 255);
                set.ValueTextColor = ContextCompat.GetColor(Context, Resource.Color.off_white);
                set.ValueTextSize = (11f);
                // XAsFormatter receives the time labels in bar-index order, so bar i shows
                // xValues[i].
                set.ValueFormatter = new RainChartFormatter();
                chartView.XAxis.ValueFormatter = new XAsFormatter(xValues);

                // Leaves 2 units of headroom above the tallest bar; example: highest 3.4 gives a
                // maximum of 5.4.
                chartView.AxisLeft.AxisMaximum = (highest + 2);

                // In inches the +2 headroom would flatten small bars, so below 0.1 it shrinks to
                // 0.3; example: highest 0.05 gives 0.35.
                if (runits == WeatherUtils.RainUnits.RAIN_IN && highest < 0.1)
                {
                    chartView.AxisLeft.AxisMaximum = (highest + 0.3f);
                }

                var chartData = new BarData(set);

                chartView.Data = chartData;
                // Invalidate redraws the chart with the new data.
                chartView.Invalidate();
            }
        }
    }
}
