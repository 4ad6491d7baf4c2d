/*
 * Looks up the forecast card's child views once when a holder is created, so that
 * ForecastHourAdapter's binding can write to them through properties.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Weather.Adapter
{
    class ForecastHourAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView weatherImage { get; set; }
        public TextView hour { get; set; }
        /// <summary>
        /// Shows the weather description in hourly mode, or the minimum temperature in daily mode.
        /// </summary>
        public TextView weatherdesc { get; set; }
        public TextView temp { get; set; }
        public TextView mintempunit { get; set; }
        /// <summary>
        /// Its background marks weekend days in the daily list.
        /// </summary>
        public View colorborder { get; set; }
        public TextView tempunit { get; set; }
        public TextView winddir { get; set; }
        public TextView windspeed { get; set; }
        public TextView rain { get; set; }
        public TextView rainprop { get; set; }
        public TextView uvview { get; set; }
        /// <summary>
        /// Holds the weather description in hourly mode, where weatherdesc is hidden.
        /// </summary>
        public TextView weathercon { get; set; }



        /// <summary>
        /// FindViewById returns null for an id the layout lacks, and binding would then throw.
        /// </summary>
        public ForecastHourAdapterViewHolder(View itemView):base(itemView)
        {
            weatherImage = itemView.FindViewById<ImageView>(Resource.Id.forecastweather);
            hour = itemView.FindViewById<TextView>(Resource.Id.forecastTitle);
            weatherdesc = itemView.FindViewById<TextView>(Resource.Id.forecastWeather);
            temp = itemView.FindViewById<TextView>(Resource.Id.forecastTemp);
            tempunit = itemView.FindViewById<TextView>(Resource.Id.forecastTempTypeC);
            winddir = itemView.FindViewById<TextView>(Resource.Id.forecastWindDirection);
            windspeed = itemView.FindViewById<TextView>(Resource.Id.forecastWindSpeed);
            rain = itemView.FindViewById<TextView>(Resource.Id.forecastRain);
            rainprop = itemView.FindViewById<TextView>(Resource.Id.forecastRainProp);
            mintempunit = itemView.FindViewById<TextView>(Resource.Id.forecastTempTypeCMin);
            this.colorborder = itemView.FindViewById<View>(Resource.Id.colorboarder);
            uvview = itemView.FindViewById<TextView>(Resource.Id.uvview);
            weathercon = itemView.FindViewById<TextView>(Resource.Id.weathercon);    
        }
    }
}
