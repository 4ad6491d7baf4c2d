/*
 * Singleton that keeps the home-screen widget list as JSON in Xamarin.Essentials preferences under
 * "WIDGET_LIST". Every operation reads the whole list through GetWidgetsList, changes the fresh
 * objects in memory and writes the whole list back, with no locking between callers. Weather
 * updates are matched to widgets by city id, with location-tracking widgets handled as one group.
 * SendUpdatesToWidgets then broadcasts an update intent to the provider class that fits each
 * matched widget's style. Failures are swallowed: lookups return null, false or an empty list, and
 * an update that throws leaves the saved list unchanged.
 */
using System;
using System.Collections.Generic;
using WeatherPortableLibrary.General;
using WeatherPortableLibrary.Data;
using Plugin.CurrentActivity;
using Android.Content;
using Weather.Data;
using Weather.Widgets;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Android.Appwidget;
using Android.App;

namespace Weather.General
{
    public class WidgetUtils : SingletonBase<WidgetUtils>
    {
        /// <summary>
        /// Private, so callers go through SingletonBase&lt;WidgetUtils&gt;.Instance, as the code
        /// below does.
        /// </summary>
        WidgetUtils()
        {
        }

        /// <summary>
        /// Each value is the interval in minutes.
        /// </summary>
        public enum WidgetUpdateTime { MINUTES_10 = 10, MINUTES_15 = 15, MINUTES_30 = 30, MINUTES_60 = 60, MINUTES_120 = 120 }

        /// <summary>
        /// Broadcast actions the widget providers filter on; the app's own actions start with the
        /// app id.
        /// </summary>
        public const string APPWIDGET_UPDATE = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string APPWIDGET_DELETED = "android.appwidget.action.APPWIDGET_DELETED";
        /// <summary>
        /// SendUpdatesToWidgets writes these action strings out literally instead of using the
        /// constants, so a change here must be repeated there.
        /// </summary>
        public const string UPDATE_WIDGETACTION = "nl.norrenex.weather.UpdateWidget";
        public const string UPDATE_WIDGET_CHECKSERVERACTION = "nl.norrenex.weather.UpdateAndCheckServer";
        public const string CREATE_WIDGETACTION = "nl.norrenex.weather.CreateWidget";
        public const string UPDATE_RAIN_IMAGE = "nl.norrenex.weather.UpdateRainImage";
        public const string UPDATE_FORCE_RAIN_IMAGE = "nl.norrenex.weather.UpdateForceRainImage";
        public const string UPDATE_FORECE_WIDGETACTION = "nl.norrenex.weather.UpdateForceWidget";
        public const string UPDATE_CLOCK_WIDGETACTION = "nl.norrenex.weather.UpdateClock";

        public WidgetInfo GetWidgetByID(int widgetId)
        {
            try
            {
                // Returns null both when no widget has the id and when reading the list fails.
                return GetWidgetsList().Find(widget => widget.Id == widgetId);
            }
            catch (Exception){}
            return null;
        }

        /// <summary>
        /// A location-tracking widget takes both the new city and the weather, but only from a
        /// tracking city, whatever that city's id is. A fixed widget takes just the weather, and
        /// only when the ids match. For example, a tracking widget ignores an update for a fixed
        /// city even if the two ids are equal. An exception anywhere, such as a widget with no
        /// city, skips the save.
        /// </summary>
        public void UpdateWeatherByCity(City city, WeatherInfo inWeather)
        {
            try
            {
                var widgetlist = GetWidgetsList();
                foreach (WidgetInfo info in widgetlist)
                {
                    if (info.favorite.city.tracklocation)
                    {
                        if (city.tracklocation)
                        {
                            info.favorite.city = city;
                            info.favorite.currentWeather = inWeather;
                            info.updateTime = DateTime.Now;
                        }
                    }
                    else if (info.favorite.city.Id == city.Id)
                    {
                        info.favorite.currentWeather = inWeather;
                        info.updateTime = DateTime.Now;
                    }
                }
                // The whole list is written back, including widgets that did not change.
                var json = JsonConvert.SerializeObject(widgetlist);
                Preferences.Set("WIDGET_LIST", json);
            }
            catch (Exception){}
        }

