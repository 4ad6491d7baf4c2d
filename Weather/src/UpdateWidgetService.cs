/*
 * Runs as a background job that refreshes home-screen weather widgets. Callers queue work through
 * EnqueueWork with an intent that carries the widget provider's type name and the widget ids.
 * OnHandleWork keeps only widgets whose refresh interval has passed, moves location-tracking
 * widgets to the device's current city through UpdateInfoByLocation, and fetches new weather for
 * each through UpdateWeatherInfo. It then broadcasts an update intent to the provider with the ids
 * to redraw. Widget state lives in the WidgetUtils singleton and is read back by id at each step,
 * and every network and location call is waited on synchronously on the job's thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using Android.Content;
using Android.Widget;

using Android.Support.V4.App;

using WeatherPortableLibrary.Data;

using Weather.Data;

using Xamarin.Essentials;


using System.Globalization;
using Weather.General;

namespace Weather
{
    [Android.App.Service(Exported = true, 
        Permission = "android.permission.BIND_JOB_SERVICE", 
        Name = "weather.UpdateWidgetService")]
    class UpdateWidgetService : JobIntentService
    {
        /// <summary>
        /// JobIntentService expects one fixed job id for all work queued to this service.
        /// </summary>
        const int WEATHER_JOBID = 3333;

        public static void EnqueueWork(Context context,  Intent work)
        { 
            var intentClass = Java.Lang.Class.FromType(typeof(UpdateWidgetService));

            try
            {
                // A failure while queueing is only written to the console, and the caller gets no
                // error.
                EnqueueWork(context, intentClass, WEATHER_JOBID, work);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception: {0}", ex.Message);
            }
        }

        protected void UpdateWeatherInfo(WidgetInfo info)
        {
            // Any error below is swallowed, and the widget then keeps its previous weather and
            // updateTime.
            try
            {

                // The record is read again by Id, so the rest of the method works on what
                // WidgetUtils returns rather than on the argument.
                info = SingletonBase<WidgetUtils>.Instance.GetWidgetByID(info.Id);

                // E.g. updated 12 minutes ago with updateMinutes 15 means 12 < 15 and returns.
                double minutesdif = (DateTime.Now - info.updateTime).TotalMinutes;

                // updateMinutes is truncated to int before the comparison.
                if (minutesdif < (int)info.updateMinutes)
                {
                    return;
                }
                
           
                var lat = info.favorite.city.latitude.ToString();
                // double.ToString uses the current culture, so in a comma-decimal locale 52,37
                // becomes 52.37 for the URL path.
                lat = lat.Replace(",", ".");
                var lon = info.favorite.city.longitude.ToString();
                lon = lon.Replace(",", ".");

                var url = SingletonBase<Globals>.Instance.WeatherURL() + lat + "/" + lon + "?id=" + info.favorite.city.Id + "&widget=1";



                var resp = SingletonBase<Utils>.Instance.DeserializeOptimizedFromStreamCallAsync<WeatherInfoResponse>(url, CancellationToken.None).GetAwaiter().GetResult();
                // An empty weather list leaves updateTime unchanged, so the widget stays due and
                // is tried again on the next run.
                if (resp.weatherlist.Count() > 0)
                {
                    info.updateTime = DateTime.Now;
                    info.favorite.currentWeather = resp.weatherlist[0];
                    SingletonBase<WidgetUtils>.Instance.Updatewidgets(info);
                }
               
            }
            catch
            {

            }


        }


        /// <summary>
        /// Moves a location-tracking widget to the city at the device's current position. It asks
        /// for a low-accuracy fix with a 20-second timeout and falls back to the last known
        /// position. It queries the city service only when the widget has no stored position or the
        /// new fix is at least 1 km away. The method returns false on every path, and OnHandleWork
        /// does not use the result.
        /// </summary>
        protected bool UpdateInfoByLocation(WidgetInfo info)
        {
            try
            {

                TimeSpan t = DateTime.Now - info.updateTime;

                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Low, TimeSpan.FromSeconds(20));
                Location location = Geolocation.GetLocationAsync(request).GetAwaiter().GetResult();
                
                if (location == null)
                {
                    location = Geolocation.GetLastKnownLocationAsync().GetAwaiter().GetResult();
                }

                // -1 stands for "nothing to compare against"; a stored latitude of -9999 means the
                // widget has never had a position.
                double distance = -1;

                if (location != null)
                {

                    if (info.latitude != -9999)
                    {
                        distance = Location.CalculateDistance(info.latitude, info.longitude, location.Latitude, location.Longitude, DistanceUnits.Kilometers);
                    }
                    
                    // The stored coordinates are overwritten before the distance test, so the next
                    // run measures from this fix even when no lookup happens.
                    info.latitude = location.Latitude;
                    info.longitude = location.Longitude;
                    // For example, a move of 0.4 km skips the lookup, while a move of 1.2 km or a
                    // first fix triggers it.
                    if (distance >= 1 || distance == -1)
                    {
                        var lat = location.Latitude.ToString();
                        lat = lat.Replace(",", ".");
                        var lon = location.Longitude.ToString();
                        lon = lon.Replace(",", ".");

                        info.favorite.city.latitude = location.Latitude;
                        info.favorite.city.longitude = location.Longitude;

                        // The city name is requested in the current culture's two-letter language
                        // code.
                        string language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                        string url = SingletonBase<Globals>.Instance.CityByLocationURL() + lat + "/" + lon + "?lang=" + language;
                        var resp = SingletonBase<Utils>.Instance.DeserializeOptimizedFromStreamCallAsync<CityResponse>(url, CancellationToken.None).GetAwaiter().GetResult();

                        // The city coordinates are updated even when no city is found; only the
                        // name, Id, flag and municipality come from the first match.
                        if (resp.cities.Count > 0)
                        {

                            info.favorite.city.name = resp.cities[0].name;
                            info.favorite.city.Id = resp.cities[0].Id;
                            info.favorite.city.flagUrl = resp.cities[0].flagUrl;
                            info.favorite.city.municipal = resp.cities[0].municipal;
                        }
                        // AddWidget receives the changed record whether or not a city matched.
                        SingletonBase<WidgetUtils>.Instance.AddWidget(info);
                        
                    }
                }
            }
            catch (Exception)
            {

            }

            return false;
        }





        protected override void OnHandleWork(Intent work)
        {

            // The provider type comes from the "class" extra and becomes the target of the
            // broadcast built below.
            Type providerClass = Type.GetType(work.GetStringExtra("class"));



            // The ids are read under a literal string key, which must match the key used by
            // whoever queued the work.
            int[] ids = work.GetIntArrayExtra("AppWidgetManager.ExtraAppwidgetIds");

            Intent updateintent = new Intent("nl.norrenex.weather.UpdateWidget", null, this, providerClass);

            List<int> updatedwidgets = new List<int>();
            try
            {
                List<WidgetInfo> infos = new List<WidgetInfo>();
                for (int i = 0; i < ids.Length; i++)
                {
                    var info = SingletonBase<WidgetUtils>.Instance.GetWidgetByID(ids[i]);

                    if (info != null)
                    {
                        try
                        {

                            double minutesdif = (DateTime.Now - info.updateTime).TotalMinutes;

                            // Widgets refreshed within their interval are skipped entirely, so
                            // they get neither a location nor a weather update here.
                            if (minutesdif < (int)info.updateMinutes)
                            {
                                continue;
                            }

                            if (info.favorite.city.tracklocation)
                            {
                                // The location is resolved before the weather pass so that the
                                // weather URL uses the new city coordinates and Id.
                                UpdateInfoByLocation(info);
                            }
                            infos.Add(info);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one widget is logged and the loop moves on, and that
                            // widget is not added to infos.
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
                
                if (infos.Count > 0)
                {
                    for (int i = 0; i < infos.Count; i++)
                    {
                        UpdateWeatherInfo(infos[i]);
                    }
                    // The redraw list comes from WidgetUtils' record of recently updated widgets,
                    // not from infos.
                    updatedwidgets = SingletonBase<WidgetUtils>.Instance.GetLastUpdatedWidgets();
                }

                for (int i = 0; i < ids.Length; i++)
                {
                    var info = SingletonBase<WidgetUtils>.Instance.GetWidgetByID(ids[i]);
                    if (info != null)
                    {
                        // Clock-style widgets are added to the redraw list on every run, whether
                        // or not their weather was refreshed.
                        if (info.widgetStyle == BaseWidget.WidgetStyle.Widget_4x1_SimpleTime ||
                            info.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig ||
                            info.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig_24Hours ||
                            info.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig_HourByHour)
                        {
                            updatedwidgets.Add(info.Id);
                        }
                    }
                }
                

            }
            catch (Exception ex)
            {
                // After an exception, control still falls through to the broadcast with whatever
                // ids were collected so far.
                Console.WriteLine("Weather::"+ex.ToString());
               
            }


            // No broadcast is sent when nothing needs redrawing.
            if (updatedwidgets.Count > 0)
            {
                // Distinct removes ids that came both from GetLastUpdatedWidgets and from the
                // clock-style check.
                updatedwidgets = updatedwidgets.Distinct().ToList();
                updateintent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", updatedwidgets.ToArray());
                SendBroadcast(updateintent);
            }
        }

    }
}
