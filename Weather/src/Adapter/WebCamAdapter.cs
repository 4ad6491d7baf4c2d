/*
 * Lists webcams as cards showing the city, the distance in km, a live image and a green or red
 * status dot, and tracks one selected card. A tap reaches OnClick through the delegate given to
 * the holder. OnClick stores the position, raises ItemClick and rebinds, so the selected card gets
 * the border drawable and the others revert to the background saved when their holder was created.
 * updateData replaces the list contents and clears the selection. Glide keys each image on the
 * webcam's lastupdate value.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Icu.Util;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.Constraints;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Bumptech.Glide.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    class WebcamAdapter : RecyclerView.Adapter
    {
        private List<Webcam> webcams;

        public event EventHandler<int> ItemClick;

        /// <summary>
        /// Index of the highlighted card, or -1 when no card is selected.
        /// </summary>
        int selectedpos;

        /// <summary>
        /// Status dot drawables are fetched once and shared by all rows.
        /// </summary>
        Drawable greendrawable;
        Drawable reddrawable;

        RequestManager glide;

        public WebcamAdapter(RequestManager glide, Activity theActivity, List<Webcam> inWebcams)
        {
            webcams = inWebcams;
            selectedpos = -1;
            greendrawable = theActivity.GetDrawable(Resource.Drawable.greendot);
            reddrawable = theActivity.GetDrawable(Resource.Drawable.reddot);
            this.glide = glide;
        }

        public override int ItemCount
        {
            get
            {
                return webcams.Count;
            }
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Webcam item = webcams.ElementAt(position);
            var vh = holder as WebcamAdapterViewAdapter;
            vh.cityText.Text = item.city;
            // Shows one decimal, so 3.456 becomes "3.5 km". The format follows the current
            // culture, so the separator may be a comma.
            vh.distanceText.Text = item.distance.ToString("F1") + " km";

            if (selectedpos == position)
                vh.cardView.SetBackgroundResource(Resource.Drawable.border_selected);
            else
                vh.cardView.Background = vh.carddefaultdrawable;

            // A webcam without lastupdate gets a random GUID stored back on the item, so its cache
            // key stays the same across rebinds.
            if (item.lastupdate==null) {
                item.lastupdate = Guid.NewGuid().ToString();
            }
            
            // The signature becomes part of Glide's cache key, so the same URL with a different
            // lastupdate is downloaded again instead of served from the cache.
            var options = new RequestOptions().Apply(RequestOptions.SignatureOf(new Bumptech.Glide.Signature.ObjectKey(item.lastupdate)));


            try
            {
                // Rows with a null or empty URL start no load, and the image view keeps whatever
                // it already showed.
                if (!string.IsNullOrEmpty(item.currentImageUrl))
                {
                    glide.Load(item.currentImageUrl).Apply(options).FitCenter().Into(vh.webcamImage);
                }
            }
            catch (Exception)
            {

            }

            // A status equal to "Active" in any letter case gets green; every other value gets
            // red.
            if (item.status.Equals("Active", StringComparison.InvariantCultureIgnoreCase))
                vh.active.Background = greendrawable;
            else
                vh.active.Background = reddrawable;
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater
                    .From(parent.Context).Inflate(Resource.Layout.webcamfragmentlayout, parent, false);
            var vh = new WebcamAdapterViewAdapter(itemView, OnClick);
            return vh;
        }

        /// <summary>
        /// The selection is stored even without subscribers, but the rebind that draws the border
        /// runs only when ItemClick has a handler.
        /// </summary>
        void OnClick(int position)
        {
            selectedpos = position;

            if (ItemClick != null)
            {
                ItemClick(this, position);
                NotifyDataSetChanged();
            }
        }

        public void updateData(List<Webcam> newData)
        {
            webcams.Clear();
            webcams.AddRange(newData);
            selectedpos = -1;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Positions at or past the end return null instead of throwing.
        /// </summary>
        public Webcam GetItem(int position)
        {
            if (position >= ItemCount)
                return null;
            return webcams[position];
        }
    }

    class WebcamAdapterViewAdapter : RecyclerView.ViewHolder
    {

        public Drawable carddefaultdrawable { get; set; }

        public CardView cardView { get; set; }
        public ImageView webcamImage { get; set; }
        public TextView distanceText { get; set; }

        public TextView cityText { get; set; }

        public Button active { get; set; }

        public WebcamAdapterViewAdapter(View itemView, Action<int> listener) : base(itemView)
        {
            cardView = ItemView.FindViewById<CardView>(Resource.Id.cardView);
            // Saves the card's initial background so a deselected card can be restored after the
            // selection border replaced it.
            carddefaultdrawable = cardView.Background;

            webcamImage = itemView.FindViewById<ImageView>(Resource.Id.webcamImage);
            distanceText = itemView.FindViewById<TextView>(Resource.Id.distanceText);
            cityText = ItemView.FindViewById<TextView>(Resource.Id.cityText);
            active = ItemView.FindViewById<Button>(Resource.Id.active);

            // Reports the holder's Position at the moment of the tap, so the index follows the row
            // as it is recycled.
            itemView.Click += (sender, e) => listener(Position);
        }
    }
}
