namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// A webcam near a position: distance in km, its latest image, the page that shows it live,
    /// and its status ("Active" when it works).
    /// </summary>
    public class Webcam
    {
        public string city { get; set; }

        public double distance { get; set; }

        public string currentImageUrl { get; set; }

        public string webviewUrl { get; set; }

        public string lastupdate { get; set; }

        public string status { get; set; }
    }
}
