// Stand-in for Sneaker (Irozon.SneakerLib): a top banner (title, message or custom view) recorded in Host.Shown.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Irozon.SneakerLib
{
    public class Sneaker : IHostShown
    {
        Sneaker(ViewGroup target) { View = target; }

        public static Sneaker With(ViewGroup target) => new Sneaker(target);

        public ViewGroup View { get; }
        public string Title { get; private set; }
        public Color TitleColor { get; private set; }
        public string Message { get; private set; }
        public Color MessageColor { get; private set; }
        public int Icon { get; private set; }
        public bool IconCircular { get; private set; }
        public int IconSize { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Nothing here hides the banner once Duration has passed, even with auto-hide on; the
        /// library removes it after that time.
        /// </summary>
        public int Duration { get; private set; } = 3000;
        public bool AutoHideEnabled { get; private set; } = true;
        public int BackgroundColor { get; private set; }
        public View CustomView { get; private set; }
        bool shown;
        public bool Showing => shown && (!(View?.Context is Activity a) || a == Host.CurrentActivity);

        public Sneaker SetTitle(string title, Color color) { Title = title; TitleColor = color; return this; }
        public Sneaker SetMessage(string message, Color color) { Message = message; MessageColor = color; return this; }
        public Sneaker SetIcon(int icon, bool isCircular) { Icon = icon; IconCircular = isCircular; return this; }
        public Sneaker SetIconSize(int size) { IconSize = size; return this; }
        public Sneaker SetHeight(int height) { Height = height; return this; }
        public Sneaker SetDuration(int duration) { Duration = duration; return this; }
        public Sneaker AutoHide(bool autoHide) { AutoHideEnabled = autoHide; return this; }

        public void Sneak(int backgroundColor)
        {
            BackgroundColor = backgroundColor;
            shown = true;
            Host.Show(this);
        }

        public Sneaker SneakCustom(View layout)
        {
            CustomView = layout;
            shown = true;
            Host.Show(this);
            return this;
        }

        /// <summary>
        /// Only clears the flag that Showing reads; the library takes the banner off the screen.
        /// </summary>
        public void Hide() { shown = false; }

        public string ScreenText => CustomView != null ? string.Join("\n", Views(CustomView).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t))) : Title + "\n" + Message;

        public bool Press(string label)
        {
            if (!Showing)
                return false;
            if (CustomView != null)
            {
                var hit = Views(CustomView).OfType<TextView>().FirstOrDefault(t => t.Text == label);
                hit?.PerformClick();
                return hit != null;
            }
            if (label != Title && label != Message)
                return false;
            Hide();
            return true;
        }

        static IEnumerable<View> Views(View v)
        {
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var c in Views(g.GetChildAt(i)))
                        yield return c;
        }
    }
}
