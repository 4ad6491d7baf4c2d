/*
 * BaseItem used for a seekbar entry; it adds nothing to the id and title.
 */
using WeatherPortableLibrary.Data;

namespace Weather.Data
{
    class SeekbarItem : BaseItem
    {
        public SeekbarItem(int inId, string inTitle) : base(inId,inTitle)
        {
            
        }
    }
}
