// Stand-in for Spotlight (Spotlight, Spotlight.Utils): a sequence of highlighted views, each shown once per usage id, recorded in Host.Shown.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Spotlight
{
    public class SpotlightConfig
    {
        public bool DismissOnTouch { get; set; }
        public bool DismissOnBackpress { get; set; }
    }
}

namespace Spotlight.Utils
{
    public class SpotlightSequence : IHostShown
    {
        public class Item
        {
            public View Target { get; internal set; }
            public string Title { get; internal set; }
            public string Subtitle { get; internal set; }
            public string UsageId { get; internal set; }
        }

        static readonly HashSet<string> used = new HashSet<string>();
        readonly List<Item> items = new List<Item>();
        int index = -1;

        SpotlightSequence(Activity activity, SpotlightConfig config) { Activity = activity; Config = config ?? new SpotlightConfig(); }

        public Activity Activity { get; }
        public SpotlightConfig Config { get; }
        public IList<Item> Items => items.ToList();
        public Item Current => index >= 0 && index < items.Count ? items[index] : null;
        public bool Showing => Current != null && (Activity == null || Activity == Host.CurrentActivity);
        public string ScreenText => Current == null ? "" : Current.Title + "\n" + Current.Subtitle;

        public static SpotlightSequence getInstance(Activity activity, SpotlightConfig config) => new SpotlightSequence(activity, config);
        /// <summary>
        /// The context is ignored, and used ids live only in this in-memory set for the life of the
        /// process, while the library keeps them in shared preferences.
        /// </summary>
        public static void ResetSpotlights(Context context) { lock (used) used.Clear(); }

        public SpotlightSequence AddSpotlight(View target, string title, string subtitle, string usageId)
        {
            lock (used)
                if (!used.Contains(usageId) && items.All(i => i.UsageId != usageId))
                    items.Add(new Item { Target = target, Title = title, Subtitle = subtitle, UsageId = usageId });
            return this;
        }

        public void StartSequence()
        {
            if (items.Count == 0)
                return;
            index = -1;
            Next();
            Host.Show(this);
        }

        public void Next()
        {
            index++;
            if (Current != null)
                lock (used)
                    used.Add(Current.UsageId);
        }

        public bool Press(string label)
        {
            if (Current == null || (label != Current.Title && label != Current.Subtitle && label != Current.UsageId))
                return false;
            Next();
            return true;
        }
    }
}
