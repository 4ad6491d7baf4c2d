/*
 * Puts the home-screen weather widget on a repeating five-minute refresh cycle. Each broadcast
 * that reaches the receiver asks for a one-time alarm five minutes ahead and then passes the
 * intent to the base widget provider for normal handling. The alarm's intent is aimed back at this
 * same receiver with an action listed in its filter, so every tick leads to the next request.
 */
using System;
using System.Net.Http;

using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Plugin.CurrentActivity;

using Weather.Widgets;

using Xamarin.Essentials;

namespace Weather
{
    [BroadcastReceiver(Label = "@string/widgetsmall", Name = "weather.AppWidget")]
    [IntentFilter(new string[] { "android.intent.action.BOOT_COMPLETED", "android.intent.action.LOCKED_BOOT_COMPLETED", "android.intent.action.QUICKBOOT_POWERON", "android.appwidget.action.APPWIDGET_UPDATE", "android.appwidget.action.APPWIDGET_DELETED", "nl.norrenex.weather.UpdateWidget", "nl.norrenex.weather.UpdateAndCheckServer", "nl.norrenex.weather.CreateWidget" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider")]
    public class AppWidget : BaseWidgetProvider
    {
        // A fixed request code, so each call to createClockTickIntent resolves to the same
        // PendingIntent rather than adding a new one.
        private int requestCode = 10001;

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            base.OnUpdate(context, appWidgetManager, appWidgetIds);
        }

        private PendingIntent createClockTickIntent(Context context)
        {
            Intent intent = new Intent("nl.norrenex.weather.UpdateAndCheckServer", null, context, typeof(AppWidget));
            // With UpdateCurrent, repeated calls reuse the same PendingIntent for this request code
            // and only refresh its extras.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, requestCode, intent, PendingIntentFlags.UpdateCurrent);
            return pendingIntent;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug("Rentaro", "From: " + intent.Action);
            // The current time in milliseconds plus 5 × 60 × 1000 = 300,000 ms, which is five
            // minutes from now.
            long triggerAtMillis = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default).TimeInMillis + (5 * (1000L * 60));
            registerOneTimeAlarm(context, createClockTickIntent(context), triggerAtMillis, false);
            base.OnReceive(context, intent);
        }

        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            base.OnDeleted(context, appWidgetIds);
        }
    }
}
