/*
 * Holds one theme colour row: a gradient swatch, the theme name and a lock icon. It saves the
 * layout's original background so the adapter can restore it when the row is not selected, and
 * each click passes the row's current position to the listener.
 */
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using Android.Support.Constraints;

namespace Weather.Adapter
{
    class ThemeAdapterViewAdapter : RecyclerView.ViewHolder
    {
        public View colorView { get; set; }
        public TextView colorTitle { get; set; }
        public ImageView lockImage { get; set; }
        public ConstraintLayout contraintlayout { get; set; }
        public Drawable carddefaultdrawable { get; set; }

        public ThemeAdapterViewAdapter(View itemView, Action<int> listener) : base(itemView)
        {



            colorView = itemView.FindViewById<View>(Resource.Id.colorView);
            colorTitle = itemView.FindViewById<TextView>(Resource.Id.colorName);
            contraintlayout = itemView.FindViewById<ConstraintLayout>(Resource.Id.coloritem);
            carddefaultdrawable = contraintlayout.Background;
            this.lockImage = itemView.FindViewById<ImageView>(Resource.Id.lockimage);
            // Position is read at click time, so a recycled holder reports the row it currently
            // shows.
            itemView.Click += (sender, e) => listener(Position);
        }
    }
}
