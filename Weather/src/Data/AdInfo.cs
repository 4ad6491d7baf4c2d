/*
 * Decides whether an ad may be shown. The constructor sets the minimum gap between ads,
 * afterminutes, from a usage duration. NeedToShow then checks a cap on ads shown, a hard 50-hour
 * limit, a stored search count above 15, and that gap, in that order.
 */
using System;

namespace Weather.Data
{
    public class AdInfo
    {
        public AdInfo(TimeSpan hoursused)
        {
            adsshown = 0;
            afterminutes = 4 * 60;
            try
            {
                // Usage between 2 and 72 hours gets a fixed 120-minute gap. Any other usage draws
                // a gap at random.
                if (hoursused.TotalHours >= 2 && hoursused.TotalHours < 72)
                {
                    afterminutes = 2 * 60;
                }
                else
                {
                    // Each entry is equally likely, so repeated values such as 30, 10 and 5 come
                    // up more often. For example, Next(11) returning 3 gives a 60-minute gap.
                    int[] minuteslist = new int[] { 24 * 60, 8 * 60, 2 * 60, 60, 30, 30, 15, 10, 10, 5, 5 };
                    var rng = new Random();
                    afterminutes = minuteslist[rng.Next(minuteslist.Length)];
                }
            }
            catch(Exception e)
            {
                afterminutes = 60;
            }
        }

        public bool NeedToShow(TimeSpan difflastshown)
        {
            // More than 6 counted ads blocks any further ad, whatever the time. The count is set
            // from outside this class.
            if(adsshown> 6)
            {
                return false;
            }
            if( difflastshown.TotalHours >= 50)
            {
                return true;
            }
            if(Xamarin.Essentials.Preferences.Get("SearchCount",0) > 15)
            {
                return true;
            }
            if (difflastshown.TotalMinutes >= afterminutes)
            {
                return true;
            }
            return false;
        }

        public int adsshown { get; set; }

        public int afterminutes { get; set; }
    }
}
