/*
 * Stored settings and state for the weather notification: the chosen city, the last weather, the
 * alarm subscriptions and the refresh interval.
 */
using System;
using System.Collections.Generic;
using WeatherPortableLibrary.Data;

namespace Weather.Data
{
    public class NotificationInfo
    {
        public enum NotificationUpdateTime { MIN_15,MIN_30,HOUR_1,HOUR_2,HOUR_4,HOUR_8 }
        public NotificationInfo()
        {
            // Backdating by two hours puts a new instance already past the one-hour default
            // interval.
            lastUpdated = DateTime.Now.AddHours(-2);
            updateTimeAfter = NotificationUpdateTime.HOUR_1;
            city = null;
            currentweather = null;
            alarms = new List<Alarm>();
        }

        public DateTime lastUpdated { get; set; }
        public NotificationUpdateTime updateTimeAfter { get; set; }
        public City city { get; set; }
        public WeatherInfo currentweather { get; set; }
        public List<Alarm> alarms { get; set; }
        public string oldJsonAlarms { get; set; }

        /// <summary>
        /// Only the city decides validity; currentweather may still be null.
        /// </summary>
        public bool hasValidCity()
        {
            if(city != null)
            {
                return true;
            }
            return false;
        }
    }
}
