/*
 * Sends events to Firebase Analytics and holds the event names and parameter keys that callers
 * pass in, such as EVENT_ADS with KEY_ADS_SHOWN from AdUtils. Each event carries exactly one
 * string parameter.
 */
using Android.Content;
using Android.OS;
using Firebase.Analytics;

namespace Weather.General
{
    class AnalyticsUtils : SingletonBase<AnalyticsUtils>
    {

        /// <summary>
        /// The event names and keys are instance fields, not constants, so callers reach them
        /// through AnalyticsUtils.Instance.
        /// </summary>
        public string EVENT_ACTIVITY = "Activity_event";
        public string EVENT_ADS = "Ads_event";
        public string EVENT_ERROR = "Error_event";
        public string EVENT_BILLING = "Billing_event";

        public string KEY_ACTIVITY_SHOWN = "activty_shown";
        public string KEY_ADS_NEEDTOSHOW = "ads_needtoshow";
        public string KEY_ADS_NOTLOADING = "ads_notloading";
        public string KEY_ADS_AVAILABLE = "ads_available";
        public string KEY_ADS_SHOWN = "ads_shown";
        public string KEY_ADS_NODATA = "ads_nodata";
        public string KEY_ADS_FAILED = "ads_failed";
        public string KEY_BANNER_ADS_FAILED = "ads_banner_failed";
        public string KEY_SHOWBUYAD = "show_buyad";
        public string KEY_BILLING_NOTCONNECTED = "billing_not_connected";
        public string KEY_BILLING_ERROR = "billing_error";
        public string KEY_BILLING_NOTSUP = "billing_notsupport";
        public string KEY_WIDGET_FAILED = "widget_failed";


        private AnalyticsUtils()
        {
        }

        /// <summary>
        /// Logs analyticsevent with a one-entry bundle that maps key to value. Every exception is
        /// swallowed, so a reporting failure never reaches the caller.
        /// </summary>
        public void sendEvent(Context context,string analyticsevent,string key,string value)
        {
            try
            {
                FirebaseAnalytics firebaseanalytics = FirebaseAnalytics.GetInstance(context);
                Bundle bundle = new Bundle();
                bundle.PutString(key, value);
                firebaseanalytics.LogEvent(analyticsevent, bundle);
            }
            catch
            {
                
            }
        }
    }
}
