/*
 * Provider for the 4x1 hour-by-hour forecast widget. Every broadcast first re-arms a one-shot
 * alarm five minutes ahead that sends UPDATE_WIDGET_CHECKSERVERACTION back here.
 * BaseWidgetProvider then handles the broadcast, and for that action it queues a background update
 * job for every instance of this provider.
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
    [BroadcastReceiver(Label = "@string/widgethours")]
    [IntentFilter(new string[]
    {
        "android.intent.action.BOOT_COMPLETED",
        "android.intent.action.LOCKED_BOOT_COMPLETED",
        "android.intent.action.QUICKBOOT_POWERON",
        WidgetUtils.APPWIDGET_UPDATE,
        WidgetUtils.APPWIDGET_DELETED,
        WidgetUtils.UPDATE_WIDGETACTION,
        WidgetUtils.UPDATE_WIDGET_CHECKSERVERACTION,
        WidgetUtils.CREATE_WIDGETACTION
    })]
    [MetaDataAttribute("android.appwidget.provider", Resource = "@xml/widget4_1forecasthourbyhour")]
    class AppWidget4x1ForecastHours : BaseWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            base.OnUpdate(context, appWidgetManager, appWidgetIds);
        }

        // Request code for the alarm PendingIntent. The same code, action and class give the same
        // PendingIntent, so each re-arm replaces the earlier alarm.
        int requestCode = 10007;
        private PendingIntent createClockTickIntent(Context context)
        {
            PendingIntent updateIntent = null;
            try
            {
                Intent clockIntent = new Intent(WidgetUtils.UPDATE_WIDGET_CHECKSERVERACTION, null, context, typeof(AppWidget4x1ForecastHours));

                updateIntent = PendingIntent.GetBroadcast(context, requestCode, clockIntent, PendingIntentFlags.UpdateCurrent);

            }
            catch (Exception e)
            {

                // The failure is reported to analytics and null is returned, and that null is what
                // gets passed on to registerOneTimeAlarm.
                AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ERROR, AnalyticsUtils.Instance.KEY_WIDGET_FAILED, e.ToString());
            }

            return updateIntent;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Now plus 300000 ms, so 23:58:00 gives 00:03:00 of the next day. The millisecond
            // arithmetic crosses midnight without special handling.
            long triggerAtMillis = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default).TimeInMillis + ((5) * 60000);

            // Set the alarm for 'triggerAtMillis'
            registerOneTimeAlarm(context, createClockTickIntent(context), triggerAtMillis, false);

            base.OnReceive(context, intent);
        }

        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            base.OnDeleted(context, appWidgetIds);
        }
    }
}
