/*
 * Draws a line chart of wind speed and wind gust for the first ten forecast entries of the current
 * weather. OnCreateView styles the chart (x axis at the bottom, left y axis from zero, no zoom,
 * legend on top), then reads the weather JSON saved under "CURRENT_WEATHER" and passes the
 * deserialized WeatherInfo to GenerateGraph. GenerateGraph converts each value to the user's wind
 * unit, rounds it, builds two data sets that share x positions 0 to 9, labels those positions with
 * local times in 12- or 24-hour form, and sets the y-axis top a little above the largest value.
 * Errors while loading are swallowed, leaving the chart without data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
using WeatherPortableLibrary.Data;
using static Weather.General.WeatherUtils;
using Weather.General;

namespace Weather
{
    class ForecastWindFragment : Fragment
    {
        /// <summary>
        /// Both views are set only in OnCreateView, so GenerateGraph must not run before it; title
        /// is used without a null check.
        /// </summary>
        LineChart chartView;
        TextView title;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_forecastwind, container, false);

            chartView = view.FindViewById<LineChart>(Resource.Id.chart);
            title = view.FindViewById<TextView>(Resource.Id.title);

            // chart settings
            chartView.Description.Enabled = false;
            // Animates both axes over 2000 ms each when the chart first draws.
            chartView.AnimateXY(2000, 2000);

            // A minimum just below 0 leaves a small gap left of the first point, which sits at x
            // 0.
            chartView.XAxis.AxisMinimum = -0.1f;
            chartView.XAxis.Position = XAxis.XAxisPosition.Bottom;
            chartView.XAxis.TextSize = 10f;
            chartView.XAxis.SetDrawGridLines(true);
            chartView.XAxis.SetAvoidFirstLastClipping(true);

            chartView.SetScaleEnabled(false);
            chartView.SetPinchZoom(false);
            chartView.SetExtraOffsets(0f, 0f, 0f, 10f);

            chartView.AxisLeft.MAxisMinimum = 0;
            chartView.XAxis.TextColor = ContextCompat.GetColor(Context, Resource.Color.vpi__text_unselected_dark);

            YAxis yAxis = chartView.AxisLeft;
            // Granularity 1 makes the y labels step in whole units, matching the rounded values.
            yAxis.Granularity = 1f;
            yAxis.GranularityEnabled = true;
            yAxis.TextSize = 10f;
            yAxis.TextColor = ContextCompat.GetColor(Context, Resource.Color.vpi__text_unselected_dark);

            chartView.Legend.TextColor = ContextCompat.GetColor(Context, Resource.Color.vpi__text_unselected_dark);
            chartView.Legend.VerticalAlignment = Legend.LegendVerticalAlignment.Top;
            chartView.Legend.SetDrawInside(false);

            chartView.AxisRight.Enabled = false;
            chartView.Legend.Enabled = true;

            try
            {
                // The empty default means no saved weather; the length check then skips drawing
                // and the chart stays empty.
                string jsonString = Xamarin.Essentials.Preferences.Get("CURRENT_WEATHER", "");
                if (jsonString.Length > 0)
                {
                    WeatherInfo currWeather = JsonConvert.DeserializeObject<WeatherInfo>(jsonString);
                    GenerateGraph(currWeather);
                }
            }
            catch (Exception ex)
            {

            }
            return view;
        }

        public void GenerateGraph(WeatherInfo currWeather)
        {
            string windUnitStr = WeatherUtils.Instance.GetWindUnitString(Activity);
            // The title is the wind label followed by the unit string in parentheses.
            title.Text = this.GetString(Resource.String.label_wind) + " ( " + windUnitStr + " ) ";

            if (chartView != null)
            {
                List<Entry> windEntries = new List<Entry>();
                List<Entry> gustEntries = new List<Entry>();

                // A new NumberFormatInfo is culture independent, so parsing expects "." as the
                // decimal point whatever the device locale is.
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                numberFormatInfo.NumberGroupSeparator = ".";

                float val;
                float Ymin = 0f;
                // Both bounds start at 0, so Ymax ends as the largest rounded speed or gust and
                // never goes below 0.
                float Ymax = 0f;

                List<String> timeStrings = new List<string>();

                // get time unit
                TimeUnits currTimeUnit = PreferenceUtils.Instance.CurrentTimeUnit("");
                // "HH:mm" gives 24-hour labels such as "15:00"; the 12-hour pattern adds the AM/PM
                // designator.
                String dateCompoent = "HH:mm";
                if (currTimeUnit == TimeUnits.HOUR_12)
                    dateCompoent = "hh:mm tt";

                // collect wind speed and wind gust data
                if (currWeather.forecast.Count() >= 10)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        var foreCast = currWeather.forecast.ElementAt(i);
                        // If the display string does not parse, TryParse sets val to 0. Math.Round
                        // rounds halves to even, so 12.6 becomes 13 but 12.5 becomes 12.
                        float.TryParse(WeatherUtils.Instance.GetDisplayWind(foreCast.windspeed, 0), NumberStyles.Float, numberFormatInfo, out val);
                        val = (float)Math.Round(val);

                        Entry newEntry = new Entry(i, val);
                        if (Ymax < val) Ymax = val;
                        if (Ymin > val) Ymin = val;

                        // The label at index i belongs to the entries with x = i; XAsFormatter
                        // later maps axis positions back to these strings.
                        timeStrings.Add(foreCast.localtime.ToString(dateCompoent));
                        windEntries.Add(newEntry);

                        // val is reused for the gust of the same hour, which is plotted at the
                        // same x as the speed.
                        float.TryParse(WeatherUtils.Instance.GetDisplayWind(foreCast.windgust, 0), NumberStyles.Float, numberFormatInfo, out val);
                        val = (float)Math.Round(val);

                        if (Ymax < val) Ymax = val;
                        if (Ymin > val) Ymin = val;

                        newEntry = new Entry(i, val);
                        gustEntries.Add(newEntry);
                    }
                }

                int color = ContextCompat.GetColor(Context, Resource.Color.primary);
                // The speed line is drawn thicker (2 versus 1), filled and smoothed as a cubic
                // curve, and its point values are printed through IntegerFormatter.
                LineDataSet windLineSet = new LineDataSet(windEntries, this.GetString(Resource.String.wind_speed));
                windLineSet.SetColor(color, 255);
                windLineSet.FillColor = color;
                windLineSet.SetCircleColor(color);
                windLineSet.SetDrawCircles(true);
                windLineSet.SetDrawCircleHole(true);
                windLineSet.CircleHoleColor = ContextCompat.GetColor(Context, Resource.Color.vpi__text_unselected_dark);
                windLineSet.HighlightEnabled = false;
                windLineSet.LineWidth = 2f;
                windLineSet.ValueTextColor = ContextCompat.GetColor(Context, Resource.Color.vpi__text_unselected_dark);
                windLineSet.ValueTextSize = 12f;
                windLineSet.SetDrawIcons(true);
                windLineSet.SetMode(LineDataSet.Mode.CubicBezier);
                windLineSet.CircleRadius = 5f;
                windLineSet.IconsOffset = new MPPointF(0f, 20f);
                windLineSet.ValueFormatter = new Graphs.IntegerFormatter();
                windLineSet.SetDrawFilled(true);
               


                color = ContextCompat.GetColor(Context, Resource.Color.colorAccent);
                // The gust line uses the accent color and a thinner stroke and is not filled, so
                // the speed line stays the main series.
                LineDataSet guestLineSet = new LineDataSet(gustEntries, this.GetString(Resource.String.wind_gust));
                guestLineSet.SetColor(color, 255);
                guestLineSet.FillColor = color;
                guestLineSet.SetCircleColor(color);
                guestLineSet.SetDrawCircles(true);
                guestLineSet.SetDrawCircleHole(true);
                guestLineSet.CircleHoleColor = ContextCompat.GetColor(Context, Resource.Color.vpi__text_unselected_dark);
                guestLineSet.HighlightEnabled = false;
                guestLineSet.LineWidth = 1f;
                guestLineSet.ValueTextColor = ContextCompat.GetColor(Context, Resource.Color.vpi__text_unselected_dark);
                guestLineSet.ValueTextSize = 10f;
                guestLineSet.SetMode(LineDataSet.Mode.CubicBezier);
                guestLineSet.ValueFormatter = new Graphs.IntegerFormatter();

                
 
                // configure xAxis an yAxis 
                chartView.XAxis.ValueFormatter = new Graphs.XAsFormatter(timeStrings);

                // Ymax is already whole because every value was rounded; for example, a peak gust
                // of 23 gives an axis top of 28, leaving room for the value labels.
                int Ymaxval = (int)Math.Round(Ymax);
                chartView.AxisLeft.AxisMaximum = Ymaxval + 5f;

                List<ILineDataSet> dataSets = new List<ILineDataSet>();
                dataSets.Add(windLineSet);
                dataSets.Add(guestLineSet);

                LineData data = new LineData(dataSets);
                // Assigning new data replaces any earlier data sets, and Invalidate makes the
                // chart redraw with them.
                chartView.Data = data;
                chartView.Description.SetPosition(chartView.Width / 2, 30f);
                chartView.Invalidate();
            }
                
        }


    }
}
