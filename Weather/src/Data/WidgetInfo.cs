/*
 * Holds one widget's settings, keyed by the widget id, with the constructor filling in defaults
 * for every property it is not given.
 */
using System;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Data
{
    public class WidgetInfo
    {
        public int Id;
        public DateTime updateTime;
        public DateTime updateRainTime;


        public WidgetInfo(int inID, BaseWidget.WidgetStyle instyle)
        {
            Id = inID;
            widgetStyle = instyle;
            transparency = 165;
            theme = null;
            favorite = null;
            // Starts 120 minutes back, so a widget made at 10:00 records 08:00, while
            // updateRainTime starts at the current time.
            updateTime = DateTime.Now.AddMinutes(-120);
            updateRainTime = DateTime.Now;
            bkStyle = PreferenceUtils.MapGIFBackgroundStyle.DEFAULT;
            // -9999 lies outside every valid latitude and longitude range, so it cannot be
            // mistaken for a real position.
            latitude = -9999;
            longitude = -9999;
            isRtl = false;
            updateMinutes = WidgetUtils.WidgetUpdateTime.MINUTES_15;
        }

        public BaseWidget.WidgetStyle widgetStyle { get; set; }

        public int transparency { get; set; }

        public PreferenceUtils.MapGIFBackgroundStyle bkStyle { get; set; }

        public ThemeItem theme { get; set; }
        public FavoriteInfo favorite { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public bool isRtl { get; set; }
        public WidgetUtils.WidgetUpdateTime updateMinutes { get; set; }
    }
}
