/*
 * Renders one weather widget in one of two modes: as RemoteViews for an Android home-screen app
 * widget, or as ordinary inflated views inside a LinearLayout for an in-app preview. The
 * constructor fixes the mode. The RemoteViews constructor stores the manager and container. The
 * LinearLayout constructor leaves the manager null, which makes CreateWidgetView return without
 * doing anything. CreateWidgetView and CreatePreviewWidgetView each switch on the widget style:
 * the 4x1 simple-time, 4x1 forecast, 2x2 rain and 4x3 clock styles go to dedicated builders, and
 * the 1x1 styles are assembled inline from image, temperature and text pieces.
 * GenerateForecastLayout fills the four forecast slots in both modes, writing to the RemoteViews
 * when its view argument is null and to the given view otherwise, while WeatherUtils and
 * PreferenceUtils singletons supply icons, formatting and unit choices.
 */
using System;
using System.Linq;
using Android.Appwidget;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Collections.Generic;
using Glide = Bumptech.Glide.Glide;
using Color = Android.Graphics.Color;
using Android.Support.V4.Content;
using Weather.General;
using WeatherPortableLibrary.Data;
using Bumptech.Glide.Request.Target;
using static Weather.General.WeatherUtils;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using System.IO;
using Android.Util;

namespace Weather.Data
{
    /// <summary>
    /// Carries both a RemoteViews target and a LinearLayout target, but each constructor sets only
    /// one of them. Builders that write widgetContainer expect the first constructor, and the
    /// preview builders that write linearContainer expect the second.
    /// </summary>
    public class SmallWidget : BaseWidget
    {
        /// <summary>
        /// Null when the preview constructor was used; CreateWidgetView checks it to tell the two
        /// modes apart.
        /// </summary>
        Android.Appwidget.AppWidgetManager widgetManger;
        /// <summary>
        /// Target of every home-screen update in this class; set only by the first constructor, so
        /// it stays null for preview instances.
        /// </summary>
        RemoteViews widgetContainer;
        /// <summary>
        /// Parent that the preview builders clear with RemoveAllViews and then refill; set only by
        /// the second constructor.
        /// </summary>
        LinearLayout linearContainer;
        /// <summary>
        /// Source of localized strings, colours, display density, the package name for new
        /// RemoteViews and the application context handed to Glide.
        /// </summary>
        Context context;
        int width;
        int height;

        /// <summary>
        /// Home-screen mode: stores the app widget manager and the RemoteViews container, which the
        /// style builders then fill. The widget info goes to the base class and is read back later
        /// through GetWigetInfo.
        /// </summary>
        public SmallWidget(WidgetInfo info, RemoteViews WidgetContainer, Android.Appwidget.AppWidgetManager appWidgetManager, Context context) : base(info)
        {
            widgetManger = appWidgetManager;
            widgetContainer = WidgetContainer;
            this.context = context;
            height = -1;
            width = -1;
        }

        /// <summary>
        /// Preview mode: stores the LinearLayout that the preview builders fill with real views.
        /// Setting widgetManger to null is what makes CreateWidgetView return immediately for this
        /// instance.
        /// </summary>
        public SmallWidget(WidgetInfo info, LinearLayout WidgetContainer, Context context) : base(info)
        {
            widgetManger = null;
            linearContainer = WidgetContainer;
            this.context = context;
            height = -1;
            width = -1;
        }

        #region General

