namespace WeatherPortableLibrary.Data
{
    /// <summary>
    /// A row of a settings or credits list: an id, a title, a subtitle and an optional icon
    /// (0 = none).
    /// </summary>
    public class BaseItem
    {
        public BaseItem(int id, string title)
        {
            Id = id;
            Title = title;
        }

        public int Id { get; set; }

        public string Title { get; set; }

        public string SubTitle { get; set; } = "";

        public int IconResourceId { get; set; }
    }
}