        /// <summary>
        /// Matching here is by id alone, so a tracking widget is updated only if its stored city id
        /// equals cityId.
        /// </summary>
        public void UpdateWeatherByCityId(string cityId,WeatherInfo inWeather)
        {
            try
            {
                var widgetlist = GetWidgetsList();
                foreach (WidgetInfo info in widgetlist)
                {
                    if (info.favorite.city.Id == cityId)
                    {
                        info.favorite.currentWeather = inWeather;
                        info.updateTime = DateTime.Now;
                    }
                }
                var json = JsonConvert.SerializeObject(widgetlist);
                Preferences.Set("WIDGET_LIST", json);
            }
            catch (Exception){}
        }


        /// <summary>
        /// Only reads the list; nothing is saved. It sends one broadcast per widget of the given
        /// city, and each broadcast carries just that widget's id, so each provider redraws one
        /// widget at a time.
        /// </summary>
        public void SendUpdatesToWidgets(string inCityId, Context context)
        {
            try
            {
                List<WidgetInfo> widgetInfos = SingletonBase<WidgetUtils>.Instance.GetWidgetsList();
                if (widgetInfos.Count > 0)
                {
                    List<WidgetInfo> widgetsToUpdated = new List<WidgetInfo>();
                    foreach (WidgetInfo info in widgetInfos)
                    {
                        if (inCityId == info.favorite.city.Id)
                        {
                            widgetsToUpdated.Add(info);
                        }
                    }
                    if (widgetsToUpdated.Count > 0)
                    {
                        for (int iWidget = 0; iWidget < widgetsToUpdated.Count; iWidget++)
                        {
                            Intent updateIntent = null;
                            // Rain widgets get the rain-image action; every other style gets the
                            // plain update action.
                            switch (widgetsToUpdated[iWidget].widgetStyle)
                            {
                                case BaseWidget.WidgetStyle.Widget_4x1_SimpleTime:
                                    updateIntent = new Intent("nl.norrenex.weather.UpdateWidget", null, context, Java.Lang.Class.FromType(typeof(AppWidget4x1)));
                                    break;
                                case BaseWidget.WidgetStyle.Widget_4x1_ForecastDaytime:
                                    updateIntent = new Intent("nl.norrenex.weather.UpdateWidget", null, context, Java.Lang.Class.FromType(typeof(AppWidget4x1Forecast24)));
                                    break;
                                case BaseWidget.WidgetStyle.Widget_4x1_ForecastDays:
                                    updateIntent = new Intent("nl.norrenex.weather.UpdateWidget", null, context, Java.Lang.Class.FromType(typeof(AppWidget4x1ForecastDays)));
                                    break;
                                case BaseWidget.WidgetStyle.Widget_4x1_ForecastHours:
                                    updateIntent = new Intent("nl.norrenex.weather.UpdateWidget", null, context, Java.Lang.Class.FromType(typeof(AppWidget4x1ForecastHours)));
                                    break;
                                case BaseWidget.WidgetStyle.Widget_2x2_Rain:
                                    updateIntent = new Intent("nl.norrenex.weather.UpdateRainImage", null, context, Java.Lang.Class.FromType(typeof(AppWidget2x2Rain)));
                                    break;
                                case BaseWidget.WidgetStyle.Widget_4x3_ClockBig:
                                    updateIntent = new Intent("nl.norrenex.weather.UpdateWidget", null, context, Java.Lang.Class.FromType(typeof(AppWidget4x3Clock)));
                                    break;
                                default:
                                    updateIntent = new Intent("nl.norrenex.weather.UpdateWidget", null, context, Java.Lang.Class.FromType(typeof(AppWidget)));
                                    break;
                            }
                            var widgets = new[] { widgetsToUpdated[iWidget].Id };
                            // Receivers must read the ids under this exact literal key.
                            updateIntent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", widgets);
                            context.SendBroadcast(updateIntent);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing matches or reading fails.
        /// </summary>
        public List<WidgetInfo> GetWidgetsByCityID(string cityid)
        {
            try
            {
                return GetWidgetsList().FindAll(widget => widget.favorite.city.Id == cityid);
            }
            catch {}
            return new List<WidgetInfo>();
        }

        /// <summary>
        /// WidgetExists reads the list once more. A missing id leaves preferences untouched.
        /// </summary>
        public void RemoveWidget(int widgetId)
        {
            try
            {
                if (WidgetExists(widgetId))
                {
                    var list = GetWidgetsList();
                    list.RemoveAll(widget => widget.Id == widgetId);
                    var jsons = JsonConvert.SerializeObject(list);
                    Preferences.Set("WIDGET_LIST", jsons);
                }
            }
            catch (Exception){}
        }

        public bool WidgetExists(int widgetId)
        {
            try
            {
                if (GetWidgetsList().Find(widget => widget.Id == widgetId) != null)
                {
                    return true;
                }
            }
            catch (Exception){}
            return false;
        }

        /// <summary>
        /// If the given widget tracks location, its weather is copied to every tracking widget.
        /// Otherwise it is copied to every widget with the same city id. The passed widget itself
        /// is never added or replaced; only matching stored entries change.
        /// </summary>
        public void Updatewidgets(WidgetInfo widget)
        {
            try
            {
                var widgetlist = GetWidgetsList();
                foreach (WidgetInfo info in widgetlist)
                {

                    if (widget.favorite.city.tracklocation)
                    {
                        if (info.favorite.city.tracklocation)
                        {
                            info.favorite.currentWeather = widget.favorite.currentWeather;
                            info.updateTime = DateTime.Now;
                        }
                    }
                    else if (widget.favorite.city.Id == info.favorite.city.Id)
                    {
                        info.favorite.currentWeather = widget.favorite.currentWeather;
                        info.updateTime = DateTime.Now;
                    }
                }
                var json = JsonConvert.SerializeObject(widgetlist);
                Preferences.Set("WIDGET_LIST", json);
            }
            catch (Exception){}
        }

        /// <summary>
        /// Collects ids of widgets whose updateTime is less than one minute old, which are those
        /// touched by a recent update call. For example, an update 30 seconds ago qualifies and one
        /// 61 seconds ago does not.
        /// </summary>
        public List<int> GetLastUpdatedWidgets()
        {
            List<int> lastUpdatedWidgets = new List<int>();
            try
            {
                var widgetlist = GetWidgetsList();
                foreach (WidgetInfo info in widgetlist)
                {
                    var diffTime = DateTime.Now - info.updateTime;
                    if (diffTime.TotalMinutes < 1)
                    {
                        lastUpdatedWidgets.Add(info.Id);
                    }
                }
            } catch (Exception) { }
            return lastUpdatedWidgets;
        }


        public void AddWidget(WidgetInfo widget)
        {
            try
            {
                // Removing first keeps ids unique, so re-adding an existing id replaces its entry
                // instead of duplicating it. RemoveWidget saves on its own, so the list is read
                // again afterwards.
                RemoveWidget(widget.Id);
                //save to list.....
                var widgetlist = GetWidgetsList();
                widgetlist.Add(widget);
                var json = JsonConvert.SerializeObject(widgetlist);
                Preferences.Set("WIDGET_LIST", json);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Each call builds new objects from storage, so changes to them reach preferences only
        /// when a caller saves the list.
        /// </summary>
        public List<WidgetInfo> GetWidgetsList()
        {
            List<WidgetInfo> widgetlist = new List<WidgetInfo>();
            try
            {
                var jsons = Preferences.Get("WIDGET_LIST", "");
                widgetlist = JsonConvert.DeserializeObject<List<WidgetInfo>>(jsons);
                // A null result is replaced by an empty list, so callers can always iterate. If
                // deserializing throws, the empty list created above is returned.
                if(widgetlist == null)
                {
                    return new List<WidgetInfo>();
                }
                return widgetlist;
            }
            catch(Exception){}
            return widgetlist;
        }
    }
}
