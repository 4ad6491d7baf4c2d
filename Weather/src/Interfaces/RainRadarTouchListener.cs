/*
 * Declares a callback reporting the visible RainRadarType, whose values LIVE and FORECAST are
 * numbered 1 and 2.
 */
namespace Weather.Interfaces
{
    public interface RainRadarTouchListener
    {
        void OnRainRadarTouchListener(RainRadarType visible);
    }

    public enum RainRadarType
    {
        LIVE = 1,
        FORECAST = 2
    }
}
