namespace WeatherPortableLibrary.General
{
    /// <summary>
    /// Keys of the ad, map and weather services. The values are placeholders; no key is kept in
    /// the source.
    /// </summary>
    public class ApiUtils : SingletonBase<ApiUtils>
    {
        private ApiUtils()
        {
        }

        public string GetAdMobAppKey()
        {
            return "ADMOB_APP_ID_PLACEHOLDER";
        }

        public string GetHomeAdId()
        {
            return "ADMOB_HOME_AD_ID_PLACEHOLDER";
        }

        public string GetInterstitialAdId()
        {
            return "ADMOB_INTERSTITIAL_AD_ID_PLACEHOLDER";
        }

        public string GetMapboxApiKey()
        {
            return "MAPBOX_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Sent as "Authorization: Bearer &lt;key&gt;" on every call to the weather service.
        /// </summary>
        public string ServerApiKey()
        {
            return "SERVER_API_KEY_PLACEHOLDER";
        }
    }
}
