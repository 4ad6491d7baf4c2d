/*
 * Loads and shows a full-screen interstitial ad with throttling. init must run first: it creates
 * the ad, attaches the listener and sets the last load attempt two hours back so the first load is
 * not held off. loadInterstitialAd requests a new ad only when none is loaded or loading, 15
 * minutes have passed since the last attempt, and NeedToShowInterstitialAd agrees. That check
 * reads FIRST_USED, LAST_SHOWN_AD and the ADINFO JSON from preferences and writes ADINFO back.
 * TryShowInterstitialAd shows a loaded ad and resets the attempt time so a replacement can load at
 * once.
 */
using System;
using WeatherPortableLibrary.Data;

using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

using Weather.Data;
using WeatherPortableLibrary.General;
using Weather.Listeners;

namespace Weather.General
{
    public class InterstitialUtils : SingletonBase<InterstitialUtils>
    {
        private InterstitialAd mInterstitialAd;
        private Context context;
        /// <summary>
        /// Holds the time of the last load request; the 15-minute gate in loadInterstitialAd
        /// measures from it.
        /// </summary>
        DateTime lasttrytoload;

        private InterstitialUtils()
        {
        }

        public void init(Context context)
        {
            mInterstitialAd = new InterstitialAd(context);
            mInterstitialAd.AdUnitId = ApiUtils.Instance.GetInterstitialAdId();
            lasttrytoload = DateTime.Now.AddHours(-2);
            mInterstitialAd.AdListener = new Weather.Listeners.AdListener(context);
            this.context = context;
        }

        /// <summary>
        /// Nothing happens if init was not called or the ad has not finished loading.
        /// </summary>
        public void TryShowInterstitialAd()
        {
            if (canShowInterstitialAd())
            {
                mInterstitialAd.Show();
                lasttrytoload = DateTime.Now.AddHours(-2);
            }
        }



        bool canShowInterstitialAd()
        {
            return 
                mInterstitialAd != null && mInterstitialAd.IsLoaded;
        }

        public void loadInterstitialAd()
        {
            try
            {
                // For example, right after init ts is about 120 minutes, so the gate passes. Right
                // after a request ts is near 0, so later calls do nothing until more than 15
                // minutes pass.
                TimeSpan ts = DateTime.Now - lasttrytoload;
                
                if (mInterstitialAd != null && !mInterstitialAd.IsLoaded && !mInterstitialAd.IsLoading && ts.TotalMinutes>15)
                {
                    if (NeedToShowInterstitialAd())
                    {
                        lasttrytoload = DateTime.Now;

                        var adRequestBuilder = new AdRequest.Builder();
                        mInterstitialAd.LoadAd(adRequestBuilder.Build());

                        string successstr = "need to show ad: Admob";
                        
                        AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ADS,
                            AnalyticsUtils.Instance.KEY_ADS_AVAILABLE, successstr);
                    }
                }

            }
            catch (Exception e)
            {
                Utils.d(e.Message);
            }
        }

        public void SendLastShownAdd()
        {
            try
            {
                // With no stored time the default is now, so the reported gap is about 0 hours.
                DateTime lastshown = Xamarin.Essentials.Preferences.Get("LAST_SHOWN_AD", DateTime.Now);
                TimeSpan ts = DateTime.Now - lastshown;
                AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ADS,
                            "timesincelastad", ts.TotalHours + "");

            }
            catch (Exception e)
            {
                Utils.d(e.Message);
            }
        }

        /// <summary>
        /// Returns true only when the app is not paid, first use was at least 2 hours ago, no ad
        /// was shown in the last 5 minutes, and the AdInfo check agrees. A missing FIRST_USED or
        /// LAST_SHOWN_AD defaults to now and so gives false. Any failure gives false.
        /// </summary>
        private bool NeedToShowInterstitialAd()
        {
            bool result = false;
            try
            {
                if (PreferenceUtils.Instance.IsPayedVersion())
                {
                    return false;
                }

                DateTime firstused = Xamarin.Essentials.Preferences.Get("FIRST_USED", DateTime.Now);
                TimeSpan ts = DateTime.Now - firstused;
                if (ts.TotalHours<2)
                {
                    return false;
                }
                DateTime lastshown = Xamarin.Essentials.Preferences.Get("LAST_SHOWN_AD", DateTime.Now);
                TimeSpan tslast = DateTime.Now - lastshown;
                if (tslast.TotalMinutes<5)
                {
                    return false;
                }
                // The default state, built from the time since first use, is replaced by the
                // stored state when that can be read.
                AdInfo info = new AdInfo(ts);
                try
                {
                    string addinfo = Xamarin.Essentials.Preferences.Get("ADINFO", "");
                    if (addinfo.Length > 0)
                    {
                        info = JsonConvert.DeserializeObject<AdInfo>(addinfo);
                    }
                }
                catch
                {
                    
                }

                // After a full day without an ad, the stored state is dropped and a fresh one is
                // built from the time since first use.
                if (tslast.TotalHours >= 24)
                {
                    info = new AdInfo(ts);
                }

                // The state is saved back after the decision, so a reset from the 24-hour rule is
                // kept for the next check.
                result = info.NeedToShow(tslast);
                String json = JsonConvert.SerializeObject(info);
                Xamarin.Essentials.Preferences.Set("ADINFO", json);
            }
            catch
            {
         
            }
            return result;
        }
    }
}
