/*
 * Declares a single callback that receives an integer action code.
 */
using WeatherPortableLibrary.Data;

namespace Weather.Interfaces
{
    public interface DialogActionListener
    {
        void FireAction(int action);
    }
}
