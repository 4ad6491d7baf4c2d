// Stand-in for Tooltips (Com.Tomergoldst.Tooltips): tool tips anchored to views, recorded in Host.Shown.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;

namespace Com.Tomergoldst.Tooltips
{
    public class ToolTip : IHostShown
    {
        ToolTip(Builder b) { Context = b.Context; Anchor = b.Anchor; Root = b.Root; Message = b.Message; Position = b.Position; BackgroundColor = b.BackgroundColor; }

        public Context Context { get; }
        public View Anchor { get; }
        public ViewGroup Root { get; }
        public string Message { get; }
        public int Position { get; }
        public int BackgroundColor { get; }
        internal bool shown;
        public bool Showing => shown && (!(Context is Activity a) || a == Host.CurrentActivity);
        public string ScreenText => Message;

        public bool Press(string label)
        {
            if (!Showing || label != Message)
                return false;
            shown = false;
            return true;
        }

        public class Builder
        {
            public Builder(Context context, View anchor, ViewGroup root, string message, int position) { Context = context; Anchor = anchor; Root = root; Message = message; Position = position; }
            internal Context Context { get; }
            internal View Anchor { get; }
            internal ViewGroup Root { get; }
            internal string Message { get; }
            internal int Position { get; }
            internal int BackgroundColor { get; private set; }
            public Builder SetBackgroundColor(int color) { BackgroundColor = color; return this; }
            public ToolTip Build() => new ToolTip(this);
        }
    }

    public class ToolTipsManager
    {
        readonly Dictionary<View, ToolTip> shown = new Dictionary<View, ToolTip>();

        /// <summary>
        /// Returns nothing, while the library's show returns the tip view it created.
        /// </summary>
        public void Show(ToolTip tip)
        {
            FindAndDismiss(tip.Anchor);
            if (tip.Anchor != null)
                shown[tip.Anchor] = tip;
            tip.shown = true;
            Host.Show(tip);
        }

        public bool FindAndDismiss(View anchor)
        {
            if (anchor == null || !shown.TryGetValue(anchor, out var tip))
                return false;
            shown.Remove(anchor);
            bool was = tip.Showing;
            tip.shown = false;
            return was;
        }
    }
}
