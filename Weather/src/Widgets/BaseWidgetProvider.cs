/*
 * Shared base for the app's widget providers. OnReceive resolves the target ids, taking them from
 * an extra or else from every instance of the concrete class, and routes by action: it either
 * rebuilds the layouts in place or queues UpdateWidgetService with the ids and the concrete
 * class's full name. Rebuilding runs through onUpdate, then the virtual OnUpdate that subclasses
 * forward back here, then BuildRemoteViews. BuildRemoteViews picks a layout per stored widget
 * style, wires the tap targets and calls CreateWidgetView before pushing each view.
 * registerOneTimeAlarm is the helper the subclasses use to keep their refresh alarms chained.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Weather.Data;
using Weather.General;

namespace Weather.Widgets
{
    public class BaseWidgetProvider : AppWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            // Every rebuild ends here, because the shown subclass overrides only call back into
            // this method.
            BuildRemoteViews(context, appWidgetManager, appWidgetIds);
        }

        /// <summary>
        /// Lower-case entry point used by OnReceive. When no ids are given it asks the manager for
        /// every instance of the concrete class. It then goes through the virtual OnUpdate, so any
        /// subclass override still runs.
        /// </summary>
        void onUpdate(Context context, int[] appWidgetIds)
        {
            var appWidgetManager = AppWidgetManager.GetInstance(context);

            var widgets = new ComponentName(context, Class.Name);

            if (appWidgetIds == null)
            {
                appWidgetIds = appWidgetManager.GetAppWidgetIds(widgets);
            }

            OnUpdate(context, appWidgetManager, appWidgetIds);
        }

        /// <summary>
        /// triggerAtMillis is an absolute RTC time in milliseconds. The API chosen depends
        /// on the OS level: exact from KitKat on, and also firing in Doze from M on. triggerNow is
        /// ignored.
        /// </summary>
        public void registerOneTimeAlarm(Context context, PendingIntent pendingintent, long triggerAtMillis, bool triggerNow)
        {
            try
            {
                BuildVersionCodes currentapiVersion = Build.VERSION.SdkInt;

                // "alarm" is the system service name behind Context.AlarmService. The Rtc type
                // below uses wall-clock time and does not wake a sleeping device; such alarms fire
                // once the device wakes.
                AlarmManager alarmMgr = (AlarmManager)context.GetSystemService("alarm");

                // The three ranges are below KitKat, KitKat up to M, and M onward. They cover
                // every API level, so exactly one scheduling call is made.
                if (currentapiVersion < BuildVersionCodes.Kitkat)
                {
                    alarmMgr.Set(AlarmType.Rtc, triggerAtMillis, pendingintent);
                }
                else if (BuildVersionCodes.Kitkat <= currentapiVersion && currentapiVersion < BuildVersionCodes.M)
                {
                    alarmMgr.SetExact(AlarmType.Rtc, triggerAtMillis, pendingintent);
                }
                else if (currentapiVersion >= BuildVersionCodes.M)
                {
                    alarmMgr.SetExactAndAllowWhileIdle(AlarmType.Rtc, triggerAtMillis, pendingintent);
                }
            }
            catch (Exception e)
            {
                // Failure is reported to analytics and swallowed, so the caller's broadcast
                // handling continues without a scheduled alarm.
                AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ERROR, AnalyticsUtils.Instance.KEY_WIDGET_FAILED, e.ToString());
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                var appWidgetManager = AppWidgetManager.GetInstance(context);

                var widgets = new ComponentName(context, Class);

                // The app's own broadcasts carry the ids under its literal key, the system's
                // under the platform key.
                var appWidgetIds = intent.GetIntArrayExtra("AppWidgetManager.ExtraAppwidgetIds") ?? intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);

                // When neither extra holds ids, as with the subclass alarms, the broadcast targets
                // every instance of the concrete provider class.
                if (appWidgetIds == null)
                {
                    appWidgetIds = appWidgetManager.GetAppWidgetIds(widgets);
                }

                // If there are no instances of this type, nothing is done; the alarm has already
                // been re-armed by the subclass. A deleted last instance still reaches OnDeleted.
                if (appWidgetIds.Length == 0 && intent.Action != WidgetUtils.APPWIDGET_DELETED)
                {
                    return;
                }

                // This branch is tested first, so APPWIDGET_UPDATE, which a later branch also
                // lists, always takes this in-place rebuild.
                if (intent.Action == WidgetUtils.UPDATE_WIDGETACTION || intent.Action == WidgetUtils.APPWIDGET_UPDATE
                    || intent.Action == "android.intent.action.LOCKED_BOOT_COMPLETED" || intent.Action == "android.intent.action.BOOT_COMPLETED")
                {
                    onUpdate(context, appWidgetIds);
                    return;
                }
                else if (intent.Action == WidgetUtils.CREATE_WIDGETACTION)
                {
                    // A new widget has its layout built immediately and then gets a background
                    // UpdateWidgetService job for the same ids. The class name identifies which
                    // provider the job is for.
                    onUpdate(context, appWidgetIds);

                    var widgetClassName = GetType().FullName;
                    Intent updateIntent = new Intent(context.ApplicationContext, typeof(UpdateWidgetService));
                    updateIntent.PutExtra("class", widgetClassName);
                    updateIntent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", appWidgetIds);
                
                    UpdateWidgetService.EnqueueWork(context.ApplicationContext, updateIntent);

                    return;
                }

                else if (intent.Action == WidgetUtils.UPDATE_WIDGET_CHECKSERVERACTION || intent.Action == WidgetUtils.UPDATE_CLOCK_WIDGETACTION
                    || intent.Action == WidgetUtils.APPWIDGET_UPDATE || intent.Action == WidgetUtils.UPDATE_FORECE_WIDGETACTION)
                {

                    var widgetClassName = GetType().FullName;
                    Intent updateIntent = new Intent(context.ApplicationContext, typeof(UpdateWidgetService));
                    updateIntent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", appWidgetIds);
                    updateIntent.PutExtra("class", widgetClassName);

                    // A forced refresh ages only the first id's stored stamp, by 120 minutes, so
                    // 09:45 becomes 07:45. The clock's refresh tap sends exactly one id, so that
                    // id is the tapped widget.
                    if (intent.Action == WidgetUtils.UPDATE_FORECE_WIDGETACTION && appWidgetIds.Length != 0)
                    {
                        var widget = WidgetUtils.Instance.GetWidgetByID(appWidgetIds[0]);
                        if (widget != null)
                        {
                            widget.updateTime = widget.updateTime.AddMinutes(-120);
                            WidgetUtils.Instance.AddWidget(widget);
                        }
                    }
                    UpdateWidgetService.EnqueueWork(context.ApplicationContext, updateIntent);

                    return;
                }
                else
                {
                    // Any other action goes to AppWidgetProvider's own dispatch, which calls the
                    // matching lifecycle override for the platform's widget actions.
                    base.OnReceive(context, intent);
                }

            }
            catch (Exception e)
            {
                // Any failure while routing is reported to analytics, and handling of the
                // broadcast ends there.
                AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ERROR, AnalyticsUtils.Instance.KEY_WIDGET_FAILED, e.ToString());
            }
        }

        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            base.OnDeleted(context, appWidgetIds);

            // Each deleted id is handed to WidgetUtils.RemoveWidget. appWidgetIds must not be
            // null, because Length is read directly.
            for (int x = 0; x < appWidgetIds.Length; x++)
            {
                WidgetUtils.Instance.RemoveWidget(appWidgetIds[x]);
            }
        }

        public override void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
            int minWidth = newOptions.GetInt(AppWidgetManager.OptionAppwidgetMaxHeight);
            int maxHeight= newOptions.GetInt(AppWidgetManager.OptionAppwidgetMaxHeight);
        }

        /// <summary>
        /// Builds and pushes a view for each id in turn. A null array does nothing, and ids that
        /// WidgetUtils does not know, or returns no widget for, are skipped. Because the try
        /// surrounds the whole loop, one exception is reported to analytics and the ids after it
        /// are left unrefreshed.
        /// </summary>
        void BuildRemoteViews(Context context, AppWidgetManager appwidgetmanager, int[] appWidgetIds)
        {
            try
            {
                if (appWidgetIds == null)
                    return;

                for (int x = 0; x < appWidgetIds.Length; x++)
                {
                    if (WidgetUtils.Instance.WidgetExists(appWidgetIds[x]))
                    {
                        var widget = WidgetUtils.Instance.GetWidgetByID(appWidgetIds[x]);
                        if (widget != null)
                        {
                            RemoteViews WidgetView = null;
                            // The layout follows the stored style. Simple time has its own layout,
                            // the three 4x1 forecast styles share a table layout, rain has its
                            // own, and the three 4x3 clock styles share one. Any other style gets
                            // the card layout with its top container emptied.
                            if (widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x1_SimpleTime)
                            {
                                WidgetView = new Android.Widget.RemoteViews(context.PackageName, Resource.Layout.widget4x1_simpletimeprovider);

                            }
                            else if (widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x1_ForecastDaytime || widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x1_ForecastDays ||
                                widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x1_ForecastHours)
                            {
                                WidgetView = new Android.Widget.RemoteViews(context.PackageName, Resource.Layout.widget4x1_tableviewprovider);

                            }
                            else if (widget.widgetStyle == BaseWidget.WidgetStyle.Widget_2x2_Rain)
                            {
                                WidgetView = new Android.Widget.RemoteViews(context.PackageName, Resource.Layout.widget2x2_rainprovider);

                            }
                            else if (widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig || widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig_24Hours ||
                                widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig_HourByHour)
                            {
                                WidgetView = new Android.Widget.RemoteViews(context.PackageName, Resource.Layout.widget4x3_clockprovider);
                            }
                            else
                            {
                                WidgetView = new Android.Widget.RemoteViews(context.PackageName, Resource.Layout.widget4x4_cardprovider);
                                WidgetView.RemoveAllViews(Resource.Id.topLayout);
                            }

                            // This is the area that opens the app. The clock and rain layouts move
                            // it to their own container so the refresh area can take a separate
                            // tap.
                            int openAppAreaId = Resource.Id.topLayout;


                            PendingIntent pendingintent = null;
                            if (widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig || widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig_24Hours ||
                                widget.widgetStyle == BaseWidget.WidgetStyle.Widget_4x3_ClockBig_HourByHour)
                            {
                                openAppAreaId = Resource.Id.refreshlayout;
                                Intent intent = new Intent(WidgetUtils.UPDATE_FORECE_WIDGETACTION, null, context, typeof(AppWidget4x3Clock));
                                // The tapped widget's id goes along, so that one is forced. It is
                                // also the request code, so each instance gets its own
                                // PendingIntent instead of overwriting the others through
                                // UpdateCurrent.
                                intent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", new int[] { appWidgetIds[x] });
                                pendingintent = PendingIntent.GetBroadcast(context, appWidgetIds[x], intent, PendingIntentFlags.UpdateCurrent);
                                WidgetView.SetOnClickPendingIntent(Resource.Id.refresharea, pendingintent);
                            }
                            else if (widget.widgetStyle == BaseWidget.WidgetStyle.Widget_2x2_Rain)
                            {
                                openAppAreaId = Resource.Id.rainlayout;
                                Intent intent = new Intent(WidgetUtils.UPDATE_FORCE_RAIN_IMAGE, null, context, typeof(AppWidget2x2Rain));
                                intent.PutExtra("AppWidgetManager.ExtraAppwidgetIds", new int[] { appWidgetIds[x] });
                                pendingintent = PendingIntent.GetBroadcast(context, appWidgetIds[x], intent, PendingIntentFlags.UpdateCurrent);
                                WidgetView.SetOnClickPendingIntent(Resource.Id.refresharea, pendingintent);
                            }

                            // The widget id is used both as the WIDGETACTION_ID extra and as the
                            // request code, so each instance opens the app with its own id.
                            // Sharing that code with the refresh broadcast does not clash, because
                            // activity and broadcast PendingIntents are kept apart.
                            Intent appIntent = new Intent(context, typeof(MainActivity));
                            appIntent.PutExtra("WIDGETACTION_ID", appWidgetIds[x]);
                            pendingintent = PendingIntent.GetActivity(context, appWidgetIds[x], appIntent, PendingIntentFlags.UpdateCurrent);

                            WidgetView.SetOnClickPendingIntent(openAppAreaId, pendingintent);

                            // CreateWidgetView runs on WidgetView before UpdateAppWidget sends it,
                            // so whatever it sets on the view is part of the pushed update.
                            SmallWidget smallwidget = new SmallWidget(widget, WidgetView, appwidgetmanager, context);
                            smallwidget.CreateWidgetView();

                            appwidgetmanager.UpdateAppWidget(appWidgetIds[x], WidgetView);

                        }
                    }


                }
            }
            catch (Exception e)
            {
                AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ERROR, AnalyticsUtils.Instance.KEY_WIDGET_FAILED, e.ToString());
            }
        }
    }
}
