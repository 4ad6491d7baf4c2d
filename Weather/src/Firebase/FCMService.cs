/*
 * Receives Firebase token refreshes and push data messages. A new token is stored in preferences,
 * and then the current notification info is saved again. Data messages are routed by their numeric
 * "alarmtype". Default weather alerts are either queued as NotificationService work or shown at
 * once. Rain alerts are shown directly unless their timestamp was already seen. GPS-update and
 * severe-weather messages are always queued. Any exception during handling is swallowed, so a bad
 * payload is dropped silently.
 */
using System;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Firebase.Messaging;
using Weather.Data;
using Weather.General;

namespace Weather.Firebase
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT", "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FCMService : FirebaseMessagingService
    {
        public FCMService(){}

        public override void OnNewToken(string token)
        {
            // The id is stored before the info is saved again, so any read of the stored id during
            // that save sees the new token.
            SingletonBase<PreferenceUtils>.Instance.SetFireBaseId(token);
            NotificationInfo info = SingletonBase<NotificationUtils>.Instance.GetCurrentNotificationInfo();
            SingletonBase<NotificationUtils>.Instance.SaveNotificationInfo(info, true);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                var datas = message.Data;
                // Messages without an "alarmtype" key are ignored.
                if (datas.TryGetValue("alarmtype", out string alarmTypeText))
                {
                    int alarmType = 0;
                    // A non-numeric value leaves alarmType at 0, which matches no case, so the
                    // message is dropped.
                    int.TryParse(alarmTypeText, out alarmType);
                    Intent intent = new Intent();
                    // The parsed type goes with any queued work as the "alarmtype" extra.
                    intent.PutExtra("alarmtype", alarmType);
                    switch (alarmType)
                    {
                        case (int)Alarm.AlarmType.DEFAULT_WEATHERALARM:
                            //normal alert
                            var notificationinfo = SingletonBase<NotificationUtils>.Instance.GetCurrentNotificationInfo();
                            // If NeedToShowNotification reports true, the work is queued.
                            // Otherwise the weather notification is shown right away, but only
                            // when default weather alerts are enabled for this info.
                            if (SingletonBase<NotificationUtils>.Instance.NeedToShowNotification(notificationinfo))
                            {
                                Notifications.NotificationService.EnqueueWork(ApplicationContext, intent);
                            }
                            else if (SingletonBase<NotificationUtils>.Instance.isNotifyEnabled(notificationinfo, Alarm.AlarmType.DEFAULT_WEATHERALARM))
                            {
                                SingletonBase<NotificationUtils>.Instance.ShowWeatherNotification(this);
                            }
                            break;
                        case (int)Alarm.AlarmType.RAIN_ALARM:
                            //Rain alert
                            string message_rain = "";
                            string icon_rain = "";
                            string lastreceived_rain = "";
                            datas.TryGetValue("value", out message_rain);
                            datas.TryGetValue("icon", out icon_rain);
                            datas.TryGetValue("timestamp", out lastreceived_rain);
                            // The timestamp deduplicates rain alerts: one matching the last stored
                            // timestamp is not shown again. The timestamp is stored either way.
                            if (Xamarin.Essentials.Preferences.Get("lastrainalert", "") != lastreceived_rain)
                            {
                                SingletonBase<NotificationUtils>.Instance.ShowRainNotification(this, message_rain, icon_rain, lastreceived_rain, "");
                            }
                            Xamarin.Essentials.Preferences.Set("lastrainalert", lastreceived_rain);
                            break;
                        // Lightning and earthquake types reach the default case and do nothing.
                        case (int)Alarm.AlarmType.GPSUPATE_ALARM:
                            //GPS UPdate
                            Notifications.NotificationService.EnqueueWork(ApplicationContext, intent);
                            break;
                        case (int)Alarm.AlarmType.SEVEREWEATHER_ALARM:
                            Notifications.NotificationService.EnqueueWork(ApplicationContext, intent);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception){ }
        }
    }
}
