/*
 * Background job service that keeps the saved notification state current for three alarm types:
 * weather refresh, location refresh and severe-weather check. OnHandleWork reads the alarm type
 * from the intent and dispatches to a step. Each step loads the shared NotificationInfo from
 * NotificationUtils, calls a web endpoint synchronously, saves the updated info and then shows
 * notifications. A location refresh updates the city after the device moves and triggers a weather
 * refresh only when the first alarm is enabled. Every step swallows its exceptions, so a failed
 * call just ends the job quietly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Weather.Data;
using Weather.General;
using WeatherPortableLibrary.Data;
using Xamarin.Essentials;

namespace Weather.Notifications
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE", Name = "weather.NotificationService")]
    class NotificationService : Android.Support.V4.App.JobIntentService
    {
        /// <summary>
        /// Every EnqueueWork call for this class uses this same job ID, as JobIntentService
        /// requires for a given service.
        /// </summary>
        static int NOTIFICATION_JOBID = 33366;

        const int UPDATE_WEATHER = 1;
        const int SEVERE_WEATHER = 4;
        const int UPDATE_GPS = 5;

        public NotificationService()
        {
        }

        /// <summary>
        /// Enqueue failures are only written to the console, so the caller gets no exception and
        /// the work is dropped.
        /// </summary>
        public static void EnqueueWork(Context context, Intent work)
        {
            var intentClass = Java.Lang.Class.FromType(typeof(NotificationService));
            try
            {
                EnqueueWork(context, intentClass, NOTIFICATION_JOBID, work);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: {0}", ex.Message);
            }
        }

        protected void UpdateWeatherInfo()
        {
            try
            {
                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                // Both coordinates must be non-zero; a city with either coordinate at exactly 0
                // gets no request.
                if ((info.city.latitude != 0) && (info.city.longitude != 0))
                {
                    string latstring = info.city.latitude + "";
                    // Number-to-string conversion uses the current culture, so 52,37 in a
                    // comma-decimal locale becomes 52.37 for the URL.
                    latstring = latstring.Replace(",", ".");
                    string lonstring = info.city.longitude + "";
                    lonstring = lonstring.Replace(",", ".");
                    var url = Globals.Instance.WeatherURL() + latstring + "/" + lonstring + "?id=" + info.city.Id + "&widget=1";
                    WeatherInfoResponse response = Utils.Instance.DeserializeOptimizedFromStreamCallAsync<WeatherInfoResponse>(url, CancellationToken.None).GetAwaiter().GetResult();
                    // Only the first weather entry is kept, and an empty list leaves the saved
                    // info and the notification unchanged.
                    if (response.weatherlist.Count() > 0)
                    {

                        info.currentweather = response.weatherlist[0];
                        info.lastUpdated = System.DateTime.Now;
                        NotificationUtils.Instance.SaveNotificationInfo(info);
                        NotificationUtils.Instance.ShowWeatherNotification(this);
                    }
                }
            }
            catch
            {
            }
        }

        protected bool UpdateGPS()
        {
            try
            {
                // A low-accuracy fix is tried for up to 10 seconds, with a fallback to the last
                // known location when none arrives.
                Location currentLocation = Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Low, TimeSpan.FromSeconds(10))).GetAwaiter().GetResult();
                if (currentLocation == null)
                {
                    currentLocation = Geolocation.GetLastKnownLocationAsync().GetAwaiter().GetResult();
                }
                double dist = -1;
                if (currentLocation != null)
                {
                    NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                    // This is the distance in kilometres from the saved city to the fix; for
                    // example, 0.4 km counts as no move and skips the city lookup.
                    dist = Location.CalculateDistance(new Location(info.city.latitude, info.city.longitude), currentLocation, DistanceUnits.Kilometers);
                    // The new coordinates are written into info, but info is saved below only when
                    // the lookup finds a city.
                    info.city.latitude = currentLocation.Latitude;
                    info.city.longitude = currentLocation.Longitude;
                    // A move of 1 km or more triggers a reverse lookup of the city for the new
                    // position.
                    if ((dist >= 1) || (dist == -1))
                    {
                        string latstring = currentLocation.Latitude + "";
                        latstring = latstring.Replace(",", ".");
                        string lonstring = currentLocation.Longitude + "";
                        lonstring = lonstring.Replace(",", ".");

                        // The two-letter code of the device language, such as "nl", asks for the
                        // city name in that language.
                        string language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                        var url = Globals.Instance.CityByLocationURL() + latstring + "/" + lonstring + "?lang=" + language;
                        CityResponse response = Utils.Instance.DeserializeOptimizedFromStreamCallAsync<CityResponse>(url, CancellationToken.None).GetAwaiter().GetResult();
                        if (response.cities.Count > 0)
                        {
                            // Only the name, Id, flag URL and municipality are copied from the
                            // first match; the coordinates stay those of the fix.
                            info.city.name = response.cities[0].name;
                            info.city.Id = response.cities[0].Id;
                            info.city.flagUrl = response.cities[0].flagUrl;
                            info.city.municipal = response.cities[0].municipal;
                            // Returning true tells OnHandleWork that the city changed, which is
                            // what allows a follow-up weather refresh.
                            NotificationUtils.Instance.SaveNotificationInfo(info, true);
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        protected void CheckSevereWeather()
        {
            try
            {
                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                if ((info.city.latitude != 0) && (info.city.longitude != 0))
                {
                    string latstring = info.city.latitude + "";
                    latstring = latstring.Replace(",", ".");
                    string lonstring = info.city.longitude + "";
                    lonstring = lonstring.Replace(",", ".");
                    var url = Globals.Instance.SeverWeatherAlertsUrl() + latstring + "/" + lonstring;
                    // The raw alert JSON is fetched as text so it can be compared with the text
                    // stored last time.
                    string jsoncontent = Utils.Instance.StringFromStreamCallAsync(url, CancellationToken.None).GetAwaiter().GetResult();
                    List<WeatherAlertInfo> list = new List<WeatherAlertInfo>();
                    string oldjson = info.oldJsonAlarms;
                    string newjson = "";

                    if (jsoncontent != null)
                    {
                        try
                        {
                            // newjson is set before parsing, so malformed JSON still counts as new
                            // text and is stored. In that case severeAlerts is reset to empty and
                            // no notifications follow.
                            newjson = jsoncontent;
                            list = JsonConvert.DeserializeObject<List<WeatherAlertInfo>>(jsoncontent);
                            info.currentweather.severeAlerts = list;
                        }
                        catch (Exception)
                        {
                            info.currentweather.severeAlerts = new List<WeatherAlertInfo>();
                        }

                        // Notifications fire only when the JSON text differs from the stored text.
                        // The same two alerts returned again raise nothing, while one added alert
                        // re-notifies all three.
                        if (oldjson != newjson)
                        {
                            info.oldJsonAlarms = jsoncontent;
                            NotificationUtils.Instance.SaveNotificationInfo(info);
                            if (list.Count > 0)
                            {
                                for (int index = 0; index < list.Count; index++)
                                {
                                    NotificationUtils.Instance.ShowSevereWeatherNotification(this, list[index]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnHandleWork(Intent work)
        {
            try
            {
                // A missing alarmtype extra defaults to a weather refresh, and an unknown value
                // does nothing.
                int alarmType = work.GetIntExtra("alarmtype", UPDATE_WEATHER);
                if (UPDATE_WEATHER == alarmType)
                {
                    UpdateWeatherInfo();
                }
                else if (UPDATE_GPS == alarmType)
                {
                    if (UpdateGPS())
                    {
                        bool isEnabled = false;
                        NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                        if (info.alarms.Count > 0)
                        {
                            // Only the first alarm's enabled flag decides; with no alarms the
                            // refresh is skipped.
                            isEnabled = info.alarms[0].enabled;
                        }
                        if (isEnabled)
                        {
                            UpdateWeatherInfo();
                        }
                    }
                }
                else if (SEVERE_WEATHER == alarmType)
                {
                    CheckSevereWeather();
                }
                return;
            }
            catch (Exception)
            {
            }
        }
    }
}
