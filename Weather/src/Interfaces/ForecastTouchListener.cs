/*
 * Declares a callback reporting which FragmentsType is currently visible.
 */
namespace Weather.Interfaces
{
    public interface ForecastTouchListener
    {
        void OnForecastVisible(FragmentsType visible);
    }
}