        /// <summary>
        /// Fills the 4x1 simple-time RemoteViews with the weather icon, bold temperature, city, the
        /// city's local clock time, the date and the feels-like value. A missing favorite or
        /// current weather falls back to a new WeatherInfo, so the icon, time and feels-like can
        /// still be computed. Any exception in the body replaces the day text with an error message
        /// and leaves the other views as they were.
        /// </summary>
        public void CreateWidgetView41Simple()
        {
            try
            {
                WidgetInfo widget = GetWigetInfo();
                WeatherInfo currentweather = null;
                if (widget.favorite != null && widget.favorite.currentWeather != null)
                {
                    currentweather = widget.favorite.currentWeather;
                }
                else
                {
                    currentweather = new WeatherInfo();
                }

                // The second argument picks the day or night icon: a partofday of "d" means day,
                // and any other value means night.
                int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentweather.weathercode, currentweather.partofday.Equals("d"));
                widgetContainer.SetImageViewResource(Resource.Id.widget_simpletimelayout_weather, res);
                // Uses 1 decimal and no size change. SetTemperature reads the stored favorite's
                // weather itself, not the fallback object chosen above.
                SetTemperature(widgetContainer, Resource.Id.widget_simpletimelayout_temp,false, 1);
                SetCity(widgetContainer, Resource.Id.widget_simpletimelayout_city);

                // Hidden here, and this builder never makes it visible again, so only the time
                // layout shows.
                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Invisible);
                // The location icon is only ever made visible, never hidden, so for a non-tracking
                // city it keeps whatever visibility the layout already has.
                if(widget.favorite.city.tracklocation == true)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_location, Android.Views.ViewStates.Visible);
                    widgetContainer.SetImageViewResource(Resource.Id.widget_imagelayout_location, Resource.Drawable.current_location);
                }

                // In 12-hour mode the time text drops the designator and the separate AM/PM view
                // shows it. For example, 15:07 local time becomes "03:07" plus the culture's PM
                // designator.
                TimeUnits timeunit = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit("");
                string timeformat = "HH:mm";
                string ampmformat = "";
                if(timeunit == TimeUnits.HOUR_12)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_simpletimelayout_am, Android.Views.ViewStates.Visible);
                    timeformat = "hh:mm";
                    ampmformat = "tt";
                }
                // The "---" placeholders remain when the weather has an empty time zone, or when
                // resolving the zone or formatting throws, because the inner catch swallows the
                // error.
                string timestring = "---";
                string datestring = "---";
                if (currentweather.timezone.Length > 0)
                {
                    try
                    {
                        // Converts the device clock into the city's zone, so the widget shows the
                        // city's local time instead of the phone's.
                        TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(currentweather.timezone);
                        DateTime date = TimeZoneInfo.ConvertTime(System.DateTime.Now, timeZoneInfo);
                        timestring = date.ToString(timeformat);
                        if(ampmformat.Length > 0)
                        {
                            widgetContainer.SetTextViewText(Resource.Id.widget_simpletimelayout_am, date.ToString(ampmformat));
                        }

                        // Abbreviated weekday, two-digit day of month and full month name, all in
                        // the current culture.
                        datestring = date.ToString("ddd, dd MMMM");
                    }
                    catch (Exception e)
                    {

                    }

                }
                widgetContainer.SetTextViewText(Resource.Id.widget_simpletimelayout_time, timestring);
                widgetContainer.SetTextViewText(Resource.Id.widget_simpletimelayout_day, datestring);
                // Feels-like uses 0 decimals and a bare degree sign with no C or F, unlike the
                // main temperature.
                string feel_string = context.GetString(Resource.String.FeelsLike);
                widgetContainer.SetTextViewText(Resource.Id.widget_simpletimelayout_feels, feel_string + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentweather.feelslike, 0) + "°");
            } catch(Exception e)
            {
                widgetContainer.SetTextViewText(Resource.Id.widget_simpletimelayout_day, "Problem retrieving weather information");
            }
        }


        /// <summary>
        /// Fills the 4x1 forecast RemoteViews with the current icon, temperature and city, four
        /// forecast slots from GenerateForecastLayout, and the location marker. GetWigetInfo runs
        /// outside the try, so an exception there reaches the caller. A failure inside the try
        /// swaps the forecast container for an error text.
        /// </summary>
        public void CreateWidgetView41Forecast()
        {
            WidgetInfo widget = GetWigetInfo();
            try
            {
                WeatherInfo currentweather = null;
                if (widget.favorite != null && widget.favorite.currentWeather != null)
                {
                    currentweather = widget.favorite.currentWeather;
                }
                else
                {
                    currentweather = new WeatherInfo();
                }

                // Day or night icon chosen from partofday, as in the simple-time builder.
                int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentweather.weathercode, currentweather.partofday.Equals("d"));


                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Invisible);
                widgetContainer.SetImageViewResource(Resource.Id.widget_forecasting_day_image, res);
                SetTemperature(widgetContainer, Resource.Id.widget_forecasting_daycity_temp, false, 1);
                SetCity(widgetContainer, Resource.Id.widget_forecasting_daycity_city);

                // A null view makes GenerateForecastLayout write through widgetContainer. That
                // method swallows its own exceptions, so a forecast failure never reaches the
                // catch below and simply leaves some slots unfilled.
                GenerateForecastLayout(widget, null);
                // Set explicitly because both the error path and the tap-message path set this
                // container Invisible.
                widgetContainer.SetViewVisibility(Resource.Id.widget_forecasting_day_container, Android.Views.ViewStates.Visible);

                if (widget.favorite.city.tracklocation == true)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_location, Android.Views.ViewStates.Visible);
                    widgetContainer.SetImageViewResource(Resource.Id.widget_imagelayout_location, Resource.Drawable.current_location);
                }

                // Hidden both before and after the forecast is built, so only the tap-message
                // branch below or the catch can leave the info text visible.
                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Invisible);

                // Blocks the calling thread until the preference task completes. When it returns
                // true, the forecast slots are replaced by the NoForecast text. This step must
                // stay after the forecast and visibility steps above, or they would undo it.
                bool ok = SingletonBase<PreferenceUtils>.Instance.NeedtoShowTapMessage().GetAwaiter().GetResult();
                if (ok == true)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_forecasting_day_container, Android.Views.ViewStates.Invisible);
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                    widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, context.GetString(Resource.String.NoForecast));
                }

            }
            catch (Exception e)
            {
                widgetContainer.SetViewVisibility(Resource.Id.widget_forecasting_day_container, Android.Views.ViewStates.Invisible);
                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, "Problem retrieving weather information");
            }


        }

        /// <summary>
        /// Fills the 2x2 rain RemoteViews with the newest stored rain image for the city and its
        /// time, plus the icon, temperature and city. Glide loads the image into an AppWidgetTarget
        /// bound to widget.Id, so the bitmap arrives after this method returns. An empty path, or a
        /// failure while starting the load, shows the NoRain text instead of the image.
        /// </summary>
        public void GenerateWidgetViewRain()
        {
            
            try
            {
                WidgetInfo widget = GetWigetInfo();

                WeatherInfo currentweather = null;
                if (widget.favorite != null && widget.favorite.currentWeather != null)
                {
                    currentweather = widget.favorite.currentWeather;
                }
                else
                {
                    currentweather = new WeatherInfo();
                }

                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Invisible);
                int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentweather.weathercode, currentweather.partofday.Equals("d"));

                // Cleared first, so the time text ends up empty when no image path is found or the
                // load throws.
                widgetContainer.SetTextViewText(Resource.Id.widget_rain_time, "");

                // An empty result selects the NoRain branch below. The city Id selects which
                // city's stored images are searched.
                string path = SingletonBase<WeatherUtils>.Instance.GetLatestAvailableRainImage(context, widget.favorite.city.Id);
                if (path.Length > 0)
                {
                    try
                    {
                        // The target pushes the loaded bitmap into widget_rain_imageview of this
                        // RemoteViews, for app widget widget.Id, once Glide finishes.
                        AppWidgetTarget target = new AppWidgetTarget(this.context.ApplicationContext, Resource.Id.widget_rain_imageview, widgetContainer, widget.Id);
                        Glide.With(context.ApplicationContext).AsBitmap().Load(path).Into(target);

                        // The displayed time is derived from the image file name, not from the
                        // load time; see GenerateRainTimeString.
                        var timeString = GenerateRainTimeString(path, currentweather);
                        widgetContainer.SetTextViewText(Resource.Id.widget_rain_time, timeString);
                    }
                    catch (Exception e)
                    {
                        widgetContainer.SetViewVisibility(Resource.Id.widget_rain_imageview, Android.Views.ViewStates.Invisible);
                        widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                        widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, context.GetString(Resource.String.NoRain));
                    }
                }
                else
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_rain_imageview, Android.Views.ViewStates.Invisible);
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                    widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, context.GetString(Resource.String.NoRain));
                }

                if (widget.favorite.city.tracklocation == true)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_location, Android.Views.ViewStates.Visible);
                    widgetContainer.SetImageViewResource(Resource.Id.widget_imagelayout_location, Resource.Drawable.current_location);
                }
                


                // Same icon, temperature and city ids as in CreateWidgetView41Forecast.
                widgetContainer.SetImageViewResource(Resource.Id.widget_forecasting_day_image, res);
                SetTemperature(widgetContainer, Resource.Id.widget_forecasting_daycity_temp, false, 1);
                SetCity(widgetContainer, Resource.Id.widget_forecasting_daycity_city);

                // As in the forecast builder, a true result hides the rain image and shows
                // NoForecast, overriding whatever the image branch above set.
                bool ok = SingletonBase<PreferenceUtils>.Instance.NeedtoShowTapMessage().GetAwaiter().GetResult();
                if (ok == true)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_rain_imageview, Android.Views.ViewStates.Invisible);
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                    widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, context.GetString(Resource.String.NoForecast));
                }

            }
            catch (Exception e)
            {
                widgetContainer.SetViewVisibility(Resource.Id.widget_rain_imageview, Android.Views.ViewStates.Invisible);
                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, "Problem retrieving weather information");
            }

        }

        
        /// <summary>
        /// Returns the decimal digits of source, most significant first. Digits are pushed least
        /// significant first, and a Stack enumerates the last pushed item first. For example, 47
        /// pushes 7 then 4 and yields 4, 7. Zero yields a single 0. A negative number yields
        /// nothing, because the loop only runs while source is above zero.
        /// </summary>
        public IEnumerable<int> GetDigits(int source)
        {
            var stack = new Stack<int>();

            // Without this case, 0 would skip the loop and give no digits, and ElementAt(0) in the
            // clock builder would then throw.
            if (source == 0)
                stack.Push(source);

            while (source > 0)
            {
                // Takes the lowest digit and then drops it: with 47, digit is 7 and source becomes
                // 4, then digit is 4 and source becomes 0.
                int digit = source % 10;
                source = source / 10;
                stack.Push(digit);
            }

            return stack;
        }

        /// <summary>
        /// Maps 0 to 9 onto the matching digit drawable. Any other value falls through to digit_0,
        /// so 12 gives digit_0 rather than an error.
        /// </summary>
        private int FindHourResByDigit(int digit)
        {
            switch(digit)
            {
                case 0:
                    return Resource.Drawable.digit_0;
                case 1:
                    return Resource.Drawable.digit_1;
                case 2:
                    return Resource.Drawable.digit_2;
                case 3:
                    return Resource.Drawable.digit_3;
                case 4:
                    return Resource.Drawable.digit_4;
                case 5:
                    return Resource.Drawable.digit_5;
                case 6:
                    return Resource.Drawable.digit_6;
                case 7:
                    return Resource.Drawable.digit_7;
                case 8:
                    return Resource.Drawable.digit_8;
                case 9:
                    return Resource.Drawable.digit_9;
            }
            return Resource.Drawable.digit_0;
        }


        

        /// <summary>
        /// Fills the four forecast slots for the widget's style. The daytime and 24-hours styles
        /// use part-of-day cards. The days and big-clock styles use today's forecast followed by
        /// three daily forecasts. The hours and hour-by-hour styles use the first four hourly
        /// forecasts. With view null it writes through widgetContainer; otherwise it finds the
        /// views inside view and loads icons with Glide. Any exception ends the method silently, so
        /// slots not yet written keep their earlier content.
        /// </summary>
        private void GenerateForecastLayout(WidgetInfo widget, View view)
        {
            try
            {
                var currentweather = widget.favorite.currentWeather;
                List<Forecast> list = null;
                List<Tuple<DayType, Forecast>> cards = null;
                // Cards are built only for these two styles. The list stays null for them, which
                // is what routes the loop below to the cards branch.
                if (widget.widgetStyle == WidgetStyle.Widget_4x1_ForecastDaytime || widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig_24Hours)
                {
                    cards = SingletonBase<WeatherUtils>.Instance.GenerateWeatherCards(widget.favorite.currentWeather);
                }
                else if (widget.widgetStyle == WidgetStyle.Widget_4x1_ForecastDays)
                {
                    try
                    {
                        // The cards are built only so that today's forecast can be picked from
                        // them. GetRange(0, 3) throws when forecast5d holds fewer than three
                        // entries; the empty catch then leaves list null, and with cards also
                        // null, the loop's first access throws into the outer catch. On success,
                        // today's forecast goes in at index 0, giving four entries.
                        var templist = SingletonBase<WeatherUtils>.Instance.GenerateWeatherCards(widget.favorite.currentWeather);
                        list = widget.favorite.currentWeather.forecast5d.GetRange(0, 3);
                        var current = SingletonBase<WeatherUtils>.Instance.GetCurrentDayForecast(templist);
                        list.Insert(0, current);

                    }
                    catch (Exception e)
                    {

                    }
                }
                else if (widget.widgetStyle == WidgetStyle.Widget_4x1_ForecastHours)
                {

                    try
                    {
                        // Needs at least four hourly entries. Fewer makes GetRange throw and
                        // leaves list null, which ends in the outer catch as described above.
                        list = widget.favorite.currentWeather.forecast.GetRange(0, 4);
                    }
                    catch (Exception e)
                    {

                    }

                }
                else if(widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig)
                {
                    try
                    {
                        // Same steps as the ForecastDays case: today's forecast plus the first
                        // three daily entries.
                        var templist = SingletonBase<WeatherUtils>.Instance.GenerateWeatherCards(widget.favorite.currentWeather);
                        list = widget.favorite.currentWeather.forecast5d.GetRange(0, 3);
                        var current = SingletonBase<WeatherUtils>.Instance.GetCurrentDayForecast(templist);
                        list.Insert(0, current);

                    }
                    catch (Exception e)
                    {

                    }
                }
                else if (widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig_HourByHour)
                {

                    try
                    {
                        // Same as the ForecastHours case: the first four hourly entries.
                        list = widget.favorite.currentWeather.forecast.GetRange(0, 4);
                    }
                    catch (Exception e)
                    {

                    }

                }

                // Exactly four slots. Both sources must hold at least four items; otherwise
                // ElementAt throws and the remaining slots are skipped.
                for (int i=0;i<4;i++)
                {
                    string item_text = "";
                    bool daylight = true;
                    string detail = "";

                    Forecast forecast = null;
                    // A non-null list means a daily or hourly style. Otherwise cards is expected
                    // to be set.
                    if (list != null)
                    {
                        forecast = list.ElementAt(i);
                       
                        daylight = forecast.partofday.Equals("d");
                        // Abbreviated weekday name in the current culture; the hourly styles
                        // replace it with a clock time below.
                        item_text = forecast.localtime.ToString("ddd");
                        detail = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(forecast.temperature, 0);
                        var min_temp = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(forecast.min_temp, 0);

                        // Hourly slots show a time and one temperature, for example "14:00" with
                        // "18°". Daily slots show the weekday with max and min, for example
                        // "21°/12°" when GetDisplayTemperature returns "21" and "12".
                        if (widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig_HourByHour || widget.widgetStyle == WidgetStyle.Widget_4x1_ForecastHours)
                        {
                            var timeunit = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit("");
                            string timeformat = "HH:mm";
                            if (timeunit == TimeUnits.HOUR_12)
                            {
                                timeformat = "hh:mm tt";
                            }
                            item_text = forecast.localtime.ToString(timeformat);

                            detail = detail + "°";
                        }
                        else
                        {
                            detail = detail + "°/" + min_temp + "°";
                        }


                    }
                    else
                    {
                        // A card pairs a DayType with a forecast. The label is the localized name
                        // of that part of day, and the detail is a single temperature. A DayType
                        // outside the four listed cases leaves the label empty.
                        var data = cards.ElementAt(i);
                        forecast = data.Item2;
                        daylight = forecast.partofday.Equals("d");
                        detail = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(forecast.temperature, 0);
                        detail = detail + "°";
                        switch (data.Item1)
                        {
                            case DayType.AFTERNOON:
                                item_text = context.GetString(Resource.String.Afternoon);
                                break;
                            case DayType.EVENING:
                                item_text = context.GetString(Resource.String.Evening);
                                break;
                            case DayType.MORNING:
                                item_text = context.GetString(Resource.String.Morning);
                                break;
                            case DayType.NIGHT:
                                item_text = context.GetString(Resource.String.Night);
                                break;
                        }
                    }
                  

                    // Defaults to slot 1. The switch maps i from 0 to 3 onto the day1 to day4 view
                    // ids, which must exist in both the RemoteViews layouts and the preview
                    // layouts.
                    int forecast_day_text_res = Resource.Id.widget_forecast_day1_text;
                    int forecast_weather_detail_res = Resource.Id.widget_forecast_day1_detail;
                    int forecast_weather_image_res = Resource.Id.widget_forecast_day1_image;
                    int forecast_rain_snow_text_res = Resource.Id.widget_forecast_day1_rain;
                    switch (i)
                    {
                        case 0:
                            forecast_day_text_res = Resource.Id.widget_forecast_day1_text;
                            forecast_weather_detail_res = Resource.Id.widget_forecast_day1_detail;
                            forecast_weather_image_res = Resource.Id.widget_forecast_day1_image;
                            forecast_rain_snow_text_res = Resource.Id.widget_forecast_day1_rain;
                            break;
                        case 1:
                            forecast_day_text_res = Resource.Id.widget_forecast_day2_text;
                            forecast_weather_detail_res = Resource.Id.widget_forecast_day2_detail;
                            forecast_weather_image_res = Resource.Id.widget_forecast_day2_image;
                            forecast_rain_snow_text_res = Resource.Id.widget_forecast_day2_rain;
                            break;
                        case 2:
                            forecast_day_text_res = Resource.Id.widget_forecast_day3_text;
                            forecast_weather_detail_res = Resource.Id.widget_forecast_day3_detail;
                            forecast_weather_image_res = Resource.Id.widget_forecast_day3_image;
                            forecast_rain_snow_text_res = Resource.Id.widget_forecast_day3_rain;
                            break;
                        case 3:
                            forecast_day_text_res = Resource.Id.widget_forecast_day4_text;
                            forecast_weather_detail_res = Resource.Id.widget_forecast_day4_detail;
                            forecast_weather_image_res = Resource.Id.widget_forecast_day4_image;
                            forecast_rain_snow_text_res = Resource.Id.widget_forecast_day4_rain;
                            break;

                    }

                    // RemoteViews path: each setter is recorded on widgetContainer and takes
                    // effect when the widget host applies the views.
                    if (view == null)
                    {
                        widgetContainer.SetTextViewText(forecast_day_text_res, item_text);
                        // Only the daily styles are coloured: weekend days use widget_highcolor
                        // and weekdays widget_whitecolor. Hourly and card slots keep the layout's
                        // colour.
                        if (widget.widgetStyle == WidgetStyle.Widget_4x1_ForecastDays || widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig)
                        {
                            if (forecast.localtime.DayOfWeek == DayOfWeek.Saturday || forecast.localtime.DayOfWeek == DayOfWeek.Sunday)
                            {
                                widgetContainer.SetTextColor(forecast_day_text_res, new Color(ContextCompat.GetColor(context, Resource.Color.widget_highcolor)));
                            }
                            else
                            {
                                widgetContainer.SetTextColor(forecast_day_text_res, new Color(ContextCompat.GetColor(context, Resource.Color.widget_whitecolor)));
                            }
                        }


                        int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(forecast.weathercode, daylight);
                        widgetContainer.SetImageViewResource(forecast_weather_image_res, res);
                        // On the three 4x3 styles the detail text and the rain or snow text drop
                        // to 14. Unit 2 is Android TypedValue's scaled-pixel (sp) unit.
                        if (widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig || widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig_24Hours || widget.widgetStyle == WidgetStyle.Widget_4x3_ClockBig_HourByHour)
                        {
                            widgetContainer.SetTextViewTextSize(forecast_weather_detail_res, 2, 14);
                            widgetContainer.SetTextViewTextSize(forecast_rain_snow_text_res, 2, 14);
                        }
                        widgetContainer.SetTextViewText(forecast_weather_detail_res, detail);

                        // The rain or snow text for this entry comes from WeatherUtils and goes in
                        // the slot's fourth view.
                        var rain_snow = SingletonBase<WeatherUtils>.Instance.GetDisplayRainSnow(forecast, context);
                        widgetContainer.SetTextViewText(forecast_rain_snow_text_res, rain_snow);
                       
                        
                    }
                    else
                    {
                        // Preview path: the same ids are looked up inside the inflated view.
                        // Weekend colouring and the 14 sp size are applied only on the RemoteViews
                        // path.
                        var text = view.FindViewById<TextView>(forecast_day_text_res);
                        text.Text = item_text;
                       

                        

                        int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(forecast.weathercode, daylight);

                        ImageView imageview = view.FindViewById<ImageView>(forecast_weather_image_res);
                        // Glide loads the icon resource into the ImageView asynchronously, so the
                        // icon can appear after this method returns.
                        Glide.With(context.ApplicationContext).Load(res).Into(imageview);
                        var detail_view = view.FindViewById<TextView>(forecast_weather_detail_res);
                        detail_view.Text = detail;
                        var rain_snow = SingletonBase<WeatherUtils>.Instance.GetDisplayRainSnow(forecast, context);
                        var rain = view.FindViewById<TextView>(forecast_rain_snow_text_res);
                        rain.Text = rain_snow;
                    }



                }


            }
            catch (Exception e)
            {

            }


        }

        /// <summary>
        /// Renders the 4x3 clock widgets. Time is drawn as four digit images, with optional AM/PM
        /// images, next to the forecast slots, feels-like, wind and high/low. On any exception the
        /// forecast area is hidden and an error text is shown in its place.
        /// </summary>
        private void GenerateWidgetView4x3Clock()
        {
            try
            {
                WidgetInfo widget = GetWigetInfo();

                WeatherInfo currentweather = null;
                if (widget.favorite != null && widget.favorite.currentWeather != null)
                {
                    currentweather = widget.favorite.currentWeather;
                }
                else
                {
                    currentweather = new WeatherInfo();
                }

                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Invisible);
                int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentweather.weathercode, currentweather.partofday.Equals("d"));

                widgetContainer.SetImageViewResource(Resource.Id.widget_forecasting_day_image, res);
                // Uses 1 decimal; the value again comes from the stored favorite, not from
                // currentweather.
                SetTemperature(widgetContainer, Resource.Id.widget_4x3clock_temp, false, 1);
                SetCity(widgetContainer, Resource.Id.widget_4x3clock_city);

                // Fills the four slots: daily for ClockBig, part-of-day cards for ClockBig_24Hours
                // and hourly for ClockBig_HourByHour.
                GenerateForecastLayout(widget, null);

                // Unlike the simple-time builder, 12-hour mode keeps the designator inside the
                // formatted string. That string is used only to detect AM or PM and to read the
                // 12-hour hour; the digit images come from the hour and minute numbers.
                TimeUnits timeunit = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit("");
                string timeformat = "HH:mm";
                if (timeunit == TimeUnits.HOUR_12)
                {
                    timeformat = "hh:mm tt";
                }
                string timestring = "---";
                if (currentweather.timezone.Length > 0)
                {
                    try
                    {
                        TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(currentweather.timezone);
                        DateTime date = TimeZoneInfo.ConvertTime(System.DateTime.Now, timeZoneInfo);
                        var time = date.ToString(timeformat);
                        // hour starts as the 0 to 23 value and minutes as 0 to 59.
                        var hour = date.Hour;
                        var minutes = date.Minute;

                        if(timeunit == TimeUnits.HOUR_12)
                        {
                            try
                            {
                                // In 12-hour mode the hour is read from the first two characters
                                // of the "hh:mm tt" text. For example, 15:07 gives "03:07 PM" and
                                // hour 3. A failed parse sets hour to 0, and the surrounding catch
                                // covers a text shorter than two characters.
                                Int32.TryParse(time.Substring(0, 2), out hour);
                            }catch
                            {
                            }
                           
                        }

                        // GetDigits gives one digit for values below 10 and two otherwise. The
                        // branches below pad a single digit with a leading digit_0.
                        var hourdigits = GetDigits(hour);
                        var minutedigits = GetDigits(minutes);

                        // Left-to-right: hhour and lhour hold the hour's tens and units, and
                        // hminute and lminute hold the minute's tens and units. With hour 3 and
                        // minutes 7 the images read 0, 3, 0, 7.
                        if(widget.isRtl == false)
                        {
                            if(hourdigits.Count() == 1)
                            {
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hhour, Resource.Drawable.digit_0);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lhour, FindHourResByDigit(hourdigits.ElementAt(0)));
                            }
                            else
                            {
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hhour, FindHourResByDigit(hourdigits.ElementAt(0)));
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lhour, FindHourResByDigit(hourdigits.ElementAt(1)));
                            }

                            if (minutedigits.Count() == 1)
                            {
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hminute, Resource.Drawable.digit_0);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lminute, FindHourResByDigit(minutedigits.ElementAt(0)));

                            }
                            else
                            {
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hminute, FindHourResByDigit(minutedigits.ElementAt(0)));
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lminute, FindHourResByDigit(minutedigits.ElementAt(1)));

                            }

                            // Detection reads the end of the formatted text, so it depends on the
                            // culture's designator. In 24-hour mode, or when the text ends in
                            // neither AM/am nor PM/pm, both the designator image and the spacer
                            // are set Gone.
                            if(time.EndsWith("pm") || time.EndsWith("PM"))
                            {
                                widgetContainer.SetViewVisibility(Resource.Id.widget_4x3clock_hour_pm_am, Android.Views.ViewStates.Visible);
                                widgetContainer.SetViewVisibility(Resource.Id.widget_4x3clock_hour_spacer, Android.Views.ViewStates.Visible);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hour_pm_am, Resource.Drawable.digit_pm);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hour_spacer, Resource.Drawable.digit_pm_am_spacer);

                            } else if(time.EndsWith("AM") || time.EndsWith("am"))
                            {
                                widgetContainer.SetViewVisibility(Resource.Id.widget_4x3clock_hour_pm_am, Android.Views.ViewStates.Visible);
                                widgetContainer.SetViewVisibility(Resource.Id.widget_4x3clock_hour_spacer, Android.Views.ViewStates.Visible);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hour_pm_am, Resource.Drawable.digit_am);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hour_spacer, Resource.Drawable.digit_pm_am_spacer);
                            }else
                            {
                                widgetContainer.SetViewVisibility(Resource.Id.widget_4x3clock_hour_pm_am, Android.Views.ViewStates.Gone);
                                widgetContainer.SetViewVisibility(Resource.Id.widget_4x3clock_hour_spacer, Android.Views.ViewStates.Gone);
                            }

                            
                        }else
                        {
                            // Right-to-left: the minute slots carry the hour and the hour slots
                            // carry the minute, with tens in the l slots and units in the h slots.
                            // So hour 3 and minutes 7 puts 0 in lminute, 3 in hminute, 0 in lhour
                            // and 7 in hhour. The AM/PM images are not touched on this path.
                            if (hourdigits.Count() == 1)
                            {
                               
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lminute, Resource.Drawable.digit_0);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hminute, FindHourResByDigit(hourdigits.ElementAt(0)));
                            }
                            else
                            {
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lminute, FindHourResByDigit(hourdigits.ElementAt(0)));
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hminute, FindHourResByDigit(hourdigits.ElementAt(1)));
                            }


                            if (minutedigits.Count() == 1)
                            {
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lhour, Resource.Drawable.digit_0);
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hhour, FindHourResByDigit(minutedigits.ElementAt(0)));

                            }
                            else
                            {
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_lhour, FindHourResByDigit(minutedigits.ElementAt(0)));
                                widgetContainer.SetImageViewResource(Resource.Id.widget_4x3clock_hhour, FindHourResByDigit(minutedigits.ElementAt(1)));

                            }
                        }

                        // timestring now holds the date text. It stays "---" when the zone is
                        // empty or the block above throws.
                        timestring = date.ToString("ddd, dd MMMM");
                    }
                    catch (Exception e)
                    {

                    }

                }
                widgetContainer.SetTextViewText(Resource.Id.widget_4x3clock_day, timestring);
                string feel_string = context.GetString(Resource.String.FeelsLike);
                
                // Feels-like uses 0 decimals and a bare degree sign, as in the simple-time
                // builder.
                feel_string = feel_string + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentweather.feelslike, 0) + "°";
                widgetContainer.SetTextViewText(Resource.Id.widget_4x3clock_temp_feel, feel_string);

                var windunit = SingletonBase<WeatherUtils>.Instance.GetWindUnitString(context);

                var winddirection = SingletonBase<WeatherUtils>.Instance.TranslateWindDirection(currentweather.winddirection, context);
                // Wind text is the translated direction, the speed with 0 decimals and the unit
                // string, joined by single spaces.
                widgetContainer.SetTextViewText(Resource.Id.widget_4x3clock_wind, winddirection + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayWind(currentweather.windspeed, 0) + " " + windunit);

                // High over low, for example "24°/13°" when the display values are "24" and "13".
                var temp = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentweather.hightemp, 0) + "°/" +
                    SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentweather.lowtemp, 0) + "°";
                widgetContainer.SetTextViewText(Resource.Id.widget_4x3clock_hightlow, temp);

                if (widget.favorite.city.tracklocation == true)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_location, Android.Views.ViewStates.Visible);
                    widgetContainer.SetImageViewResource(Resource.Id.widget_imagelayout_location, Resource.Drawable.current_location);
                }

                // Runs last, so the NoForecast message overrides the forecast container filled
                // earlier.
                bool ok = SingletonBase<PreferenceUtils>.Instance.NeedtoShowTapMessage().GetAwaiter().GetResult();
                if (ok == true)
                {
                    widgetContainer.SetViewVisibility(Resource.Id.widget_forecasting_day_container, Android.Views.ViewStates.Invisible);
                    widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                    widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, context.GetString(Resource.String.NoForecast));
                }

                

            }
            catch (Exception e)
            {
                widgetContainer.SetViewVisibility(Resource.Id.widget_forecasting_day_container, Android.Views.ViewStates.Invisible);
                widgetContainer.SetViewVisibility(Resource.Id.widget_imagelayout_infotext, Android.Views.ViewStates.Visible);
                widgetContainer.SetTextViewText(Resource.Id.widget_imagelayout_infotext, "Problem retrieving weather information");
            }
        }

        /// <summary>
        /// Draws the theme gradient into a bitmap and installs it as the widget background. The
        /// size in dp depends on the style: 270×100 for the 4x1 styles, 200×200 for 2x2 rain and
        /// 270×300 otherwise. For example, density 2.0 turns 270×100 into a 540×200 pixel bitmap
        /// with a 14 px corner radius. Nothing is drawn when there is no theme.
        /// </summary>
        private void SetBackgroundColor()
        {
            ThemeItem theme = GetThemeInfo();
            WidgetInfo widget = GetWigetInfo();
            float density = context.Resources.DisplayMetrics.Density;
            if (theme != null)
            {
                GradientDrawable gd = new GradientDrawable(
                   GradientDrawable.Orientation.TopBottom, new int[] { theme.startColor, theme.endColor  });

                gd.SetGradientType(GradientType.LinearGradient);
                gd.SetShape(ShapeType.Rectangle);
                // Drawable alpha runs from 0 (fully clear) to 255 (opaque); the widget's
                // transparency value is passed through unchanged.
                gd.SetAlpha(widget.transparency);
                int width = 40;
                int height = 40;

                if (GetWidgetStyle() == WidgetStyle.Widget_4x1_SimpleTime || GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastDaytime || GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastDays || GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastHours)
                {
                    width = 270;
                    height = 100;
                }else if(GetWidgetStyle() == WidgetStyle.Widget_2x2_Rain)
                {
                    width = 200;
                    height = 200;
                }
                else
                {
                    width = 270;
                    height = 300;
                }

                // Rounded, not truncated, to pixels: density 1.5 with 270 dp gives 405 px.
                Bitmap bitmap = Bitmap.CreateBitmap((int)Math.Round(width * density),  (int)Math.Round(height * density), Bitmap.Config.Argb8888);
                Canvas canvas = new Canvas(bitmap);

                gd.SetBounds(0, 0, canvas.Width, canvas.Height);
                gd.SetCornerRadius(7 * density);
                gd.Draw(canvas);

                // The view's own background colour is cleared, so only the bitmap shows, including
                // its transparent rounded corners.
                widgetContainer.SetInt(Resource.Id.widget_background_image, "setBackgroundColor", Color.Transparent);
                widgetContainer.SetImageViewBitmap(Resource.Id.widget_background_image, bitmap);
            }
        }

        /// <summary>
        /// Writes the current temperature into resid of the given RemoteViews, in bold with a °C or
        /// °F suffix. It reads widgetInfo.favorite.currentWeather directly, so the callers'
        /// fallback weather objects do not apply here. decimals goes to GetDisplayTemperature, and
        /// settextsize true sets 20 sp. Nothing is written when there is no widget info.
        /// </summary>
        private void SetTemperature(RemoteViews view, int resid, bool settextsize, int decimals)
        {
            WidgetInfo widgetInfo = GetWigetInfo();
            if (widgetInfo == null)
            {
                return;
            }
            WeatherInfo currentWeather = widgetInfo.favorite.currentWeather;

            string temperature = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentWeather.temperature, decimals);
            TempUnits tempunit = SingletonBase<PreferenceUtils>.Instance.CurrentTempUnit("");
            string unitstring = "°C";
            if (tempunit == TempUnits.FAHRENHEIT)
            {
                unitstring = "°F";
            }
            string message = temperature + unitstring;
            var ss = new SpannableString(message);
            // Bold covers the whole string, from 0 to message.Length. ExclusiveExclusive keeps the
            // span from growing if text is later inserted at either end.
            ss.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), 0, message.Length, SpanTypes.ExclusiveExclusive);
            view.SetTextViewText(resid, ss);

            if (settextsize == true)
            {
                view.SetTextViewTextSize(resid, 2, 20);
            }
        }

        /// <summary>
        /// Writes the favorite city's name into resid, or an empty string when the favorite has no
        /// city. Nothing is written without widget info, and a null favorite throws.
        /// </summary>
        private void SetCity(RemoteViews view, int resid)
        {
            WidgetInfo widgetInfo = GetWigetInfo();
            if (widgetInfo == null)
            {
                return;
            }
            string city_name = "";
            if (widgetInfo.favorite.city != null)
            {
                city_name = widgetInfo.favorite.city.name;
            }
            view.SetTextViewText(resid, city_name);
        }

        #region widget generate
        /// <summary>
        /// Entry point for the home-screen path. It returns at once for preview instances, which
        /// have no manager, or when there is no widget info. Otherwise it paints the background and
        /// sends the 4x1, 2x2 and 4x3 styles to their builders. The 1x1 styles are assembled here
        /// by adding child RemoteViews to widget_container_linearlayour, in the order of the
        /// AddView calls.
        /// </summary>
        public override void CreateWidgetView()
        {
            if (widgetManger == null)
            {
                return;
            }
            WidgetInfo widget = GetWigetInfo();
            if (widget == null)
            {
                return;
            }
            // The background is drawn first for every style, including those handled by the
            // dedicated builders.
            SetBackgroundColor();
            if (GetWidgetStyle() == WidgetStyle.Widget_4x1_SimpleTime)
            {
                CreateWidgetView41Simple();
                return;
            }
            else if (GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastDaytime || GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastDays || GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastHours)
            {
                CreateWidgetView41Forecast();
                return;
            }else if (GetWidgetStyle() == WidgetStyle.Widget_2x2_Rain)
            {
                GenerateWidgetViewRain();
                return;
            } else if (GetWidgetStyle() == WidgetStyle.Widget_4x3_ClockBig || GetWidgetStyle() == WidgetStyle.Widget_4x3_ClockBig_24Hours
                || GetWidgetStyle() == WidgetStyle.Widget_4x3_ClockBig_HourByHour)
            {
                GenerateWidgetView4x3Clock();
                return;
            }

            // Only 1x1 styles reach this point. Unlike the builders, there is no fallback here, so
            // a null favorite or current weather throws to the caller.
            WeatherInfo currentweather = widget.favorite.currentWeather;
            int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentweather.weathercode, currentweather.partofday.Equals("d"));

            
            // Each piece is a separate RemoteViews built from the package's layouts. The same
            // temperature and city pieces are reused across the cases below.
            RemoteViews imageview = new RemoteViews(this.context.PackageName, Resource.Layout.widget_imagelayout);
            imageview.SetImageViewResource(Resource.Id.image, res);

            RemoteViews tempview = new RemoteViews(this.context.PackageName, Resource.Layout.widget_imagetextlayout);
            // Uses 0 decimals and sets the 20 sp size, unlike the 4x1 and 4x3 builders.
            SetTemperature(tempview, Resource.Id.widget_imagetextlayout_textview, true, 0);

            // cityview also serves as the wind or feels-like line in the styles that show one;
            // those cases overwrite its text before adding it.
            RemoteViews cityview = new RemoteViews(this.context.PackageName, Resource.Layout.widget_imagetextlayout);
            SetCity(cityview, Resource.Id.widget_imagetextlayout_textview);

            RemoteViews uvview = new RemoteViews(this.context.PackageName, Resource.Layout.widget_imagelayout);

            switch (GetWidgetStyle())
            {
                case WidgetStyle.Widget_1x1_Image:
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    break;
                case WidgetStyle.Widget_1x1_ImageTemp:
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    break;
                case WidgetStyle.Widget_1x1_TempImage:
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    break;
                case WidgetStyle.Widget_1x1_CityImageTemp:
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, cityview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    break;
                case WidgetStyle.Widget_1x1_TempImageCity:
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, cityview);
                    break;
                // The temperature-only style enlarges the text to 26 sp, replacing the 20 sp that
                // SetTemperature set.
                case WidgetStyle.Widget_1x1_Temperatuur:
                    tempview.SetTextViewTextSize(Resource.Id.widget_imagetextlayout_textview, 2, 26);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    break;
                case WidgetStyle.Widget_1x1_TempImageUv:
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, uvview);
                    break;
                case WidgetStyle.Widget_1x1_TempUvImage:
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, uvview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    break;
                case WidgetStyle.Widget_1x1_TempImagewind:
                {
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    var windunit = SingletonBase<WeatherUtils>.Instance.GetWindUnitString(context);
                    var winddirection = SingletonBase<WeatherUtils>.Instance.TranslateWindDirection(currentweather.winddirection, context);
                    // Wind speed uses 1 decimal here, versus 0 in the 4x3 clock, and the text is
                    // shrunk to 10 sp to fit the 1x1 cell.
                    cityview.SetTextViewText(Resource.Id.widget_imagetextlayout_textview, winddirection + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayWind(currentweather.windspeed, 1) + " " + windunit);
                    cityview.SetTextViewTextSize(Resource.Id.widget_imagetextlayout_textview, 2, 10);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, cityview);
                    break;
                }
                case WidgetStyle.Widget_1x1_TempwindImage:
                {
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);

                    var windunit = SingletonBase<WeatherUtils>.Instance.GetWindUnitString(context);
                    var winddirection = SingletonBase<WeatherUtils>.Instance.TranslateWindDirection(currentweather.winddirection, context);
                    cityview.SetTextViewText(Resource.Id.widget_imagetextlayout_textview, winddirection + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayWind(currentweather.windspeed, 1) + " " + windunit);
                    cityview.SetTextViewTextSize(Resource.Id.widget_imagetextlayout_textview, 2, 10);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, cityview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    break;
                }
                case WidgetStyle.Widget_1x1_TempImageFeels:
                {
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);

                    var feels_string = context.GetString(Resource.String.FeelsLike);
                    // Feels-like text with 0 decimals and a bare degree sign, at the layout's
                    // default size.
                    cityview.SetTextViewText(Resource.Id.widget_imagetextlayout_textview, feels_string + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentweather.feelslike, 0) + "°");
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, cityview);
                    
                    break;
                }
                case WidgetStyle.Widget_1x1_TempFeelsImage:
                {
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, tempview);
                    var feels_string = context.GetString(Resource.String.FeelsLike);
                    cityview.SetTextViewText(Resource.Id.widget_imagetextlayout_textview, feels_string + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentweather.feelslike, 0) + "°");
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, cityview);
                    widgetContainer.AddView(Resource.Id.widget_container_linearlayour, imageview);
                    break;
                }
                // Any style not listed adds nothing, leaving the container as the background step
                // left it.
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns a rain image path into a display time. The file name without extension is split on
        /// underscores. With exactly three parts the middle one is taken; otherwise the whole name
        /// is used. For example, ".../rain_1700000000_3.png" passes "1700000000" to
        /// UnixUTCTimeToDate, which converts it in the weather's time zone. The result is formatted
        /// as HH:mm or hh:mm tt, and any exception returns an empty string.
        /// </summary>
        private string GenerateRainTimeString(string path, WeatherInfo currentWeather)
        {
            try
            {
                string filename = System.IO.Path.GetFileNameWithoutExtension(path);
                string[] filenamesplit = filename.Split("_");
                if(filenamesplit.Length == 3)
                {
                    filename = filenamesplit[1];
                }
               
                SingletonBase<Utils>.Instance.UnixUTCTimeToDate(filename, currentWeather.timezone, out DateTime currentrainDate);
                TimeUnits timeunit = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit("");
                string timeformat = "HH:mm";
                if (timeunit == TimeUnits.HOUR_12)
                {
                    timeformat = "hh:mm tt";
                }
                return currentrainDate.ToString(timeformat);
            }
            catch (Exception e)
            {

            }
            return "";
        }

        /// <summary>
        /// Builds the 2x2 rain preview inside linearContainer. The layout, texts and location
        /// marker are set, and the view is added, before the image download, so the preview appears
        /// at once and the image and time fill in later. Being async void, it returns to its caller
        /// at the await and cannot be awaited. Exceptions before or after the await are swallowed
        /// by the catch.
        /// </summary>
        public async void CreatePreviewWidgetRain(WeatherInfo currentWeather)
        {
            try
            {
                WidgetInfo widget = GetWigetInfo();
                int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentWeather.weathercode, currentWeather.partofday.Equals("d"));

                LayoutInflater inflater = (LayoutInflater)Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService);
                // Clears earlier previews before the new layout is inflated and added.
                linearContainer.RemoveAllViews();
                View view = inflater.Inflate(Resource.Layout.widget_rain_layout, null);
                // After the clear, FindViewById can match only linearContainer itself, so the
                // container must carry the widget_rain_container id for the sizing below to work.
                // Otherwise rainLayout is null and the catch ends the method.
                var rainLayout = linearContainer.FindViewById<LinearLayout>(Resource.Id.widget_rain_container);

                view.FindViewById<TextView>(Resource.Id.widget_imagelayout_infotext).Visibility = Android.Views.ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.widget_background_image).Visibility = Android.Views.ViewStates.Invisible;
                if (widget.favorite.city.tracklocation == true)
                {
                    var locationview = view.FindViewById<ImageView>(Resource.Id.widget_imagelayout_location);
                    locationview.Visibility = Android.Views.ViewStates.Visible;
                    Glide.With(context.ApplicationContext).Load(Resource.Drawable.current_location).Into(locationview);
                }

                float density = context.Resources.DisplayMetrics.Density;

                // 200×150 dp converted to pixels by truncating casts; density 3.0 gives 600×450
                // px.
                rainLayout.LayoutParameters.Height = (int)(150 * density);
                rainLayout.LayoutParameters.Width = (int)(200 * density);



                TextView timeview = view.FindViewById<TextView>(Resource.Id.widget_rain_time);
                ImageView imageview = view.FindViewById<ImageView>(Resource.Id.widget_rain_imageview);
                ImageView weatherview = view.FindViewById<ImageView>(Resource.Id.widget_forecasting_day_image);

                
                var temp_view = view.FindViewById<TextView>(Resource.Id.widget_forecasting_daycity_temp);
                // The preview temperature comes from the passed weather with 0 decimals, not from
                // the stored favorite.
                SetTemperaturePreview(temp_view, currentWeather);
                var city_view = view.FindViewById<TextView>(Resource.Id.widget_forecasting_daycity_city);

                string city_name = "";
                if (widget.favorite.city != null)
                {
                    city_name = widget.favorite.city.name;
                }
                city_view.Text = city_name;

                linearContainer.AddView(view);

                // The download runs on a thread-pool thread. After the await, the view updates run
                // on the captured synchronization context when there is one.
                var path = await System.Threading.Tasks.Task.Run(() => SingletonBase<WeatherUtils>.Instance.DownloadLatestRainImage(context, widget.favorite.city, currentWeather.timezone, widget.bkStyle));
                if (path.Length > 0)
                {
                    // The time is taken from the file name, as on the home-screen widget.
                    timeview.Text = GenerateRainTimeString(path, currentWeather);
                    Glide.With(context.ApplicationContext).Load(path).Into(imageview);
                }
                else
                {
                   
                    // With no downloaded image, a bundled preview drawable fills the rain area and
                    // the time text is left unchanged.
                    Glide.With(context.ApplicationContext).Load(Resource.Drawable.widget_rain_preview_image).Into(imageview);
                }

                Glide.With(context.ApplicationContext).Load(res).Into(weatherview);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Builds the 4x3 clock preview from the passed weather instead of the stored favorite. The
        /// forecast slots use a temporary WidgetInfo, the clock shows fixed digits, and the
        /// feels-like line shows the weather description. The city name still comes from the stored
        /// widget info. Only getting the inflater and clearing the container happen outside the
        /// try; any later failure is swallowed, and the view is then not added.
        /// </summary>
        public void CreatePreviewWidget43ClockView(WeatherInfo currentWeather)
        {
            LayoutInflater inflater = (LayoutInflater)Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService);
            linearContainer.RemoveAllViews();

            try
            {



                View view = inflater.Inflate(Resource.Layout.widget_forecasting_day_4x3, null);
                // As in the rain preview, only linearContainer itself can match after the clear.
                // The 4x3 preview is sized to 272×300 dp.
                var forecastContainer = linearContainer.FindViewById<LinearLayout>(Resource.Id.widget_rain_container);
                float density = context.Resources.DisplayMetrics.Density;

                forecastContainer.LayoutParameters.Height = (int)(300 * density);

                forecastContainer.LayoutParameters.Width = (int)(272 * density);

                view.FindViewById<TextView>(Resource.Id.widget_imagelayout_infotext).Visibility = Android.Views.ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.widget_background_image).Visibility = Android.Views.ViewStates.Invisible;

                // Id -1 and the current style. GenerateForecastLayout reads only widgetStyle and
                // favorite.currentWeather from this object, so the slots show the passed weather.
                WidgetInfo info = new WidgetInfo(-1, GetWidgetStyle());
                info.favorite = new FavoriteInfo();
                info.favorite.currentWeather = currentWeather;

                GenerateForecastLayout(info, view);

                

                var day_weather_icon = view.FindViewById<ImageView>(Resource.Id.widget_forecasting_day_image);
                int iconres = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentWeather.weathercode, currentWeather.partofday.Equals("d"));
                Glide.With(context.ApplicationContext).Load(iconres).Into(day_weather_icon);

                TextView temp_view = view.FindViewById<TextView>(Resource.Id.widget_4x3clock_temp);
                SetTemperaturePreview(temp_view, currentWeather);


                var hhourview = view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_hhour);
                // The fixed digits make the preview read 12:00, whatever the current time.
                Glide.With(context.ApplicationContext).Load(Resource.Drawable.digit_1).Into(hhourview);

                var lhourview = view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_lhour);
                Glide.With(context.ApplicationContext).Load(Resource.Drawable.digit_2).Into(lhourview);

                var hminuteview = view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_hminute);
                Glide.With(context.ApplicationContext).Load(Resource.Drawable.digit_0).Into(hminuteview);

                var lminuteview = view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_lminute);
                Glide.With(context.ApplicationContext).Load(Resource.Drawable.digit_0).Into(lminuteview);

                TimeUnits timeunit = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit("");
                // 12-hour mode adds the PM image and its spacer. Otherwise both are set Gone, so
                // they take no layout space.
                if (timeunit == TimeUnits.HOUR_12)
                {
                    var hourpamview = view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_hour_pm_am);
                    Glide.With(context.ApplicationContext).Load(Resource.Drawable.digit_pm).Into(hourpamview);
                    hourpamview.Visibility = Android.Views.ViewStates.Visible;

                    var hourspamview = view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_hour_spacer);
                    hourspamview.Visibility = Android.Views.ViewStates.Visible;
                    Glide.With(context.ApplicationContext).Load(Resource.Drawable.digit_pm_am_spacer).Into(hourspamview);
                }
                else
                {
                    view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_hour_spacer).Visibility = Android.Views.ViewStates.Gone;
                    view.FindViewById<ImageView>(Resource.Id.widget_4x3clock_hour_pm_am).Visibility = Android.Views.ViewStates.Gone;
                }


                view.FindViewById<TextView>(Resource.Id.widget_4x3clock_day).Text = "";

                var description = SingletonBase<WeatherUtils>.Instance.WeatherCodeToDescription(context, currentWeather.weathercode);
                // In the preview this view shows the weather description, not a feels-like
                // temperature.
                view.FindViewById<TextView>(Resource.Id.widget_4x3clock_temp_feel).Text = description;

                var windunit = SingletonBase<WeatherUtils>.Instance.GetWindUnitString(context);

                var winddirection = SingletonBase<WeatherUtils>.Instance.TranslateWindDirection(currentWeather.winddirection, context);
                // Wind speed uses 1 decimal in the preview, versus 0 on the home-screen clock.
                view.FindViewById<TextView>(Resource.Id.widget_4x3clock_wind).Text= winddirection + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayWind(currentWeather.windspeed, 1) + " " + windunit;

                var temp = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentWeather.hightemp, 0) + "°/" +
                    SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentWeather.lowtemp, 0) + "°";
                view.FindViewById<TextView>(Resource.Id.widget_4x3clock_hightlow).Text = temp;


                TextView city_view = view.FindViewById<TextView>(Resource.Id.widget_4x3clock_city);

                WidgetInfo widget = GetWigetInfo();

                string city_name = "";
                if (widget.favorite.city != null)
                {
                    city_name = widget.favorite.city.name;
                }
                city_view.Text = city_name;


                if (widget.favorite.city?.tracklocation == true)
                {
                    
                }

                // Added last, so after any earlier exception the container stays empty.
                linearContainer.AddView(view);

            }
            catch
            {

            }



        }

        /// <summary>
        /// Builds the 4x1 simple-time preview from the passed weather: icon, temperature, the
        /// stored city name, feels-like, and the clock time and date in the weather's time zone. It
        /// follows CreateWidgetView41Simple but works on real views. The view is added right after
        /// the container is sized, so a later exception leaves a partly filled preview on screen.
        /// </summary>
        public void CreatePreviewWidget41SimpleTimeView(WeatherInfo currentWeather)
        {

            LayoutInflater inflater = (LayoutInflater)Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService);
            linearContainer.RemoveAllViews();

            try
            {
                View view = inflater.Inflate(Resource.Layout.widget_simpletime_view, null);
                var forecastContainer = linearContainer.FindViewById<LinearLayout>(Resource.Id.widget_rain_container);
                float density = context.Resources.DisplayMetrics.Density;

                // The simple-time preview is 272×90 dp. The lookup above relies on linearContainer
                // itself carrying widget_rain_container, since no child exists yet.
                forecastContainer.LayoutParameters.Height = (int)(90 * density);

                forecastContainer.LayoutParameters.Width = (int)(272 * density);

                linearContainer.AddView(view);
                view.FindViewById<TextView>(Resource.Id.widget_imagelayout_infotext).Visibility = Android.Views.ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.widget_background_image).Visibility = Android.Views.ViewStates.Invisible;

                ImageView imageview = view.FindViewById<ImageView>(Resource.Id.widget_simpletimelayout_weather);
                int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentWeather.weathercode, currentWeather.partofday.Equals("d"));
                
                Glide.With(context.ApplicationContext).Load(res).Into(imageview);

                TextView temp_view = view.FindViewById<TextView>(Resource.Id.widget_simpletimelayout_temp);
                SetTemperaturePreview(temp_view, currentWeather);
                TextView city_view = view.FindViewById<TextView>(Resource.Id.widget_simpletimelayout_city);

                WidgetInfo widget = GetWigetInfo();

                string city_name = "";
                if (widget.favorite.city != null)
                {
                    city_name = widget.favorite.city.name;
                }
                city_view.Text = city_name;

                string feel_string = context.GetString(Resource.String.FeelsLike);
                view.FindViewById<TextView>(Resource.Id.widget_simpletimelayout_feels).Text = feel_string + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentWeather.feelslike, 0) + "°";
                TimeUnits timeunit = SingletonBase<PreferenceUtils>.Instance.CurrentTimeUnit("");
                string timeformat = "HH:mm";
                string ampmformat = "";
                var ampmview = view.FindViewById<TextView>(Resource.Id.widget_simpletimelayout_am);
                // 12-hour split, as on the home screen: the time text has no designator, and the
                // separate AM/PM view shows it.
                if (timeunit == TimeUnits.HOUR_12)
                {
                    ampmview.Visibility = Android.Views.ViewStates.Visible;
                    timeformat = "hh:mm";
                    ampmformat = "tt";
                }
                string timestring = "---";
                string datestring = "---";
                // An empty time zone, or an exception while resolving or formatting it, leaves
                // both texts at "---".
                if (currentWeather.timezone.Length > 0)
                {
                    try
                    {
                        TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(currentWeather.timezone);
                        DateTime date = TimeZoneInfo.ConvertTime(System.DateTime.Now, timeZoneInfo);
                        timestring = date.ToString(timeformat);
                        if (ampmformat.Length > 0)
                        {
                            ampmview.Text = date.ToString(ampmformat);
                        }

                        datestring = date.ToString("ddd, dd MMMM");
                    }
                    catch (Exception e)
                    {

                    }

                }

                view.FindViewById<TextView>(Resource.Id.widget_simpletimelayout_day).Text = datestring;
                var timeview = view.FindViewById<TextView>(Resource.Id.widget_simpletimelayout_time);
                timeview.Text = timestring;

                // The time text is set to 26 sp here; the home-screen builder keeps the layout's
                // size.
                timeview.SetTextSize(ComplexUnitType.Sp, 26);

                // A null city makes this check throw; the catch then leaves the preview without a
                // location marker.
                if (widget.favorite.city.tracklocation == true)
                {
                    var locationimageview = view.FindViewById<ImageView>(Resource.Id.widget_imagelayout_location);
                    locationimageview.Visibility = Android.Views.ViewStates.Visible;
                    Glide.With(context.ApplicationContext).Load(Resource.Drawable.current_location).Into(locationimageview);
                }
            }
            catch
            {

            }



        }

        /// <summary>
        /// Builds the 4x1 forecast preview. It clears the container, sizes it to 272×85 dp,
        /// inflates the forecast layout and fills the four slots from the passed weather through a
        /// temporary WidgetInfo. It then sets the icon, temperature, stored city name and location
        /// marker before adding the view. Any exception is swallowed, and since AddView comes last,
        /// the container then stays empty.
        /// </summary>
        void CreatePreviewWidget41Forecast(WeatherInfo currentweather)
        {
            try
            {
                LayoutInflater inflater = (LayoutInflater)Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService);
                linearContainer.RemoveAllViews();
                var forecastContainer = linearContainer.FindViewById<LinearLayout>(Resource.Id.widget_rain_container);
                float density = context.Resources.DisplayMetrics.Density;
                forecastContainer.LayoutParameters.Height = (int)(85 * density);

                forecastContainer.LayoutParameters.Width = (int)(272 * density);

                View view = inflater.Inflate(Resource.Layout.widget_forecasting_day, null);
                view.FindViewById<TextView>(Resource.Id.widget_imagelayout_infotext).Visibility = Android.Views.ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.widget_background_image).Visibility = Android.Views.ViewStates.Invisible;
                WidgetInfo info = new WidgetInfo(-1, GetWidgetStyle());
                info.favorite = new FavoriteInfo();
                info.favorite.currentWeather = currentweather;

                // The non-null view makes GenerateForecastLayout fill this inflated layout instead
                // of any RemoteViews.
                GenerateForecastLayout(info, view);

                var day_weather_icon = view.FindViewById<ImageView>(Resource.Id.widget_forecasting_day_image);
                int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentweather.weathercode, currentweather.partofday.Equals("d"));
                
                Glide.With(context.ApplicationContext).Load(res).Into(day_weather_icon);

                TextView temp_view = view.FindViewById<TextView>(Resource.Id.widget_forecasting_daycity_temp);
                SetTemperaturePreview(temp_view, currentweather);


                TextView city_view = view.FindViewById<TextView>(Resource.Id.widget_forecasting_daycity_city);

                WidgetInfo widget = GetWigetInfo();

                string city_name = "";
                if (widget.favorite.city != null)
                {
                    city_name = widget.favorite.city.name;
                }
                city_view.Text = city_name;

                if (widget.favorite.city.tracklocation == true)
                {
                    var location = view.FindViewById<ImageView>(Resource.Id.widget_imagelayout_location);
                    location.Visibility = Android.Views.ViewStates.Visible;
                    Glide.With(context.ApplicationContext).Load(Resource.Drawable.current_location).Into(location);
                }

                linearContainer.AddView(view);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Preview counterpart of SetTemperature. It always uses 0 decimals, adds no bold span and
        /// changes no size, and it reads the passed weather instead of the stored favorite.
        /// </summary>
        private void SetTemperaturePreview(TextView temp, WeatherInfo currentWeather)
        {
            string temperature = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentWeather.temperature, 0);
            TempUnits tempunit = SingletonBase<PreferenceUtils>.Instance.CurrentTempUnit("");
            string unitstring = "°C";
            if (tempunit == TempUnits.FAHRENHEIT)
            {
                unitstring = "°F";
            }
            temp.Text = temperature + unitstring;
        }

        /// <summary>
        /// Entry point for previews. The 4x1, 2x2 and 4x3 styles go to their preview builders. The
        /// 1x1 styles are built here from inflated image, temperature, text and UV pieces, added to
        /// linearContainer in the order each case lists. Unlike the builders, this part has no
        /// try/catch, so failures reach the caller.
        /// </summary>
        public void CreatePreviewWidgetView(WeatherInfo currentWeather)
        {
           
            if (GetWidgetStyle() == WidgetStyle.Widget_4x1_SimpleTime)
            {
                CreatePreviewWidget41SimpleTimeView(currentWeather);
                return;
            }else if(GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastDaytime || GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastDays || GetWidgetStyle() == WidgetStyle.Widget_4x1_ForecastHours)
            {
                this.CreatePreviewWidget41Forecast(currentWeather);
                return;
            }
            else if(GetWidgetStyle() == WidgetStyle.Widget_2x2_Rain)
            {
                CreatePreviewWidgetRain(currentWeather);
                return;
            }else if (GetWidgetStyle() == WidgetStyle.Widget_4x3_ClockBig || GetWidgetStyle() == WidgetStyle.Widget_4x3_ClockBig_24Hours
                || GetWidgetStyle() == WidgetStyle.Widget_4x3_ClockBig_HourByHour)
            {
                CreatePreviewWidget43ClockView(currentWeather);
                return;
            }

           


            LayoutInflater inflater = (LayoutInflater)Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService);
            linearContainer.RemoveAllViews();

            View view = inflater.Inflate(Resource.Layout.widget_imagelayout, null);
            ImageView imageview = view.FindViewById<ImageView>(Resource.Id.image);
            int res = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(currentWeather.weathercode, currentWeather.partofday.Equals("d"));

            Glide.With(context.ApplicationContext).Load(res).Into(imageview);
            View tempview = inflater.Inflate(Resource.Layout.widget_imagetextlayout, null);
            TextView temp = tempview.FindViewById<TextView>(Resource.Id.widget_imagetextlayout_textview);

            SetTemperaturePreview(temp, currentWeather);
            // 24 sp bold in the preview, versus 20 sp with a bold span on the home screen.
            temp.SetTextSize(ComplexUnitType.Sp, 24);
            temp.SetTypeface(temp.Typeface, TypefaceStyle.Bold);

            View cityview = inflater.Inflate(Resource.Layout.widget_imagetextlayout, null);
            TextView city = cityview.FindViewById<TextView>(Resource.Id.widget_imagetextlayout_textview);
            // city starts with a fixed literal text rather than the stored city name. The feels
            // and wind cases overwrite it before adding it.
            city.Text = "San Fransicso"; ;

            // Width and height match the parent with weight 1, so the image takes the space the
            // other children leave. Adjusted bounds with FitCenter keep the icon's aspect ratio.
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent, 1.0f
            );
            imageview.SetAdjustViewBounds(true);
            imageview.LayoutParameters = lp;
            imageview.SetScaleType(ImageView.ScaleType.FitCenter);

            View uvView = inflater.Inflate(Resource.Layout.widget_imagetextlayout, null);

            TextView uv = uvView.FindViewById<TextView>(Resource.Id.widget_imagetextlayout_textview);

            // The UV badge shows this constant. SetUVColor receives the same value for tinting.
            int uvvalue = 11;

            uv.Text = "" + uvvalue;
            uv.SetTextSize(ComplexUnitType.Sp, 12);
            uv.Background = context.GetDrawable(Resource.Drawable.circle);

            // background is the circle Drawable just assigned, so SetUVColor colours the badge
            // itself.
            var background = uv.Background;

            LinearLayout.LayoutParams uvlp = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent
            );

            uv.LayoutParameters = uvlp;
            SingletonBase<WeatherUtils>.Instance.SetUVColor(context, background, uvvalue);

            switch (GetWidgetStyle())
            {
                case WidgetStyle.Widget_1x1_Image:
                    linearContainer.AddView(imageview);
                    break;
                case WidgetStyle.Widget_1x1_TempImage:
                    linearContainer.AddView(temp);
                    linearContainer.AddView(imageview);
                    break;
                case WidgetStyle.Widget_1x1_ImageTemp:
                    linearContainer.AddView(imageview);
                    linearContainer.AddView(temp);
                    break;
                case WidgetStyle.Widget_1x1_CityImageTemp:
                    linearContainer.AddView(city);
                    linearContainer.AddView(imageview);
                    linearContainer.AddView(temp);
                    break;
                case WidgetStyle.Widget_1x1_Temperatuur:
                    // 36 sp for the temperature-only style, replacing the 24 sp set above.
                    temp.SetTextSize(ComplexUnitType.Sp, 36);
                    linearContainer.AddView(temp);
                    break;
                case WidgetStyle.Widget_1x1_TempUvImage:
                    linearContainer.AddView(temp);
                    linearContainer.AddView(uv);
                    linearContainer.AddView(imageview);
                    break;
                case WidgetStyle.Widget_1x1_TempImageUv:
                    linearContainer.AddView(temp);
                    linearContainer.AddView(imageview);
                    linearContainer.AddView(uv);
                    break;
                case WidgetStyle.Widget_1x1_TempImageCity:
                    linearContainer.AddView(temp);
                    linearContainer.AddView(imageview);
                    linearContainer.AddView(city);
                    break;

                // The feels and wind cases reuse the city TextView for their text, so the literal
                // city text never shows alongside them.
                case WidgetStyle.Widget_1x1_TempFeelsImage:
                    {
                        var feels_string = context.GetString(Resource.String.FeelsLike);
                        linearContainer.AddView(temp);
                        city.Text = feels_string + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentWeather.feelslike, 0) + "°";
                        linearContainer.AddView(city);
                        linearContainer.AddView(imageview);
                        break;
                    }
                    case WidgetStyle.Widget_1x1_TempImageFeels:
                    {
                        var feels_string = context.GetString(Resource.String.FeelsLike);
                        linearContainer.AddView(temp);
                        linearContainer.AddView(imageview);
                        city.Text = feels_string + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(currentWeather.feelslike, 0) + "°";
                        linearContainer.AddView(city);
                        break;
                    }
                case WidgetStyle.Widget_1x1_TempImagewind:
                {
                    linearContainer.AddView(temp);
                    linearContainer.AddView(imageview);

                    var windunit = SingletonBase<WeatherUtils>.Instance.GetWindUnitString(context);
                    var winddirection = SingletonBase<WeatherUtils>.Instance.TranslateWindDirection(currentWeather.winddirection, context);
                    // Wind speed uses 1 decimal, matching the home-screen 1x1 wind styles; the
                    // text keeps the layout's default size here.
                    city.Text = winddirection + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayWind(currentWeather.windspeed, 1) + " " + windunit;

                    linearContainer.AddView(city);
                    break;
                }
                case WidgetStyle.Widget_1x1_TempwindImage:
                {
                    linearContainer.AddView(temp);

                    var windunit = SingletonBase<WeatherUtils>.Instance.GetWindUnitString(context);
                    var winddirection = SingletonBase<WeatherUtils>.Instance.TranslateWindDirection(currentWeather.winddirection, context);
                    city.Text = winddirection + " " + SingletonBase<WeatherUtils>.Instance.GetDisplayWind(currentWeather.windspeed, 1) + " " + windunit;

                    linearContainer.AddView(city);
                    linearContainer.AddView(imageview);
                    break;
                }
                // Any style not listed leaves the container empty, since it was cleared above.
                default:
                    break;
            }
        }
        #endregion //widget generate

        #endregion
    }
}
