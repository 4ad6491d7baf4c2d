/*
 * Labels bar and point chart entries with their Y value to two decimals, and leaves zero values
 * unlabelled.
 */
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;

namespace Weather.Graphs
{
    class RainChartFormatter : ValueFormatter
    {
        public override string GetBarLabel(BarEntry barEntry)
        {
            // Only an exact zero is hidden, so 0.001 still shows as "0.00".
            if (barEntry.GetY() == 0)
            {
                return "";
            }
            else
            {
                // The "n2" format also inserts the current culture's group separators.
                return barEntry.GetY().ToString("n2");
            }
        }

        public override string GetPointLabel(Entry entry)
        {
            if (entry.GetY() == 0)
            {
                return "";
            }
            else
            {
                return entry.GetY().ToString("n2");
            }
        }
    }
}
