using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using WeatherPortableLibrary.Data;
using WeatherPortableLibrary.General;
using Globals = global::Weather.General.Globals;
using Utils = global::Weather.General.Utils;

namespace WeatherPortableLibrary.Services
{
    /// <summary>
    /// Webcams near a position, nearest first. The service answers a JSON array; an empty answer
    /// gives an empty list, never null. An error answer throws Weather.Data.ApiException.
    /// </summary>
    public class WebcamService : SingletonBase<WebcamService>
    {
        private WebcamService()
        {
        }

        public async Task<List<Webcam>> GetWebcamsByLocation(double lat, double lon)
        {
            string url = Globals.Instance.WebcamURL() + lat.ToString(CultureInfo.InvariantCulture) + "/" + lon.ToString(CultureInfo.InvariantCulture);
            List<Webcam> webcams = await Utils.Instance.DeserializeOptimizedFromStreamCallAsync<List<Webcam>>(url, CancellationToken.None).ConfigureAwait(false);
            return webcams ?? new List<Webcam>();
        }
    }
}
