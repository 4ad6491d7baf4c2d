namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// A favourite city with the last weather loaded for it (null until then).
    /// </summary>
    public class FavoriteInfo
    {
        public FavoriteInfo()
        {
        }

        public FavoriteInfo(City city)
        {
            this.city = city;
        }

        public City city { get; set; }

        public WeatherInfo currentWeather { get; set; }
    }
}
