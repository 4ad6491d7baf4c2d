/*
 * Labels bar and point chart entries with their raw Y value, and leaves exact zeros blank so empty
 * bars show no text.
 */
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;

namespace Weather.Graphs
{
    class WeatherValueFormatter : ValueFormatter
    {
        public override string GetBarLabel(BarEntry barEntry)
        {
            if (barEntry.GetY() == 0)
            {
                return "";
            }
            // Non-zero values keep their default float text with no rounding.
            return barEntry.GetY() + "";
        }

        public override string GetPointLabel(Entry entry)
        {
            if (entry.GetY() == 0)
            {
                return "";
            }
            return entry.GetY() + "";
        }
    }
}
