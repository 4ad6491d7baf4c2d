namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// A gradient colour theme (ARGB colours). Not enabled means locked for the free version.
    /// The constructor's parameter names match the properties, so JSON can rebuild it.
    /// </summary>
    public class ThemeItem
    {
        public ThemeItem(int startColor, int endColor, string name, bool enabled)
        {
            this.startColor = startColor;
            this.endColor = endColor;
            this.name = name;
            this.enabled = enabled;
        }

        public int startColor { get; set; }

        public int endColor { get; set; }

        public string name { get; set; }

        public bool enabled { get; set; }
    }
}
