using System;

namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// A severe weather alert for the area around a position, valid from start_utc to end_utc;
    /// alarmcode is the kind of danger.
    /// </summary>
    public class WeatherAlertInfo
    {
        public enum Severity { Unknown, Advisory, Watch, Warning }

        public int alarmcode { get; set; }

        public Severity severity { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public DateTimeOffset start_utc { get; set; }

        public DateTimeOffset end_utc { get; set; }
    }
}
