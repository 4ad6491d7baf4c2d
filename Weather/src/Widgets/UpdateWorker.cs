/*
 * WorkManager job that locates the device and records the position and its city in a widget record
 * with ID 0, stored through WidgetUtils. DoWork reports success in every case, since
 * UpdateInfoByLocation swallows all of its exceptions.
 */
using System;
using System.Threading;
using Android.Content;
using AndroidX.Work;
using Weather.Data;
using Weather.General;
using WeatherPortableLibrary.Data;
using Xamarin.Essentials;

namespace Weather.Widgets
{
    public class UpdateWorker : Worker
    {
        public UpdateWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
        }

        public override Result DoWork()
        {
            UpdateInfoByLocation(new WidgetInfo(0, BaseWidget.WidgetStyle.Widget_1x1_CityImageTemp));
            return Result.InvokeSuccess();
        }

        protected bool UpdateInfoByLocation(WidgetInfo info)
        {
            try
            {
                // A medium-accuracy fix is tried for up to 20 seconds before falling back to the
                // last known location.
                Location location = Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(20))).GetAwaiter().GetResult();
                if (location == null)
                {
                    location = Geolocation.GetLastKnownLocationAsync().GetAwaiter().GetResult();
                }

                double dist = -1;
                if (location != null)
                {
                    // A latitude of -9999 marks an unknown position; in that case dist stays -1
                    // and the lookup below runs.
                    if (info.latitude != -9999)
                    {
                        dist = Location.CalculateDistance(new Location(info.latitude, info.longitude), location, DistanceUnits.Kilometers);
                    }

                    info.latitude = location.Latitude;
                    info.longitude = location.Longitude;
                    // The city is looked up again after a move of 1 km or more, or when there was
                    // no previous position.
                    if ((dist >= 1) || (dist == -1))
                    {
                        // Culture-formatted numbers may use a comma, so 4,89 becomes 4.89 for the
                        // URL.
                        string latstring = location.Latitude + "";
                        latstring = latstring.Replace(",", ".");
                        string lonstring = location.Longitude + "";
                        lonstring = lonstring.Replace(",", ".");

                        info.favorite.city.latitude = location.Latitude;
                        info.favorite.city.longitude = location.Longitude;
                        string language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                        var url = Globals.Instance.CityByLocationURL() + latstring + "/" + lonstring + "?lang=" + language;
                        // The request blocks this worker's background thread until the response
                        // arrives.
                        CityResponse cityResponse = Utils.Instance.DeserializeOptimizedFromStreamCallAsync<CityResponse>(url, CancellationToken.None).GetAwaiter().GetResult();
                        if(cityResponse.cities.Count > 0)
                        {
                            info.favorite.city.name = cityResponse.cities[0].name;
                            info.favorite.city.Id = cityResponse.cities[0].Id;
                            info.favorite.city.flagUrl = cityResponse.cities[0].flagUrl;
                            info.favorite.city.municipal = cityResponse.cities[0].municipal;
                        }
                        // The record is saved even when the lookup returns no city, which keeps
                        // the new coordinates with the old name.
                        WidgetUtils.Instance.AddWidget(info);
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

    }
}
