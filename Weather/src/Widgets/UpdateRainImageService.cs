/*
 * Background job that downloads a fresh rain radar image for each requested widget whose refresh
 * interval has passed. It then broadcasts an update action so the widget provider redraws those
 * widgets. The widget IDs and the provider's type name arrive as intent extras. Per-widget
 * settings and the last download time live in WidgetInfo records that are read and saved through
 * WidgetUtils.
 */
using System;
using Android.App;
using Android.Content;
using Weather.Data;
using Weather.General;

namespace Weather.Widgets
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE", Name = "weather.UpdateRainImageService")]
    class UpdateRainImageService : Android.Support.V4.App.JobIntentService
    {
        const int WEATHER_RAINID = 3334;

        /// <summary>
        /// Uses one fixed job ID for this class; enqueue errors are only logged.
        /// </summary>
        public static void EnqueueWork(Context context, Intent work)
        {
            var intentClass = Java.Lang.Class.FromType(typeof(UpdateRainImageService));
            try
            {
                EnqueueWork(context, intentClass, WEATHER_RAINID, work);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: {0}", ex.Message);
            }
        }

        protected override void OnHandleWork(Intent work)
        {
            try
            {
                int[] appWidgetIds = work.GetIntArrayExtra("AppWidgetManager.ExtraAppwidgetIds");


                for (int i = 0; i < appWidgetIds.Length; i++)
                {
                    WidgetInfo widgetInfo = WidgetUtils.Instance.GetWidgetByID(appWidgetIds[i]);
                    if (widgetInfo != null)
                    {
                        // Widgets without a favourite city and its current weather are skipped,
                        // because the download needs the city and its time zone.
                        if ((widgetInfo.favorite != null) && (widgetInfo.favorite.city != null) && (widgetInfo.favorite.currentWeather != null))
                        {
                            // Elapsed minutes are compared with the widget's interval: a last
                            // download at 10:00, an interval of 15 and a current time of 10:14
                            // give 14, so no download happens.
                            if ((DateTime.Now - widgetInfo.updateRainTime).TotalMinutes >= (int)widgetInfo.updateMinutes)
                            {
                                // update widget
                                string filename = WeatherUtils.Instance.DownloadLatestRainImage(ApplicationContext, widgetInfo.favorite.city, widgetInfo.favorite.currentWeather.timezone, widgetInfo.bkStyle);
                                // An empty file name means the download failed, so it is tried
                                // once more.
                                if (filename.Length == 0)
                                {
                                    filename = WeatherUtils.Instance.DownloadLatestRainImage(ApplicationContext, widgetInfo.favorite.city, widgetInfo.favorite.currentWeather.timezone, widgetInfo.bkStyle);
                                }
                                if (filename.Length > 0)
                                {
                                    // Only a successful download stamps the time and saves the
                                    // record, so a widget whose download failed is tried again on
                                    // the next run.
                                    widgetInfo.updateRainTime = DateTime.Now;
                                    WidgetUtils.Instance.AddWidget(widgetInfo);
                                }
                            }
                        }
                    }
                }

                // The broadcast goes to the class named in the "class" extra and carries the same
                // IDs. A missing ID array throws earlier, and then nothing is sent.
                var classToFind = Type.GetType(work.GetStringExtra("class"));
                var tellWidgetSameProvider = new Intent("nl.norrenex.weather.UpdateWidget", null, this, classToFind);
                tellWidgetSameProvider.PutExtra("AppWidgetManager.ExtraAppwidgetIds", appWidgetIds);
                SendBroadcast(tellWidgetSameProvider);

            }
            catch (Exception)
            {

            }
        }
    }
}
