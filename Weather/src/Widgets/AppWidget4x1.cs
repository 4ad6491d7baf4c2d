/*
 * Provider for the 4x1 simple-time widget. Each broadcast re-arms a one-shot alarm for the start
 * of the next minute, and that alarm sends UPDATE_WIDGET_CHECKSERVERACTION back to this class. The
 * broadcast is then handed to BaseWidgetProvider, which turns that action into a background widget
 * update job. The chained alarm therefore refreshes the widget about once a minute.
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
    [BroadcastReceiver(Label = "@string/time")]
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
    [MetaDataAttribute("android.appwidget.provider", Resource = "@xml/widget4_1simpleprovider")]
    public class AppWidget4x1 : BaseWidgetProvider
    {
        public AppWidget4x1()
        {

        }

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            base.OnUpdate(context, appWidgetManager, appWidgetIds);
        }


        // Request code of the alarm's PendingIntent. Because the action and class are fixed,
        // re-arming replaces the pending alarm rather than adding one.
        int requestCode = 10003;
        private PendingIntent createClockTickIntent(Context context)
        {
            PendingIntent updateIntent = null;
            try
            {
                Intent clockIntent = new Intent(WidgetUtils.UPDATE_WIDGET_CHECKSERVERACTION, null, context, typeof(AppWidget4x1));

                updateIntent = PendingIntent.GetBroadcast(context, requestCode, clockIntent, PendingIntentFlags.UpdateCurrent);

            }
            catch (Exception e)
            {

                // On failure the error is reported to analytics and null is returned to the alarm
                // registration.
                AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ERROR, AnalyticsUtils.Instance.KEY_WIDGET_FAILED, e.ToString());
            }

            return updateIntent;
        }


        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            long triggerAtMillis = 0;
            var calendar = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default);
            // Only the seconds are zeroed and the milliseconds stay. So 10:15:42.300 becomes
            // 10:15:00.300, and adding 60000 ms gives 10:16:00.300, just after the minute turns.
            calendar.Set(Java.Util.CalendarField.Second, 0);
            triggerAtMillis = calendar.TimeInMillis + ((1) * 60000);
            // Set the alarm for 'triggerAtMillis'
            registerOneTimeAlarm(context, createClockTickIntent(context), triggerAtMillis, false);

            base.OnReceive(context, intent);
        }
    }
}
