/*
 * Labels bar and point chart entries with their Y value rounded to a whole number.
 */
using System;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;

namespace Weather.Graphs
{
    class IntegerFormatter : ValueFormatter
    {
        public override string GetBarLabel(BarEntry barEntry)
        {
            // Halves round to even: 2.5 gives "2" and 3.5 gives "4".
            double value = Math.Round(barEntry.GetY());
            return value + "";
        }

        public override string GetPointLabel(Entry entry)
        {
            double value = Math.Round(entry.GetY());
            return value + "";
        }
    }
}
