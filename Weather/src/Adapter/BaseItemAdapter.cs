/*
 * Binds a list of BaseItem objects to RecyclerView rows that show an icon, a title and either a
 * subtitle or, for SeekbarItem entries, a seek bar. OnCreateViewHolder inflates the row and gives
 * the view holder a callback that raises ItemClick with the row's position at the time of the tap.
 * Seek bar moves go to whatever delegate ProgressChanged holds when each holder is created, so it
 * must be assigned before the list first lays out its rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Weather.Data;
using Weather.General;
using WeatherPortableLibrary.Data;
using static Android.Widget.SeekBar;

namespace Weather.Adapter
{
    public class BaseItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Public and read directly by ItemCount, binding and GetItemId, so changes to it show only
        /// after the caller notifies the adapter.
        /// </summary>
        public List<BaseItem> items;

        private readonly Android.App.Activity activity;

        public override int ItemCount
        {
            get { return items.Count; }
        }

        public event EventHandler<int> ItemClick;

        private void OnClick(int position)
        {
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        public BaseItemAdapter(Android.App.Activity theActivity, List<BaseItem> inItems)
        {
            activity = theActivity;
            items = inItems;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var tmpItem = items.ElementAt(position);

            var vh = holder as BaseItemAdapterViewHolder;

            // Both views are set on every bind because holders are reused, so a row that once
            // showed a seek bar gets its subtitle back.
            if (tmpItem is SeekbarItem) //true or false based on the class of tmpItem
            {
                vh.subTitleView.Visibility = ViewStates.Invisible;
                vh.seekbar.Visibility = ViewStates.Visible;
            }
            else
            {
                vh.seekbar.Visibility = ViewStates.Invisible;
                vh.subTitleView.Visibility = ViewStates.Visible;
            }

            vh.titleView.Text = tmpItem.Title;
            vh.subTitleView.Text = tmpItem.SubTitle;

            if (tmpItem.IconResourceId > 0)
            {
                vh.itemImage.SetImageResource(tmpItem.IconResourceId);
            }
        }

        public EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.base_item_layout, parent, false);

            var vh = new BaseItemAdapterViewHolder(itemView, position => { OnClick(position); });
            // Attaches the delegate held at this moment; assigning ProgressChanged later does not
            // reach holders already created.
            vh.seekbar.ProgressChanged += ProgressChanged;
            return vh;
        }

        public override long GetItemId(int position)
        {
            return items.ElementAt(position).Id;
        }

        public class BaseItemAdapterViewHolder : RecyclerView.ViewHolder
        {
            public ImageView itemImage { get; set; }
            public TextView titleView { get; set; }
            public TextView subTitleView { get; set; }
            public AppCompatSeekBar seekbar { get; set; }

            public BaseItemAdapterViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                // Locate and cache view references:
                itemImage = itemView.FindViewById<ImageView>(Resource.Id.imageView1);
                titleView = itemView.FindViewById<TextView>(Resource.Id.titleTextView);
                subTitleView = itemView.FindViewById<TextView>(Resource.Id.subtitleTextView);
                seekbar = itemView.FindViewById<AppCompatSeekBar>(Resource.Id.seekbarTransBackground);
                // The two-argument SetProgress exists only on newer Android versions; if the call
                // throws, the Progress setter gives the same start of 165, which is also
                // WidgetInfo's default transparency.
                try
                {
                    seekbar.SetProgress(165, false);
                }
                catch (System.Exception)
                {
                    seekbar.Progress = 165;
                }

                // base.Position is read when the tap happens, so a reused holder reports its
                // current row.
                itemView.Click += (sender, e) => { listener(base.Position); };
            }
        }

    }
}
