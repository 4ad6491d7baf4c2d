/*
 * Shows license entries as pairs, with only the first string of each pair displayed in a row. A
 * click raises ItemClick with the row's position, and the listener looks up the entry in its own
 * copy of the list. The nested holder wires the click to OnClick.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    //statefull list for openlicenses

    class OpenlicenseAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Kept by reference. The adapter never calls a notify method when this list changes.
        /// </summary>
        List<Tuple<string, string>> openlicenses;
        Activity activity;
        public event EventHandler<int> ItemClick;
        public OpenlicenseAdapter(Activity inact, List<Tuple<string, string>> inlist)
        {
            activity = inact;
            openlicenses = inlist;
        }

        public override int ItemCount
        {
            get
            {
                return openlicenses.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = openlicenses.ElementAt(position);
            var viewholder = (holder as OpenlicenseAdapterViewAdapter);
            viewholder.licenseName.Text = item.Item1;
          
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.license_pref_item, parent, false);

            var vh = new OpenlicenseAdapterViewAdapter(itemView, OnClick);
            return vh;
        }

        /// <summary>
        /// With no subscribers the click does nothing.
        /// </summary>
        void OnClick(int position)
        {
            if (ItemClick != null)
                ItemClick(this, position);
        }

        private class OpenlicenseAdapterViewAdapter : RecyclerView.ViewHolder
        {
            public TextView licenseName { get; set; }
            public OpenlicenseAdapterViewAdapter(View itemView, Action<int> listener) : base(itemView)
            {

                licenseName = itemView.FindViewById<TextView>(Resource.Id.licenseName);

                // Position is read at click time, so a recycled holder reports its current row.
                itemView.Click += (sender, e) => listener(Position);

            }

        }

    }

}
