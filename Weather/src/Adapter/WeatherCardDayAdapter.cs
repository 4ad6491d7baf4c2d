/*
 * Binds a list of Forecast records into daily card rows of a RecyclerView. The adapter keeps the
 * very list it is given, and Update clears and refills that same object, so the caller's list
 * changes too. OnCreateViewHolder inflates a card, and its holder looks up the views and styles
 * the card once. OnBindViewHolder then fills the holder from one forecast, using shared singleton
 * helpers for the icon, temperatures, rain text, UV colour and current temperature unit. The
 * colours and number format are built once in the constructor and reused on every bind.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.Constraints;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using System;
using System.Collections.Generic;
using System.Linq;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    /// <summary>
    /// Lists daily forecast cards with max and min temperature, and a yellow border on weekend
    /// days.
    /// </summary>
    class WeatherCardDayAdapter : RecyclerView.Adapter
    {
        Activity activity;
        RequestManager glide;
        /// <summary>
        /// Held by reference, not copied; ItemCount reads its Count on every call, so a null list
        /// throws there.
        /// </summary>
        List<Forecast> forecastList;

        Android.Graphics.Color yellowcolor;
        Android.Graphics.Color transparentcolor;
        /// <summary>
        /// Used only to parse rain, so the decimal separator is "." whatever the device culture.
        /// </summary>
        System.Globalization.NumberFormatInfo nf;

        public WeatherCardDayAdapter(RequestManager glide, Activity theActivity, List<Forecast> inForecast)
        {
            this.activity = theActivity;
            this.glide = glide;
            forecastList = inForecast;

            // Resolved once against the activity, so every weekend bind reuses the same colour
            // value.
            yellowcolor = new Android.Graphics.Color(ContextCompat.GetColor(theActivity, Resource.Color.normalyellow));
            // Transparent is set explicitly, because recycled views can otherwise keep the yellow
            // border of an earlier weekend row.
            transparentcolor = new Android.Graphics.Color(Color.Transparent);

            // A new NumberFormatInfo starts from culture-independent defaults, so "0.5" parses as
            // 0.5 even on a device whose culture uses a comma.
            nf = new System.Globalization.NumberFormatInfo
            {
                NumberGroupSeparator = "."
            };
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater
                    .From(parent.Context).Inflate(Resource.Layout.weatherdaycardlayout, parent, false);
            // Each holder finds its views and styles its card only here, so binds reuse the
            // looked-up views.
            WeatherCardDayAdapterViewHolder vh = new WeatherCardDayAdapterViewHolder(itemView);
            return vh;
        }

        public override int ItemCount
        {
            get
            {
                return forecastList.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // On a List this indexes directly; a position at or beyond Count throws.
            Forecast f = forecastList.ElementAt(position);

            // For any other holder type the as-cast gives null and the next view access throws;
            // this adapter only creates this type.
            WeatherCardDayAdapterViewHolder vh = holder as WeatherCardDayAdapterViewHolder;
            // Always asks for the daytime icon, since a whole day has no part of day.
            int icon = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(f.weathercode,true);
            glide.Load(icon).Into(vh.weatherImage);
            // Read on every bind, so a unit change shows on rows once they are bound again.
            WeatherUtils.TempUnits tempUnits = SingletonBase<PreferenceUtils>.Instance.CurrentTempUnit();
            // Only the label is chosen here; any unit other than Fahrenheit shows the Celsius
            // sign.
            String tempTxt = "°C";

            if (tempUnits == WeatherUtils.TempUnits.FAHRENHEIT)
            {
                tempTxt = "°F";
            }
            vh.rain.Text = SingletonBase<WeatherUtils>.Instance.GetDisplayRainSnow(f, activity);
            vh.temp.Text = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(f.temperature);
            vh.mintemp.Text = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(f.min_temp);
            vh.mintempunit.Text = tempTxt;
            vh.tempunit.Text = tempTxt;


            vh.uvtext.Text = f.uv;
            // A non-integer uv parses as 0 for the colour, while the raw text is still shown.
            int.TryParse(f.uv, out int i);

            // The uv view's own background is passed with the parsed value, so the UV colour is
            // applied to that view.
            Drawable uvdrawable = vh.uvtext.Background;
            SingletonBase<WeatherUtils>.Instance.SetUVColor(activity, uvdrawable, i);


            // The short day name follows the current culture, e.g. "Sat".
            String date = f.localtime.ToString("ddd");
            vh.time.Text = date;

            // DayOfWeek does not depend on culture: a Saturday or Sunday gets yellow, a Friday
            // gets transparent.
            if (f.localtime.DayOfWeek == DayOfWeek.Sunday
                || f.localtime.DayOfWeek == DayOfWeek.Saturday)
            {
                vh.colorborder.SetBackgroundColor(yellowcolor);
            }
            else
            {
                vh.colorborder.SetBackgroundColor(transparentcolor);
            }


            // Bold only when the parsed amount is above 0; unparseable text counts as 0.
            double.TryParse(f.rain, System.Globalization.NumberStyles.Float, nf, out double rain);
            if (rain > 0)
                vh.rain.SetTypeface(null, TypefaceStyle.Bold);
            else
                vh.rain.SetTypeface(null, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Clears the list and refills it in place; a null argument leaves it empty.
        /// </summary>
        public void Update(List<Forecast> inForecast)
        {
            forecastList.Clear();
            if (inForecast != null)
            {
                forecastList.AddRange(inForecast);
            }
            // Redraws every row, since the new list may differ in length and content.
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Holds the views of one day card; every lookup runs once per inflated card.
    /// </summary>
    class WeatherCardDayAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView weatherImage { get; set; }

        public TextView time { get; set; }
        public TextView temp { get; set; }
        public TextView tempunit { get; set; }
        public TextView mintempunit { get; set; }
        public TextView mintemp { get; set; }
        public TextView rain { get; set; }

        public TextView uvtext { get; set; }
        public View colorborder { get; set; }

        public WeatherCardDayAdapterViewHolder(View itemView) : base(itemView)
        {
            weatherImage = itemView.FindViewById<ImageView>(Resource.Id.weatherImage);
            // The day name is shown in the view with the summary id.
            time = itemView.FindViewById<TextView>(Resource.Id.summary);
            temp = itemView.FindViewById<TextView>(Resource.Id.temp);
            rain = itemView.FindViewById<TextView>(Resource.Id.rain);
            colorborder = itemView.FindViewById<View>(Resource.Id.colorborder);
            mintemp = itemView.FindViewById<TextView>(Resource.Id.mintemp);
            tempunit = itemView.FindViewById<TextView>(Resource.Id.tempunit);
            mintempunit = itemView.FindViewById<TextView>(Resource.Id.mintempunit);
            CardView cardView = itemView.FindViewById<CardView>(Resource.Id.cardView);

            uvtext = itemView.FindViewById<TextView>(Resource.Id.uvtext);
            // Styling runs once per created holder, not on each bind.
            SingletonBase<Utils>.Instance.SetCardviewStyle(cardView);
        }
    }
}
