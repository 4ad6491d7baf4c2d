/*
 * Holds one row of the icon style chooser: a label and four preview images. It saves the root
 * layout's original background so the adapter can restore it when the row stops being the selected
 * one, and each click passes the row's position to the adapter's listener.
 */
using Android.Graphics.Drawables;
using Android.Support.Constraints;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
namespace Weather.Adapter
{
    class IconStyleAdapterViewAdapter : RecyclerView.ViewHolder
    {
        public TextView iconStyleTyle { get; set; }
        public LinearLayout root { get; set; }
        public ImageView image1 { get; set; }
        public ImageView image2 { get; set; }
        public ImageView image3 { get; set; }
        public ImageView image4 { get; set; }
        public Drawable carddefaultdrawable { get; set; }

        public IconStyleAdapterViewAdapter(View itemView, Action<int> listener) : base(itemView)
        {
            iconStyleTyle = itemView.FindViewById<TextView>(Resource.Id.themeName);
            image1 = itemView.FindViewById<ImageView>(Resource.Id.image1);
            image2 = itemView.FindViewById<ImageView>(Resource.Id.image2);
            image3 = itemView.FindViewById<ImageView>(Resource.Id.image3);
            image4 = itemView.FindViewById<ImageView>(Resource.Id.image4);
            root = itemView.FindViewById<LinearLayout>(Resource.Id.rootlayout);
            carddefaultdrawable = root.Background;
            // Position is read when the click happens, so a recycled holder reports the row it
            // currently shows.
            itemView.Click += (sender, e) => listener(Position);
        }
    }
}
