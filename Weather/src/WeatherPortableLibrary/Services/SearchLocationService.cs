using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using WeatherPortableLibrary.Data;
using WeatherPortableLibrary.General;
using Xamarin.Essentials;
using Globals = global::Weather.General.Globals;
using Utils = global::Weather.General.Utils;

namespace WeatherPortableLibrary.Services
{
    /// <summary>
    /// City search on the weather service, by name or by position. Both return a new list that the
    /// caller may change, empty when the service finds nothing. An error answer throws
    /// Weather.Data.ApiException with its status code (429 = request limit, 500 = server error).
    /// </summary>
    public class SearchLocationService : SingletonBase<SearchLocationService>
    {
        private SearchLocationService()
        {
        }

        public async Task<List<City>> searchCitiesByText(string text)
        {
            string url = Globals.Instance.CityURL() + Uri.EscapeDataString(text);
            CityResponse response = await Utils.Instance.DeserializeOptimizedFromStreamCallAsync<CityResponse>(url, CancellationToken.None).ConfigureAwait(false);
            return response?.cities ?? new List<City>();
        }

        /// <summary>
        /// Nearest cities first; names in the device language.
        /// </summary>
        public async Task<List<City>> searchCitiesByLocation(Location location)
        {
            string lat = location.Latitude.ToString(CultureInfo.InvariantCulture);
            string lon = location.Longitude.ToString(CultureInfo.InvariantCulture);
            string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            string url = Globals.Instance.CityByLocationURL() + lat + "/" + lon + "?lang=" + lang;
            CityResponse response = await Utils.Instance.DeserializeOptimizedFromStreamCallAsync<CityResponse>(url, CancellationToken.None).ConfigureAwait(false);
            return response?.cities ?? new List<City>();
        }
    }
}
