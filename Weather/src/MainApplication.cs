/*
 * Android application entry that starts activity tracking and muted mobile ads with the
 * interstitial helper, and clears the image disk cache once on first launch; the constructor
 * stamps the current time into a shared utility.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Bumptech.Glide;
using Plugin.CurrentActivity;
using Weather.General;
using WeatherPortableLibrary.General;
using Xamarin.Essentials;

namespace Weather
{
    [Application(Debuggable = false)]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer) : base(handle, transer)
        {
            Utils.Instance.TestDate = DateTime.Now;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            CrossCurrentActivity.Current.Init(this);

            var key = ApiUtils.Instance.GetAdMobAppKey();
            MobileAds.Initialize(ApplicationContext, key); 
            MobileAds.SetAppMuted(true);

            InterstitialUtils.Instance.init(ApplicationContext);

            //clear cache
            if (!Preferences.ContainsKey("clearcache"))
            {
                // The marker is written before clearing starts, so later launches skip the clear
                // even if it fails.
                Preferences.Set("clearcache", DateTime.Now);

                // Glide requires disk cache clearing off the main thread.
                Task.Run(() =>
                {
                    Glide.Get(ApplicationContext).ClearDiskCache();
                });
            }
        }
    }
}
