/*
 * Provider for the 4x3 big clock widgets. Each broadcast re-arms a one-shot alarm at the start of
 * the next minute that sends UPDATE_WIDGET_CHECKSERVERACTION back here, and then
 * BaseWidgetProvider handles the broadcast. Its filter also accepts UPDATE_FORECE_WIDGETACTION,
 * which the refresh area of a clock layout sends. That lets a tapped clock be updated with its
 * stamp aged.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Weather.General;
using Weather.Widgets;

namespace Weather.Widgets
{
    [BroadcastReceiver(Label = "@string/widgetlarge")]
    [IntentFilter(new string[]
    {
        "android.intent.action.BOOT_COMPLETED",
        "android.intent.action.LOCKED_BOOT_COMPLETED",
        "android.intent.action.QUICKBOOT_POWERON",
        WidgetUtils.APPWIDGET_UPDATE,
        WidgetUtils.APPWIDGET_DELETED,
        WidgetUtils.UPDATE_WIDGETACTION,
        WidgetUtils.UPDATE_WIDGET_CHECKSERVERACTION,
        WidgetUtils.CREATE_WIDGETACTION,
        WidgetUtils.UPDATE_FORECE_WIDGETACTION
    })]
    [MetaDataAttribute("android.appwidget.provider", Resource = "@xml/widget4_3clockprovider")]
    public class AppWidget4x3Clock : BaseWidgetProvider
    {
        public AppWidget4x3Clock()
        {

        }

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            base.OnUpdate(context, appWidgetManager, appWidgetIds);
        }

        // Request code for the minute alarm's PendingIntent. Re-arming with the same code, action
        // and class replaces the pending alarm.
        int requestCode = 10006;
        private PendingIntent createClockTickIntent(Context context)
        {
            PendingIntent updateIntent = null;
            try
            {
                Intent clockIntent = new Intent(WidgetUtils.UPDATE_WIDGET_CHECKSERVERACTION, null, context, typeof(AppWidget4x3Clock));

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
            long triggerAtMillis = 0;
            var calendar = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default);
            // Seconds are zeroed while the milliseconds are kept. So 21:07:59.040 becomes
            // 21:07:00.040, and adding 60000 ms gives 21:08:00.040: one alarm per minute boundary.
            calendar.Set(Java.Util.CalendarField.Second, 0);
            triggerAtMillis = calendar.TimeInMillis + ((1) * 60000);
            // Set the alarm for 'triggerAtMillis'
            registerOneTimeAlarm(context, createClockTickIntent(context), triggerAtMillis, false);

            base.OnReceive(context, intent);
        }
    }
}
