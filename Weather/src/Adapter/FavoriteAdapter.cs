/*
 * Shows saved favorite cities as RecyclerView cards with flag, city name and tracking badge, plus
 * icon, temperature, unit, description and the city's local time when current weather is known.
 * Units and the 12- or 24-hour clock are read from PreferenceUtils on every bind, so a preference
 * change shows after the next rebind. Taps on the card raise ItemClick and taps on the star raise
 * RemoveFavoClick, both with the holder's position at tap time. In widget mode, set through
 * setIsWidget, the star is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Bumptech.Glide;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    internal class FavoriteAdapter : RecyclerView.Adapter
    {
        private RequestManager glide;
        private Context context;
        private List<FavoriteInfo> cities;
        /// <summary>
        /// Adapter-wide, so it should be set before rows bind; it is read only in the branch that
        /// has current weather.
        /// </summary>
        public bool iswidget;

        // Event handler for item clicks:
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> RemoveFavoClick;

        public FavoriteAdapter(RequestManager glide, Context context, List<FavoriteInfo> inCities)
        {
            this.glide = glide;
            cities = inCities;
            this.context = context;
            iswidget = false;
        }

        public void setIsWidget(bool isWidget)
        {
            iswidget = isWidget;
        }

        // Fill in the contents of the favorite card (invoked by the layout manager):
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var tmpCity = cities.ElementAt(position);

            // A null entry returns before anything is set, so the row keeps the views from its
            // last bind.
            if (tmpCity == null)
            {
                return;
            }

            // Holders of any other type are skipped without binding.
            if (!(holder is FavoriteAdapterViewHolder vh)) return;

            vh.cityName.Text = tmpCity.city.name;

            if (!string.IsNullOrEmpty(tmpCity.city.flagUrl))
            {
                glide.Load(tmpCity.city.flagUrl).Into(vh.flagImage);
            }
            else
            {
                // Clearing the image keeps a reused row from showing another city's flag.
                vh.flagImage.SetImageDrawable(null);
            }

            // Hidden first on every bind, so on reused rows only tracking cities show the badge.
            vh.tracklocationImage.Visibility = ViewStates.Invisible;
            if (tmpCity.city.tracklocation)
            {
                glide.Load(Resource.Drawable.tracklocation).Into(vh.tracklocationImage);
                vh.tracklocationImage.Visibility = ViewStates.Visible;
            }

            if (tmpCity.currentWeather != null)
            {
                // A partofday equal to "d" passes true as the day flag; any other value passes
                // false.
                var weathericon = Weather.General.SingletonBase<Weather.General.WeatherUtils>.Instance.WeatherCodeToImageResourceId(tmpCity.currentWeather.weathercode, tmpCity.currentWeather.partofday.Equals("d"));
                glide.Load(weathericon).Into(vh.weatherImage);
                vh.temperature.Text = General.SingletonBase<General.WeatherUtils>.Instance.GetDisplayTemperature(tmpCity.currentWeather.temperature);
                vh.weatherText.Text = General.SingletonBase<General.WeatherUtils>.Instance.WeatherCodeToDescription(context, tmpCity.currentWeather.weathercode);
                // The empty-string argument is passed as is; any unit other than FAHRENHEIT shows
                // °C.
                WeatherUtils.TempUnits tu = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.CurrentTempUnit("");

                vh.tempeenheid.Text = "°C";
                if (tu == WeatherUtils.TempUnits.FAHRENHEIT)
                {
                    vh.tempeenheid.Text = "°F";
                }

                WeatherUtils.TimeUnits ts = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.CurrentTimeUnit("");
                // Custom formats: the 24-hour form gives e.g. "Mon 14:05", while HOUR_12 gives
                // "Mon 02:05 PM" in an English culture.
                var timeforfavor = "ddd HH:mm";
                if (ts == WeatherUtils.TimeUnits.HOUR_12)
                {
                    timeforfavor = "ddd hh:mm tt";
                }

                if (iswidget)
                {
                    vh.favimage.Visibility = ViewStates.Invisible;
                }


                vh.favimage.SetImageResource(Resource.Drawable.star);
                // Multiply blending tints the star with the theme accent color.
                vh.favimage.SetColorFilter(new Color(ContextCompat.GetColor(context,Resource.Color.colorAccent)), PorterDuff.Mode.Multiply);

                // With no timezone the local-time field is not written.
                if (tmpCity.currentWeather.timezone != null && tmpCity.currentWeather.timezone.Length > 0)
                {
                    try
                    {
                        // FindSystemTimeZoneById throws for an id the device does not know, and
                        // the catch turns that into "---".
                        var zone = System.TimeZoneInfo.FindSystemTimeZoneById(tmpCity.currentWeather.timezone);
                        var mytimenow = DateTime.Now;
                        // ConvertTime treats DateTime.Now as device-local time and shifts it into
                        // the city's zone.
                        var thelocaltime = System.TimeZoneInfo.ConvertTime(mytimenow, zone);
                        var locaDataValue = thelocaltime.ToString(timeforfavor);
                        // When the city is in the device's own zone, the device clock is shown
                        // without conversion.
                        if (zone.Id.Equals(System.TimeZoneInfo.Local.Id, StringComparison.OrdinalIgnoreCase))
                        {
                            locaDataValue = mytimenow.ToString(timeforfavor);
                        }

                        vh.currentlocaltime.Text = locaDataValue;
                    }
                    catch (Exception)
                    {
                        vh.currentlocaltime.Text = "---";
                    }


                }

            }
            else
            {
                // Without current weather each weather field gets a placeholder, so a reused row
                // shows nothing from another city.
                vh.weatherImage.SetImageDrawable(null);
                vh.temperature.Text = "---";
                vh.weatherText.Text = "---";
                vh.currentlocaltime.Text = "---";
            }

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.favorite_item_layout, parent, false);

            var vh = new FavoriteAdapterViewHolder(itemView, position =>
            {
                OnClick(position);
            }, position =>
            {
                OnFavIconClick(position);
            });

            return vh;
        }

        void OnFavIconClick(int position)
        {
            if (RemoveFavoClick != null)
            {
                RemoveFavoClick(this, position);
            }
        }

        void OnClick(int position)
        {
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        /// <summary>
        /// Clears and refills the adapter's own list, so a caller holding that list sees the
        /// change; passing that same list in empties it.
        /// </summary>
        public void updateData(List<FavoriteInfo> newData)
        {
            cities.Clear();
            cities.AddRange(newData);
            NotifyDataSetChanged();
        }

        public FavoriteInfo GetItem(int position)
        {
            // Positions at or past the end give null instead of throwing.
            if (position >= ItemCount)
            {
                return null;
            }

            return cities[position];
        }

        public override int ItemCount => cities.Count;

    }

    class FavoriteAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView favimage { get; set; }
        public ImageView flagImage { get; set; }
        public ImageView weatherImage { get; set; }
        public ImageView tracklocationImage { get; set; }
        public TextView cityName { get; set; }
        public TextView temperature { get; set; }
        public TextView weatherText { get; set; }
        public TextView currentlocaltime { get; set; }
        public TextView tempeenheid { get; set; }

        public FavoriteAdapterViewHolder(View itemView, Action<int> listener, Action<int> iconlistener) : base(itemView)
        {
            flagImage = itemView.FindViewById<ImageView>(Resource.Id.favitemimg);
            cityName = itemView.FindViewById<TextView>(Resource.Id.favcityname);
            temperature = itemView.FindViewById<TextView>(Resource.Id.favtemp);
            currentlocaltime = itemView.FindViewById<TextView>(Resource.Id.currentlocaltime);
            weatherImage = itemView.FindViewById<ImageView>(Resource.Id.favweatherimg);
            weatherText = itemView.FindViewById<TextView>(Resource.Id.favweathertext);
            tempeenheid = itemView.FindViewById<TextView>(Resource.Id.tempeenheid);
            favimage = itemView.FindViewById<ImageView>(Resource.Id.favimage);
            tracklocationImage = itemView.FindViewById<ImageView>(Resource.Id.trackimage);

            // Both listeners read base.Position at tap time, so reused holders report their
            // current row.
            itemView.Click += (sender, e) => listener(base.Position);
            favimage.Click += (sender, e) => iconlistener(base.Position);
        }
    }
}
