/*
 * Stores and reads the app's settings, cached weather data and purchase state through
 * Xamarin.Essentials Preferences and SecureStorage. One shared instance is reached through
 * SingletonBase. SetDefaultSettings fills in any missing keys and then starts LoadSecDetails in
 * the background. LoadSecDetails copies the three purchase expiry values from secure storage into
 * private fields, which the billing checks then read. CheckPurchases asks the store for past
 * purchases and hands each completed one to SetBillingPrefence. That method turns it into an
 * expiry timestamp in seconds and writes it to secure storage, so a later IsPayedVersion call can
 * judge entitlement without going online.
 */
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using WeatherPortableLibrary.Data;
using Xamarin.Essentials;
using Plugin.InAppBilling;
using Task = System.Threading.Tasks.Task;

namespace Weather.General
{
    public class PreferenceUtils : SingletonBase<PreferenceUtils>
    {
        /// <summary>
        /// Cached expiry times, as whole seconds since the Unix epoch in text form, for the
        /// unlimited, 3-month and 12-month products in that order. An empty or null value means no
        /// such purchase is known.
        /// </summary>
        private string secvalue1;
        private string secvalue2;
        private string secvalue3;

        /// <summary>
        /// Result of CheckPurchases, which serializes it to JSON and returns that text to the
        /// caller.
        /// </summary>
        public class error
        {
            public Boolean isconnected { get; set; }
            public Boolean haspurchases { get; set; }
            /// <summary>
            /// Every purchase the store returned, in transaction-date order, including purchases
            /// that are not in the Purchased state.
            /// </summary>
            public List<Plugin.InAppBilling.InAppBillingPurchase> products { get; set; }
            /// <summary>
            /// One entry per purchase, at the same index as in products: empty on success or when
            /// the purchase was skipped, otherwise the exception text returned by
            /// SetBillingPrefence.
            /// </summary>
            public List<string> errorstring { get; set; }
            public string errorstr { get; set; }
        }

        #region "Constant and static vars"

        /// <summary>
        /// Keys under which values are kept in Preferences; changing a key's text leaves values
        /// already saved under the old key unreachable.
        /// </summary>
        public const string current_city = "CURRENT_CITY";
        public const string weatherupdate_time = "WEATHERUPDATE_TIME";
        public const string forecastupdate_time = "FORECASTUPDATE_TIME";

        public const string current_weather = "CURRENT_WEATHER";
        public const string favo_list = "FAVO_LIST";
        public const string lastusedcities_list = "LAST_USEDCITIES";

        public const string forecast_16days_lasttime = "FORECAST_16DAYSTIME";
        public const string WeatherForecast = "WEATHER_FORECAST";
        public const string ExpireMessage = "EXPIREMESSAGE";

        public const string widget_list = "WIDGET_LIST";



        public const string checkpurchases = "CHECK_PER";

        public const string lastStarted = "LAST_STARTED";

        #endregion

        #region "Units string"

        /// <summary>
        /// Key for the icon style, saved as the integer value of IconStyle.
        /// </summary>
        public const string iconstyle = "iconstyle_key";

        public enum HOMEFORECAST_INFO_TYPE
        {
            UV_INDEX = 1,
            RAIN_PROBIBILITY = 2,
            WIND_SPEED = 3,
            WIND_GUST = 4

        };

        /// <summary>
        /// Unit codes saved as strings under "pressure_key", "temperature_key", "rain_key",
        /// "wind_key" and "time_key". The Current*Unit methods match them exactly.
        /// </summary>
        public const string pressure_mb = "mb";
        public const string pressure_torr = "torr";
        public const string pressure_inhg = "inhg";
        public const string pressure_kpa = "kpa";
        public const string pressure_hpa = "hpa";

        public const string temp_celcius = "c";
        public const string temp_fahr = "f";

        public const string rain_mm = "mm";
        public const string rain_in = "in";

        public const string wind_km = "km";
        public const string wind_ms = "ms";
        public const string wind_miles = "m";
        public const string wind_bf = "bf";
        public const string wind_kn = "kn";

        public const string time_12 = "12";
        public const string time_24 = "24";

        #endregion

        #region "Application preferences"

        public const string lastShownAd = "LAST_SHOWN_AD";

        public const string FirstUsedTime = "FIRST_USED";

        public const string AdInfo = "ADINFO";
        public const string lastRateAppMessage = "LAST_RATE_APP_MESSAGE_DATE";
       
        public const string SearchCount = "SearchCount";

        public const string notification_info = "NotificationInfo";

       


        #endregion

        /// <summary>
        /// Private so that the only instance is the one made through SingletonBase. Starts with
        /// empty purchase values, so every paid check is false until LoadSecDetails or
        /// NeedtoShowTapMessage has run.
        /// </summary>
        private PreferenceUtils()
        {
            secvalue1 = "";
            secvalue2 = "";
            secvalue3 = "";
        }

        #region "Common"

        public const string firebaseId = "FIREBASE_ID";

        public const string defaulthometab = "hometab";

