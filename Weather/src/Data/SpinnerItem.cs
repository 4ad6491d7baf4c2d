/*
 * BaseItem for a spinner whose options pair a widget update interval with its display label. The
 * list passed in is stored and returned by reference, not copied.
 */
using System.Collections.Generic;
using WeatherPortableLibrary.Data;
using static Weather.General.WidgetUtils;

namespace Weather.Data
{
    public class SpinnerItem : BaseItem
    {
        List<KeyValuePair<WidgetUpdateTime, string>> options;

        public SpinnerItem(int inId, string inTitle ,List<KeyValuePair<WidgetUpdateTime, string>> options) : base(inId, inTitle)
        {
            this.options = options;
        }

        public List<KeyValuePair<WidgetUpdateTime, string>> GetOptions()
        {
            return options;
        }
    }
}
