namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// A place as the weather service names it. Id is the service's id, "-1" for the entry that
    /// follows the device location (tracklocation), or a GUID for a point picked on the map.
    /// Latitude and longitude 0 mean "no position yet".
    /// </summary>
    public class City
    {
        public string Id { get; set; }

        public string name { get; set; }

        public string municipal { get; set; }

        public string department { get; set; }

        public string countryCode { get; set; }

        public string countryName { get; set; }

        public string flagUrl { get; set; }

        public double latitude { get; set; }

        public double longitude { get; set; }

        public bool tracklocation { get; set; }
    }
}