        public const string PREFERENCE_LAST_NOTIF_ID = "PREFERENCE_LAST_NOTIF_ID";

        public const string HOMEFORECAST_OPTIONS = "HOMEFORECAST_OPTIONS";
        public const string LASTTIMESHOWBUYAPP = "LASTTIMESHOWBUYAPP";
        public const string startInfo = "STARTINFO";
        public const string lastlatlngsearchmap = "LASTLATLNG_SEARCHMAP";

        /// <summary>
        /// Saved as its integer value under iconstyle; GetIconStyle casts any stored integer back
        /// without checking its range.
        /// </summary>
        public enum IconStyle
        {
            DEFAULT = 1,
            FLATICON = 2,
            ICON3D = 3,
            ICONSTYLE4 =4
        }
        /// <summary>
        /// Saved as its integer value under "mapstyle_key".
        /// </summary>
        public enum MapGIFBackgroundStyle
        {
            DEFAULT = 1,
            SATTELITE = 2,
            TERRAIN = 3
        }
        /// <summary>
        /// Saved by name (HOME, FORECAST and so on) under defaulthometab, not as a number.
        /// </summary>
        public enum Home_Tab
        {
            HOME = 1,
            FORECAST = 2,
            MAP = 3,
            WEBCAMS = 4,
            FAVORITES = 5
        }

        public void SetFireBaseId(string FirebaseId)
        {
            Preferences.Set(firebaseId, FirebaseId);
        }
        public String GetFirebaseId()
        {
            return Preferences.Get(firebaseId, "");
        }

        /// <summary>
        /// Saves the city as JSON and clears the cached forecast, so a forecast fetched for the
        /// previous city is not shown for the new one. Serialization or storage errors are
        /// swallowed silently.
        /// </summary>
        public void SetCurrentCity(City inCurrentCity)
        {
            try
            {
                var cityData = JsonConvert.SerializeObject(inCurrentCity);
                Preferences.Set(current_city, cityData);
                Preferences.Set(WeatherForecast, "");
            }
            catch (Exception ex)
            {
            }
        }

