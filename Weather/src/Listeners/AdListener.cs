/*
 * Interstitial ad listener. It reports an ad closing to AdUtils, and on a load failure it logs an
 * analytics event with the error code and requests a new interstitial.
 */
using Android.Content;
using Weather.General;

namespace Weather.Listeners
{
    class AdListener : Android.Gms.Ads.AdListener
    {
        private Context context;
        public AdListener(Context context)
        {
            this.context = context;
        }

        public override void OnAdClosed()
        {
            base.OnAdClosed();
            AdUtils.Instance.AdsShown(context);
        }

        public override void OnAdFailedToLoad(int p0)
        {
            try
            {
                string error = "admob failed: " + p0.ToString();
                SingletonBase<AnalyticsUtils>.Instance.sendEvent(context, SingletonBase<AnalyticsUtils>.Instance.EVENT_ADS, SingletonBase<AnalyticsUtils>.Instance.KEY_ADS_FAILED, error);

                // The reload follows the logging inside the same try, so if sending the event
                // throws, no reload is requested and the error is swallowed.
                SingletonBase<InterstitialUtils>.Instance.loadInterstitialAd();
            }
            catch
            {
            }
        }
    }
}
