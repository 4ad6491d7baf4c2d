/*
 * Drives the 2x2 rain widget. Every broadcast it receives first re-arms a one-shot alarm five
 * minutes ahead, and that alarm sends UPDATE_RAIN_IMAGE back to this same receiver, so the refresh
 * chain keeps itself going. Rain-image and forced-rain actions are handled here by queuing two
 * background jobs, one for the rain image and one for the general widget update; both get the
 * target ids and this class's full name. Every other action goes to BaseWidgetProvider. A forced
 * refresh also ages the stored stamps of the listed widgets before the jobs are queued.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Weather.General;
using Weather.Widgets;

namespace Weather.Widgets
{
    [BroadcastReceiver(Label = "@string/chart_rain_title")]
    [IntentFilter(new string[]
    {
        "android.intent.action.BOOT_COMPLETED",
        "android.intent.action.LOCKED_BOOT_COMPLETED",
        "android.intent.action.QUICKBOOT_POWERON",
        WidgetUtils.APPWIDGET_UPDATE,
        WidgetUtils.APPWIDGET_DELETED,
        WidgetUtils.UPDATE_WIDGETACTION,
        WidgetUtils.UPDATE_WIDGET_CHECKSERVERACTION,
        WidgetUtils.UPDATE_RAIN_IMAGE,
        WidgetUtils.CREATE_WIDGETACTION,
        WidgetUtils.UPDATE_FORCE_RAIN_IMAGE
    })]
    [MetaDataAttribute("android.appwidget.provider", Resource = "@xml/widget2x2rainprovider")]
    public class AppWidget2x2Rain : BaseWidgetProvider
    {
        public AppWidget2x2Rain()
        {
        }

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            base.OnUpdate(context, appWidgetManager, appWidgetIds);
        }

        // Request code for the alarm's PendingIntent. Together with the fixed action and target
        // class it identifies a single PendingIntent, so each re-arm replaces the pending alarm
        // instead of adding another.
        int requestCode = 10002;
        // Builds the broadcast that the alarm delivers. UpdateCurrent reuses a matching existing
        // PendingIntent and replaces its extras. On failure the error goes to analytics and null
        // is returned.
        private PendingIntent createClockTickIntent(Context context)
        {
            PendingIntent updateIntent = null;
            try
            {
                Intent clockIntent = new Intent(WidgetUtils.UPDATE_RAIN_IMAGE, null, context, typeof(AppWidget2x2Rain));

                updateIntent = PendingIntent.GetBroadcast(context, requestCode, clockIntent, PendingIntentFlags.UpdateCurrent);

            }
            catch (Exception e)
            {

                AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ERROR, AnalyticsUtils.Instance.KEY_WIDGET_FAILED, e.ToString());
            }

            return updateIntent;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Wall-clock now plus 5 × 60000 = 300000 ms, so 12:00:10 gives 12:05:10. The alarm is
            // armed before any action check, so even a broadcast that is ignored or fails
            // schedules the next tick.
            long triggerAtMillis = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default).TimeInMillis + ((5) * 60000);

            // Set the alarm for 'triggerAtMillis'
            registerOneTimeAlarm(context, createClockTickIntent(context), triggerAtMillis, false);
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);

            try
            {
                if (intent.Action == WidgetUtils.UPDATE_RAIN_IMAGE || intent.Action == WidgetUtils.UPDATE_FORCE_RAIN_IMAGE)
                {
                    // Taps send one id under this literal key, while the alarm's intent carries no
                    // extras and so falls back to every instance of this provider. With no
                    // instances at all, nothing beyond the alarm happens.
                    int[] appWidgetIds = intent.GetIntArrayExtra("AppWidgetManager.ExtraAppwidgetIds");
                    if (appWidgetIds == null)
                    {
                        ComponentName thisAppWidget = new ComponentName(context, Class);
                        appWidgetIds = appWidgetManager.GetAppWidgetIds(thisAppWidget);
                    }
                    if ((appWidgetIds == null) || (appWidgetIds.Length == 0))
                        return;

                    if (intent.Action == WidgetUtils.UPDATE_FORCE_RAIN_IMAGE && appWidgetIds.Length != 0)
                    {
                        for (int i = 0; i < appWidgetIds.Length; i++)
                        {
                            var widget = WidgetUtils.Instance.GetWidgetByID(appWidgetIds[i]);
                            if (widget != null)
                            {
                                // Both stamps move back 120 minutes, so 14:30 becomes 12:30, and
                                // the widget is passed back to AddWidget. Ids that WidgetUtils
                                // returns no widget for are left alone.
                                widget.updateTime = widget.updateTime.AddMinutes(-120);
                                widget.updateRainTime = widget.updateRainTime.AddMinutes(-120);
                                WidgetUtils.Instance.AddWidget(widget);
                            }
                        }
                    }

                    String widgetClassName = GetType().FullName;
                    Intent updateIntent = new Intent(context.ApplicationContext, typeof(UpdateRainImageService));
                    updateIntent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", appWidgetIds);
                    updateIntent.PutExtra("class", widgetClassName);

                    // The rain image job is queued before the general update job, and both receive
                    // the same ids and class name.
                    UpdateRainImageService.EnqueueWork(context.ApplicationContext, updateIntent);
            
                    updateIntent = new Intent(context.ApplicationContext, typeof(UpdateWidgetService));
                    updateIntent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", appWidgetIds);
                    updateIntent.PutExtra("class", widgetClassName);

                    UpdateWidgetService.EnqueueWork(context.ApplicationContext, updateIntent);

                }
                else
                    base.OnReceive(context, intent);
            }
            catch (Exception)
            {
                
            }
        }

        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            base.OnDeleted(context, appWidgetIds);
        }
    }
}
