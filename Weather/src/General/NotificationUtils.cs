/*
 * Builds, stores and posts the app's weather, rain and severe-weather notifications. Settings live
 * as one NotificationInfo JSON under the NotificationInfo preference key:
 * GetCurrentNotificationInfo reads it, and SaveNotificationInfo writes it, building defaults from
 * null and optionally posting the alarms to the registration URL. The alarms list is positional: 0
 * default weather, 1 rain, 2 lightning, 3 severe weather, 4 GPS update, 5 earthquake. The enabled
 * and vibrate lookups depend on that order. Each Show method creates its channel on Android O and
 * later, fills a RemoteViews layout over the theme background from SetBackgroundColor, posts the
 * notification and lets Glide add the image afterwards. Most methods swallow exceptions, so a
 * failure means no notification rather than a crash.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request.Target;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weather.Data;
using WeatherPortableLibrary.Data;

namespace Weather.General
{
    public class NotificationUtils : SingletonBase<NotificationUtils>
    {
        /// <summary>
        /// These are the channel ids for the three kinds of notification; on Android O and later a
        /// channel's settings belong to its id.
        /// </summary>
        string WeatherChannelIdStr = "nl.norrenex.Weather_1001";
        string RainChannelIdStr = "nl.norrenex.Weather_1002";
        string SevereWeatherIdStr = "nl.norrenex.Weather_1003";
        /// <summary>
        /// Weather and rain notifications post under fixed ids, so each new one replaces the last
        /// of its kind. severenotificationid serves only as the request code of the severe alert's
        /// PendingIntent.
        /// </summary>
        int weathernotificationid = 11123;
        int rainnotificationid = 11124;
        int severenotificationid = 11125;

        private NotificationUtils()
        {
        }

        /// <summary>
        /// Older saved lists are extended: 4 alarms gain a disabled GPS update alarm and a disabled
        /// earthquake alarm, and 5 alarms gain only the earthquake one, so indexes 4 and 5 exist
        /// afterwards. The additions stay only in the returned object until a caller saves it. If
        /// the stored JSON is missing or unreadable, the method ends in the catch and returns null.
        /// </summary>
        public NotificationInfo GetCurrentNotificationInfo()
        {
            NotificationInfo info = new NotificationInfo();
            try
            {
                info = JsonConvert.DeserializeObject<NotificationInfo>(Xamarin.Essentials.Preferences.Get("NotificationInfo", ""));
                if (info.alarms.Count == 4)
                {
                    Alarm alarm = new Alarm(Alarm.AlarmType.GPSUPATE_ALARM);
                    alarm.enabled = false;
                    info.alarms.Add(alarm);
                }

                if (info.alarms.Count == 5)
                {
                    Alarm alarm = new Alarm(Alarm.AlarmType.EARTHQUAKE_ALARM);
                    alarm.enabled = false;
                    info.alarms.Add(alarm);
                }
                return info;

            }
            catch (Exception e)
            {
                
            }
            return null;

           
        }

       

        /// <summary>
        /// Acts only when the default weather alarm is on and the city matches the saved one by Id,
        /// or both cities track the device location. The info is saved before
        /// ShowWeatherNotification runs because that method reads the settings back from
        /// preferences; swapping the two calls would show the old weather. This save skips the
        /// remote update.
        /// </summary>
        public void UpdateNotificationByWeather(WeatherInfo currentWeather,City currentcity, Context context)
        {
            try
            {
                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                if (info==null)
                {
                    return;
                }

                if (!info.alarms[0].enabled)
                {
                    //not activated
                    return;
                }

                if (currentcity.Id == info.city.Id || 
                    (info.city.tracklocation && currentcity.tracklocation))
                {
                    info.currentweather = currentWeather;
                    NotificationUtils.Instance.SaveNotificationInfo(info,false);
                    NotificationUtils.Instance.ShowWeatherNotification(context);
                }
                

            }
            catch (Exception e)
            {
                
            }
        }


        /// <summary>
        /// Always stores the info locally first; the remote registration follows only when the info
        /// has a city and updatefirebase is true. From null it builds the six default alarms in the
        /// positional order the lookups use. Weather, rain, lightning and severe weather start
        /// enabled, GPS update is enabled only when the current city tracks location, and
        /// earthquake starts disabled. Rain, lightning, severe weather and earthquake vibrate.
        /// </summary>
        public void SaveNotificationInfo(NotificationInfo info,bool updatefirebase = false)
        {
            try
            {

                if (info == null)
                {
                    info = new NotificationInfo();
                    info.city = PreferenceUtils.Instance.GetCurrentCity();
                    info.currentweather = PreferenceUtils.Instance.GetCurrentWeather();
                    info.alarms = new List<Alarm>();
                    Alarm alarm = new Alarm(Alarm.AlarmType.DEFAULT_WEATHERALARM);
                    alarm.enabled = true;
                    info.alarms.Add(alarm);
                    alarm = new Alarm(Alarm.AlarmType.RAIN_ALARM);
                    alarm.vibrate = true;
                    alarm.enabled = true;
                    info.alarms.Add(alarm);
                    alarm = new Alarm(Alarm.AlarmType.LIGHTING_ALARM);
                    alarm.enabled = true;
                    alarm.vibrate = true;
                    info.alarms.Add(alarm);
                    alarm = new Alarm(Alarm.AlarmType.SEVEREWEATHER_ALARM);
                    alarm.enabled = true;
                    alarm.vibrate = true;
                    info.alarms.Add(alarm);
                    alarm = new Alarm(Alarm.AlarmType.GPSUPATE_ALARM);
                    alarm.enabled = false;
                    if (info.city!=null && info.city.tracklocation)
                    {
                        alarm.enabled = true;
                    }
                    info.alarms.Add(alarm);
                    alarm = new Alarm(Alarm.AlarmType.EARTHQUAKE_ALARM);
                    alarm.enabled = false;
                    alarm.vibrate = true;
                    info.alarms.Add(alarm);
                }

                string json = JsonConvert.SerializeObject(info);
                Xamarin.Essentials.Preferences.Set("NotificationInfo", json);
                
                if (info.city==null)
                {
                    return;
                }

                if (!updatefirebase)
                {
                    return;
                }
                

                string firebaseid = PreferenceUtils.Instance.GetFirebaseId();
                string latitude = info.city.latitude + "";
                // The number-to-text conversion follows the current culture, which may use a comma
                // as the decimal separator; for example, 52,37 becomes 52.37 for the request.
                latitude = latitude.Replace(",", ".");
                string longitude = info.city.longitude + "";
                longitude = longitude.Replace(",", ".");
                FirebaseNotifications notifications = new FirebaseNotifications(firebaseid, latitude, longitude);
                notifications.alarms = info.alarms;
                notifications.cityId = info.city.Id;
                json = JsonConvert.SerializeObject(notifications);

                // The post runs on the thread pool and is not awaited, so this method returns
                // before the post completes and the surrounding catch does not see its errors.
                Task.Run(async () =>
                {
                    //save notification
                    await Utils.Instance.PostJson(Globals.Instance.RegisterNotificationsUrl(), json);
                });



            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Looks the alarm up by its fixed list position, not by the type stored in it. An unknown
        /// type, a null info or a list that is too short gives false.
        /// </summary>
        public bool isNotifyEnabled(NotificationInfo info, Alarm.AlarmType intype)
        {
            try
            {
                if (intype == Alarm.AlarmType.DEFAULT_WEATHERALARM)
                {
                    return info.alarms[0].enabled;
                }
                else if (intype == Alarm.AlarmType.RAIN_ALARM)
                {
                    return info.alarms[1].enabled;
                }
                else if (intype== Alarm.AlarmType.LIGHTING_ALARM)
                {
                    return info.alarms[2].enabled;
                }else if  (intype == Alarm.AlarmType.SEVEREWEATHER_ALARM)
                {
                    return info.alarms[3].enabled;
                } else if  (intype == Alarm.AlarmType.GPSUPATE_ALARM)
                {
                    return info.alarms[4].enabled;
                }else if (intype == Alarm.AlarmType.EARTHQUAKE_ALARM)
                {
                    return info.alarms[5].enabled;
                }
            }catch (Exception e)
            {

            }

            return false;
        }

        /// <summary>
        /// Uses the same positional lookup as isNotifyEnabled but returns the vibrate flag, with
        /// the same false fallbacks.
        /// </summary>
        public bool isVibrateEnabled(NotificationInfo info, Alarm.AlarmType intype)
        {
            try
            {
                if (intype == Alarm.AlarmType.DEFAULT_WEATHERALARM)
                {
                    return info.alarms[0].vibrate;
                }
                else if (intype == Alarm.AlarmType.RAIN_ALARM)
                {
                    return info.alarms[1].vibrate;
                }
                else if (intype == Alarm.AlarmType.LIGHTING_ALARM)
                {
                    return info.alarms[2].vibrate;
                }
                else if (intype == Alarm.AlarmType.SEVEREWEATHER_ALARM)
                {
                    return info.alarms[3].vibrate;
                }
                else if (intype == Alarm.AlarmType.GPSUPATE_ALARM)
                {
                    return info.alarms[4].vibrate;
                }
                else if (intype == Alarm.AlarmType.EARTHQUAKE_ALARM)
                {
                    return info.alarms[5].vibrate;
                }
            }
            catch (Exception e)
            {
               
            }

            return false;
        }

        /// <summary>
        /// Returns true once the configured interval has passed since lastUpdated; any value not
        /// listed keeps 60 minutes. For example, HOUR_2 with the last update 90 minutes ago gives
        /// 90 &lt; 120, so false; at 120 minutes or more it gives true. The method does not change
        /// lastUpdated.
        /// </summary>
        public bool NeedToShowNotification(NotificationInfo info)
        {
            
            if (info == null)
            {
                return false;
            }

            try
            {
                int minutes = 60;
                switch (info.updateTimeAfter)
                {

                    case NotificationInfo.NotificationUpdateTime.MIN_15:
                        minutes = 15;
                        break;
                    case NotificationInfo.NotificationUpdateTime.MIN_30:
                        minutes = 30;
                        break;
                    case NotificationInfo.NotificationUpdateTime.HOUR_1:
                        minutes = 60;
                        break;
                    case NotificationInfo.NotificationUpdateTime.HOUR_2:
                        minutes = 120;
                        break;
                    case NotificationInfo.NotificationUpdateTime.HOUR_4:
                        minutes = 240;
                        break;
                    case NotificationInfo.NotificationUpdateTime.HOUR_8:
                        minutes = 480;
                        break;

                }
                TimeSpan ts = DateTime.Now - info.lastUpdated;
                if (ts.TotalMinutes >= minutes)
                {
                    return true;
                }
                  
            }catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Channels exist only from Android O, so older versions return early. The vibration choice
        /// comes from the severe-weather alarm. For an id that already exists, the system keeps the
        /// channel's existing vibration, so this choice counts only when the channel is first
        /// created.
        /// </summary>
        public void CreateSevereWeatherNotificationChannel(Context context,NotificationInfo info)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            String name = context.Resources.GetString(Resource.String.channel_severeweather);
            String description = context.GetString(Resource.String.channel_severeweather);
            NotificationImportance importance = NotificationImportance.High;

            NotificationChannel channel = new NotificationChannel(SevereWeatherIdStr, name, importance)
            {
                Description = description
            };
           

            if (isVibrateEnabled(info, Alarm.AlarmType.SEVEREWEATHER_ALARM))
            {
                channel.EnableVibration(true);
                // The pattern is in milliseconds and alternates wait and vibrate: wait 500,
                // vibrate 500, wait 500, vibrate 500.
                channel.SetVibrationPattern(new long[] { 500, 500, 500, 500 });
            }
            else
            {
                channel.EnableVibration(false);
            }

            channel.EnableLights(true);
            channel.LockscreenVisibility = NotificationVisibility.Public;
           
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService (Context.NotificationService);
            notificationManager.CreateNotificationChannel (channel);

        }


        /// <summary>
        /// Each alert gets a new id from GetNextNotifyId, so several alerts can stand side by side,
        /// unlike rain and weather, which reuse fixed ids. Tapping the alert opens MainActivity
        /// with the saved city's Id under SEVEREWEATHERACTION_ID. Saved settings with a city are
        /// required; without them the method ends in the catch and shows nothing.
        /// </summary>
        public void ShowSevereWeatherNotification(Context context,WeatherAlertInfo info)
        {
            try
            {

                NotificationInfo notinfo = NotificationUtils.Instance.GetCurrentNotificationInfo();
                CreateSevereWeatherNotificationChannel(context,notinfo);

                RemoteViews container = new RemoteViews(context.PackageName, Resource.Layout.severeweathernotification);
                SetBackgroundColor(context, container);
                // Titles over 20 characters hide the description line: a 21-character title hides
                // it, while a 20-character title does not.
                if (info.title.Length > 20)
                {
                    container.SetViewVisibility(Resource.Id.severewarning_text2, Android.Views.ViewStates.Gone);
                }
                container.SetTextViewText(Resource.Id.severewarning_citytext, notinfo.city.name);
                container.SetTextViewText(Resource.Id.severewarning_title, info.title);
                container.SetTextViewText(Resource.Id.severewarning_text2, info.description);
                

                int smallimg = WeatherUtils.Instance.AlarmCodeToStatusbarImage(info);
                NotificationCompat.Builder builder = new NotificationCompat.Builder(context, SevereWeatherIdStr)
                        .SetOngoing(false)
                        .SetAutoCancel(true)
                        .SetCustomContentView(container)
                        .SetSmallIcon(smallimg);


                Intent resultIntent = new Intent(context,typeof(MainActivity));
                resultIntent.PutExtra("SEVEREWEATHERACTION_ID",notinfo.city.Id);
                // This request code differs from the 0 used by rain and weather, which keeps this
                // PendingIntent separate. Rain and weather share request code 0 with
                // UpdateCurrent, so the later one's extras replace the earlier one's.
                PendingIntent resultPendingIntent = PendingIntent.GetActivity(context, severenotificationid, resultIntent, PendingIntentFlags.UpdateCurrent);
                builder.SetContentIntent(resultPendingIntent);

               
                if (isVibrateEnabled(notinfo, Alarm.AlarmType.SEVEREWEATHER_ALARM))
                {
                    builder.SetVibrate(new long[] { 500, 500, 500, 500 });
                }
                else
                {
                    builder.SetVibrate(null);
                }

                  

                int id = PreferenceUtils.Instance.GetNextNotifyId();
                int bgimg = WeatherUtils.Instance.AlarmCodeToImage(info);
                Notification notification = builder.Build();

                // The notification is posted at once without its picture. Glide loads the image
                // afterwards, and the target puts it into the RemoteViews and reposts under the
                // same id.
                NotificationTarget target = new NotificationTarget(context, Resource.Id.severewarning_image, container, notification, id);
                Glide.With(context).AsBitmap().Load(bgimg).Into(target);

                NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
                notificationManager.Notify(id, notification);


            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Follows the severe-weather channel pattern: Android O and later only, high importance,
        /// lights on, public on the lock screen, and vibration taken from the rain alarm.
        /// </summary>
        public void CreateRainNotificationChannel(Context context,NotificationInfo info)
        {

            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            String name = context.Resources.GetString(Resource.String.channel_rain);
            String description = context.GetString(Resource.String.channel_rain);
            NotificationImportance importance = NotificationImportance.High;

            NotificationChannel channel = new NotificationChannel(RainChannelIdStr, name, importance)
            {
                Description = description
            };
           
            channel.EnableLights(true);
            channel.LockscreenVisibility = NotificationVisibility.Public;


            if (isVibrateEnabled(info, Alarm.AlarmType.RAIN_ALARM))
            {
                channel.EnableVibration(true);
                channel.SetVibrationPattern(new long[] { 500, 500, 500, 500 });
            }
            else
            {
                channel.EnableVibration(false);
            }

            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);

        }

        /// <summary>
        /// Takes the city name and the timezone of the stored current weather from the saved
        /// settings, so both must be present. timestamp is a Unix UTC time, converted to local time
        /// in that timezone and shown as the rain start time.
        /// </summary>
        public void ShowRainNotification(Context context, string mintorain, string iconid, string timestamp, string rainurl)
        {
            try
            {
                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                CreateRainNotificationChannel(context,info);

                RemoteViews container = new RemoteViews(context.PackageName, Resource.Layout.rainnotification);
                SetBackgroundColor(context,container);
               
                String icondesc = WeatherUtils.Instance.WeatherCodeToDescription(context,iconid);
                DateTime localtime;
                Utils.Instance.UnixUTCTimeToDate(timestamp,info.currentweather.timezone,out localtime);
                var timeunit = PreferenceUtils.Instance.CurrentTimeUnit("");
                // The default is the 24-hour "HH:mm" format, and 12-hour units switch to "hh:mm
                // tt"; for example, 14:05 shows as 02:05 PM in an English culture.
                string timeformat = "HH:mm";
                if (timeunit == WeatherUtils.TimeUnits.HOUR_12)
                {
                    timeformat = "hh:mm tt";
                }
                string timestr = string.Format(context.Resources.GetString(Resource.String.willstartat),
                    (" "+localtime.ToString(timeformat)));
                int bgimg = WeatherUtils.Instance.WeatherCodeToImageResourceId(iconid, true);

                container.SetTextViewText(Resource.Id.rain_citytext, info.city.name);
                container.SetTextViewText(Resource.Id.severewarning_text2, icondesc + " "+timestr);
                if (timeunit == WeatherUtils.TimeUnits.HOUR_12)
                {
                    timeformat = "hh:mm tt";
                }
                // The card's time text shows the device's current time, not the rain start time.
                string currenttime = DateTime.Now.ToString(timeformat);
                container.SetTextViewText(Resource.Id.card_notification_timetext, currenttime);

                NotificationCompat.Builder builder = new NotificationCompat.Builder(context, RainChannelIdStr)
                    .SetOngoing(false)
                    .SetAutoCancel(true)
                    .SetCustomContentView(container)
                    .SetSmallIcon(Resource.Drawable.icon);

                if (isVibrateEnabled(info, Alarm.AlarmType.RAIN_ALARM))
                {
                    builder.SetVibrate(new long[] { 500, 500, 500, 500 });
                }
                else
                {
                    builder.SetVibrate(null);
                }

                Intent resultIntent = new Intent(context, typeof(MainActivity));
                resultIntent.PutExtra("NOTIFICATIONACTION_ID", info.city.Id);
                PendingIntent resultPendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);
                builder.SetContentIntent(resultPendingIntent);

              
                // The id is fixed, so a new rain notification replaces the previous one.
                int id = rainnotificationid;
                Notification notification = builder.Build();
                NotificationTarget target = new NotificationTarget(context, Resource.Id.card_notification_image, container, notification, id);
                Glide.With(context).AsBitmap().Load(bgimg).Into(target);
                NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
                notificationManager.Notify(id, notification);






            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Creates a channel with no sound, no vibration and no lights for the ongoing
        /// current-weather notification. It is called on every show; creating an existing id again
        /// does not add a second channel.
        /// </summary>
        public void CreateWeatherNotificationChannel(Context context)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            String name = context.Resources.GetString(Resource.String.channel_weather);
            String description = context.GetString(Resource.String.channel_weatherdescription);
            NotificationImportance importance = NotificationImportance.High;

            NotificationChannel channel = new NotificationChannel(WeatherChannelIdStr,name, importance)
            {
                Description = description
            };
           
            channel.EnableVibration(false);
            channel.SetVibrationPattern(new long[]{ 0 });
            channel.EnableLights(false);
            channel.SetSound(null,null);

            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);

        }

        /// <summary>
        /// Reads everything from the saved settings, so callers must store fresh weather first, as
        /// UpdateNotificationByWeather does. The day image is chosen when partofday is "d".
        /// </summary>
        public void ShowWeatherNotification(Context context)
        {
            try
            {
                CreateWeatherNotificationChannel(context);
               

                RemoteViews container = new RemoteViews(context.PackageName, Resource.Layout.weathernotification);
                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                SetBackgroundColor(context, container);
               
                int bgimg = WeatherUtils.Instance.WeatherCodeToImageResourceId(info.currentweather.weathercode,
                                                                  info.currentweather.partofday == "d");
                string temp = WeatherUtils.Instance.GetDisplayTemperature(info.currentweather.temperature,1);
                WeatherUtils.TempUnits tempunit = PreferenceUtils.Instance.CurrentTempUnit("");
                // The unit is Celsius unless the user picked Fahrenheit; the number itself comes
                // from GetDisplayTemperature.
                string unit = "°C";
                if (tempunit == WeatherUtils.TempUnits.FAHRENHEIT)
                {
                    unit = "°F";
                }

                string temptext = temp + unit;
                container.SetTextViewText(Resource.Id.not1, temptext);
                container.SetTextViewText(Resource.Id.notification_citytext, info.city.name);
                String weatherdesc = WeatherUtils.Instance.WeatherCodeToDescription(context,info.currentweather.weathercode);
                container.SetTextViewText(Resource.Id.weathernotification_weathertext,weatherdesc);
                
                var timeunit = PreferenceUtils.Instance.CurrentTimeUnit("");
                string timeformat = "HH:mm";
                if (timeunit==WeatherUtils.TimeUnits.HOUR_12)
                {
                    timeformat = "hh:mm tt";
                }

                string currenttime = DateTime.Now.ToString(timeformat);


                container.SetTextViewText(Resource.Id.card_notification_timetext,currenttime);

                string windunit = WeatherUtils.Instance.GetWindUnitString(context);
                string winddirtrans = WeatherUtils.Instance.TranslateWindDirection(info.currentweather.winddirection,context);
                string windtxt = winddirtrans + " "+ 
                    WeatherUtils.Instance.GetDisplayWind(info.currentweather.windspeed,0) + " "+windunit;
                container.SetTextViewText(Resource.Id.notification_windtext,windtxt);

                int notificationimage =
                    WeatherUtils.Instance.GetNotificationTemperatureIcon(info.currentweather.temperature,0);


                // The notification is ongoing and not auto-cancelled, because the later
                // SetAutoCancel(false) overrides the earlier true. It stays until
                // CancelDefaultNotification runs or a replacement posts under the same id.
                NotificationCompat.Builder builder = new NotificationCompat.Builder(context, WeatherChannelIdStr)
                        .SetSound(null)
                        .SetAutoCancel(true)
                        .SetOngoing(true)
                        .SetAutoCancel(false)
                        .SetCustomContentView(container)
                        .SetSmallIcon(notificationimage);

                Intent resultIntent =  new Intent(context, typeof(MainActivity));
                resultIntent.PutExtra("NOTIFICATIONACTION_ID",info.city.Id);
                PendingIntent resultPendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);
                builder.SetContentIntent(resultPendingIntent);
              


                Notification notification = builder.Build();
                NotificationTarget target = new NotificationTarget(context, Resource.Id.card_notification_image, container, notification, weathernotificationid);
                Glide.With(context).AsBitmap().Load(bgimg).Into(target);
                NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
                notificationManager.Notify(weathernotificationid, notification);




            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Removes only the weather notification; rain and severe alerts use other ids and stay.
        /// </summary>
        public void CancelDefaultNotification(Context context)
        {
            try
            {
                NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
                notificationManager.Cancel(weathernotificationid);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Draws the current theme's start-to-end colour gradient, top to bottom, into a bitmap and
        /// sets it on the header image view. With no theme, the method does nothing and the layout
        /// keeps its own background. The rounded corners are applied only on Android P and later.
        /// </summary>
        public void SetBackgroundColor(Context context, RemoteViews container)
        {
            ThemeItem theme = PreferenceUtils.Instance.CurrentTheme();
            if (theme!=null)
            {
                float dp = context.Resources.DisplayMetrics.Density;
                if (theme!=null)
                {
                    var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable(Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom,
                                                                                        new int[] { theme.startColor, theme.endColor });
                    gradientDrawable.SetGradientType(Android.Graphics.Drawables.GradientType.LinearGradient);
                    gradientDrawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                    {
                        gradientDrawable.SetCornerRadius(8f * dp);
                    }
                    //setcornerradius shows band underneath background
                    var width = 500;
                    var height = 500;

                    // The bitmap is 500 by 500 dp scaled to pixels at 4 bytes each; density 3
                    // gives 1500 by 1500 px, about 9 MB.
                    Android.Graphics.Bitmap imageBitmap = Android.Graphics.Bitmap.CreateBitmap((int)Math.Round(width * dp), (int)Math.Round(height * dp), Android.Graphics.Bitmap.Config.Argb8888);
                  
                    Android.Graphics.Canvas imgCanvas = new Android.Graphics.Canvas(imageBitmap);

                    gradientDrawable.SetBounds(0, 0, imgCanvas.Width, imgCanvas.Height);
                    gradientDrawable.Draw(imgCanvas);
                    container.SetImageViewBitmap(Resource.Id.weathernotificationheader_ly, imageBitmap);
                }
            }
                
        }
    }
}
