/*
 * Describes one alert subscription: its kind, whether it is on and whether it vibrates. New alarms
 * start off and silent, and the kind is written to JSON as "type".
 */
using Newtonsoft.Json;
using System;

namespace Weather.Data
{
    public class Alarm
    {
        /// <summary>
        /// FCMService compares these numbers against the numeric "alarmtype" in push data, so the
        /// values must stay stable.
        /// </summary>
        public enum AlarmType { DEFAULT_WEATHERALARM = 1, RAIN_ALARM = 2, LIGHTING_ALARM = 3, SEVEREWEATHER_ALARM = 4, GPSUPATE_ALARM = 5, EARTHQUAKE_ALARM = 6}

        public Alarm(AlarmType type)
        {
            alarmType = type;
            enabled = false;
            vibrate = false;
        }
        [JsonProperty("type")]
        public AlarmType alarmType { get; set; }
        public Boolean enabled { get; set; }
        public Boolean vibrate { get; set; }
    }
}
