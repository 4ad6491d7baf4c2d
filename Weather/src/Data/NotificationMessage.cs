/*
 * Plain holder for one notification's icon, title, message text and colors, all kept as integers
 * or strings.
 */
namespace Weather.Data
{
    public class NotificationMessage
    {
        public NotificationMessage()
        {
        }
        public int Icon { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public int BackColor { get; set; }
        public int TitleColor { get; set; }
    }
}
