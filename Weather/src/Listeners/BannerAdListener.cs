/*
 * Banner ad listener that records each banner load failure, with its error code, as an analytics
 * event.
 */
using Weather.General;

namespace Weather.Listeners
{
    public class BannerAdListener : Android.Gms.Ads.AdListener
    {
        MainActivity activity;

        public BannerAdListener(MainActivity inActivity)
        {
            activity = inActivity;
        }

        public override void OnAdFailedToLoad(int p0)
        {
            try
            {
                string error = "admob failed: " + p0.ToString();
                // This only logs and requests no reload; any exception from analytics is
                // swallowed.
                SingletonBase<AnalyticsUtils>.Instance.sendEvent(activity, SingletonBase<AnalyticsUtils>.Instance.EVENT_ADS, SingletonBase<AnalyticsUtils>.Instance.KEY_BANNER_ADS_FAILED, error);
            }
            catch
            {
            }
        }
    }
}
