/*
 * Turns hourly forecast data and weather alerts into what the Android screens show: weather codes
 * become localized text and drawable ids, alarm codes become alert icons, and raw metric strings
 * become display strings in the user's chosen units. GenerateWeatherCards calls GetPartOfDayInfo
 * once per DayType to fold hourly entries into morning, afternoon, evening and night cards, and
 * GetCurrentDayForecast then merges the leading cards of that list into one summary for the day.
 * The two icon dispatchers and the unit-dependent display methods read their style or unit from
 * the PreferenceUtils singleton on every call, so a changed setting shows up on the next call with
 * nothing cached here. The image helpers render views to bitmaps, save shareable JPEGs, fetch
 * animations and radar images into the app's external pictures folder, and removeImages later
 * prunes that folder. The single field nf is the number format that the display parsers share.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using WeatherPortableLibrary.Data;
using WeatherPortableLibrary.General;
using Console = System.Console;
using Exception = System.Exception;
using File = Java.IO.File;
using String = System.String;
using URI = System.Uri;

namespace Weather.General
{
    /// <summary>
    /// Shared helper reached through SingletonBase&lt;WeatherUtils&gt;.Instance. The private
    /// constructor below keeps other code from creating a second instance.
    /// </summary>
    public class WeatherUtils : SingletonBase<WeatherUtils>
    {
        #region Data

        /// <summary>
        /// The enums start at 1 and count up. Other code may store or compare these numbers, so
        /// renumbering or reordering members changes what saved values mean.
        /// </summary>
        public enum WindUnits
        {
            /// <summary>
            /// GetDisplayWind multiplies the m/s input by 3.6 for this unit. GetWindUnitString also
            /// starts from the km/h label, so a stored value that matches none of its branches is
            /// labelled as km/h.
            /// </summary>
            KM_HOUR = 1,
            /// <summary>
            /// Value 2. GetDisplayWind has no branch for it, so the m/s number is only rounded, and
            /// GetWindUnitString gives it its own label, measure_unit_wind_ms, not the km/h
            /// fallback.
            /// </summary>
            METER_SEC,
            MILES,
            /// <summary>
            /// Choosing this unit makes GetDisplayWind return ToWindBeaufort's integer straight
            /// away. The decimals argument is ignored, so the scale always shows as a whole number
            /// such as "5".
            /// </summary>
            BEAUFORT,
            /// <summary>
            /// Multiplied by 1.9438445 in ToWindKnots. Example: 5 m/s gives 9.72, which shows as
            /// "9.7" with one decimal.
            /// </summary>
            KNOTS
        }

        /// <summary>
        /// Only FAHRENHEIT triggers a conversion in GetDisplayTemperature and
        /// GetNotificationTemperatureIcon. Any other stored value leaves the Celsius input as it
        /// is.
        /// </summary>
        public enum TempUnits
        {
            CELCIUS  = 1,
            FAHRENHEIT
        }

        public enum TimeUnits
        {
            HOUR_24 = 1,
            /// <summary>
            /// Set to 2 explicitly, the same value that implicit numbering after HOUR_24 = 1 would
            /// give.
            /// </summary>
            HOUR_12 = 2,
        }

        /// <summary>
        /// GetDisplayPressure converts only for INHG, TORR and KPA. MB and HPA both pass the hPa
        /// input through unchanged, which matches ToPressureMB returning its argument.
        /// </summary>
        public enum PressureUnits
        {
            MB = 1,
            TORR,
            INHG,
            KPA,
            HPA
        }

        /// <summary>
        /// RAIN_IN switches GetDisplayRainSnow to inches with two decimals. Any other value keeps
        /// millimetres with one decimal, and snow is turned into centimetres only when the value is
        /// exactly RAIN_MM.
        /// </summary>
        public enum RainUnits
        {
            RAIN_MM = 1,
            RAIN_IN
        }

        /// <summary>
        /// GetPartOfDayInfo maps each member to a fixed hour window. GetCurrentDayForecast uses the
        /// member of the first card to decide how many leading cards make up the rest of the day:
        /// NIGHT 4, MORNING 3, AFTERNOON 2, EVENING 1.
        /// </summary>
        public enum DayType
        {
            MORNING = 1,
            AFTERNOON,
            EVENING,
            /// <summary>
            /// GetPartOfDayInfo sends every value that isn't MORNING, AFTERNOON or EVENING to its
            /// final else, so a value outside these four members also gets the night window.
            /// </summary>
            NIGHT
        }

        /// <summary>
        /// Parsing with this format reads "." as the decimal mark whatever the device culture is,
        /// so strings such as "12.5" from forecast data parse the same on every device.
        /// </summary>
        NumberFormatInfo nf = new NumberFormatInfo { NumberGroupSeparator = "."};
        
        #endregion

        /// <summary>
        /// The body is empty. The only setup is the nf field initializer, which runs as part of
        /// building the single instance.
        /// </summary>
        WeatherUtils()
        {
        }

        /// <summary>
        /// Picks the small status-bar icon for an alert. Only the alarm code matters here, not the
        /// severity. A null info, an unknown code or any exception gives the default icon.
        /// </summary>
        public int AlarmCodeToStatusbarImage(WeatherAlertInfo info)
        {
            // The default is a weather drawable, not one of the AST alert drawables the switch
            // returns, so a missing or unknown alert still shows a status-bar icon.
            int defIcon = Resource.Drawable.Weather_0000_large_rain_storm;
            try
            {
                // The null check keeps info.alarmcode from throwing. The catch below would give
                // the same icon, so this check only avoids raising the exception.
                if (info == null)
                {
                    return defIcon;
                }

                // Each known code maps to one status-bar drawable whatever the severity. A code
                // added here and not to AlarmCodeToImage gets a specific small icon but only the
                // generic severity icon at full size.
                switch (info.alarmcode)
                {
                    case 101:
                        return Resource.Drawable.AST_01_25_92_a;
                    case 102:
                        return Resource.Drawable.AST_02_05_30_a;
                    case 103:
                        return Resource.Drawable.AST_03_10_55_a;
                    case 104:
                        return Resource.Drawable.AST_04_26_62_a;
                    case 105:
                        return Resource.Drawable.AST_05_01_37_a;
                    case 106:
                        return Resource.Drawable.AST_06_81_95_a;
                    case 107:
                        return Resource.Drawable.AST_07_21_84_a;
                    case 108:
                        return Resource.Drawable.AST_08_24_82_a;
                    default:
                        // break leaves the switch, so control reaches the shared return of defIcon
                        // after the try.
                        break;
                }
            } catch (Exception e)
            {
            }

            return defIcon;
        }

        /// <summary>
        /// Picks the alert icon from both the alarm code and the severity. A severity other than
        /// Advisory, Watch or Warning falls out of its case and returns AST_75.
        /// </summary>
        public int AlarmCodeToImage(WeatherAlertInfo info)
        {
            // AST_75 is both this fallback and the Advisory icon of the generic default branch, so
            // a null info and an advisory with an unknown code look the same.
            int defIcon = Resource.Drawable.AST_75;

            try
            {
                if (info == null)
                {
                    return defIcon;
                }

                // The outer switch picks the alarm code, and an inner if chain picks the severity.
                // Each case ends in break when no severity matches, which leads to the final
                // return of defIcon.
                switch (info.alarmcode)
                {
                    case 101:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_01_25_92;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_01_25_49;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_01_25_53;
                        }
                        // A known code whose severity isn't Advisory, Watch or Warning reaches
                        // this break and gets AST_75 at the method end, not an icon specific to
                        // code 101. The same holds for the breaks of the other known codes.
                        break;
                    case 102:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_02_05_30;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_02_05_16;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_02_05_25;
                        }
                        break;
                    case 103:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_03_10_50;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_03_10_34;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_03_10_44;
                        }
                        break;
                    case 104:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_04_26_62;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_04_26_48;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_04_26_40;
                        }
                        break;
                    case 105:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_05_01_38;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_05_01_35;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_05_01_36;
                        }
                        break;
                    case 106:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_06_81_57;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_06_81_29;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_06_81_50;
                        }
                        break;
                    case 107:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_07_21_34;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_07_21_35;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_07_21_32;
                        }
                        break;
                    case 108:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_08_24_9;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_08_24_6;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_08_24_7;
                        }
                        break;
                    // Unknown alarm codes still get a severity-specific icon, but from a generic
                    // set.
                    default:
                        if (info.severity == WeatherAlertInfo.Severity.Advisory)
                        {
                            return Resource.Drawable.AST_75;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Watch)
                        {
                            return Resource.Drawable.AST_67;
                        }
                        else if (info.severity == WeatherAlertInfo.Severity.Warning)
                        {
                            return Resource.Drawable.AST_68;
                        }
                        // An unknown code with an unrecognized severity also leaves through this
                        // break and ends at AST_75.
                        break;
                }
            }
            catch (Exception e)
            {
            }

            // Reached after any break in the switch or any caught exception, so every path that
            // didn't return an icon above returns AST_75.
            return defIcon;
        }

        /// <summary>
        /// Convert.ToInt32 throws on a non-numeric code. A null string converts to 0, which hits
        /// the default and returns an empty string.
        /// </summary>
        public string WeatherCodeToDescription(Context activity, string weathercode)
        {
            // Several of the 2xx codes share one description.
            switch (Convert.ToInt32(weathercode))
            {
                // All seven codes in this group return the same weathercode_200 text. A new code
                // in this family needs its own case label here, or it returns an empty string.
                case 200:
                case 201:
                case 202:
                case 230:
                case 231:
                case 232:
                case 233:
                    // GetString resolves the text in the device's current language, so activity
                    // may be any Context that has the app's resources.
                    return activity.GetString(Resource.String.weathercode_200);
                case 300:
                    return activity.GetString(Resource.String.weathercode_300);
                case 301:
                    return activity.GetString(Resource.String.weathercode_301);
                case 302:
                    return activity.GetString(Resource.String.weathercode_302);
                case 500:
                    return activity.GetString(Resource.String.weathercode_500);
                case 511:
                    return activity.GetString(Resource.String.weathercode_511);
                case 501:
                    return activity.GetString(Resource.String.weathercode_501);
                case 502:
                    return activity.GetString(Resource.String.weathercode_502);
                case 520:
                    return activity.GetString(Resource.String.weathercode_520);
                case 521:
                    return activity.GetString(Resource.String.weathercode_521);
                case 522:
                    return activity.GetString(Resource.String.weathercode_522);
                case 600:
                    return activity.GetString(Resource.String.weathercode_600);
                case 602:
                    return activity.GetString(Resource.String.weathercode_602);
                case 610:
                    return activity.GetString(Resource.String.weathercode_610);
                case 611:
                    return activity.GetString(Resource.String.weathercode_611);
                case 612:
                    return activity.GetString(Resource.String.weathercode_612);
                case 623:
                    return activity.GetString(Resource.String.weathercode_623);
                case 621:
                    return activity.GetString(Resource.String.weathercode_621);
                case 622:
                    return activity.GetString(Resource.String.weathercode_622);
                case 700:
                    return activity.GetString(Resource.String.weathercode_700);
                case 711:
                    return activity.GetString(Resource.String.weathercode_711);
                case 721:
                    return activity.GetString(Resource.String.weathercode_721);
                case 741:
                    return activity.GetString(Resource.String.weathercode_741);
                case 731:
                    return activity.GetString(Resource.String.weathercode_731);
                case 751:
                    return activity.GetString(Resource.String.weathercode_751);
                case 800:
                    return activity.GetString(Resource.String.weathercode_800);
                case 801:
                    return activity.GetString(Resource.String.weathercode_801);
                case 802:
                    return activity.GetString(Resource.String.weathercode_802);
                case 803:
                    return activity.GetString(Resource.String.weathercode_803);
                case 804:
                    return activity.GetString(Resource.String.weathercode_804);
                // An empty string, not null, is returned for codes without a case. Example: 601
                // has icons in every icon table but gets "" here.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Small-icon dispatcher. The icon style comes from the stored preference, and any style
        /// not listed falls through to IconImageStyle4Small.
        /// </summary>
        public int WeatherCodeToSmallImageResourceId(string weathercode, bool daytime)
        {

            // The style is read from preferences on every call, so switching the icon style in
            // settings changes the next icon lookup without a restart.
            PreferenceUtils.IconStyle currStyle = SingletonBase<PreferenceUtils>.Instance.GetIconStyle();

            if (currStyle == PreferenceUtils.IconStyle.DEFAULT)
            {
                return DefaultImageStyleSmall(weathercode, daytime);

            }
            else if (currStyle == PreferenceUtils.IconStyle.FLATICON)
            {
                return StyleFlatIconImageStyleSmall(weathercode, daytime);

            }
            else if (currStyle == PreferenceUtils.IconStyle.ICON3D)
            {
                return Style3dIconImageStyleSmall(weathercode, daytime);
            }

            // This dispatcher and WeatherCodeToImageResourceId must pair each style with the
            // matching small and large tables. If they don't, the small and large icons of one
            // forecast come from different sets.
            return IconImageStyle4Small(weathercode, daytime);
        }
        
        /// <summary>
        /// Builds the part-of-day cards. Cards for the current day come first, and parts whose
        /// first hour falls on another day go to the end. On a null input, or any exception, it
        /// returns whatever was built so far, which is an empty list if the exception came before
        /// the last assignment.
        /// </summary>
        public List<Tuple<DayType, Forecast>> GenerateWeatherCards(WeatherInfo inWeather)
        {
            // cards is replaced by forwardData only at the very end. Callers therefore see either
            // all four cards or an empty list. On success the list holds exactly four tuples, one
            // per DayType, in the order worked out below.
            List<Tuple<DayType, Forecast>> cards = new List<Tuple<DayType, Forecast>>();

            if (inWeather == null)
            {
                return cards;
            }

            try
            {
                
                // Each GetPartOfDayInfo call overwrites today through its out parameter, so it is
                // read right after each call and before the next one.
                bool today;

                // Parts whose first matching hour falls on the current day of the month collect
                // here in the order they are computed.
                List<Tuple<DayType, Forecast>> forwardData = new List<Tuple<DayType, Forecast>>();
                // Parts whose first matching hour is on another day, or that matched no hour at
                // all, wait here and are appended after the night card.
                List<Tuple<DayType, Forecast>> passedData  = new List<Tuple<DayType, Forecast>>();

                // Morning, afternoon and evening look only at the first 24 hourly entries, so each
                // part is taken from the nearest occurrence of its hours.
                List<Forecast> foreCasts = inWeather.forecast.Take(24).ToList();

                // With fewer than 24 hourly entries the slice is just shorter. A part with no
                // matching hours still gets a card, with temperature "-99" and no weather code,
                // and because today then stays false it goes into passedData.
                Forecast daytimeInfo = GetPartOfDayInfo(DayType.MORNING, foreCasts, out today);
                

                // today compares only the day of the month. A morning whose first matching hour is
                // tomorrow therefore goes to passedData and is shown after the evening and night
                // cards.
                if (today)
                {
                    forwardData.Add(Tuple.Create(DayType.MORNING, daytimeInfo));
                }
                else
                {
                    passedData.Add(Tuple.Create(DayType.MORNING, daytimeInfo));
                }

                // Same placement rule for the afternoon, using the same 24-entry slice as the
                // morning.
                daytimeInfo = GetPartOfDayInfo(DayType.AFTERNOON, foreCasts, out today);
                
                if (today)
                {
                    forwardData.Add(Tuple.Create(DayType.AFTERNOON, daytimeInfo));
                }
                else
                {
                    passedData.Add(Tuple.Create(DayType.AFTERNOON, daytimeInfo));
                }

                // Same placement rule for the evening. Its window ends at 22:00, so it never
                // reaches the shifted night hours.
                daytimeInfo = GetPartOfDayInfo(DayType.EVENING, foreCasts, out today);
                
                if (today)
                {
                    forwardData.Add(Tuple.Create(DayType.EVENING, daytimeInfo));
                }
                else
                {
                    passedData.Add(Tuple.Create(DayType.EVENING, daytimeInfo));
                }

                // Night uses the full forecast instead of the 24-hour slice, because its window
                // runs past midnight (22 to 29 in shifted hours).
                daytimeInfo = GetPartOfDayInfo(DayType.NIGHT, inWeather.forecast, out today);
                
                // When the first forecast hour is between 00:00 and 05:00, the night is already
                // under way, so its card goes first. Example: a forecast starting at 03:00 gives
                // NIGHT, then the day parts.
                if (inWeather.forecast.ElementAt(0).localtime.Hour <= 5)
                {
                    // The night card's own today flag is not used. Its position depends only on
                    // the hour of the first forecast entry.
                    forwardData.Insert(0, Tuple.Create(DayType.NIGHT, daytimeInfo));
                }
                else
                {
                    // From 06:00 on, the night card follows the current-day parts but comes before
                    // any parts that were sent to passedData.
                    forwardData.Add(Tuple.Create(DayType.NIGHT, daytimeInfo));
                }


                // Parts that start on another day go after the current-day parts and the night
                // card.
                forwardData.AddRange(passedData);

                // Worked example, with a forecast starting at 14:00. The morning first matches at
                // 06:00 tomorrow, so it is passed. Afternoon and evening match today. The first
                // hour is 14, so night is appended. The result is AFTERNOON, EVENING, NIGHT,
                // MORNING, and GetCurrentDayForecast then merges the first two of these.
                cards = forwardData;

            }catch (Exception e)
            {

            }

            // Returns the empty list on null input or on any caught exception, and the ordered
            // four cards otherwise.
            return cards;
        }

        /// <summary>
        /// Sums one part of the day into a single Forecast. It gives the highest (or a
        /// representative) temperature, total rain and snow, the maximum UV, and one weather code.
        /// today is true when the first matching hour falls on today's date.
        /// </summary>
        public Forecast GetPartOfDayInfo(DayType dayType, List<Forecast> inForecast, out bool today)
        {
            // today stays false when no hour in the window matches. GenerateWeatherCards treats
            // that as a part of a later day.
            today = false;
            int startHour  = 0;
            int endHour    = 0;
            // 99 is never reached by a shifted hour (the highest is 29), so the afternoon keeps
            // the running maximum temperature over its whole window.
            int daytimeHr  = 99;
            // Morning and afternoon are tagged "d", and evening and night are tagged "n". The tag
            // is copied into the result's partofday field, and GetCurrentDayForecast takes it from
            // its first card.
            string partOfDay = "d";
            if (dayType == DayType.MORNING)
            {
                // Morning covers shifted hours 6 to 11. 05:00 has become 29, and endHour is
                // exclusive, so 12:00 belongs to the afternoon.
                startHour = 5;
                endHour = 12;
                // For the morning, the running maximum is frozen at the 08:00 value. Example: 6°,
                // 9°, 7° at 05:00, 06:00, 08:00 gives 7°, the value at hour 8.
                daytimeHr = 8;
            }else if (dayType == DayType.AFTERNOON)
            {
                // Afternoon covers 12:00 to 16:00. daytimeHr stays at 99, so its temperature is
                // the running maximum of those hours.
                startHour = 12;
                endHour   = 17;
            }else if (dayType == DayType.EVENING)
            {
                startHour = 17;
                endHour = 22;
                // Example for the evening: 18°, 21°, 19° and 17° at 17:00 to 20:00 give 17°. The
                // maximum is 21° up to 19:00, and then the 20:00 value replaces it and freezes,
                // even though it is lower.
                daytimeHr = 20;
                partOfDay = "n";
            }
            else
            {
                // The night window runs from 22 to 29, which covers 22:00 to 05:59 after the shift
                // below. The shift covers hours up to 5, while 29 is excluded as an end bound, so
                // hour 05:00 (29) is not counted.
                startHour = 22;
                // 29 is excluded by the window, and shifted hours never go above 29. The hour >=
                // daytimeHr test is therefore never true inside the night window, so night keeps
                // its running maximum like the afternoon.
                daytimeHr = 29;
                endHour = 29;
                partOfDay = "n";
            }

            // Built the same way as the nf field. It is local here, so this method parses the same
            // way whichever instance field state exists.
            NumberFormatInfo numberFormat = new NumberFormatInfo { NumberGroupSeparator = "."};
            // -99 stays as the temperature when no hour matches, so the result then reads "-99".
            float highTemp = -99;

            // Rain and snow are plain sums over the matched hours, so a window with more hours can
            // total more.
            float _totalrain = 0;
            float _totalSnow = 0;

            float tempFloat = 0;
            float rainFloat = 0;
            float snowFloat = 0;
            // Receives each hour's parsed UV. TryParse writes 0 into it when the string can't be
            // parsed.
            int tempUv = 0;
            // Starts below any parsed value, so the first matched hour always replaces it unless
            // its UV string parses to a negative number.
            int maxUV = -1;

            List<string> _weathercodes = new List<string>();
            
            // Makes sure the today flag is decided once, by the earliest matching entry in list
            // order.
            bool first = true;
            // Set to false once the representative hour is reached. After that, later hours in the
            // window can no longer change the temperature.
            bool trackHighTemp = true;

            // The loop walks the entries in list order, so the result depends on the list being in
            // time order. The first matching hour sets today, and the end-hour break assumes that
            // a window's hours come one after another.
            for (int i = 0; i < inForecast.Count; i++)
            {

                Forecast _forecast = inForecast.ElementAt(i);

                
                // The hour comes from the entry's localtime, not from the device clock, so the
                // windows follow the forecast location's local hours.
                int _hour = _forecast.localtime.Hour;

                // Hours 00 to 05 are moved to 24 to 29 so the night window is one continuous
                // range. Example: 02:00 becomes 26, which falls inside 22 to 29. As a side effect,
                // 05:00 never counts as morning.
                if (_hour <= 5)
                {
                    _hour = _hour + 24;
                }
                
                // Once some hours have been collected, reaching the end hour again stops the loop,
                // so a later day's hours for the same part are not added in.
                if (endHour == _hour && _weathercodes.Count > 0)
                {
                    // Example for the afternoon: entries from 14:00 to 16:00 are collected and the
                    // 17:00 entry ends the loop. If the list starts at 17:00, no codes have been
                    // collected yet, so the loop runs on to the next day's afternoon.
                    break;
                }
                
                // Hours outside the window are skipped but don't stop the loop. A list that starts
                // at 08:00 therefore passes over the rest of the morning until the afternoon
                // window opens at 12:00.
                if (_hour >= startHour && _hour < endHour)
                {

                    if (first)
                    {
                        first = false;
                        // Only the first matching hour decides today. It is compared by day of
                        // month with the device clock.
                        today = DateTime.Now.Day == _forecast.localtime.Day;
                    }

                   
                    // A UV value that cannot be parsed gives 0, so it can still raise maxUV above
                    // -1.
                    int.TryParse(_forecast.uv, out tempUv);

                    // The largest UV in the window wins. Example: 2, 5 and 3 give 5.
                    if (tempUv > maxUV)
                    {
                        maxUV = tempUv;
                    }

                    // Codes are kept in time order, duplicates included. A null code added here
                    // makes the StartsWith filters below throw. This method has no catch of its
                    // own, so GenerateWeatherCards then returns its empty list.
                    _weathercodes.Add(_forecast.weathercode);

                    // A temperature that can't be parsed leaves tempFloat at 0, which still beats
                    // the -99 starting value. A window of unparseable temperatures therefore reads
                    // "0", not "-99".
                    float.TryParse(_forecast.temperature, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                      NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                      NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, numberFormat, out tempFloat);
                    if (trackHighTemp)
                    {

                        if (tempFloat > highTemp)
                        {
                            // Example for the afternoon: 24.2, 26.8 and 25.1 keep 26.8 as the
                            // running maximum, and it is written as "27" below.
                            highTemp = tempFloat;
                        }


                        // From the representative hour on, the temperature is fixed and trackHighTemp
                        // stops any more updates.
                        if (_hour >= daytimeHr)
                        {
                            highTemp = tempFloat;
                            trackHighTemp = false;
                        }
                    }
                    // An unparseable rain value adds 0, so one bad hour doesn't affect the other
                    // hours' total.
                    float.TryParse(_forecast.rain, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                      NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                      NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, numberFormat, out rainFloat);

                    // Example: hourly 0.2, 0.5 and 0 sum to 0.7, which is written as "0.7" below.
                    _totalrain += rainFloat;

                    float.TryParse(_forecast.snow, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                      NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                      NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, numberFormat, out snowFloat);

                    // Summed the same way as rain. GetDisplayRainSnow later chooses snow over rain
                    // whenever this total is not written as "0" or "0.0".
                    _totalSnow += snowFloat;
                }
            }

            // Only temperature, localtime, rain, snow, partofday, uv and, when a group matches,
            // weathercode are set on this new Forecast. Any other field keeps its default.
            Forecast nForecast = new Forecast();
            // ToString uses the current culture, so a comma decimal mark is turned back into ".".
            // This happens again for rain and snow below.
            nForecast.temperature = highTemp.ToString("F0");
            // F0 gives a whole number, so 21.6 becomes "22" and the -99 fallback becomes "-99".
            // The Replace only matters for formats that print a decimal mark.
            nForecast.temperature = nForecast.temperature.Replace(",", ".");

            // localtime is not the forecast's own time. It is set to now, or to now plus one day,
            // which is enough to tell today from tomorrow.
            if (today)
            {
                nForecast.localtime = DateTime.Now;
            }
            else
            {
                nForecast.localtime = DateTime.Now.AddDays(1);
            }
            
            // One decimal is kept, so a total of 0.74 becomes "0.7". The Replace gives a "."
            // string that the "." based parsers elsewhere read back correctly.
            nForecast.rain = _totalrain.ToString("F1");
            nForecast.rain = nForecast.rain.Replace(",", ".");

            nForecast.snow = _totalSnow.ToString("F1");
            nForecast.snow = nForecast.snow.Replace(",", ".");

            // Copied unchanged into the card, so the tag depends only on the DayType and not on
            // the hours that matched.
            nForecast.partofday = partOfDay;

            // maxUV stays "-1" when no hour in the window matched.
            nForecast.uv = maxUV.ToString() ?? "";

            // Weather codes are chosen by group in a fixed order: codes starting with 2 first,
            // then 6, then 5 or 3, then 7, then 8 or 9. The first group with any match wins.
            var someThunderstorm = _weathercodes.FindAll(item =>
                item.StartsWith("2")
                );
            // With no code starting with 2, control moves on to the next group. Each group is
            // checked only when every group before it found nothing.
            if (someThunderstorm.Count > 0)
            {
                // GroupBy keeps first-seen order, so ElementAt(0) is the first matching code in
                // time order. Count does not affect the choice. This applies the same way to each
                // group below.
                var groups = from s in someThunderstorm
                    group s by s
                    into g
                    select new { Symbol = g.Key, Count = g.Count() };

                // ElementAt(0) can't fail here, because the filtered list is not empty and so the
                // grouping yields at least one group.
                var firstGroup = groups.ToList().ElementAt(0);

                nForecast.weathercode = firstGroup.Symbol;

                // Returning here skips the lower-priority groups. Example: 800, 500 and 201 in
                // time order give 201, even though it came last.
                return nForecast;
            }

            // Codes starting with 6 rank above those starting with 5 or 3, so 500 followed by 600
            // gives 600.
            var someSnow = _weathercodes.FindAll(item =>
                item.StartsWith("6")
            );

            if (someSnow.Count > 0)
            {
                var groups = from s in someSnow
                    group s by s
                    into g
                    select new { Symbol = g.Key, Count = g.Count() };

                var firstGroup = groups.ToList().ElementAt(0);

                nForecast.weathercode = firstGroup.Symbol;

                return nForecast;
            }

            // Codes starting with 5 and 3 share one group, so the earliest of them in time wins.
            // Example: 300 then 501 gives 300.
            var someRain = _weathercodes.FindAll(item =>
                item.StartsWith("5") || item.StartsWith("3")
            );

            if (someRain.Count > 0)
            {
                var groups = from s in someRain
                    group s by s
                    into g
                    select new { Symbol = g.Key, Count = g.Count() };

                var firstGroup = groups.ToList().ElementAt(0);

                nForecast.weathercode = firstGroup.Symbol;

                return nForecast;
            }
            
            // Codes starting with 7 are chosen only when no 2, 6, 5 or 3 code was seen in the
            // window.
            var someAtmo = _weathercodes.FindAll(item =>
                item.StartsWith("7")
            );

            if (someAtmo.Count > 0)
            {
                var groups = from s in someAtmo
                    group s by s
                    into g
                    select new { Symbol = g.Key, Count = g.Count() };

                var firstGroup = groups.ToList().ElementAt(0);

                nForecast.weathercode = firstGroup.Symbol;

                return nForecast;
            }


            // The last group. Example: 801, 803 and 801 give 801, the first one seen, even though
            // 801 and 803 are both present.
            var someCloud = _weathercodes.FindAll(item =>
                item.StartsWith("8") || item.StartsWith("9")
            );
            
            if (someCloud.Count > 0)
            {
                var groups = from s in someCloud
                    group s by s
                    into g
                    select new { Symbol = g.Key, Count = g.Count() };

                var firstGroup = groups.ToList().ElementAt(0);

                nForecast.weathercode = firstGroup.Symbol;

                // With any cloud-group code present the result is complete here. The return after
                // this block is reached only when no code fits any group.
                return nForecast;
            }

            // When no code matches any group, weathercode is left unset.
            return nForecast;
        }

        /// <summary>
        /// Merges the first cards into one summary for the current day. How many cards it uses
        /// depends on the type of the first card. Example: if the list starts with AFTERNOON, it
        /// uses 2 cards, the afternoon and the card after it.
        /// </summary>
        public Forecast GetCurrentDayForecast(List<Tuple<DayType, Forecast>> cardsinfo)
        {
            // Created before the try, so even a failure while reading cards returns this object
            // and never null.
            Forecast nForecast = new Forecast();
            try
            {
                // An empty list, or too few cards for cardcount (the indexer throws, which is
                // caught), returns a Forecast with no fields set, or only some of them if the
                // exception came partway through.
                if (cardsinfo.Count > 0)
                {
                    // cardcount stays 0 for a DayType outside the four members. The loop then
                    // never runs, and the result carries temperature "-99", min_temp "200", rain
                    // and snow "0.0", and empty code and part strings.
                    int cardcount  = 0;
                    // Only the first card's type is checked. The cards after it are assumed to
                    // follow in the order GenerateWeatherCards builds.
                    var firstDayType = cardsinfo[0].Item1;
                    switch (firstDayType)
                    {
                        case DayType.NIGHT:
                            // Example: a forecast starting at 03:00 gives NIGHT, MORNING,
                            // AFTERNOON, EVENING from GenerateWeatherCards, and all four are
                            // merged here.
                            cardcount = 4;
                            break;
                        case DayType.MORNING:
                            cardcount = 3;
                            break;
                        case DayType.AFTERNOON:
                            cardcount = 2;
                            break;
                        case DayType.EVENING:
                            // Only the evening card itself is used, so the summary's high and low
                            // are the same value.
                            cardcount = 1;
                            break;
                        default:
                            break;
                    }
                    

                    // Starting values that any parsed card temperature replaces. A card whose
                    // temperature can't be parsed counts as 0 for both the high and the low.
                    float highTemp    = -99;
                    // lowTemp is the lowest of the cards' temperatures. Those values are already
                    // part-of-day figures, not raw hourly ones.
                    float lowTemp     = 200;
                    float _totalrain  = 0;
                    float _totalSnow  = 0;

                    // The card strings were written by GetPartOfDayInfo with "." as the decimal
                    // mark, and this format reads them back the same way on every device.
                    NumberFormatInfo numberFormat = new NumberFormatInfo { NumberGroupSeparator = "."};

                    // Start empty and are overwritten only by card 0, so a run with cardcount 0
                    // leaves both as "".
                    string _weathercode = "";
                    string _partofday = "";
                    
                    // Reads cardsinfo[0] to cardsinfo[cardcount - 1] in list order. A list from
                    // GenerateWeatherCards holds four cards on success, so the index stays within
                    // it.
                    for (int i = 0; i < cardcount; i++)
                    {
                        Forecast _forecast = cardsinfo[i].Item2;
                        
                        float rainFloat = 0;
                        float.TryParse(_forecast.rain, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                       NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                                       NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, numberFormat, out rainFloat);

                        // Example: card rain totals of "0.7" and "1.2" add up to 1.9, written as
                        // "1.9".
                        _totalrain += rainFloat;

                        float snowFloat = 0;
                        float.TryParse(_forecast.snow, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                       NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                                       NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, numberFormat, out snowFloat);

                        _totalSnow += snowFloat;

                        float tempFloat = 0;
                        float.TryParse(_forecast.temperature, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                       NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                                       NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, numberFormat, out tempFloat);
                        // Example: cards at 22, 18 and 15 give temperature "22" and min_temp "15".
                        if (tempFloat > highTemp)
                        {
                            highTemp = tempFloat;
                        }

                        if (tempFloat < lowTemp)
                        {
                            lowTemp = tempFloat;
                        }
                        
                        // Weather code and day part come from the first card only.
                        if (i == 0)
                        {
                            // Copied as it is. If the first card's GetPartOfDayInfo found no code
                            // in any group, this is null.
                            _weathercode = _forecast.weathercode;
                            _partofday = _forecast.partofday;
                        }
                    }
                    nForecast.temperature = highTemp.ToString("F0");
                    nForecast.temperature = nForecast.temperature.Replace(",", ".");

                    // Set to the current time, not to any card's time, so the summary always
                    // counts as today.
                    nForecast.localtime   = DateTime.Now;

                    // min_temp has no "," to "." replacement, but F0 has no decimal mark to
                    // replace.
                    nForecast.min_temp = lowTemp.ToString("F0");

                    // A sum of the cards' already rounded one-decimal totals, so it can differ
                    // slightly from summing the hourly values directly.
                    nForecast.rain = _totalrain.ToString("F1");
                    nForecast.rain = nForecast.rain.Replace(",", ".");

                    nForecast.snow = _totalSnow.ToString("F1");
                    nForecast.snow = nForecast.snow.Replace(",", ".");

                    nForecast.weathercode = _weathercode;
                    nForecast.partofday = _partofday;
                    
                }
            }catch (Exception e)
            {

            }

            // Reached both on success and after a caught exception. The object may then be only
            // partly filled.
            return nForecast;
        }

        /// <summary>
        /// Colours a UV badge by band: up to 0, 1 to 2, 3 to 5, 6 to 7, 8 to 10, and above 10. Only
        /// ShapeDrawable and GradientDrawable are changed. Any other drawable type is left as it
        /// is.
        /// </summary>
        public void SetUVColor(Context activity, Drawable drawable, int uv)
        {
            // Negative values such as -1 fall into this first band together with 0.
            if (uv <= 0)
            {
                // ShapeDrawable is coloured through its Paint, and GradientDrawable through
                // SetColor. The colour comes from ContextCompat.GetColor, so it follows the
                // resource for the current theme.
                if (drawable is ShapeDrawable)
                {
                    ((ShapeDrawable)drawable).Paint.Color = new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_0));
                }
                else if (drawable is GradientDrawable)
                {
                    ((GradientDrawable)drawable).SetColor(new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_0)));
                }
            }else  if (uv <= 2)
            {
                // Example: uv 2 matches here because 2 <= 2, and 3 moves on to the next band.
                if (drawable is ShapeDrawable)
                {
                    ((ShapeDrawable)drawable).Paint.Color = new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_1_2));
                }
                else if (drawable is GradientDrawable)
                {
                    ((GradientDrawable)drawable).SetColor(new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_1_2)));
                }
            }else if (uv <= 5)
            {
                // Covers 3, 4 and 5, the values named in the uv_3_4_5 colour.
                if (drawable is ShapeDrawable)
                {
                    ((ShapeDrawable)drawable).Paint.Color = new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_3_4_5));
                }
                else if (drawable is GradientDrawable)
                {
                    ((GradientDrawable)drawable).SetColor(new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_3_4_5)));
                }
            }
            else if (uv <= 7)
            {
                // Covers 6 and 7.
                if (drawable is ShapeDrawable)
                {
                    ((ShapeDrawable)drawable).Paint.Color = new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_6_7));
                }
                else if(drawable is GradientDrawable)
                {
                    ((GradientDrawable)drawable).SetColor(new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_6_7)));
                }
                
            }
            else if (uv <= 10)
            {
                // Covers 8, 9 and 10.
                if (drawable is ShapeDrawable)
                {
                    ((ShapeDrawable)drawable).Paint.Color = new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_8_9_10));
                }
                else if (drawable is GradientDrawable)
                {
                    ((GradientDrawable)drawable).SetColor(new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_8_9_10)));
                }
                
            }
            else
            {
                // Everything above 10, such as 11 or 15, uses uv_11_12.
                if (drawable is ShapeDrawable)
                {
                    ((ShapeDrawable)drawable).Paint.Color = new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_11_12));
                }
                else if (drawable is GradientDrawable)
                {
                    ((GradientDrawable)drawable).SetColor(new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.uv_11_12)));
                }
                
            }
        }

        /// <summary>
        /// The large and small 3D, flat and style-4 icon tables must stay in step with their small
        /// or large twin. A code added to one and not the other shows different icons at the two
        /// sizes. A null code gives the fallback icon, while a non-numeric code throws from
        /// Convert.ToInt32.
        /// </summary>
        public int Style3dIconImageStyle(string weathercode, bool daytime)
        {
            // A null code takes the same SR_63 drawable as the default case and as code 804 by
            // day.
            if (weathercode == null)
            {
                return Resource.Drawable.SR_63;
            }
            // No try surrounds this, so a FormatException from a non-numeric code goes up to the
            // caller.
            switch (Convert.ToInt32(weathercode))
            {
                // Codes 200 to 202 and 230 to 233 use different pairs. SR_23 is the day icon of
                // the first pair but the night icon of the second.
                case 200:
                case 201:
                case 202:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_23;
                    }
                    else
                    {
                        return Resource.Drawable.SR_19;
                    }
                case 230:
                case 231:
                case 232:
                case 233:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_30;
                    }
                    else
                    {
                        return Resource.Drawable.SR_23;
                    }
                // Codes 300 to 302, 500 and 511 share one pair, while 501 and 502 each get their
                // own.
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_50;
                    }
                    else
                    {
                        return Resource.Drawable.SR_43;
                    }

                case 501:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_56;
                    }
                    else
                    {
                        return Resource.Drawable.SR_49;
                    }
                case 502:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_48;
                    }
                    else
                    {
                        return Resource.Drawable.SR_42;
                    }
                case 520:
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_61;
                    }
                    else
                    {
                        return Resource.Drawable.SR_54;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_59;
                    }
                    else
                    {
                        return Resource.Drawable.SR_52;
                    }
                // 601 has icons in every table, but WeatherCodeToDescription has no text for it
                // and returns "".
                case 600:
                case 601:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_70;
                    }
                    else
                    {
                        return Resource.Drawable.SR_65;
                    }
                case 602:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_67;
                    }
                    else
                    {
                        return Resource.Drawable.SR_62;
                    }
                case 610:
                case 611:
                case 612:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_26;
                    }
                    else
                    {
                        return Resource.Drawable.SR_24;
                    }
                // 621 and 623 share a pair here, while 622 gets its own.
                case 621:
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_78;
                    }
                    else
                    {
                        return Resource.Drawable.SR_73;
                    }
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_76;
                    }
                    else
                    {
                        return Resource.Drawable.SR_72;
                    }

                // All six codes starting with 7 share one day and night pair in this style.
                case 700:
                case 711:
                case 721:
                case 731:
                case 741:
                case 751:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_25;
                    }
                    else
                    {
                        return Resource.Drawable.SR_21;
                    }

                // The daytime argument alone picks day or night. The forecast's partofday field is
                // not read here.
                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_1;
                    }
                    else
                    {
                        return Resource.Drawable.SR_0;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_11;
                    }
                    else
                    {
                        return Resource.Drawable.SR_10;
                    }
                case 802:
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.SR_16;
                    }
                    else
                    {
                        return Resource.Drawable.SR_14;
                    }
                case 804:
                    if (daytime)
                    {
                        // By day 804 gives SR_63, the same drawable as the null and default
                        // fallbacks, and at night it gets its own SR_7.
                        return Resource.Drawable.SR_63;
                    }
                    else
                    {
                        return Resource.Drawable.SR_7;
                    }

                default: return Resource.Drawable.SR_63;
            }
        }

        /// <summary>
        /// Mirrors Style3dIconImageStyle case for case, with S_ drawables in place of SR_.
        /// WeatherCodeToSmallImageResourceId reaches it for the ICON3D style.
        /// </summary>
        public int Style3dIconImageStyleSmall(string weathercode, bool daytime)
        {
            if (weathercode == null)
            {
                return Resource.Drawable.S_63;
            }
            // Like its large twin, no try surrounds this, so a non-numeric code throws into the
            // caller.
            switch (Convert.ToInt32(weathercode))
            {
                case 200:
                case 201:
                case 202:
                    if (daytime)
                    {
                        return Resource.Drawable.S_23;
                    }
                    else
                    {
                        return Resource.Drawable.S_19;
                    }
                case 230:
                case 231:
                case 232:
                case 233:
                    if (daytime)
                    {
                        return Resource.Drawable.S_30;
                    }
                    else
                    {
                        return Resource.Drawable.S_23;
                    }
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    if (daytime)
                    {
                        return Resource.Drawable.S_50;
                    }
                    else
                    {
                        return Resource.Drawable.S_43;
                    }
                   
                case 501:
                    if (daytime)
                    {
                        return Resource.Drawable.S_56;
                    }
                    else
                    {
                        return Resource.Drawable.S_49;
                    }
                case 502:
                    if (daytime)
                    {
                        return Resource.Drawable.S_48;
                    }
                    else
                    {
                        return Resource.Drawable.S_42;
                    }
                case 520:
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.S_61;
                    }
                    else
                    {
                        return Resource.Drawable.S_54;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.S_59;
                    }
                    else
                    {
                        return Resource.Drawable.S_52;
                    }
                case 600:
                case 601:
                    if (daytime)
                    {
                        return Resource.Drawable.S_70;
                    }
                    else
                    {
                        return Resource.Drawable.S_65;
                    }
                case 602:
                    if (daytime)
                    {
                        return Resource.Drawable.S_67;
                    }
                    else
                    {
                        return Resource.Drawable.S_62;
                    }
                case 610:
                case 611:
                case 612:
                    if (daytime)
                    {
                        return Resource.Drawable.S_26;
                    }
                    else
                    {
                        return Resource.Drawable.S_24;
                    }
                case 621:
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.S_78;
                    }
                    else
                    {
                        return Resource.Drawable.S_73;
                    }
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.S_76;
                    }
                    else
                    {
                        return Resource.Drawable.S_72;
                    }

                case 700:
                case 711:
                case 721:
                case 731:
                case 741:
                case 751:
                    if (daytime)
                    {
                        return Resource.Drawable.S_25;
                    }
                    else
                    {
                        return Resource.Drawable.S_21;
                    }

                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.S_1;
                    }
                    else
                    {
                        return Resource.Drawable.S_0;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.S_11;
                    }
                    else
                    {
                        return Resource.Drawable.S_10;
                    }
                case 802:
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.S_16;
                    }
                    else
                    {
                        return Resource.Drawable.S_14;
                    }
                case 804:
                    if (daytime)
                    {
                        return Resource.Drawable.S_63;
                    }
                    else
                    {
                        return Resource.Drawable.S_7;
                    }

                // The default matches the null fallback at the top, S_63.
                default: return Resource.Drawable.S_63;
            }
        }

        /// <summary>
        /// The style-4 tables ignore daytime for many codes, so the same icon shows day and night.
        /// </summary>
        public int IconImageStyle4Small(string weathercode, bool daytime)
        {
            // Reached from WeatherCodeToSmallImageResourceId for any icon style other than
            // DEFAULT, FLATICON and ICON3D.
            if (weathercode == null)
            {
                return Resource.Drawable.SML_63;
            }

            switch (Convert.ToInt32(weathercode))
            {
                // Every code from 200 to 233 shares SML_30 whatever the daytime flag, unlike the
                // 3D tables, which split them into two pairs.
                case 200:
                case 201:
                case 202:
                case 230:
                case 231:
                case 232:
                case 233:
                    return Resource.Drawable.SML_30;
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    return Resource.Drawable.SML_50;
                case 501:
                    return Resource.Drawable.SML_56;
                case 502:
                    return Resource.Drawable.SML_48;
                case 520:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_61;
                    }
                    else
                    {
                        return Resource.Drawable.SML_54;
                    }
                // By day 521 uses SML_70, the same drawable that 600 returns for both day and
                // night.
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_70;
                    }
                    else
                    {
                        return Resource.Drawable.SML_66;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_59;
                    }
                    else
                    {
                        return Resource.Drawable.SML_52;
                    }
                // 600 has one icon for day and night, and 601 and 602 share another.
                case 600:
                    return Resource.Drawable.SML_70;
                case 601:
                case 602:
                    return Resource.Drawable.SML_67;

                // 623 is grouped with 610 to 612 here, while the 3D tables pair 623 with 621.
                case 610:
                case 611:
                case 612:
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_78;
                    }
                    else
                    {
                        return Resource.Drawable.SML_73;
                    }

                case 621:
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_76;
                    }
                    else
                    {
                        return Resource.Drawable.SML_72;
                    }
                case 700:
                case 711:
                case 721:
                case 731:
                case 741:
                case 751:
                    return Resource.Drawable.SML_25;
                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_1;
                    }
                    else
                    {
                        return Resource.Drawable.SML_0;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_11;
                    }
                    else
                    {
                        return Resource.Drawable.SML_10;
                    }
                // 802 and 803 get separate pairs here, while the 3D tables give both one pair.
                case 802:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_15;
                    }
                    else
                    {
                        return Resource.Drawable.SML_14;
                    }
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.SML_21;
                    }
                    else
                    {
                        return Resource.Drawable.SML_17;
                    }

                // 804 returns the same SML_63 as the null and default fallbacks.
                case 804:
                    return Resource.Drawable.SML_63;

                default:
                    return Resource.Drawable.SML_63;
            }
        }
        

        /// <summary>
        /// Large twin of IconImageStyle4Small with M_ drawables, reached from
        /// WeatherCodeToImageResourceId for styles other than DEFAULT, FLATICON and ICON3D. It
        /// matches the small table case for case except 802 by day, which gives M_16 here and
        /// SML_15 in the small table.
        /// </summary>
        public int IconImageStyle4(string weathercode, bool daytime)
        {
            if (weathercode == null)
            {
                return Resource.Drawable.M_63;
            }
            
            // A non-numeric code throws from Convert.ToInt32 with no catch in this method.
            switch (Convert.ToInt32(weathercode))
            {
                case 200:
                case 201:
                case 202:
                case 230:
                case 231:
                case 232:
                case 233:
                    return Resource.Drawable.M_30;
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    return Resource.Drawable.M_50;
                case 501:
                    return Resource.Drawable.M_56;
                case 502:
                    return Resource.Drawable.M_48;
                case 520:
                    if (daytime)
                    {
                        return Resource.Drawable.M_61;
                    }
                    else
                    {
                        return Resource.Drawable.M_54;
                    }
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.M_70;
                    }
                    else
                    {
                        return Resource.Drawable.M_66;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.M_59;
                    }
                    else
                    {
                        return Resource.Drawable.M_52;
                    }
                case 600:
                    return Resource.Drawable.M_70;
                case 601:
                case 602:
                    return Resource.Drawable.M_67;

                case 610:
                case 611:
                case 612:
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.M_78;
                    }
                    else
                    {
                        return Resource.Drawable.M_73;
                    }

                case 621:
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.M_76;
                    }
                    else
                    {
                        return Resource.Drawable.M_72;
                    }
                case 700:
                case 711:
                case 721:
                case 731:
                case 741:
                case 751:
                    return Resource.Drawable.M_25;
                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.M_1;
                    }
                    else
                    {
                        return Resource.Drawable.M_0;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.M_11;
                    }
                    else
                    {
                        return Resource.Drawable.M_10;
                    }
                case 802:
                    if (daytime)
                    {
                        return Resource.Drawable.M_16;
                    }
                    else
                    {
                        return Resource.Drawable.M_14;
                    }
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.M_21;
                    }
                    else
                    {
                        return Resource.Drawable.M_17;
                    }

                case 804:
                    return Resource.Drawable.M_63;

                default:
                    return Resource.Drawable.M_63;
            }
        }

        /// <summary>
        /// Flat-style large icons with MM_ drawables, chosen by WeatherCodeToImageResourceId for
        /// the FLATICON style. Its small twin is StyleFlatIconImageStyleSmall.
        /// </summary>
        public int StyleFlatIconImageStyle(string weathercode, bool daytime)
        {
            if (weathercode == null)
            {
                return Resource.Drawable.MM_63;
            }
            
            switch (Convert.ToInt32(weathercode))
            {
                case 200:
                case 201:
                case 202:
                case 230:
                case 231:
                case 232:
                case 233:
                    return Resource.Drawable.MM_30;
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    return Resource.Drawable.MM_50;
                case 501:
                    return Resource.Drawable.MM_56;
                case 502:
                    return Resource.Drawable.MM_48;
                case 520:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_61;
                    }
                    else
                    {
                        return Resource.Drawable.MM_54;
                    }
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_70;
                    }
                    else
                    {
                        return Resource.Drawable.MM_66;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_59;
                    }
                    else
                    {
                        return Resource.Drawable.MM_52;
                    }
                case 600:
                    return Resource.Drawable.MM_70;
                // Unlike style 4, the flat tables give 601 its own drawable, separate from 602.
                case 601:
                    return Resource.Drawable.MM_69;
                case 602:
                    return Resource.Drawable.MM_67;
                
                // 610 to 612 ignore the daytime flag in this style.
                case 610:
                case 611:
                case 612:
                    return Resource.Drawable.MM_27;
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_78;
                    }
                    else
                    {
                        return Resource.Drawable.MM_79;
                    }
                    
                // 621 has one icon for day and night here, while 622 and 623 still split by
                // daytime.
                case 621:
                    return Resource.Drawable.MM_73;
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_76;
                    }
                    else
                    {
                        return Resource.Drawable.MM_75;
                    }
                case 700:
                case 711:
                case 721:
                case 731:
                case 741:
                case 751:
                    return Resource.Drawable.MM_25;
                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_1;
                    }
                    else
                    {
                        return Resource.Drawable.MM_0;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_11;
                    }
                    else
                    {
                        return Resource.Drawable.MM_10;
                    }
                case 802:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_16;
                    }
                    else
                    {
                        return Resource.Drawable.MM_13;
                    }
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.MM_22;
                    }
                    else
                    {
                        return Resource.Drawable.MM_20;
                    }

                case 804:
                    return Resource.Drawable.MM_63;

                default:
                    return Resource.Drawable.MM_63;
            }
        }

        /// <summary>
        /// Small twin of StyleFlatIconImageStyle with SM_ drawables, selected by
        /// WeatherCodeToSmallImageResourceId for FLATICON.
        /// </summary>
        public int StyleFlatIconImageStyleSmall(string weathercode, bool daytime)
        {
            if (weathercode == null)
            {
                return Resource.Drawable.SM_63;
            }

            switch (Convert.ToInt32(weathercode))
            {
                case 200:
                case 201:
                case 202:
                case 230:
                case 231:
                case 232:
                case 233:
                    return Resource.Drawable.SM_30;
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    return Resource.Drawable.SM_50;
                case 501:
                    return Resource.Drawable.SM_56;
                case 502:
                    return Resource.Drawable.SM_48;
                case 520:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_61;
                    }
                    else
                    {
                        return Resource.Drawable.SM_54;
                    }
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_70;
                    }
                    else
                    {
                        return Resource.Drawable.SM_66;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_59;
                    }
                    else
                    {
                        return Resource.Drawable.SM_52;
                    }
                case 600:
                    return Resource.Drawable.SM_70;
                case 601:
                    return Resource.Drawable.SM_69;
                case 602:
                    return Resource.Drawable.SM_67;

                case 610:
                case 611:
                case 612:
                    // As in the large flat table, 610 to 612 share one icon whatever the daytime
                    // flag.
                    return Resource.Drawable.SM_27;
                // Code 620 is handled only in this small flat table. The large flat table sends it
                // to the default icon.
                case 620:
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_78;
                    }
                    else
                    {
                        return Resource.Drawable.SM_79;
                    }

                case 621:
                    return Resource.Drawable.SM_73;
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_76;
                    }
                    else
                    {
                        return Resource.Drawable.SM_75;
                    }
                case 700:
                case 711:
                case 721:
                case 731:
                case 741:
                case 751:
                    return Resource.Drawable.SM_25;
                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_1;
                    }
                    else
                    {
                        return Resource.Drawable.SM_0;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_11;
                    }
                    else
                    {
                        return Resource.Drawable.SM_10;
                    }
                case 802:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_16;
                    }
                    else
                    {
                        return Resource.Drawable.SM_13;
                    }
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.SM_22;
                    }
                    else
                    {
                        return Resource.Drawable.SM_20;
                    }

                case 804:
                    return Resource.Drawable.SM_63;

                default:
                    return Resource.Drawable.SM_63;
            }
        }

        /// <summary>
        /// Default-style small icons. Null, 804 and unknown codes all give the same fallback icon.
        /// </summary>
        public int DefaultImageStyleSmall(string weathercode, bool daytime)
        {
            // Reached from WeatherCodeToSmallImageResourceId for the DEFAULT style.
            if (weathercode == null)
            {
                return Resource.Drawable.Weather_0807_tnhd_and_dry;
            }

            switch (Convert.ToInt32(weathercode))
            {
                case 200:
                case 201:
                case 202:
                case 230:
                case 231:
                case 232:
                    return Resource.Drawable.Weather_0502_partly_cloudy;
                // 233 has its own case but returns the same drawable as 200 to 232.
                case 233:
                    return Resource.Drawable.Weather_0502_partly_cloudy;
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    return Resource.Drawable.Weather_0308_heavy_rain;
                case 501:
                    return Resource.Drawable.Weather_0304_dt_rain;
                case 502:
                    return Resource.Drawable.Weather_0309_outl_showers;
                case 520:
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0509_partly_cloudy_rain_day;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0509_partly_cloudy_rain_night;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0513_mostlydry_d;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0511_broken_clouds;
                    }
                // Both branches return the same drawable, so the daytime flag doesn't change the
                // result for 600 and 601.
                case 600:
                case 601:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0600_snow;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0600_snow;
                    }
                case 602:
                    return Resource.Drawable.Weather_0606_heavy_snow;
                case 610:
                case 611:
                case 612:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0803_thd_and_rain;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0804_thnd_heavy_rain;
                    }
                case 621:
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0505_partly_cloudy;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0607_mostly_cloudy;
                    }
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0506_scattered_clouds_n;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0514_partly_cloudy;
                    }
                // In this style 731 and 751 each differ from the other codes starting with 7. The
                // other styles give all six of them one icon.
                case 700:
                case 711:
                case 721:
                case 741:
                    return Resource.Drawable.Weather_0507_thnd_and_dry;
                case 731:
                    return Resource.Drawable.Weather_0506_scattered_clouds_n;
                case 751:
                    return Resource.Drawable.Weather_0108;
                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0501_tstormn_showers;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0801_thunder_shower;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0104_partly_sunny;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0502_partly_cloudy;
                    }
                case 802:
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0105_cloudy;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0505_partly_cloudy;
                    }
                case 804:
                    return Resource.Drawable.Weather_0807_tnhd_and_dry;

                default:
                    return Resource.Drawable.Weather_0807_tnhd_and_dry;
            }
        }

        /// <summary>
        /// Large default-style table. Its case groups match the small default table, but the
        /// drawable for a code often differs between the two. Example: 501 gives Weather_0305_rain
        /// here and Weather_0304_dt_rain in the small table.
        /// </summary>
        public int DefaultImageStyle(string weathercode, bool daytime)
        {
            if (weathercode == null)
            {
                return Resource.Drawable.Weather_0807_tnhd_and_dry;
            }
            
            // As in the other tables, a non-numeric code throws FormatException to the caller.
            switch (Convert.ToInt32(weathercode))
            {
                case 200:
                case 201:
                case 202:
                case 230:
                case 231:
                case 232:
                    return Resource.Drawable.Weather_0500_error;
                case 233:
                    return Resource.Drawable.Weather_0501_tstormn_showers;
                case 300:
                case 301:
                case 302:
                case 500:
                case 511:
                    return Resource.Drawable.Weather_0304_dt_rain;
                case 501:
                    return Resource.Drawable.Weather_0305_rain;
                case 502:
                    return Resource.Drawable.Weather_0308_heavy_rain;
                case 520:
                case 521:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0503_r_in_vcinity;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0601_heavy_snow_day;
                    }
                case 522:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0514_partly_cloudy;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0513_mostlydry_d;
                    }
                // Both branches return the same drawable, so daytime has no effect for 600 and 601
                // here either.
                case 600:
                case 601:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0610_outl_heavy_snow_day;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0610_outl_heavy_snow_day;
                    }
                case 602:
                    return Resource.Drawable.Weather_0606_heavy_snow;
                case 610:
                case 611:
                case 612:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0801_thunder_shower;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0804_thnd_heavy_rain;
                    }
                case 621:
                case 623:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0506_scattered_clouds_n;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0607_mostly_cloudy;
                    }
                case 622:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0506_scattered_clouds_n;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0514_partly_cloudy;
                    }
                case 700:
                case 711:
                case 721:
                case 741:
                    return Resource.Drawable.Weather_0507_thnd_and_dry;
                case 731:
                    return Resource.Drawable.Weather_0506_scattered_clouds_n;
                case 751:
                    return Resource.Drawable.Weather_0108;
                case 800:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0500_error;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0501_tstormn_showers;
                    }
                case 801:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0100_clear_day;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0101_mostly_clear_day;
                    }
                case 802:
                case 803:
                    if (daytime)
                    {
                        return Resource.Drawable.Weather_0501_tstormn_showers;
                    }
                    else
                    {
                        return Resource.Drawable.Weather_0502_partly_cloudy;
                    }
                case 804:
                    return Resource.Drawable.Weather_0807_tnhd_and_dry;

                default:
                    return Resource.Drawable.Weather_0807_tnhd_and_dry;
            }
        }

        /// <summary>
        /// Large-icon dispatcher. It follows the same preference-to-style rule as the small one
        /// above.
        /// </summary>
        public int WeatherCodeToImageResourceId(string weathercode, bool daytime)
        {

            // Read again on every call, like the small dispatcher, so the large and small icons
            // follow the same current setting.
            PreferenceUtils.IconStyle currStyle = SingletonBase<PreferenceUtils>.Instance.GetIconStyle();

            if (currStyle == PreferenceUtils.IconStyle.DEFAULT)
            {
                return DefaultImageStyle(weathercode, daytime);
            }else if (currStyle == PreferenceUtils.IconStyle.FLATICON)
            {
                return StyleFlatIconImageStyle(weathercode, daytime);
            }else if (currStyle == PreferenceUtils.IconStyle.ICON3D)
            {
                return Style3dIconImageStyle(weathercode, daytime);
            }

            // Styles other than the three checked above get the style-4 M_ icons.
            return IconImageStyle4(weathercode, daytime);
        }

        /// <summary>
        /// Draws the RecyclerView onto the title colour at its current width and measured height.
        /// Only what the view draws at that moment is captured.
        /// </summary>
        public Bitmap GetBitmapFromRecyclerview(RecyclerView recyclerView, string title)
        {
            // Width and MeasuredHeight must both be above zero. Bitmap.CreateBitmap throws on a
            // zero size, for example before the view's first layout, and nothing here catches it.
            Bitmap bigBitmap = Bitmap.CreateBitmap(recyclerView.Width, recyclerView.MeasuredHeight, Bitmap.Config.Argb8888);

            // Filling the canvas with the title colour first makes any transparent parts of the
            // view show that colour in the image.
            int rescolor = SingletonBase<ThemeUtils>.Instance.GetTitleColor();

            Canvas bigCanvas = new Canvas(bigBitmap);
            bigCanvas.DrawColor(new Android.Graphics.Color(rescolor));
            // Draw renders the view's current state onto the canvas, from the canvas origin at the
            // top-left corner.
            recyclerView.Draw(bigCanvas);

            return bigBitmap;
        }

        /// <summary>
        /// Measuring with UNSPECIFIED lets the view take its natural size. Layout must run before
        /// Draw, or the view draws at zero size.
        /// </summary>
        public Bitmap generateTempLabel(View view)
        {
            // The same spec is used for width and height, so both dimensions are measured without
            // limits.
            int measureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

            view.Measure(measureSpec, measureSpec);

            int width = view.MeasuredWidth;
            int height = view.MeasuredHeight;

            // Layout at the origin with the measured size gives the view real bounds, so Draw
            // below paints at the full measured size.
            view.Layout(0, 0, width, height);

            // A view that measures to zero in either dimension makes CreateBitmap throw, and this
            // method has no catch.
            Bitmap _temp_placeholder = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);

            // Erasing to transparent leaves every pixel the view doesn't paint see-through, so the
            // bitmap can be overlaid on other content.
            _temp_placeholder.EraseColor(Android.Graphics.Color.Transparent);


            Canvas _temp_canvas = new Canvas(_temp_placeholder);

            view.Draw(_temp_canvas);

            return _temp_placeholder;
        }

        /// <summary>
        /// Output height is content plus a 50 px title band above it and a 50 px footer band below
        /// it. Example: content 800 px high gives a 900 px bitmap.
        /// </summary>
        public Bitmap GetBitmapFromView(View view, string title, int totalHeight, int totalWidth)
        {
            // Both bands are 50 raw pixels, not scaled for screen density. The Translate below
            // uses the same literal 50.
            float topHeight = 50f * 1f;

            float bottomHeight = 50f * 1f;

            // Title text size is 70% of the band, so 35 px.
            float _font_titlesize = (float)(bottomHeight * 0.7);

            // Example: totalHeight 800 with the two 50 px bands gives an 800 + 50 + 50 = 900 px
            // tall bitmap, as wide as totalWidth.
            Bitmap bitmap = Bitmap.CreateBitmap(totalWidth, (int)(totalHeight + topHeight + bottomHeight), Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);

            Paint paint = new Paint();
            // The theme's start and end colours feed the gradient that fills the background.
            var theme = SingletonBase<PreferenceUtils>.Instance.CurrentTheme();
            // The gradient spans the whole bitmap height, from the theme's start colour to its end
            // colour.
            paint.SetShader(new Android.Graphics.LinearGradient(0, 0, 0, totalHeight + topHeight + bottomHeight, new Android.Graphics.Color(theme.startColor), new Android.Graphics.Color(theme.endColor), Android.Graphics.Shader.TileMode.Mirror));
            
            
            // DrawPaint fills the whole canvas with the gradient, behind the text and the view.
            canvas.DrawPaint(paint);

            int rescolor = SingletonBase<ThemeUtils>.Instance.GetTitleColor();

            Paint textPaint = new Paint();

            textPaint.Color = Android.Graphics.Color.White;
            textPaint.AntiAlias = true;
            textPaint.TextSize = _font_titlesize;
            // With Center alignment the x passed to DrawText is the middle of the text, so
            // totalWidth / 2 centres the title and footer horizontally.
            textPaint.TextAlign = Android.Graphics.Paint.Align.Center;
            Android.Graphics.Rect rect = new Android.Graphics.Rect();
            // title must not be null, or title.Length throws. GenerateImageToShare's default of ""
            // gives an empty title band.
            textPaint.GetTextBounds(title, 0, title.Length, rect);
            // The baseline is put half the text height below the band middle, so the title sits
            // vertically centred in the 50 px band.
            canvas.DrawText(title, totalWidth / 2, bottomHeight/2 + (rect.Bottom - rect.Top) / 2, textPaint);

            // Example: with totalHeight 800 the footer baseline is 25 + 800 + 50 = 875 inside a
            // 900 px bitmap. Unlike the title, it isn't shifted by the text height.
            canvas.DrawText("Powered by World Weather", totalWidth / 2, bottomHeight / 2 + (totalHeight) + bottomHeight, textPaint);

            // Save and Restore wrap the translation, so drawing after Restore would use the
            // original origin again.
            canvas.Save();
            // Shifts the view down by the title band. This must match topHeight, or the content
            // overlaps the title.
            canvas.Translate(0, 50);
            // The view is drawn after both texts, so anything it paints below totalHeight covers
            // the footer text.
            view.Draw(canvas);
            canvas.Restore();

            return bitmap;
        }

        /// <summary>
        /// The download runs in the background. The returned path is chosen before the file exists,
        /// so callers must wait for WebClient_DownloadFileCompleted before reading it. Any
        /// exception returns "".
        /// </summary>
        public string DownloadLatestAnimation(String url, string name, HomeFragment callback)
        {
            try
            {
                // Fragment.Context is null once the fragment is detached. The resulting exception
                // is caught and "" is returned.
                var dirr = callback.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                if (!dirr.Exists())
                {
                    // Mkdir creates only the last folder in the path, and its result is not
                    // checked.
                    dirr.Mkdir();
                }
                // A GUID file name keeps parallel downloads from writing to the same file.
                var fileName = System.Guid.NewGuid().ToString();

                File file = new File(dirr, fileName + ".gif");

                WebClient webClient = new WebClient();

                // The handler is attached before the download starts, so the completion event
                // reaches the fragment.
                webClient.DownloadFileCompleted += callback.WebClient_DownloadFileCompleted;
                // The server key is sent as a bearer token on this request only. The header lives
                // on this WebClient instance.
                webClient.Headers[HttpRequestHeader.Authorization] = "Bearer " + SingletonBase<ApiUtils>.Instance.ServerApiKey();
                // DownloadFileAsync returns at once. Errors during the transfer are reported
                // through the completed event's arguments, not through this method's catch.
                webClient.DownloadFileAsync(new URI(url), file.AbsolutePath);

                return file.AbsolutePath;
            } catch (Exception e)
            {
            }

            return "";
        }

        /// <summary>
        /// Only makes a unique .gif path in the pictures folder. Nothing is written to it here.
        /// </summary>
        public string WriteGlideImageToFile(ImageView rainradar, string title)
        {
            try
            {
                // Same folder as the other image helpers, so removeImages and
                // GetLatestAvailableRainImage see these paths too.
                var dirr = rainradar.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                if (!dirr.Exists())
                {
                    dirr.Mkdir();
                }
                // A fresh GUID per call means two calls never return the same path.
                var fileName = System.Guid.NewGuid().ToString();

                File file = new File(dirr, fileName + ".gif");

                // Ends in .gif, so removeImages keeps a file later written here.
                return file.AbsolutePath;
            }
            catch (Exception e)
            {

            }

            return "";
        }

        /// <summary>
        /// Clears the pictures folder. Every .jpg is deleted on each call. A .png is deleted only
        /// when it is more than 1 hour old (1 × 60 × 60 × 1000 = 3,600,000 ms). Other files, such
        /// as the .gif downloads, are kept.
        /// </summary>
        public void removeImages(Context context)
        {
            try
            {
                // Same external pictures folder that the download and share helpers write to.
                var dirr = context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                // If the folder doesn't exist there is nothing to clear.
                if(dirr.Exists())
                {
                    // ListFiles gives null when the folder can't be read. contents.Length then
                    // throws, and the outer catch ends the call.
                    var contents = dirr.ListFiles();
                    for(int i = 0; i < contents.Length; i++)
                    {
                        // Errors are caught per file, so one failed delete does not stop the rest.
                        try
                        {
                            // EndsWith is case-sensitive here, so a file named with ".JPG" in
                            // capitals is not deleted.
                            if(contents[i].AbsolutePath.EndsWith(".jpg"))
                            {
                                contents[i].Delete();
                            }
                            else if(contents[i].AbsolutePath.EndsWith(".png"))
                            {
                                // LastModified and the current time below are both milliseconds
                                // since the Unix epoch, so their difference is the file's age in
                                // milliseconds.
                                long lastModified = contents[i].LastModified();
                                long currtTime = new Java.Util.Date().Time;

                                // Example: a .png modified 90 minutes ago is 5,400,000 ms old,
                                // over the limit, and is deleted. One modified 30 minutes ago is
                                // kept.
                                if(currtTime - lastModified > 1 * 60 * 60 * 1000)
                                {
                                    try
                                    {
                                        // File.Delete reports failure by returning false, which
                                        // this code ignores. The file then stays until a later
                                        // call succeeds.
                                        contents[i].Delete();
                                    }
                                    catch(Exception e)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the newest saved radar image for the city, chosen by creation time. It relies on
        /// the cityId + "_" prefix that DownloadLatestRainImage gives the files. If there is none,
        /// or on error, it returns "".
        /// </summary>
        public string GetLatestAvailableRainImage(Context context, string cityId)
        {
            try
            {
                // If the pictures folder can't be resolved or read, the exception is logged and ""
                // is returned.
                DirectoryInfo dinfo = new DirectoryInfo(context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath);
                // A cityId that is a prefix of another id followed by "_" would not collide,
                // because the pattern needs "_" right after the id.
                FileInfo[] Files = dinfo.GetFiles(cityId+"_*");
                
                var sortedFiles = new List<FileInfo>(Files);
                // Newest first. Example: two files for city 42, one created earlier and one later,
                // return the later one's path.
                sortedFiles = sortedFiles.OrderByDescending(x => x.CreationTime).ToList();

                if (sortedFiles.Count > 0)
                {
                    // FullName is the absolute path, in the same form the download helpers return.
                    return sortedFiles.ElementAt(0).FullName;
                }

            } catch (Exception e)
            {
                // The error is written to the console and the method falls through to return "".
                System.Console.WriteLine(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Downloads a radar image in the calling thread, since DownloadFile blocks. It saves to a
        /// temporary GUID name first, then renames the file using the name the server gives.
        /// </summary>
        public string DownloadLatestRainImage(Context context, City theCity, string timezone, PreferenceUtils.MapGIFBackgroundStyle style)
        {
            try
            {
                // Nothing is downloaded without a city, because both the URL and the final file
                // name need its Id.
                if(theCity == null)
                {
                    return "";
                }


                // A temporary GUID name with no extension. The file gets its final name only after
                // the server reply gives one.
                var fileName = System.Guid.NewGuid().ToString();

                var picturesDir = context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                if (!picturesDir.Exists())
                {
                    picturesDir.Mkdir();
                }

                // The temporary file sits in the same folder as the target, so the later RenameTo
                // stays within one folder.
                File file = new File( picturesDir, fileName);

                try
                {
                    // File.Delete on a path that doesn't exist just returns false, so for a fresh
                    // GUID name this normally does nothing.
                    file.Delete();
                }catch (Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                }

                string styleString = "";
                // Any style other than SATTELITE sends an empty style value.
                if(style == PreferenceUtils.MapGIFBackgroundStyle.SATTELITE)
                {
                    styleString = "satellite";
                }

                // The time zone is escaped because names like "America/New_York" contain "/".
                timezone = URI.EscapeDataString(timezone);

                // theCity.Id is appended right after RadarImageUrl() with no separator added here.
                // Latitude and longitude go through culture-aware ToString, and the Replace turns
                // a comma mark into ".", so 52,37 becomes 52.37.
                var theUrl = SingletonBase<Globals>.Instance.RadarImageUrl() + theCity.Id + "?tz=" + timezone + "&style=" + styleString + "&lat=" + theCity.latitude.ToString().Replace(",", ".") + "&lon=" + theCity.longitude.ToString().Replace(",", ".");

                WebClient client = new WebClient();
                // The same bearer scheme as the animation download, attached to this client only.
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + SingletonBase<ApiUtils>.Instance.ServerApiKey();
                // DownloadFile blocks until the body is written. An HTTP error status raises
                // WebException, which the outer catch logs before "" is returned.
                client.DownloadFile(theUrl, file.AbsolutePath);
                // Get returns null when the server sends no such header, and the constructor below
                // then throws.
                var contentDisposition = client.ResponseHeaders.Get("Content-Disposition");
                // The ContentDisposition constructor throws if the header is missing or malformed.
                // The outer catch then returns "" and the temporary file stays on disk.
                var disposition = new System.Net.Mime.ContentDisposition(contentDisposition);

                // GetFileName drops any directory part of the server-supplied name before it is
                // used.
                var dispositionName = System.IO.Path.GetFileName(disposition.FileName);

                // Example: city id 42 and server name radar.gif give 42_radar.gif, which has the
                // cityId + "_" prefix that GetLatestAvailableRainImage searches for.
                File targetFile = new File(picturesDir, theCity.Id + "_" + dispositionName);

                // The final path must resolve inside the pictures folder. If it does not, the
                // temporary download is removed and "" is returned.
                if (!targetFile.CanonicalPath.StartsWith(picturesDir.CanonicalPath + File.Separator, StringComparison.Ordinal))
                {
                    // The temporary file is removed so a rejected name leaves no file behind.
                    file.Delete();
                    return "";
                }

                try
                {
                    // Deletes an older file with the same name, so RenameTo can replace it.
                    targetFile.Delete();
                }catch (Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                }
                
                // The RenameTo result is not checked, so the returned path may not exist if the
                // rename fails.
                file.RenameTo(targetFile);

                // The caller receives the final name under the pictures folder, not the temporary
                // GUID path.
                return targetFile.AbsolutePath;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Renders the view with its title bands to a JPEG in the pictures folder and returns the
        /// path, or "" on any error. Because it is a .jpg, the next removeImages call deletes it.
        /// </summary>
        public string GenerateImageToShare(View view, string title = "")
        {
            try
            {
                // Shared images go into the same folder that removeImages prunes.
                var dirr = view.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                if (!dirr.Exists())
                {
                    dirr.Mkdir();
                }

                // The view is only referenced, not copied, so the drawing below uses its live
                // state.
                View screenshotView = view;
                Bitmap bitmap;
                
                if (view is RecyclerView)
                {
                    RecyclerView recView = (RecyclerView)view;

                    // Scrolling to the top and measuring with an unspecified height gives the full
                    // content height, not just the visible part.
                    recView.GetLayoutManager().ScrollToPosition(0);

                    // Width is fixed at the current width, and height is measured without limit to
                    // get the full list height.
                    recView.Measure(View.MeasureSpec.MakeMeasureSpec(recView.Width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                    
                    // The bitmap is drawn from the view at its measured height. Items that are not
                    // laid out may still draw empty.
                    bitmap = SingletonBase<WeatherUtils>.Instance.GetBitmapFromView(screenshotView, title, recView.MeasuredHeight, recView.Width);
                }
                else
                {
                    // For other views the current laid-out size is used. A view not yet laid out
                    // has size 0, CreateBitmap throws, and the catch returns "".
                    bitmap = SingletonBase<WeatherUtils>.Instance.GetBitmapFromView(screenshotView, title, screenshotView.Height, screenshotView.Width);
                }
                
                var fileName = System.Guid.NewGuid().ToString();

                // A new GUID name for every share, so earlier share images are not overwritten.
                File file = new File(dirr, fileName + ".jpg");

                // CreateNew throws if the file already exists. The GUID name keeps that from
                // happening in practice.
                FileStream fOut = new FileStream(file.AbsolutePath, FileMode.CreateNew);
                // Quality 75 on Android's 0 to 100 JPEG scale. The bands and gradient from
                // GetBitmapFromView become part of the image.
                bitmap.Compress(global::Android.Graphics.Bitmap.CompressFormat.Jpeg, 75, fOut);

                // The stream is closed before the path is returned, so the file is complete when
                // the caller opens it.
                fOut.Close();
                // The bitmap is freed once it is saved, because the returned path is all the
                // caller keeps.
                bitmap.Dispose();

                return file.AbsolutePath;
            }
            catch (Exception e)
            {

            }

            return "";
        }

        /// <summary>
        /// Turns a compass abbreviation into localized text, ignoring case. An unknown abbreviation
        /// is returned unchanged, and a null one also comes back as null after the caught
        /// exception.
        /// </summary>
        public string TranslateWindDirection(string winddir, Android.Content.Context context)
        {
            try
            {
                // The sixteen abbreviations are compared as whole strings, so "N " with a trailing
                // space or "NORTH" comes back unchanged.
                if (winddir.Equals("SW", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_sw);
                }
                else if (winddir.Equals("S", StringComparison.OrdinalIgnoreCase))
                {
                    // Because Equals compares whole strings, the order of these tests doesn't
                    // matter: "SSW" can't match "S" or "SW".
                    return context.GetString(Resource.String.spr_skyweather_s);
                }
                else if (winddir.Equals("SE", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_se);
                }
                else if (winddir.Equals("E", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_e);
                }
                else if (winddir.Equals("NE", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_ne);
                }
                else if (winddir.Equals("N", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_n);
                }
                else if (winddir.Equals("NW", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_nw);
                }
                else if (winddir.Equals("W", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_w);
                }
                else if (winddir.Equals("WSW", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_wsw);
                }
                else if (winddir.Equals("WNW", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_wnw);
                }
                else if (winddir.Equals("NNW", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_nnw);
                }
                else if (winddir.Equals("NNE", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_nne);
                }
                else if (winddir.Equals("ENE", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_ene);
                }
                else if (winddir.Equals("ESE", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_ese);
                }
                else if (winddir.Equals("SSE", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_sse);
                }
                else if (winddir.Equals("SSW", StringComparison.OrdinalIgnoreCase))
                {
                    return context.GetString(Resource.String.spr_skyweather_ssw);
                }
            }
            catch (Exception e)
            {

            }

            // Reached both for unmatched abbreviations and after the caught exception, so the
            // caller gets its own input back.
            return winddir;
        }

        /// <summary>
        /// Wind input is taken as m/s. METER_SEC, and any other value not listed, is shown
        /// unconverted. Beaufort returns a whole number without rounding. Example: 10 m/s gives 36
        /// km/h, 19.4 kt, 22.4 mph, or Beaufort 5.
        /// </summary>
        public string GetDisplayWind(string wind, int decimals)
        {
            // Read on every call, so the number and the label from GetWindUnitString follow the
            // same current setting.
            WeatherUtils.WindUnits currWindUnit = SingletonBase<PreferenceUtils>.Instance.CurrentWindUnit();

            double newWind = 0;
            // A failed parse leaves 0, so an empty or bad string shows as 0 in the chosen unit,
            // such as "0.0" with one decimal.
            double.TryParse(wind, NumberStyles.AllowLeadingWhite |
                                                           NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint |
                                                           NumberStyles.AllowThousands | NumberStyles.AllowExponent |
                                                           NumberStyles.AllowLeadingSign, nf, out newWind);

            if (currWindUnit == WeatherUtils.WindUnits.BEAUFORT)
            {
                // Example: 4.2 m/s falls between 3.4 and 5.5 and returns "3". The decimals
                // argument plays no part.
                return ToWindBeaufort(newWind).ToString();
            }
            else if (currWindUnit == WeatherUtils.WindUnits.KM_HOUR)
            {
                // Example: 5 m/s times 3.6 is 18 km/h, shown as "18" with no decimals.
                newWind = ToWindKilometer(newWind);
            }
            else if (currWindUnit == WeatherUtils.WindUnits.KNOTS)
            {
                newWind = ToWindKnots(newWind);
            }
            else if (currWindUnit == WeatherUtils.WindUnits.MILES)
            {
                // Example: 5 m/s is about 11.18 mph, which shows as "11.2" with one decimal.
                newWind = ToWindMiles(newWind);
            }

            // Math.Round uses banker's rounding by default, so 2.5 rounds to 2 with 0 decimals.
            double roundedWind = Math.Round(newWind, decimals);

            switch (decimals)
            {
                case 0:
                    // F0 prints no decimal mark, so no Replace is needed.
                    return roundedWind.ToString("F0");
                case 1:
                    // The Replace makes the decimal mark "." even on devices whose culture uses a
                    // comma.
                    return roundedWind.ToString("F1").Replace(",", ".");
                case 2:
                    return roundedWind.ToString("F2").Replace(",", ".");
                default:
                    break;
            }

            // For decimals outside 0 to 2, the original string is returned without any unit
            // conversion.
            return wind;
        }

        /// <summary>
        /// Gives the label for the unit GetDisplayWind uses. Both read CurrentWindUnit separately,
        /// so they agree as long as the setting doesn't change between the two calls.
        /// </summary>
        public string GetWindUnitString(Context activity)
        {
            WeatherUtils.WindUnits currWindUnit = SingletonBase<PreferenceUtils>.Instance.CurrentWindUnit();
            // Starts from the km/h label, so an unrecognized stored unit is labelled km/h, which
            // matches GetDisplayWind showing the raw m/s number.
            string unitString = activity.GetString(Resource.String.settings_unit_kmh);
            if (currWindUnit == WeatherUtils.WindUnits.BEAUFORT)
            {
                unitString = activity.GetString(Resource.String.settings_unit_bft);
            }
            else if (currWindUnit == WeatherUtils.WindUnits.KM_HOUR)
            {
                unitString = activity.GetString(Resource.String.settings_unit_kmh);
            }
            else if (currWindUnit == WeatherUtils.WindUnits.KNOTS)
            {
                unitString = activity.GetString(Resource.String.settings_unit_kt);
            }
            else if (currWindUnit == WeatherUtils.WindUnits.MILES)
            {
                unitString =  activity.GetString(Resource.String.settings_unit_mph);
            }
            else if (currWindUnit == WeatherUtils.WindUnits.METER_SEC)
            {
                unitString = activity.GetString(Resource.String.measure_unit_wind_ms);
            }
            return unitString;
        }

        /// <summary>
        /// HPA is not listed, so it keeps the default mb string set first.
        /// </summary>
        public string GetPressureUnitString(Android.App.Activity activity)
        {
            // Read separately from GetDisplayPressure, which uses the same setting for the number.
            WeatherUtils.PressureUnits currPressure = SingletonBase<PreferenceUtils>.Instance.CurrentPressureUnit();

            // MB gets settings_unit_mbar, while this starting value, used for HPA and any unlisted
            // unit, is settings_unit_mb, a different string.
            string unitString = activity.GetString(Resource.String.settings_unit_mb);
            if (currPressure == WeatherUtils.PressureUnits.MB)
            {
                unitString = activity.GetString(Resource.String.settings_unit_mbar);
            }else if (currPressure == WeatherUtils.PressureUnits.KPA)
            {
                unitString = activity.GetString(Resource.String.settings_unit_kpa);
            }else if (currPressure == WeatherUtils.PressureUnits.TORR)
            {
                unitString = activity.GetString(Resource.String.settings_unit_torr);
            }else if (currPressure == WeatherUtils.PressureUnits.INHG)
            {
                unitString = activity.GetString(Resource.String.settings_unit_inhg);
            }

            return unitString;
        }

        /// <summary>
        /// Pressure input is taken as hPa/mb. The result is always a whole number. Example: 1013
        /// gives 759 Torr, 30 inHg (29.91 before rounding), or 101 kPa.
        /// </summary>
        public string GetDisplayPressure(string pressure)
        {
            WeatherUtils.PressureUnits currPressure = SingletonBase<PreferenceUtils>.Instance.CurrentPressureUnit();

            double newPressure = 0;
            // A failed parse leaves 0, so bad input shows as "0" in every unit.
            double.TryParse(pressure, NumberStyles.AllowLeadingWhite |
                                                           NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint |
                                                           NumberStyles.AllowThousands | NumberStyles.AllowExponent |
                                                           NumberStyles.AllowLeadingSign, nf, out newPressure);

            if (currPressure == WeatherUtils.PressureUnits.INHG)
            {
                // Example: 1000 hPa is about 29.53 inHg and shows as "30", because the result is
                // rounded to a whole number below.
                newPressure = ToPressureinHG(newPressure);
            } else if (currPressure == WeatherUtils.PressureUnits.TORR)
            {
                // Example: 1000 hPa is about 750.06 Torr and shows as "750".
                newPressure = ToPressureTorr(newPressure);
            }else if (currPressure == WeatherUtils.PressureUnits.KPA)
            {
                // Example: 1000 hPa is 100 kPa.
                newPressure = ToPressureKPA(newPressure);
            }

            // F0 prints no decimal mark, so unlike the other display methods there is no comma to
            // replace.
            return Math.Round(newPressure, 0).ToString("F0");
        }

        /// <summary>
        /// Parses a humidity string with nf and rounds it to a whole number, with no unit
        /// preference involved. Example: "67.6" gives "68", and an unparseable value gives "0".
        /// </summary>
        public string GetDisplayHumidity(string humidity)
        {
            double newHumidity = 0;
            double.TryParse(humidity, NumberStyles.AllowLeadingWhite |
                                                           NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint |
                                                           NumberStyles.AllowThousands | NumberStyles.AllowExponent |
                                                           NumberStyles.AllowLeadingSign, nf, out newHumidity);

            return Math.Round(newHumidity, 0).ToString("F0");
        }

        /// <summary>
        /// Shows snow when the snow value is anything other than empty, "0" or "0.0", and rain
        /// otherwise. Snow in metric is shown in cm, and inches use 2 decimals. Example: 25 mm snow
        /// gives "2.5 cm". 12.7 mm rain in inches gives "0.50 in".
        /// </summary>
        public string GetDisplayRainSnow(Forecast item, Context context)
        {
            // One preference read decides the unit label, the conversion and the number of
            // decimals.
            WeatherUtils.RainUnits currRain = SingletonBase<PreferenceUtils>.Instance.CurrentRainUnit();

            string mmString = context.GetString(Resource.String.widget_unit_rain_mm);
            // Two decimals for inches because the values are about 25 times smaller than in
            // millimetres.
            short decimals = 1;
            if (currRain == WeatherUtils.RainUnits.RAIN_IN)
            {
                mmString = context.GetString(Resource.String.widget_unit_rain_in);
                decimals = 2;
            }

            string number = "";
            bool someSnow = false;

            // A snow value such as "0.00" counts as snow, so the output then reads 0.0 cm.
            if (String.IsNullOrEmpty(item.snow) || item.snow.Equals("0") || item.snow.Equals("0.0"))
            {
                // item.rain may be null. TryParse then fails and the value shows as 0.
                number = item.rain;
            }
            else
            {
                number = item.snow;
                someSnow = true;

            }

            double newRain = 0;
            double.TryParse(number, NumberStyles.AllowLeadingWhite |
                                                           NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint |
                                                           NumberStyles.AllowThousands | NumberStyles.AllowExponent |
                                                           NumberStyles.AllowLeadingSign, nf, out newRain);


            if (currRain == WeatherUtils.RainUnits.RAIN_IN)
            {
                // Inches apply to snow as well, with no centimetre step. Example: 25 mm of snow
                // gives "0.98 in".
                newRain = MMtoInches(newRain);
            }else if (someSnow && currRain == WeatherUtils.RainUnits.RAIN_MM)
            {
                // Converted only under RAIN_MM, and the label switches from mm to the cm string.
                newRain = MMtoCM(newRain);
                mmString = context.GetString(Resource.String.common_unit_snow_cm);
            }

            // Banker's rounding applies, as in GetDisplayWind.
            double roundedRain = Math.Round(newRain, decimals);

            switch (decimals)
            {
                case 0:
                    return (roundedRain.ToString("F0") + " " + mmString);
                case 1:
                    return (roundedRain.ToString("F1").Replace(",", ".") + " " + mmString);
                case 2:
                    return (roundedRain.ToString("F2").Replace(",", ".") + " " + mmString);
                default:
                    break;
            }

            return (number + " " + mmString);
            
        }

        /// <summary>
        /// Maps the rounded temperature to a notification icon with the number drawn on it,
        /// covering -90 to 132. With decimals above 0, a value that is not a whole number matches
        /// no case and goes to the default.
        /// </summary>
        public int GetNotificationTemperatureIcon(string temp, int decimals)
        {
            try
            {
                // Read on every call, so a unit change shows up in the next notification icon.
                WeatherUtils.TempUnits currTempUnit = SingletonBase<PreferenceUtils>.Instance.CurrentTempUnit();
                double newTemp = 0;

                // A failed parse leaves 0, which gives kk_0 in Celsius or kk_32 in Fahrenheit.
                double.TryParse(temp, NumberStyles.AllowLeadingWhite |
                                                             NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint |
                                                             NumberStyles.AllowThousands | NumberStyles.AllowExponent |
                                                             NumberStyles.AllowLeadingSign, nf, out newTemp);


                if (currTempUnit == WeatherUtils.TempUnits.FAHRENHEIT)
                {
                    // Example: -5 °C becomes 23 °F, which gives kk_23.
                    newTemp = CelciusToFahrenheit(newTemp);
                }

                // With decimals 0, Math.Round sends halves to the even neighbour, so 21.5 gives 22
                // and 22.5 also gives 22.
                double roundedTemp = Math.Round(newTemp, decimals);

          // The int case labels are compared as doubles, so only exact whole values match.
          // Example: 21.0 gives kk_21, while 21.5 gives kk_132.
          switch(roundedTemp)
          {
            case -90:
            return Resource.Drawable.kk_neg_90;
            case -89:
            return Resource.Drawable.kk_neg_89;
            case -88:
            return Resource.Drawable.kk_neg_88;
            case -87:
            return Resource.Drawable.kk_neg_87;
            case -86:
            return Resource.Drawable.kk_neg_86;
            case -85:
            return Resource.Drawable.kk_neg_85;
            case -84:
            return Resource.Drawable.kk_neg_84;
            case -83:
            return Resource.Drawable.kk_neg_83;
            case -82:
            return Resource.Drawable.kk_neg_82;
            case -81:
            return Resource.Drawable.kk_neg_81;
            case -80:
            return Resource.Drawable.kk_neg_80;
            case -79:
            return Resource.Drawable.kk_neg_79;
            case -78:
            return Resource.Drawable.kk_neg_78;
            case -77:
            return Resource.Drawable.kk_neg_77;
            case -76:
            return Resource.Drawable.kk_neg_76;
            case -75:
            return Resource.Drawable.kk_neg_75;
            case -74:
            return Resource.Drawable.kk_neg_74;
            case -73:
            return Resource.Drawable.kk_neg_73;
            case -72:
            return Resource.Drawable.kk_neg_72;
            case -71:
            return Resource.Drawable.kk_neg_71;
            case -70:
            return Resource.Drawable.kk_neg_70;
            case -69:
            return Resource.Drawable.kk_neg_69;
            case -68:
            return Resource.Drawable.kk_neg_68;
            case -67:
            return Resource.Drawable.kk_neg_67;
            case -66:
            return Resource.Drawable.kk_neg_66;
            case -65:
            return Resource.Drawable.kk_neg_65;
            case -64:
            return Resource.Drawable.kk_neg_64;
            case -63:
            return Resource.Drawable.kk_neg_63;
            case -62:
            return Resource.Drawable.kk_neg_62;
            case -61:
            return Resource.Drawable.kk_neg_61;
            case -60:
            return Resource.Drawable.kk_neg_60;
            case -59:
            return Resource.Drawable.kk_neg_59;
            case -58:
            return Resource.Drawable.kk_neg_58;
            case -57:
            return Resource.Drawable.kk_neg_57;
            case -56:
            return Resource.Drawable.kk_neg_56;
            case -55:
            return Resource.Drawable.kk_neg_55;
            case -54:
            return Resource.Drawable.kk_neg_54;
            case -53:
            return Resource.Drawable.kk_neg_53;
            case -52:
            return Resource.Drawable.kk_neg_52;
            case -51:
            return Resource.Drawable.kk_neg_51;
            case -50:
            return Resource.Drawable.kk_neg_50;
            case -49:
            return Resource.Drawable.kk_neg_49;
            case -48:
            return Resource.Drawable.kk_neg_48;
            case -47:
            return Resource.Drawable.kk_neg_47;
            case -46:
            return Resource.Drawable.kk_neg_46;
            case -45:
            return Resource.Drawable.kk_neg_45;
            case -44:
            return Resource.Drawable.kk_neg_44;
            case -43:
            return Resource.Drawable.kk_neg_43;
            case -42:
            return Resource.Drawable.kk_neg_42;
            case -41:
            return Resource.Drawable.kk_neg_41;
            case -40:
            return Resource.Drawable.kk_neg_40;
            case -39:
            return Resource.Drawable.kk_neg_39;
            case -38:
            return Resource.Drawable.kk_neg_38;
            case -37:
            return Resource.Drawable.kk_neg_37;
            case -36:
            return Resource.Drawable.kk_neg_36;
            case -35:
            return Resource.Drawable.kk_neg_35;
            case -34:
            return Resource.Drawable.kk_neg_34;
            case -33:
            return Resource.Drawable.kk_neg_33;
            case -32:
            return Resource.Drawable.kk_neg_32;
            case -31:
            return Resource.Drawable.kk_neg_31;
            case -30:
            return Resource.Drawable.kk_neg_30;
            case -29:
            return Resource.Drawable.kk_neg_29;
            case -28:
            return Resource.Drawable.kk_neg_28;
            case -27:
            return Resource.Drawable.kk_neg_27;
            case -26:
            return Resource.Drawable.kk_neg_26;
            case -25:
            return Resource.Drawable.kk_neg_25;
            case -24:
            return Resource.Drawable.kk_neg_24;
            case -23:
            return Resource.Drawable.kk_neg_23;
            case -22:
            return Resource.Drawable.kk_neg_22;
            case -21:
            return Resource.Drawable.kk_neg_21;
            case -20:
            return Resource.Drawable.kk_neg_20;
            case -19:
            return Resource.Drawable.kk_neg_19;
            case -18:
            return Resource.Drawable.kk_neg_18;
            case -17:
            return Resource.Drawable.kk_neg_17;
            case -16:
            return Resource.Drawable.kk_neg_16;
            case -15:
            return Resource.Drawable.kk_neg_15;
            case -14:
            return Resource.Drawable.kk_neg_14;
            case -13:
            return Resource.Drawable.kk_neg_13;
            case -12:
            return Resource.Drawable.kk_neg_12;
            case -11:
            return Resource.Drawable.kk_neg_11;
            case -10:
            return Resource.Drawable.kk_neg_10;
            case -9:
            return Resource.Drawable.kk_neg_9;
            case -8:
            return Resource.Drawable.kk_neg_8;
            case -7:
            return Resource.Drawable.kk_neg_7;
            case -6:
            return Resource.Drawable.kk_neg_6;
            case -5:
            return Resource.Drawable.kk_neg_5;
            case -4:
            return Resource.Drawable.kk_neg_4;
            case -3:
            return Resource.Drawable.kk_neg_3;
            case -2:
            return Resource.Drawable.kk_neg_2;
            case -1:
            return Resource.Drawable.kk_neg_1;
            case 0:
            return Resource.Drawable.kk_0;
            case 1:
            return Resource.Drawable.kk_1;
            case 2:
            return Resource.Drawable.kk_2;
            case 3:
            return Resource.Drawable.kk_3;
            case 4:
            return Resource.Drawable.kk_4;
            case 5:
            return Resource.Drawable.kk_5;
            case 6:
            return Resource.Drawable.kk_6;
            case 7:
            return Resource.Drawable.kk_7;
            case 8:
            return Resource.Drawable.kk_8;
            case 9:
            return Resource.Drawable.kk_9;
            case 10:
            return Resource.Drawable.kk_10;
            case 11:
            return Resource.Drawable.kk_11;
            case 12:
            return Resource.Drawable.kk_12;
            case 13:
            return Resource.Drawable.kk_13;
            case 14:
            return Resource.Drawable.kk_14;
            case 15:
            return Resource.Drawable.kk_15;
            case 16:
            return Resource.Drawable.kk_16;
            case 17:
            return Resource.Drawable.kk_17;
            case 18:
            return Resource.Drawable.kk_18;
            case 19:
            return Resource.Drawable.kk_19;
            case 20:
            return Resource.Drawable.kk_20;
            case 21:
            return Resource.Drawable.kk_21;
            case 22:
            return Resource.Drawable.kk_22;
            case 23:
            return Resource.Drawable.kk_23;
            case 24:
            return Resource.Drawable.kk_24;
            case 25:
            return Resource.Drawable.kk_25;
            case 26:
            return Resource.Drawable.kk_26;
            case 27:
            return Resource.Drawable.kk_27;
            case 28:
            return Resource.Drawable.kk_28;
            case 29:
            return Resource.Drawable.kk_29;
            case 30:
            return Resource.Drawable.kk_30;
            case 31:
            return Resource.Drawable.kk_31;
            case 32:
            return Resource.Drawable.kk_32;
            case 33:
            return Resource.Drawable.kk_33;
            case 34:
            return Resource.Drawable.kk_34;
            case 35:
            return Resource.Drawable.kk_35;
            case 36:
            return Resource.Drawable.kk_36;
            case 37:
            return Resource.Drawable.kk_37;
            case 38:
            return Resource.Drawable.kk_38;
            case 39:
            return Resource.Drawable.kk_39;
            case 40:
            return Resource.Drawable.kk_40;
            case 41:
            return Resource.Drawable.kk_41;
            case 42:
            return Resource.Drawable.kk_42;
            case 43:
            return Resource.Drawable.kk_43;
            case 44:
            return Resource.Drawable.kk_44;
            case 45:
            return Resource.Drawable.kk_45;
            case 46:
            return Resource.Drawable.kk_46;
            case 47:
            return Resource.Drawable.kk_47;
            case 48:
            return Resource.Drawable.kk_48;
            case 49:
            return Resource.Drawable.kk_49;
            case 50:
            return Resource.Drawable.kk_50;
            case 51:
            return Resource.Drawable.kk_51;
            case 52:
            return Resource.Drawable.kk_52;
            case 53:
            return Resource.Drawable.kk_53;
            case 54:
            return Resource.Drawable.kk_54;
            case 55:
            return Resource.Drawable.kk_55;
            case 56:
            return Resource.Drawable.kk_56;
            case 57:
            return Resource.Drawable.kk_57;
            case 58:
            return Resource.Drawable.kk_58;
            case 59:
            return Resource.Drawable.kk_59;
            case 60:
            return Resource.Drawable.kk_60;
            case 61:
            return Resource.Drawable.kk_61;
            case 62:
            return Resource.Drawable.kk_62;
            case 63:
            return Resource.Drawable.kk_63;
            case 64:
            return Resource.Drawable.kk_64;
            case 65:
            return Resource.Drawable.kk_65;
            case 66:
            return Resource.Drawable.kk_66;
            case 67:
            return Resource.Drawable.kk_67;
            case 68:
            return Resource.Drawable.kk_68;
            case 69:
            return Resource.Drawable.kk_69;
            case 70:
            return Resource.Drawable.kk_70;
            case 71:
            return Resource.Drawable.kk_71;
            case 72:
            return Resource.Drawable.kk_72;
            case 73:
            return Resource.Drawable.kk_73;
            case 74:
            return Resource.Drawable.kk_74;
            case 75:
            return Resource.Drawable.kk_75;
            case 76:
            return Resource.Drawable.kk_76;
            case 77:
            return Resource.Drawable.kk_77;
            case 78:
            return Resource.Drawable.kk_78;
            case 79:
            return Resource.Drawable.kk_79;
            case 80:
            return Resource.Drawable.kk_80;
            case 81:
            return Resource.Drawable.kk_81;
            case 82:
            return Resource.Drawable.kk_82;
            case 83:
            return Resource.Drawable.kk_83;
            case 84:
            return Resource.Drawable.kk_84;
            case 85:
            return Resource.Drawable.kk_85;
            case 86:
            return Resource.Drawable.kk_86;
            case 87:
            return Resource.Drawable.kk_87;
            case 88:
            return Resource.Drawable.kk_88;
            case 89:
            return Resource.Drawable.kk_89;
            case 90:
            return Resource.Drawable.kk_90;
            case 91:
            return Resource.Drawable.kk_91;
            case 92:
            return Resource.Drawable.kk_92;
            case 93:
            return Resource.Drawable.kk_93;
            case 94:
            return Resource.Drawable.kk_94;
            case 95:
            return Resource.Drawable.kk_95;
            case 96:
            return Resource.Drawable.kk_96;
            case 97:
            return Resource.Drawable.kk_97;
            case 98:
            return Resource.Drawable.kk_98;
            case 99:
            return Resource.Drawable.kk_99;
            case 100:
            return Resource.Drawable.kk_100;
            case 101:
            return Resource.Drawable.kk_101;
            case 102:
            return Resource.Drawable.kk_102;
            case 103:
            return Resource.Drawable.kk_103;
            case 104:
            return Resource.Drawable.kk_104;
            case 105:
            return Resource.Drawable.kk_105;
            case 106:
            return Resource.Drawable.kk_106;
            case 107:
            return Resource.Drawable.kk_107;
            case 108:
            return Resource.Drawable.kk_108;
            case 109:
            return Resource.Drawable.kk_109;
            case 110:
            return Resource.Drawable.kk_110;
            case 111:
            return Resource.Drawable.kk_111;
            case 112:
            return Resource.Drawable.kk_112;
            case 113:
            return Resource.Drawable.kk_113;
            case 114:
            return Resource.Drawable.kk_114;
            case 115:
            return Resource.Drawable.kk_115;
            case 116:
            return Resource.Drawable.kk_116;
            case 117:
            return Resource.Drawable.kk_117;
            case 118:
            return Resource.Drawable.kk_118;
            case 119:
            return Resource.Drawable.kk_119;
            case 120:
            return Resource.Drawable.kk_120;
            case 121:
            return Resource.Drawable.kk_121;
            case 122:
            return Resource.Drawable.kk_122;
            case 123:
            return Resource.Drawable.kk_123;
            case 124:
            return Resource.Drawable.kk_124;
            case 125:
            return Resource.Drawable.kk_125;
            case 126:
            return Resource.Drawable.kk_126;
            case 127:
            return Resource.Drawable.kk_127;
            case 128:
            return Resource.Drawable.kk_128;
            case 129:
            return Resource.Drawable.kk_129;
            case 130:
            return Resource.Drawable.kk_130;
            case 131:
            return Resource.Drawable.kk_131;
            case 132:
            return Resource.Drawable.kk_132;
                    // Anything below -90 clamps to the lowest icon. Everything else that did not
                    // match, including values above 132, gives kk_132.
                    default:
                    if(roundedTemp < -90)
                    {
                        // Example: -95 gives kk_neg_90, while 140 or any fractional value left
                        // after rounding gives kk_132.
                        return Resource.Drawable.kk_neg_90;
                    }
                    return Resource.Drawable.kk_132;

                }

            }
            catch (Exception e)
            {

            }

            // Reached only when an exception is caught above.
            return Resource.Drawable.kk_0;
    }


        /// <summary>
        /// The input is taken as Celsius. Example: 20 gives 68 in Fahrenheit. For decimals outside
        /// 0 to 2, the original string is returned without conversion.
        /// </summary>
        public string GetDisplayTemperature(string temp, int decimals = 0)
        {
            WeatherUtils.TempUnits currTempUnit = SingletonBase<PreferenceUtils>.Instance.CurrentTempUnit();
            double newTemp = 0;

            // A failed parse leaves 0, so "" shows as "0", or as "32" under Fahrenheit.
            double.TryParse(temp, NumberStyles.AllowLeadingWhite |
                                                           NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint |
                                                           NumberStyles.AllowThousands | NumberStyles.AllowExponent |
                                                           NumberStyles.AllowLeadingSign, nf, out newTemp);


            if (currTempUnit == WeatherUtils.TempUnits.FAHRENHEIT)
            {
                // Example: 20.5 °C becomes 68.9 °F before rounding.
                newTemp = CelciusToFahrenheit(newTemp);
            }

            // Example: -3.7 with 0 decimals gives -4, shown as "-4".
            double roundedTemp = Math.Round(newTemp, decimals);

            switch(decimals)
            {
                case 0:
                    // F0 prints no decimal mark, so no comma needs replacing.
                    return roundedTemp.ToString("F0");
                case 1:
                    return roundedTemp.ToString("F1").Replace(",", ".");
                case 2:
                    return roundedTemp.ToString("F2").Replace(",", ".");
                default:
                    break;
            }

            // Returned as it was passed in, even when Fahrenheit is chosen.
            return temp;

            
        }

        #region Unit convertion

        /// <summary>
        /// Example: 12 mm gives 1.2 cm.
        /// </summary>
        public double MMtoCM(double rainmm)
        {
            return rainmm / 10.0;
        }

        /// <summary>
        /// 25.4 mm make one inch, so 50.8 mm gives 2.
        /// </summary>
        public double MMtoInches(double rainmm)
        {
            return rainmm/25.4;
        }

        /// <summary>
        /// Example: 37 gives 98.6, and -40 gives -40, where both scales meet.
        /// </summary>
        public double CelciusToFahrenheit(double celcius)
        {
            return (celcius * 9.0 / 5.0) + 32;
        }

        /// <summary>
        /// Takes m/s with half-open bands, except that band 11 includes 32.6 itself. Negative or
        /// NaN input gives 0. Example: 8.0 gives 5, and 7.99 gives 4.
        /// </summary>
        public int ToWindBeaufort(double windms)
        {
            // Bands are checked in rising order, and each one repeats its lower bound, so the
            // order of the tests does not change the result.
            if (windms >= 0.0 && windms < 0.3)
            {
                return 0;
            }
            else if (windms >= 0.3 && windms < 1.6)
            {
                return 1;
            }
            else if (windms >= 1.6 && windms < 3.4)
            {
                return 2;
            }
            else if (windms >= 3.4 && windms < 5.5)
            {
                return 3;
            }
            else if (windms >= 5.5 && windms < 8.0)
            {
                return 4;
            }
            else if (windms >= 8.0 && windms < 10.8)
            {
                return 5;
            }
            else if (windms >= 10.8 && windms < 13.9)
            {
                return 6;
            }
            else if (windms >= 13.9 && windms < 17.2)
            {
                return 7;
            }
            else if (windms >= 17.2 && windms < 20.8)
            {
                return 8;
            }
            else if (windms >= 20.8 && windms < 24.5)
            {
                return 9;
            }
            else if (windms >= 24.5 && windms < 28.5)
            {
                return 10;
            }
            else if (windms >= 28.5 && windms <= 32.6)
            {
                return 11;
            }
            else if (windms > 32.6)
            {
                // Anything above 32.6 is 12, with no upper limit, so 50 m/s also gives 12.
                return 12;
            }

            return 0;
        }

        /// <summary>
        /// 1 m/s is 2.236937 mph, so 10 m/s gives 22.37.
        /// </summary>
        public double ToWindMiles(double windms)
        {
            return windms * 2.236937;
        }

        /// <summary>
        /// One m/s is 3600 m per hour, or 3.6 km/h, so 10 m/s gives 36.
        /// </summary>
        public double ToWindKilometer(double windms)
        {
            return windms * 3.6;
        }

        public double ToWindKnots(double windms)
        {
            // 1 m/s is 1.9438445 knots, so 10 m/s gives 19.44.
            return windms * 1.9438445;
        }

        //mb
        public double ToPressureMB(double pressure)
        {
            // hPa and mb are the same size, so the value passes through unchanged.
            return pressure;
        }

        //kpa
        public double ToPressureKPA(double pressure)
        {
            // 1 kPa is 10 hPa, so 1013 gives 101.3.
            return pressure / 10;
        }

        //torr
        public double ToPressureTorr(double pressure)
        {
            // 1 hPa is about 0.75006 Torr, so 1013 gives 759.81.
            return pressure * 0.75006375541921;
        }

        //inhg
        public double ToPressureinHG(double pressure)
        {
            // 1 hPa is about 0.02953 inHg, so 1013 gives 29.91.
            return pressure * 0.02952998751;
        }

        #endregion
    }
}
