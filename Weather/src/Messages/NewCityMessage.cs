/*
 * Message object with no fields; only its type carries meaning.
 */
namespace Weather.Messages
{
    public class NewCityMessage : Java.Lang.Object
    {
        public NewCityMessage()
        {
        }
    }
}
