/*
 * Maps X-axis positions to caller-supplied label strings by index.
 */
using System.Collections.Generic;
using System.Linq;
using MikePhil.Charting.Components;
using MikePhil.Charting.Formatter;

namespace Weather.Graphs
{
    class XAsFormatter : ValueFormatter
	{
		private List<string> labelList;

        public XAsFormatter(List<string> nameList)
		{
			this.labelList = nameList;
		}

		public override string GetAxisLabel(float value, AxisBase axis)
		{
			try
			{
				// The position is truncated, so 2.7 picks label 2; a bad index throws and falls
				// through to the numeric text.
				return this.labelList.ElementAt((int)value);
			}
			catch (System.Exception)
			{
			}
			return value + "";
		}

	}
}
