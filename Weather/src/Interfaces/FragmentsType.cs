/*
 * Numbers the forecast views HOURS, DAYS5 and DAYS16 as 1, 2 and 3, starting from one rather than
 * zero.
 */
namespace Weather.Interfaces
{
    public enum FragmentsType
    {
        HOURS = 1,
        DAYS5 = 2,
        DAYS16 = 3
    }
}
