using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{

    /// <summary>
    /// Shows search results or chosen cities and highlights at most one selected card.
    /// </summary>
    internal class CityAdapter : RecyclerView.Adapter
    {

        private List<City> cities;
        /// <summary>
        /// -1 means nothing is selected, and every card has its default background.
        /// </summary>
        private int selected = -1;

        // Event handler for item clicks:
        public event EventHandler<int> ItemClick;

        private RequestManager glide;

        public CityAdapter(RequestManager glide, List<City> inCities)
        {
            this.glide = glide;
            cities = inCities;
        }

        // Fill in the contents of the city card (invoked by the layout manager):
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var tmpCity = cities.ElementAt(position);

            var vh = holder as CityAdaptercsViewHolder;

            vh.countryName.Text = tmpCity.countryName;
            vh.cityName.Text = tmpCity.name;
            vh.departmentName.Text = tmpCity.department;

            // An id containing "-" gets the around-me icon, but a flag URL or the tracking flag
            // below loads later and wins, so the last matching rule decides. With none the
            // recycled row's old flag is cleared.
            vh.flagImage.SetImageDrawable(null);
            if (tmpCity.Id.Contains("-"))
            {
                var options = new RequestOptions();
                glide.Load(Resource.Drawable.aroundme_48_blue).Apply(options.FitCenter()).Into(vh.flagImage);
            }

            if (!string.IsNullOrEmpty(tmpCity.flagUrl))
            {
                glide.Load(tmpCity.flagUrl).Into(vh.flagImage);
            }

            if (tmpCity.tracklocation)
            {
                glide.Load(Resource.Drawable.tracklocation).Into(vh.flagImage);
            }

            if (selected == position)
            {
                vh.cardView.SetBackgroundResource(Resource.Drawable.selectcity_card_bg);
            }
            else
            {
                vh.cardView.Background = vh.carddefaultdrawable;
            }
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.city_item_layout, parent, false);

            var vh = new CityAdaptercsViewHolder(itemView, position => { OnClick(position); });

            return vh;
        }

        void OnClick(int position)
        {
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        /// <summary>
        /// An unknown id leaves the current selection unchanged.
        /// </summary>
        public void setSelected(string cityId)
        {
            var position = cities.FindIndex(obj => obj.Id == cityId);
            if (position != -1)
            {
                selected = position;
                NotifyDataSetChanged();
            }
        }

        public int getSelected()
        {
            return selected;
        }

        public void updateData(List<City> newData)
        {
            // Clearing and refilling keeps the same list instance the caller may hold; if newData
            // is that same list it ends up empty. New cities start with none selected.
            cities.Clear();
            cities.AddRange(newData);
            selected = -1;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns null past the end; negative positions still throw.
        /// </summary>
        public City GetItem(int position)
        {
            if (position >= ItemCount)
            {
                return null;
            }

            return cities[position];
        }

        public List<City> GetCities()
        {
            return cities;
        }

        public override int ItemCount => cities.Count;

    }

    class CityAdaptercsViewHolder : RecyclerView.ViewHolder
    {
        public ImageView flagImage { get; set; }
        public TextView cityName { get; set; }
        public TextView countryName { get; set; }
        public TextView departmentName { get; set; }
        public Drawable carddefaultdrawable { get; set; }
        public CardView cardView { get; set; }

        public CityAdaptercsViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            flagImage = itemView.FindViewById<ImageView>(Resource.Id.itemimg);
            cityName = itemView.FindViewById<TextView>(Resource.Id.cityName);
            countryName = itemView.FindViewById<TextView>(Resource.Id.countryName);
            departmentName = itemView.FindViewById<TextView>(Resource.Id.departmentName);
            cardView = ItemView.FindViewById<CardView>(Resource.Id.cardView);
            // The inflated card background is kept so a deselected card can be restored after
            // recycling.
            carddefaultdrawable = cardView.Background;

            itemView.Click += (sender, e) => listener(base.Position);
        }


    }


}
