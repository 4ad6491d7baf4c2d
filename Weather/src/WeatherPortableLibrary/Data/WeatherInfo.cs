using System;
using System.Collections.Generic;

namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// Current weather of a city with its hourly (forecast) and daily (forecast5d) forecasts. A new
    /// instance stands for "no weather yet": empty texts and lists, and no weather code, which the
    /// icon lookups take as unknown.
    /// </summary>
    public class WeatherInfo
    {
        public string cityid { get; set; } = "";

        public string temperature { get; set; } = "";

        public string feelslike { get; set; } = "";

        public string hightemp { get; set; } = "";

        public string lowtemp { get; set; } = "";

        public string humidity { get; set; } = "";

        public string pressure { get; set; } = "";

        public string weathercode { get; set; }

        public string partofday { get; set; } = "";

        public string windspeed { get; set; } = "";

        public string winddirection { get; set; } = "";

        /// <summary>
        /// IANA time zone of the city, e.g. "Europe/Amsterdam".
        /// </summary>
        public string timezone { get; set; } = "";

        public DateTimeOffset sunriseutc { get; set; }

        public DateTimeOffset sunsetutc { get; set; }

        /// <summary>
        /// Day length minus yesterday's, in seconds.
        /// </summary>
        public double daylengthdiff { get; set; }

        /// <summary>
        /// True when a rain radar forecast is available besides the live radar.
        /// </summary>
        public bool rainforecast { get; set; }

        public RainAlert rainalert { get; set; }

        public List<Forecast> forecast { get; set; } = new List<Forecast>();

        public List<Forecast> forecast5d { get; set; } = new List<Forecast>();

        public List<LiveRain> liverain { get; set; } = new List<LiveRain>();

        /// <summary>
        /// Filled by the app from the severe weather address, not by the weather call.
        /// </summary>
        public List<WeatherAlertInfo> severeAlerts { get; set; } = new List<WeatherAlertInfo>();
    }

    /// <summary>
    /// Rain expected soon: minutes until it starts (0 or less: none) and its weather code.
    /// </summary>
    public class RainAlert
    {
        public int minutestorain { get; set; }

        public int rainicon { get; set; }
    }

    /// <summary>
    /// Measured or expected rain in mm at a Unix UTC time in seconds.
    /// </summary>
    public class LiveRain
    {
        public string timestamp { get; set; }

        public double rain { get; set; }
    }
}
