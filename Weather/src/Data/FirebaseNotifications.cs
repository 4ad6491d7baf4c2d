/*
 * Registration payload that pairs a Firebase id with a latitude/longitude and the alarms to
 * subscribe to. The id serializes as "_id". The alarm list starts empty, and cityId starts as "-1"
 * until a specific city is set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace Weather.Data
{
    public class FirebaseNotifications
    {
        public FirebaseNotifications(string Id, string lat, string lng)
        {
            firebaseId = Id;
            latitude = lat;
            longitude = lng;
            //city notifications
            cityId = "-1";
            alarms = new List<Alarm>();
        }

        [JsonProperty("_id")]
        public String firebaseId { get; set; }

        public String latitude { get; set; }

        public String longitude { get; set; }
        public String cityId { get; set; }
        public List<Alarm> alarms { get; set; }
    }
}