        public void SetCurrentWeather(WeatherInfo currentWeather)
        {
            try
            {
                var currentWeatherData = JsonConvert.SerializeObject(currentWeather);
                Preferences.Set(current_weather, currentWeatherData);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Returns null when no city is saved, or when the saved JSON cannot be read back as a
        /// City.
        /// </summary>
        public City GetCurrentCity()
        {
            try
            {
                var cityData = Preferences.Get(current_city, "");
                if (cityData.Length > 0)
                {
                    return JsonConvert.DeserializeObject<City>(cityData);
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Unlike GetCurrentCity, this returns an empty WeatherInfo rather than null when nothing
        /// is saved or the data cannot be parsed, so callers get an object either way.
        /// </summary>
        public WeatherInfo GetCurrentWeather()
        {
            try
            {
                var currentWeatherData = Preferences.Get(current_weather, "");
                if (currentWeatherData.Length > 0)
                {
                    return JsonConvert.DeserializeObject<WeatherInfo>(currentWeatherData);
                }
            }
            catch (Exception ex)
            {
            }
            return new WeatherInfo();
        }


        /// <summary>
        /// An empty argument means the saved setting is read (default "mm"). Any value other than
        /// "mm" counts as inches.
        /// </summary>
        public WeatherUtils.RainUnits CurrentRainUnit(string unit = "")
        {
            if (string.IsNullOrEmpty(unit))
                unit = Preferences.Get("rain_key", rain_mm);
            if (unit == rain_mm)
                return WeatherUtils.RainUnits.RAIN_MM;
            else
                return WeatherUtils.RainUnits.RAIN_IN;
        }


        /// <summary>
        /// Reads the setting and then maps it through CurrentRainUnit, so the resource always
        /// agrees with the unit used for conversion.
        /// </summary>
        public int CurrentRainUnitResource()
        {
            var unit = Preferences.Get("rain_key", rain_mm);
            switch (CurrentRainUnit(unit))
            {
                case WeatherUtils.RainUnits.RAIN_MM:
                    return Resource.String.measure_unit_rain_mm;

                case WeatherUtils.RainUnits.RAIN_IN:
                    return Resource.String.measure_unit_rain_in;
                default:
                    return Resource.String.measure_unit_rain_mm;
            }
        }

        /// <summary>
        /// Only "c" gives Celsius; any other stored or passed value gives Fahrenheit.
        /// </summary>
        public WeatherUtils.TempUnits CurrentTempUnit(string unit = "")
        {
            if (string.IsNullOrEmpty(unit))
                unit = Preferences.Get("temperature_key", temp_celcius);
            if (unit == temp_celcius)
                return WeatherUtils.TempUnits.CELCIUS;
            else
                return WeatherUtils.TempUnits.FAHRENHEIT;
        }

        public int CurrentTempUnitResource()
        {
            var unit = Preferences.Get("temperature_key", temp_celcius);
            switch (CurrentTempUnit(unit))
            {
                case WeatherUtils.TempUnits.CELCIUS:
                    return Resource.String.measure_unit_temp_cel;

                case WeatherUtils.TempUnits.FAHRENHEIT:
                    return Resource.String.measure_unit_temp_fah;
                default:
                    return Resource.String.measure_unit_temp_fah;
            }
        }


        /// <summary>
        /// Only "24" gives the 24-hour clock; any other value gives 12-hour.
        /// </summary>
        public WeatherUtils.TimeUnits CurrentTimeUnit(string unit = "")
        {
            if (string.IsNullOrEmpty(unit))
                unit = Preferences.Get("time_key", time_24);
            if (unit == time_24)
                return WeatherUtils.TimeUnits.HOUR_24;
            else
                return WeatherUtils.TimeUnits.HOUR_12;
        }


        /// <summary>
        /// The saved value is an index into ThemeUtils' list of available themes. An index past the
        /// end of the list falls back to the first theme, for example a saved 5 when only 4 themes
        /// exist.
        /// </summary>
        public ThemeItem CurrentTheme()
        {
            int selectedItem = Preferences.Get("theme_key", 0);
            var items = ThemeUtils.Instance.GetAvailableThemes();

            if (selectedItem >= items.Count)
                selectedItem = 0;
            return items.ElementAt(selectedItem);
        }

       
        /// <summary>
        /// Uses the same index rule as CurrentTheme but returns only the theme's name.
        /// </summary>
        public string CurrentThemePrefString()
        {
            int selectedItem = Preferences.Get("theme_key", 0);
            var items = ThemeUtils.Instance.GetAvailableThemes();

            if (selectedItem >= items.Count)
                selectedItem = 0;
            return items.ElementAt(selectedItem).name;
          
        }

        /// <summary>
        /// Casts the stored integer directly; the default 1 is DEFAULT when the key has never been
        /// set.
        /// </summary>
        public MapGIFBackgroundStyle GetMapGIFBackgroundStyle()
        {
            int selectedItem = Preferences.Get("mapstyle_key", (int)MapGIFBackgroundStyle.DEFAULT);
            return (MapGIFBackgroundStyle)selectedItem;
        }

        /// <summary>
        /// Any value outside the three defined styles is shown with the terrain label.
        /// </summary>
        public int CurrentMapBackgroundStylePrefResource()
        {
            var backgroundstyle = SingletonBase<PreferenceUtils>.Instance.GetMapGIFBackgroundStyle();
            switch (backgroundstyle)
            {
                case MapGIFBackgroundStyle.DEFAULT:
                    return Resource.String.default_googlemap;

                case MapGIFBackgroundStyle.SATTELITE:
                    return Resource.String.sattelite;

                case MapGIFBackgroundStyle.TERRAIN:
                    return Resource.String.terrain;
                default:
                    return Resource.String.terrain;
            }

        }

        /// <summary>
        /// ICONSTYLE4, and any integer not defined in IconStyle, both fall through to the "Style 3"
        /// label.
        /// </summary>
        public string CurrentIconStylePrefString()
        {
            var style = SingletonBase<PreferenceUtils>.Instance.GetIconStyle();
            switch (style)
            {
                case IconStyle.DEFAULT:
                    return "Default icons";

                case IconStyle.FLATICON:
                    return "Style 1";

                case IconStyle.ICON3D:
                    return "Style 2";

                
                default:
                    return "Style 3";
            }

        }

        public int CurrentTimeUnitResource()
        {
            var unit = Preferences.Get("time_key", time_24);
            switch (CurrentTimeUnit(unit))
            {
                case WeatherUtils.TimeUnits.HOUR_12:
                    return Resource.String._12_hour;

                case WeatherUtils.TimeUnits.HOUR_24:
                    return Resource.String._24_hour;
                default:
                    return Resource.String._24_hour;
            }
        }


        /// <summary>
        /// Unrecognized codes, like the default "ms", give metres per second.
        /// </summary>
        public WeatherUtils.WindUnits CurrentWindUnit(string unit = "")
        {
            if (string.IsNullOrEmpty(unit))
                unit = Preferences.Get("wind_key", wind_ms);
            if (unit == wind_bf)
                return WeatherUtils.WindUnits.BEAUFORT;
            else if (unit == wind_km)
                return WeatherUtils.WindUnits.KM_HOUR;
            else if (unit == wind_kn)
                return WeatherUtils.WindUnits.KNOTS;
            else if (unit == wind_miles)
                return WeatherUtils.WindUnits.MILES;
            else if (unit == wind_ms)
                return WeatherUtils.WindUnits.METER_SEC;
            else
                return WeatherUtils.WindUnits.METER_SEC;
        }


        /// <summary>
        /// Any value not matched by the switch falls through to the metres-per-second label after
        /// it.
        /// </summary>
        public int CurrentWindUnitResource()
        {
            var unit = Preferences.Get("wind_key", wind_ms);
            switch (CurrentWindUnit(unit))
            {
                case WeatherUtils.WindUnits.BEAUFORT:
                    return Resource.String.measure_unit_wind_bf;

                case WeatherUtils.WindUnits.KM_HOUR:
                    return Resource.String.measure_unit_wind_km;

                case WeatherUtils.WindUnits.KNOTS:
                    return Resource.String.measure_unit_wind_kn;

                case WeatherUtils.WindUnits.METER_SEC:
                    return Resource.String.measure_unit_wind_ms;

                case WeatherUtils.WindUnits.MILES:
                    return Resource.String.measure_unit_wind_miles;

            }
            return Resource.String.measure_unit_wind_ms;
        }


        /// <summary>
        /// Unrecognized codes, like the default "hpa", give hectopascals.
        /// </summary>
        public WeatherUtils.PressureUnits CurrentPressureUnit(string unit = "")
        {
            if (string.IsNullOrEmpty(unit))
                unit = Preferences.Get("pressure_key", pressure_hpa);
            if (unit == pressure_hpa)
                return WeatherUtils.PressureUnits.HPA;
            else if (unit == pressure_inhg)
                return WeatherUtils.PressureUnits.INHG;
            else if (unit == pressure_kpa)
                return WeatherUtils.PressureUnits.KPA;
            else if (unit == pressure_mb)
                return WeatherUtils.PressureUnits.MB;
            else if (unit == pressure_torr)
                return WeatherUtils.PressureUnits.TORR;
            else
                return WeatherUtils.PressureUnits.HPA;
        }


        public int CurrentPressureUnitResource()
        {
            var unit = Preferences.Get("pressure_key", pressure_hpa);
            switch (CurrentPressureUnit(unit))
            {
                case WeatherUtils.PressureUnits.HPA:
                    return Resource.String.measure_unit_pres_hpa;

                case WeatherUtils.PressureUnits.INHG:
                    return Resource.String.measure_unit_pres_inhg;

                case WeatherUtils.PressureUnits.KPA:
                    return Resource.String.measure_unit_pres_kpa;

                case WeatherUtils.PressureUnits.MB:
                    return Resource.String.measure_unit_pres_mb;

                case WeatherUtils.PressureUnits.TORR:
                    return Resource.String.measure_unit_pres_torr;
            }
            return Resource.String.measure_unit_pres_hpa;
        }

        /// <summary>
        /// Reads the saved JSON list, newest city first. A missing key, a null result or a parse
        /// failure all give an empty list, so callers never get null.
        /// </summary>
        public List<City> GetLastUsedCities()
        {
            var lastCities = new List<City>();
            try
            {
                lastCities = JsonConvert.DeserializeObject<List<City>>(Preferences.Get(lastusedcities_list, ""));
                if (lastCities == null)
                {
                    return new List<City>();
                }
                else
                {
                    return lastCities;
                }
            }
            catch (Exception ex)
            {
            }
            return lastCities;
        }

        /// <summary>
        /// Moves nothing when the city is already in the list: a repeat visit leaves the order
        /// unchanged. With 10 cities saved, the one at index 9 is dropped and the new city goes to
        /// index 0, so the list never grows past 10.
        /// </summary>
        public void AddLastCity(City theCity)
        {
            try
            {
                var lastCities = GetLastUsedCities();
                var existingCity = lastCities.Find(city =>
                {
                    return city.Id == theCity.Id;
                });
                if (existingCity != null)
                    return;
                if (lastCities.Count >= 10)
                    lastCities.RemoveAt(9);
                lastCities.Insert(0, theCity);

                var lastCitieJsonString = JsonConvert.SerializeObject(lastCities);
                Preferences.Set(lastusedcities_list, lastCitieJsonString);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Marks the start time that NeedtoShowTapMessage measures its 96-hour gap from.
        /// </summary>
        public void SetStartDateTime()
        {
            Preferences.Set(lastStarted, DateTime.Now);
        }

        /// <summary>
        /// Writes a default only for keys that are missing, so a user's choices are never
        /// overwritten and the method can run on every start. Rain, temperature and wind defaults
        /// follow RegionInfo.CurrentRegion.IsMetric, and metric is assumed when no region is
        /// available.
        /// </summary>
        public void SetDefaultSettings()
        {
            try
            {
                var metric = true;
                if (RegionInfo.CurrentRegion != null)
                    metric = RegionInfo.CurrentRegion.IsMetric;

                if (metric == true)
                {
                    if (!Preferences.ContainsKey("rain_key")) Preferences.Set("rain_key", rain_mm);
                    if (!Preferences.ContainsKey("temperature_key")) Preferences.Set("temperature_key", temp_celcius);
                    if (!Preferences.ContainsKey("wind_key")) Preferences.Set("wind_key", wind_km);
                }
                else
                {
                    if (!Preferences.ContainsKey("rain_key")) Preferences.Set("rain_key", rain_in);
                    if (!Preferences.ContainsKey("temperature_key")) Preferences.Set("temperature_key", temp_fahr);
                    if (!Preferences.ContainsKey("wind_key")) Preferences.Set("wind_key", wind_miles);
                }

                if (!Preferences.ContainsKey("mapstyle_key")) Preferences.Set("mapstyle_key", (int)MapGIFBackgroundStyle.DEFAULT);
                if (!Preferences.ContainsKey(iconstyle)) Preferences.Set(iconstyle, (int)IconStyle.DEFAULT);
                // The theme default is an index into ThemeUtils' theme list, the same index
                // CurrentTheme reads.
                if (!Preferences.ContainsKey("theme_key")) Preferences.Set("theme_key", 3);
                if (!Preferences.ContainsKey("pressure_key")) Preferences.Set("pressure_key", pressure_hpa);
                // Has no effect after the regional branch above, which has already set "wind_key"
                // in either case.
                if (!Preferences.ContainsKey("wind_key")) Preferences.Set("wind_key", wind_ms);
                if (!Preferences.ContainsKey("time_key")) Preferences.Set("time_key", time_24);

                if (!Preferences.ContainsKey(lastShownAd)) Preferences.Set(lastShownAd, DateTime.Now);
                if (!Preferences.ContainsKey(FirstUsedTime)) Preferences.Set(FirstUsedTime, DateTime.Now);
                // Sets the first rate-app prompt to one week after first use; needToRateUS does
                // nothing before that date.
                if (!Preferences.ContainsKey(lastRateAppMessage)) Preferences.Set(lastRateAppMessage, DateTime.Now.AddDays(7));
                if (!Preferences.ContainsKey(SearchCount)) Preferences.Set(SearchCount, 0);

                if (!Preferences.ContainsKey("defaultweather_notification")) Preferences.Set("defaultweather_notification", true);
                if (!Preferences.ContainsKey("rain_notification")) Preferences.Set("rain_notification", true);

                if (!Preferences.ContainsKey("defaultweather_updatetime")) Preferences.Set("defaultweather_updatetime", "1");
                if (!Preferences.ContainsKey("rain_notification_vibrate")) Preferences.Set("rain_notification_vibrate", true);
                if (!Preferences.ContainsKey("severeweather_notification_vibrate")) Preferences.Set("severeweather_notification_vibrate", true);
                if (!Preferences.ContainsKey("locations_key"))
                {
                    // "locations_key" is set only when a current city is already saved; otherwise
                    // it stays missing and is checked again on the next run.
                    if (GetCurrentCity() != null)
                        Preferences.Set("locations_key", "aaaa");
                }

                if (!Preferences.ContainsKey(defaulthometab)) Preferences.Set(defaulthometab, Home_Tab.HOME.ToString());
                // Starts the buy-prompt clock now, so NeedtoShowBuyAd measures its 12-hour and
                // 14-day gaps from first use.
                if (!Preferences.ContainsKey(LASTTIMESHOWBUYAPP)) Preferences.Set(LASTTIMESHOWBUYAPP, DateTime.Now);
            }
            catch (Exception ex)
            {
            }

           // Runs outside the try block and is not awaited, so this method returns before the
           // purchase values are loaded. Paid checks made right after it can still see the empty
           // values set in the constructor.
           Task.Run(async () => await LoadSecDetails());
        }


        #endregion
        /// <summary>
        /// Increments the counter saved under SearchCount; a read or write failure leaves it
        /// unchanged.
        /// </summary>
        public void UpdateAdsCount()
        {
            try
            {
                var adscount = Preferences.Get(SearchCount, 0);
                Preferences.Set(SearchCount, adscount + 1);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Never prompts a paid user. During the first week of use (more than 1 and fewer than 7
        /// days since first use), the prompt is allowed once the last prompt is more than 12 hours
        /// old. After that it is allowed only every 14 days. For example, first use 3 days ago and
        /// last prompt 13 hours ago gives true. The prompt time is saved and an analytics event is
        /// sent before returning true.
        /// </summary>
        public bool NeedtoShowBuyAd(Context context)
        {
            try
            {
                if (SingletonBase<PreferenceUtils>.Instance.IsPayedVersion()) return false;
                var lastshownbuyad = Preferences.Get(LASTTIMESHOWBUYAPP, DateTime.Now);
                var diff1 = DateTime.Now - lastshownbuyad;

                var first_use_time = Preferences.Get(FirstUsedTime, DateTime.Now);
                var diff2 = DateTime.Now - first_use_time;

                if (diff2.TotalDays > 1 && diff2.TotalDays < 7 && diff1.TotalHours > 12)
                {
                    Preferences.Set(LASTTIMESHOWBUYAPP, DateTime.Now);
                    SingletonBase<AnalyticsUtils>.Instance.sendEvent(context, SingletonBase<AnalyticsUtils>.Instance.EVENT_ADS, SingletonBase<AnalyticsUtils>.Instance.KEY_SHOWBUYAD, "last shown buy ad::" + Math.Round(diff1.TotalHours, 0));
                    return true;
                }
                else if (diff1.TotalDays > 14)
                {
                    Preferences.Set(LASTTIMESHOWBUYAPP, DateTime.Now);
                    SingletonBase<AnalyticsUtils>.Instance.sendEvent(context, SingletonBase<AnalyticsUtils>.Instance.EVENT_ADS, SingletonBase<AnalyticsUtils>.Instance.KEY_SHOWBUYAD, "last shown buy ad::" + Math.Round(diff1.TotalHours, 0));
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }




        /// <summary>
        /// Reloads the three purchase values from secure storage before the paid check, so the
        /// result does not depend on LoadSecDetails having finished. A missing start time defaults
        /// to now, which gives a zero gap and false.
        /// </summary>
        public async Task<Boolean> NeedtoShowTapMessage()
        {
            try
            {
                secvalue1 = await SecureStorage.GetAsync("nl.norrenex.weather.unlimited");
                secvalue2 = await SecureStorage.GetAsync("nl.norrenex.weather.3months");
                secvalue3 = await SecureStorage.GetAsync("nl.norrenex.weather.12months");

                if (IsPayedVersion()) return false;
                var ptime = Preferences.Get(lastStarted, DateTime.Now);
                var diff1 = DateTime.Now - ptime;

                // True once 96 hours (4 days) or more have passed since SetStartDateTime last ran.
                if (diff1.TotalHours >= 96)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }
        public IconStyle GetIconStyle()
        {
            int selecteditem = Preferences.Get(iconstyle, (int)IconStyle.DEFAULT);
            return (IconStyle)selecteditem;
        }
        /// <summary>
        /// Returns 20001 the first time, since the saved default is 20000. Each call adds one and
        /// saves the result, and the counter wraps back to 20000 on reaching Int32.MaxValue, so the
        /// sum never overflows.
        /// </summary>
        public int GetNextNotifyId()
        {
            int nextId = Preferences.Get(PREFERENCE_LAST_NOTIF_ID, 20000) + 1;
            if (nextId == Int32.MaxValue)
            {
                nextId = 20000;
            }
            Preferences.Set(PREFERENCE_LAST_NOTIF_ID, nextId);

            return nextId;
        }


		#region "Billing"

        /// <summary>
        /// True only while the cached unlimited expiry lies in the future. The value is turned back
        /// into a date through Utils.UnixUTCTimeToDate's out parameter, and a conversion failure
        /// gives false.
        /// </summary>
        public Boolean IsUnlimited()
        {
            try
            {
                if (!string.IsNullOrEmpty(secvalue1))
                {
                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue1, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// True when any one of the unlimited, 3-month or 12-month expiries is still in the future.
        /// It reads only the cached fields, so it stays false until they have been loaded.
        /// </summary>
        public Boolean IsPayedVersion()
        {
            try
            {
                if (!string.IsNullOrEmpty(secvalue1))
                {
                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue1, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        return true;
                    }
                }

                if (!string.IsNullOrEmpty(secvalue2))
                {
                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue2, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        return true;
                    }
                }

                if (!string.IsNullOrEmpty(secvalue3))
                {
                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue3, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// CheckPurchases runs after the fields are filled, because it only contacts the store when
        /// all three are empty. Null values from SecureStorage for missing keys are then turned
        /// into empty strings. Any failure, including in CheckPurchases, is swallowed.
        /// </summary>
        public async Task LoadSecDetails()
        {
            try
            {
                secvalue1 = await SecureStorage.GetAsync("nl.norrenex.weather.unlimited");
                secvalue2 = await SecureStorage.GetAsync("nl.norrenex.weather.3months");
                secvalue3 = await SecureStorage.GetAsync("nl.norrenex.weather.12months");

                await CheckPurchases();
                if (secvalue1 == null) secvalue1 = "";
                if (secvalue2 == null) secvalue2 = "";
                if (secvalue3 == null) secvalue3 = "";
            }
            catch
            { }
        }

        /// <summary>
        /// Gives an empty string for unlimited owners, and when the alert has already been shown
        /// today (the saved text is parsed as an invariant-culture date). Otherwise it takes the
        /// days left on the 3-month and 12-month subscriptions. If neither has more than 7 days
        /// left, today's date is saved and baseStr is formatted with the larger count, cut down to
        /// a whole number. For example, 5.6 days left gives 5. With 0.4 days left the count becomes
        /// 0 and nothing is returned, yet today is still saved as shown.
        /// </summary>
        public string GetExpireAlertString(string baseStr)
        {

            try
            {
                if (!string.IsNullOrEmpty(secvalue1))
                {
                    return "";
                }

                try
                {
                    var lastShownTime = DateTime.Parse(Preferences.Get(ExpireMessage, ""), CultureInfo.InvariantCulture);
                    if (lastShownTime.Date == DateTime.Now.Date) return "";

                }
                catch (Exception ex)
                {

                }


                double diffdays1 = 0, diffdays2=0;

                if (!string.IsNullOrEmpty(secvalue2))
                {

                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue2, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        TimeSpan diff = datevalue.Subtract(DateTime.Now);
                        diffdays1 = diff.TotalDays;
                        if (diffdays1 < 0) diffdays1 = 0;
                    }
                }

                if (!string.IsNullOrEmpty(secvalue3))
                {

                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue3, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        TimeSpan diff = datevalue.Subtract(DateTime.Now);
                        diffdays2 = diff.TotalDays;
                        if (diffdays2 < 0) diffdays2 = 0;
                    }
                }

                if (diffdays1 > 7 || diffdays2>7) return "";
                Preferences.Set(ExpireMessage, DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                var diffdays = (int)Math.Max(diffdays1, diffdays2);
                if (diffdays <= 0) return "";
                return String.Format(baseStr, diffdays);
            }
            catch (Exception ex)
            {
            }

            return "";
        }

        /// <summary>
        /// An unlimited value gives the unlimited text without checking its date. A valid 3-month
        /// subscription has the days left on a valid 12-month one added to its end date. For
        /// example, 30 days plus 200 days shows a date 230 days away. Otherwise a valid 12-month
        /// date alone is shown, as MM/dd/yyyy in the current culture.
        /// </summary>
        public string GetEditionDateStr(Context context)
        {
            try
            {
                if (!string.IsNullOrEmpty(secvalue1))
                {
                    return context.GetString(Resource.String.unlimited_edition);
                }
                if (!string.IsNullOrEmpty(secvalue2))
                {
                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue2, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        if (!string.IsNullOrEmpty(secvalue3))
                        {
                            var purchaserDate1 = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue3, "", out DateTime datevalue1);
                            if (datevalue1 > DateTime.Now)
                            {
                                var diff = datevalue1.Subtract(DateTime.Now);
                                var diffdays = diff.TotalDays;
                                datevalue = datevalue.AddDays(diffdays);
                            }
                        }


                        return context.GetString(Resource.String.subscription_valid_until) + " " + (datevalue.ToString("MM/dd/yyyy"));
                    }
                }
                if (!string.IsNullOrEmpty(secvalue3))
                {
                    var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(secvalue3, "", out DateTime datevalue);
                    if (datevalue > DateTime.Now)
                    {
                        return context.GetString(Resource.String.subscription_valid_until) + " " + (datevalue.ToString("MM/dd/yyyy"));
                    }
                }
            }
            catch
            { }
            return "";

        }
        #endregion

        #region "RateAppMessage"
        /// <summary>
        /// Runs only on or after the saved next-prompt date. The wait until the next prompt depends
        /// on how long ago first use was: 5 to 14 days gives 7 more days, 14 to 26 gives 5, 26 to
        /// 35 gives 30, and beyond 35 days gives six months. Before 5 days it returns false and
        /// leaves the date as it is, so it asks again on each later call.
        /// </summary>
        public bool needToRateUS()
        {
            try
            {
                var nextRateTime = Preferences.Get(lastRateAppMessage, DateTime.Now);
                if (DateTime.Now.Date >= nextRateTime.Date)
                {
                    var first_use_time = Preferences.Get(FirstUsedTime, DateTime.Now);
                    var diff = DateTime.Now - first_use_time;
                    if (diff.TotalDays > 5 && diff.TotalDays <= 14)
                    {
                        Preferences.Set(lastRateAppMessage, DateTime.Now.AddDays(7));
                        return true;
                    }
                    else if (diff.TotalDays > 14 && diff.TotalDays <= 26)
                    {
                        Preferences.Set(lastRateAppMessage, DateTime.Now.AddDays(5));
                        return true;
                    }
                    else if (diff.TotalDays > 26 && diff.TotalDays <= 35)
                    {
                        Preferences.Set(lastRateAppMessage, DateTime.Now.AddDays(30));
                        return true;
                    }
                    else if (diff.TotalDays > 35)
                    {
                        Preferences.Set(lastRateAppMessage, DateTime.Now.AddMonths(6));
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {

            }
            return false;
        }
        #endregion

        /// <summary>
        /// Turns one purchase into an expiry saved in both secure storage and the matching field,
        /// as whole seconds since the Unix epoch in UTC. It returns an empty string on success and
        /// the exception text on failure.
        /// </summary>
        public async Task<string> SetBillingPrefence(string key, DateTime current)
        {
            try
            {
                string bstr = "";
                if (key == "nl.norrenex.weather.unlimited")
                {
                    // An unlimited purchase is given an expiry 25 years after its transaction
                    // date.
                    current = current.AddYears(25);
                    // ConvertTimeToUtc leaves a UTC time unchanged and treats an unspecified kind
                    // as local time. The "F0" format then gives whole seconds with no decimals.
                    var utcd4 = (TimeZoneInfo.ConvertTimeToUtc(current) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                    bstr = utcd4.ToString("F0");

                    secvalue1 = bstr;

                    await SecureStorage.SetAsync(key, bstr);
                }
                else
                {

                    // The saved 12-month expiry decides whether time is stacked. If it is later
                    // than this purchase's date, the new period is added to that expiry rather
                    // than to the purchase date. For example, a 3-month purchase made while a
                    // 12-month period still has 2 months left ends 5 months after the purchase.
                    bstr = await SecureStorage.GetAsync("nl.norrenex.weather.12months");
                    if (!string.IsNullOrEmpty(bstr))
                    {
                        var purchaserDate = SingletonBase<Utils>.Instance.UnixUTCTimeToDate(bstr, "", out DateTime datevalue);
                        if (datevalue > current)
                        {
                            if (key == "nl.norrenex.weather.3months")
                                datevalue = datevalue.AddMonths(3);
                            else if (key == "nl.norrenex.weather.12months")
                                datevalue = datevalue.AddMonths(12);
                            current = datevalue;
                        }
                        else
                        {
                            if (key == "nl.norrenex.weather.3months")
                                current = current.AddMonths(3);
                            else if (key == "nl.norrenex.weather.12months")
                                current = current.AddMonths(12);
                        }

                    }
                    else
                    {
                        if (key == "nl.norrenex.weather.3months")
                            current = current.AddMonths(3);
                        else if (key == "nl.norrenex.weather.12months")
                            current = current.AddMonths(12);
                    }
                    var utcd4 = (TimeZoneInfo.ConvertTimeToUtc(current) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;


                    bstr = utcd4.ToString("F0");
                    if (key == "nl.norrenex.weather.3months")
                        secvalue2 = bstr;
                    else if (key == "nl.norrenex.weather.12months")
                        secvalue3 = bstr;

                      // Saved under the product ID itself, so only the two known subscription IDs
                      // update a cached field; any other ID is stored but never read back.
                      await SecureStorage.SetAsync(key, bstr);
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return ("");
        }

        /// <summary>
        /// Returns the JSON of an error object, or an empty string when the store is skipped.
        /// Without checkgoogle, the store is skipped as soon as any cached purchase value is
        /// present. With checkgoogle it always asks the store and rebuilds the saved values from
        /// the returned purchases.
        /// </summary>
        public async Task<String> CheckPurchases(Boolean checkgoogle=false)
        {
            String ret = "";
            error er = new error();
            var billing = Plugin.InAppBilling.CrossInAppBilling.Current;
            try
            {
                if (!checkgoogle)
                {
                    if (!string.IsNullOrEmpty(secvalue1))
                    {
                        return "";
                    }
                    if (!string.IsNullOrEmpty(secvalue2))
                    {
                        return "";
                    }

                    if (!string.IsNullOrEmpty(secvalue3))
                    {
                        return "";
                    }
                }
                // A failed connection returns the JSON with isconnected false. The finally block
                // below still disconnects, as it does on every return inside the try, including
                // the early ones above.
                var connected = await billing.ConnectAsync(ItemType.InAppPurchase);
                er.isconnected = connected;
                if (!connected)
                {
                    ret = "";
                    try { ret = JsonConvert.SerializeObject(er); } catch { }
                    return ret;
                }


                //check purchases
                er.haspurchases = false;
                IEnumerable<Plugin.InAppBilling.InAppBillingPurchase> purchases = null;

                var retry = 0;
                try
                {
                    // Purchase history is tried first; if that throws, the list of current
                    // purchases is used instead.
                    purchases = await billing.GetPurchaseHistoryAsync(ItemType.InAppPurchase);
                }
                catch
                {
                    retry = 1;
                }
                if (retry == 1)
                {
                    purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                }
                if (purchases != null)
                {
                    er.haspurchases = true;
                    
                    List<string> errorstrings = new List<string>();
                    var products = new List<Plugin.InAppBilling.InAppBillingPurchase>();
                    if (purchases.Count() > 0)
                    {
                        // Sorted oldest first so that SetBillingPrefence stacks subscription time
                        // in purchase order, each period extending the expiry left by earlier
                        // ones.
                        purchases = purchases.OrderBy(x => x.TransactionDateUtc).ToList();
                        if (checkgoogle == true)
                        {
                            // Clears the saved expiries only when the store returned at least one
                            // purchase, before they are rebuilt below. An empty result leaves the
                            // existing values alone.
                            await SecureStorage.SetAsync("nl.norrenex.weather.3months", "");
                            await SecureStorage.SetAsync("nl.norrenex.weather.12months", "");
                            await SecureStorage.SetAsync("nl.norrenex.weather.unlimited", "");
                        }

                    }
                    for(int i=0;i<purchases.Count();i++)
                    {
                        var purchase = purchases.ElementAt(i);
                        string str = "";
                        // Only purchases in the Purchased state set an expiry; the others still
                        // get an empty error entry so both lists keep the same indexes.
                        if (purchase.State == Plugin.InAppBilling.PurchaseState.Purchased)
                        {
                            str = await SetBillingPrefence(purchase.ProductId, purchase.TransactionDateUtc);
                        }
                        errorstrings.Add(str);
                        products.Add(purchase);
                    }

                    er.products = products;
                    er.errorstring = errorstrings;
                }
                
            }
            catch (Plugin.InAppBilling.InAppBillingPurchaseException purchaseEx)
            {
                er.errorstr = purchaseEx.ToString();

            }
            catch (Exception ex)
            {
                er.errorstr = ex.ToString();
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            ret = "";
            // Serialization failures give an empty string instead of throwing.
            try { ret = JsonConvert.SerializeObject(er); } catch { }
            return ret;
        }


	}
}
