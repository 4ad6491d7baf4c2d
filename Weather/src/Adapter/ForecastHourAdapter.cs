/*
 * Binds a list of Forecast objects into horizontal cards for either hourly or daily forecasts. The
 * constructor copies the given list into the adapter's own list, and Updata replaces that list and
 * redraws every row. OnCreateViewHolder inflates a card and moves its guidelines. OnBindViewHolder
 * fills a ForecastHourAdapterViewHolder, and the fixed forecastType decides the icon variant, the
 * date format, the weekend border and whether the description slot shows the minimum temperature.
 * Unit labels come from PreferenceUtils on each bind, so a changed preference appears as rows are
 * bound again.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using WeatherPortableLibrary.Data;
using Android.Content;
using Android.App;
using Android.Support.Constraints;
using Android.Graphics;
using Android.Views;
using Weather.General;
using System.Linq;
using Android.Support.V4.Content;
using Android.Util;
using Bumptech.Glide;
using System.Globalization;

namespace Weather.Adapter
{
    //adapter of lists in hours and days forecast
    class ForecastHourAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The adapter's own copy of the rows. Changes to the caller's list show only after Updata.
        /// </summary>
        private List<Forecast> forecastData;
        private Activity activity;
        /// <summary>
        /// Picks hourly or daily layout behaviour. It is set once in the constructor and never
        /// changed.
        /// </summary>
        public enum forecastType
        {
            HOURS,
            DAYS
        }

        private forecastType type;
        Color yellowcolor;
        Color transparentcolor;
        /// <summary>
        /// A culture-independent format, so parsing rain amounts does not depend on the device's
        /// region settings.
        /// </summary>
        NumberFormatInfo nf;
        RequestManager glide;
        /// <summary>
        /// Colours are resolved once here rather than on every bind. The list is copied in, so
        /// inForecast must not be null.
        /// </summary>
        public ForecastHourAdapter(RequestManager glide,Activity theActivity,List<Forecast> inForecast, forecastType inType )
        {
            this.glide = glide;
            activity = theActivity;
            if (forecastData == null)
                forecastData = new List<Forecast>();
            type = inType;
            forecastData.Clear();
            forecastData.AddRange(inForecast);
            yellowcolor = new Android.Graphics.Color(ContextCompat.GetColor(theActivity,Resource.Color.yellow)) ;
            transparentcolor = new Android.Graphics.Color(Android.Graphics.Color.Transparent);

             nf = new NumberFormatInfo();
            nf.NumberGroupSeparator = ".";
        }

        /// <summary>
        /// Counts every forecast, including those with no temperature, which are bound as hidden
        /// rows.
        /// </summary>
        public override int ItemCount
        {
            get { return forecastData.Count; }
        }

        /// <summary>
        /// Every branch below sets its view state explicitly because a recycled holder keeps
        /// whatever the previous row left in it.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = forecastData.ElementAt(position);

            // A forecast with no temperature is not shown: its recycled row is hidden until a
            // complete item is bound to it again.
            holder.ItemView.Visibility = item.temperature == null ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
            if (item.temperature == null)
                return;


            var viewholder = (holder as ForecastHourAdapterViewHolder);
            int weathericon = 0;
            // In hourly mode the night icon is used whenever partofday is not "d". Daily rows
            // always use the day icon.
            if(type==forecastType.HOURS)
                weathericon = WeatherUtils.Instance.WeatherCodeToImageResourceId(item.weathercode, item.partofday.Equals("d"));
            else
                weathericon = WeatherUtils.Instance.WeatherCodeToImageResourceId(item.weathercode, true);

            glide.Load(weathericon).Into(viewholder.weatherImage);

            // For example, in hourly mode with a 24-hour preference a row shows "Mon, 14:30", and
            // with a 12-hour preference it shows "Mon, 02:30 PM". Daily rows show "Mon, 05/06".
            // Day names and separators follow the current culture.
            string hourstring = "";
            if (type == forecastType.HOURS)
            {
                var hourformat = PreferenceUtils.Instance.CurrentTimeUnit();
                string format = "ddd, HH:mm";
                if(hourformat == WeatherUtils.TimeUnits.HOUR_12)
                {
                    format = "ddd, hh:mm tt";
                }

                hourstring = item.localtime.ToString(format);
            }
            else
            {
                hourstring = item.localtime.ToString("ddd, dd/MM");
            }
            viewholder.hour.Text = hourstring;

            // Saturday and Sunday rows in daily mode get a yellow border. Every other case sets
            // the border transparent so that a recycled weekend row loses its colour.
            if (type == forecastType.DAYS)
            {
                if(item.localtime.DayOfWeek == DayOfWeek.Saturday||item.localtime.DayOfWeek==DayOfWeek.Sunday)
                {

                    viewholder.colorborder.SetBackgroundColor(yellowcolor);
                }
                else
                {
                    viewholder.colorborder.SetBackgroundColor(transparentcolor);
                }

            }
            else
            {

                viewholder.colorborder.SetBackgroundColor(transparentcolor);

            }

            // This description is overwritten with the minimum temperature further down for daily
            // rows.
            viewholder.weatherdesc.Text = WeatherUtils.Instance.WeatherCodeToDescription(activity, item.weathercode);
            viewholder.temp.Text = WeatherUtils.Instance.GetDisplayTemperature(item.temperature);
            var currentTempUnit = PreferenceUtils.Instance.CurrentTempUnit();
            // Any unit other than FAHRENHEIT is labelled Celsius.
            string tUnit = "°C";
            if (currentTempUnit == WeatherUtils.TempUnits.FAHRENHEIT)
                tUnit = "°F";

            var windUnit = WeatherUtils.Instance.GetWindUnitString(activity);
            viewholder.uvview.Text = item.uv;
            // The raw uv text is shown as it is. If parsing fails, for example on an empty string,
            // uv stays 0 and the badge gets the colour for 0.
            int uv = 0;
            int.TryParse(item.uv,out uv);
            // The badge's existing background drawable is recoloured by SetUVColor.
            var drawable = viewholder.uvview.Background;
            WeatherUtils.Instance.SetUVColor(activity,drawable,uv);
            viewholder.tempunit.Text = tUnit;
            viewholder.mintempunit.Text = tUnit;
            viewholder.winddir.Text = WeatherUtils.Instance.TranslateWindDirection(item.winddirection,activity);
            viewholder.windspeed.Text = WeatherUtils.Instance.GetDisplayWind(item.windspeed,1) + " "+windUnit;
            viewholder.rain.Text = WeatherUtils.Instance.GetDisplayRainSnow(item,activity);
            viewholder.rainprop.Text = item.rainprobability+" "+activity.GetString(Resource.String.normalprecipitation);

            // Daily rows reuse weatherdesc for the minimum temperature at 16sp. Hourly rows move
            // the description to weathercon and make weatherdesc Invisible rather than Gone, so it
            // still keeps its space. The other mode's settings never need undoing because the type
            // is fixed for the adapter's life.
            if (type == forecastType.DAYS)
            {
                viewholder.weatherdesc.Text = WeatherUtils.Instance.GetDisplayTemperature(item.min_temp);
                viewholder.weatherdesc.SetTextSize(ComplexUnitType.Sp,16);
                viewholder.mintempunit.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                viewholder.weathercon.Visibility = Android.Views.ViewStates.Visible;
                viewholder.weatherdesc.Visibility = Android.Views.ViewStates.Invisible;
                viewholder.weathercon.Text = WeatherUtils.Instance.WeatherCodeToDescription(activity, item.weathercode);
            }

            //the value is a 2 number,should be regardless the region format
            double rain = 0.0;
            // For example, "0.4" parses to 0.4 and both rain texts turn bold. "0" or unparsable
            // text leaves 0.0, which gives normal weight.
            Double.TryParse(item.rain, NumberStyles.Float, nf, out rain);
            if(rain > 0.00)
            {
                viewholder.rain.SetTypeface(null, TypefaceStyle.Bold);
                viewholder.rainprop.SetTypeface(null, TypefaceStyle.Bold);
            }
            else
            {
                viewholder.rain.SetTypeface(null, TypefaceStyle.Normal);
                viewholder.rainprop.SetTypeface(null, TypefaceStyle.Normal);
            }
        }

        /// <summary>
        /// Each new card gets its right guideline 8 from the end and its middle guideline at 69% of
        /// the width before it is wrapped in a holder.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.horizontal_card_layout, parent, false);

            ConstraintSet constraintSet = new ConstraintSet();
            constraintSet.Clone(itemView as ConstraintLayout);
            constraintSet.SetGuidelineEnd(Resource.Id.rightguideline, 8);
            constraintSet.SetGuidelinePercent(Resource.Id.midguideline, 0.69f);
            constraintSet.ApplyTo(itemView as ConstraintLayout);

            var vh = new ForecastHourAdapterViewHolder(itemView);

            return vh;
        }

        /// <summary>
        /// Clears and refills the list, treating null as empty, then asks the RecyclerView to
        /// rebind every row.
        /// </summary>
        public void Updata(List<Forecast> inForecast)
        {
            forecastData.Clear();
            if (inForecast != null)
                forecastData.AddRange(inForecast);

            NotifyDataSetChanged();
        }

    }
}
