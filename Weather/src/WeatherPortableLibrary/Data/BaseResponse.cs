using System.Collections.Generic;

namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// An answer of the weather service; the radar checks only need it to arrive.
    /// </summary>
    public class BaseResponse
    {
    }

    public class CityResponse : BaseResponse
    {
        public List<City> cities { get; set; } = new List<City>();
    }

    public class WeatherInfoResponse : BaseResponse
    {
        public List<WeatherInfo> weatherlist { get; set; } = new List<WeatherInfo>();
    }

    /// <summary>
    /// The 3-hour entries in time order, and the daily ones.
    /// </summary>
    public class ForecastResponse : BaseResponse
    {
        public List<Forecast> forecast3hours { get; set; } = new List<Forecast>();

        public List<Forecast> forecastdays { get; set; } = new List<Forecast>();
    }
}
