/*
 * Ad bookkeeping and banner sizing for the app. AdsShown records a shown ad in preferences: it
 * bumps the counter inside the stored ADINFO JSON, stamps LAST_SHOWN_AD with the current time,
 * clears SearchCount once it passes 15 and reports the new count to analytics. InterstitialUtils
 * reads the same ADINFO and LAST_SHOWN_AD values when it decides whether the next interstitial may
 * load. The size method turns an ad width in dp and the screen metrics into an AdSize whose height
 * is at least 50 and at most 90, except that the 50 floor wins over a smaller cap.
 */
using System;
using WeatherPortableLibrary.Data;


using Android.Content;
using Android.Gms.Ads;
using Weather.Data;
using Newtonsoft.Json;
using Weather.General;

namespace Weather.General
{
    /// <summary>
    /// A single instance is reached through SingletonBase, and the private constructor keeps other
    /// code from creating more.
    /// </summary>
    class AdUtils : SingletonBase<AdUtils>
    {
        private AdUtils()
        {
        }

        /// <summary>
        /// ADINFO is updated only when something was stored before. With no stored JSON the counter
        /// is not started here, LAST_SHOWN_AD and SearchCount are still handled, and no analytics
        /// event is sent. Any exception, such as one from unreadable JSON, is caught and ignored,
        /// and the steps after it are skipped.
        /// </summary>
        public void AdsShown(Context context)
        {
            try
            {
                String addinfo = Xamarin.Essentials.Preferences.Get("ADINFO", "");
                AdInfo info = null;

                if (addinfo.Length > 0)
                {
                    info = JsonConvert.DeserializeObject<AdInfo>(addinfo);
                    info.adsshown = info.adsshown + 1;
                    string json = JsonConvert.SerializeObject(info);
                    Xamarin.Essentials.Preferences.Set("ADINFO", json);
                }

                Xamarin.Essentials.Preferences.Set("LAST_SHOWN_AD", DateTime.Now);
                int searchcount = Xamarin.Essentials.Preferences.Get("SearchCount", 0);
                // SearchCount goes back to 0 only when it is above 15: a count of 16 resets, a
                // count of 15 stays.
                if (searchcount > 15)
                {
                    Xamarin.Essentials.Preferences.Set("SearchCount", 0);
                }

                if (info!=null)
                {
                    AnalyticsUtils.Instance.sendEvent(context, AnalyticsUtils.Instance.EVENT_ADS, AnalyticsUtils.Instance.KEY_ADS_SHOWN, "Add shown: " + info.adsshown + "    time:" + info.afterminutes);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Works out an anchored adaptive banner size for the current orientation. Returns null
        /// when the context, resources, metrics or configuration are missing. requestedOrientation
        /// of 0 means use the current orientation, and var2 is not read.
        /// </summary>
        public AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(
           Context context,
           int adWidth, int var2 =50, int requestedOrientation = 0)
        {

            if (context == null)
            {
                return null;
            }

            Android.Content.Res.Resources resources = (context.ApplicationContext != null ? context.ApplicationContext : context).Resources;
            if (resources == null) {
                return null;
            }

            Android.Util.DisplayMetrics displayMetrics = resources.DisplayMetrics;
            if (displayMetrics == null) {
                return null;
            }

            Android.Content.Res.Configuration configuration = resources.Configuration;
            if (configuration == null) {
                return null;
            }



            // Maps the platform orientation onto 0 to 3 so it can be compared with
            // requestedOrientation. Any value not listed keeps the landscape default of 2.
            int orientation = 2;
            switch (configuration.Orientation) {
                case Android.Content.Res.Orientation.Undefined:
                    orientation = 0;
                    break;
                case Android.Content.Res.Orientation.Portrait:
                    orientation = 1;
                    break;
                case Android.Content.Res.Orientation.Landscape:
                    orientation = 2;
                    break;
                case Android.Content.Res.Orientation.Square:
                    orientation = 3;
                    break;
            }

            if (requestedOrientation == 0) {
                requestedOrientation = orientation;
            }

            // When requestedOrientation matches the current orientation the screen height in dp is
            // used, otherwise the width. For example, 1920 px at density 3 gives 640 dp.
            int screenSize = requestedOrientation == orientation ? (int) Math.Round(displayMetrics.HeightPixels / displayMetrics.Density) : (int) Math.Round(displayMetrics.WidthPixels / displayMetrics.Density);
            // The cap is 15 percent of screenSize and never above 90. For example, 640 dp gives
            // 96, which is capped to 90, and 300 dp gives 45.
            int maxAdHeight = (int) Math.Min(90d, Math.Round(screenSize * 0.15F));

            // The width bands scale standard banner proportions: above 655 it scales 728x90, above
            // 526 it scales 468x60, otherwise it scales 320x50, with fixed heights of 81 and 68 in
            // between. For example, a width of 360 gives 360/320*50 = 56.25, rounded to 56, and a
            // width of 700 gives 86.54, rounded to 87.
            int adHeight;
            if (adWidth > 655) {
                adHeight = (int) Math.Round(adWidth / 728.0F * 90.0F);
            } else if (adWidth > 632) {
                adHeight = 81;
            } else if (adWidth > 526) {
                adHeight = (int) Math.Round(adWidth / 468.0F * 60.0F);
            } else if (adWidth > 432) {
                adHeight = 68;
            } else {
                adHeight = (int) Math.Round(adWidth / 320.0F * 50.0F);
            }
            // The height is clamped to the cap and then raised to at least 50. The floor wins when
            // the cap is lower, so 56 with a cap of 45 ends as 50.
            adHeight = Math.Max(Math.Min(adHeight, maxAdHeight), 50);
            return new AdSize(adWidth, adHeight);



        }

    }

}
