using System;
using System.Collections.Generic;

namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// One hourly, 3-hour or daily forecast entry, in the city's local time. Numbers come as
    /// invariant strings: temperatures in °C, rain and snow in mm, wind in m/s, rain chance in %.
    /// partofday "d" is day, anything else night.
    /// </summary>
    public class Forecast
    {
        private List<Forecast> _childs;

        public DateTime localtime { get; set; }

        public string temperature { get; set; }

        public string min_temp { get; set; }

        public string weathercode { get; set; }

        public string description { get; set; }

        public string partofday { get; set; }

        public string rain { get; set; }

        public string snow { get; set; }

        public string rainprobability { get; set; }

        public string uv { get; set; }

        public string windspeed { get; set; }

        public string windgust { get; set; }

        public string winddirection { get; set; }

        /// <summary>
        /// The 3-hour entries of a daily entry, grouped by the app. Never null, also after reading
        /// JSON that has none.
        /// </summary>
        public List<Forecast> childs
        {
            get { return _childs ?? (_childs = new List<Forecast>()); }
            set { _childs = value; }
        }
    }
}
