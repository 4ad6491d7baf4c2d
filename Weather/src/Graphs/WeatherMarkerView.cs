/*
 * Chart marker popup that shows the highlighted entry as a title plus its Y value with a rain unit
 * as a subtitle, centred above the touched point.
 */
using System;
using Android.Content;
using Android.Widget;
using MikePhil.Charting.Data;
using MikePhil.Charting.Highlight;
using MikePhil.Charting.Util;
using Weather.General;
using static Weather.General.WeatherUtils;

namespace Weather.Graphs
{
    class WeatherMarkerView : MikePhil.Charting.Components.MarkerView
    {
        private TextView titleview;
        private TextView subtitleview;
        string rainformat;
                

        public WeatherMarkerView(Context context, int layoutResource) : base(context, layoutResource)
        {
            titleview = FindViewById<TextView>(Resource.Id.card_temperature);
            subtitleview = FindViewById<TextView>(Resource.Id.forecastview);
            RainUnits rainUnit = PreferenceUtils.Instance.CurrentRainUnit();
            // The unit text is chosen once here from the rain-unit preference, millimetres unless
            // inches is set. A marker built before the preference changes keeps the old unit.
            rainformat = context.GetString(Resource.String.rain_format_mm);
            if (rainUnit == RainUnits.RAIN_IN)
            {
                rainformat = context.GetString(Resource.String.rain_format_in);
            }
        }

        public override void RefreshContent(Entry e, Highlight highlight)
        {
            titleview.Text = e.GetX() + "";
            subtitleview.Text = e.GetY() + " " + rainformat;
            // Entry data, when present, replaces the raw X value as the title.
            if (e.Data != null)
            {
                titleview.Text = e.Data + "";
            }
            base.RefreshContent(e, highlight);
        }

        public override MPPointF Offset
        {
            get
            {
                // A 120x60 marker gets offset (-60, -60), which centres it horizontally just above
                // the point.
                return new MPPointF(-(Width / 2), -Height);
            }
        }
    }
}
