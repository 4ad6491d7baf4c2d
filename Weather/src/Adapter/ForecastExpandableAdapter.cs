/*
 * Drives an expandable list in which each Forecast is a day group and its childs list holds that
 * day's entries. Group and child rows inflate the same layout and are filled by setFields, whose
 * isChild flag switches between a compact time row and a day header with date, minimum
 * temperature, expand arrow and weekend marker. Each view call inflates a new row instead of
 * reusing convertView, so setFields always starts from a fresh layout. Update replaces the list
 * contents in place and tells the list to redraw.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Weather.General;
using WeatherPortableLibrary.Data;
using Java.Lang;
using Android.App;
using System.Globalization;

namespace Weather.Adapter
{
    class ForecastExpandableAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// The initializer is replaced by the constructor argument, so the caller's list is the one
        /// Update clears and refills.
        /// </summary>
        List<Forecast> theForecasts = new List<Forecast>();
        Activity activity;
        Color yellowcolor, transparentcolor;
        private NumberFormatInfo nf;
        RequestManager glide;
        public ForecastExpandableAdapter(RequestManager glide, Activity inAct, List<Forecast> inforecasts)
        {
            theForecasts = inforecasts;
            activity = inAct;
            this.glide = glide;
            yellowcolor = new Color(ContextCompat.GetColor(inAct, Resource.Color.colorAccent));
            transparentcolor = new Color(Color.Transparent.ToArgb());
            // A new NumberFormatInfo keeps "." as the decimal separator whatever the device
            // culture, so rain text such as "0.5" parses as 0.5 in setFields.
            nf = new NumberFormatInfo { NumberGroupSeparator = "." };

        }

        public override int GroupCount => theForecasts.Count;

        /// <summary>
        /// A group's id is its day, so expanded days stay the same days when the list changes;
        /// child ids are positions within their day.
        /// </summary>
        public override bool HasStableIds => true;

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return theForecasts.ElementAt(groupPosition).childs.ElementAt(childPosition).ToJavaObject();
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Child ids are plain positions, so the same id appears in every group.
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return theForecasts.ElementAt(groupPosition).childs.Count;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // Because a new row is made on each call, no bold typeface or background from an
            // earlier row carries over, which setFields relies on since it only ever sets bold and
            // never resets it.
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.forecast_item_layout, parent, false);

            var mitem = theForecasts.ElementAt(groupPosition).childs.ElementAt(childPosition);
            setFields(itemView, mitem, true, false);

            return itemView;
        }
        void setFields(View ItemView, Forecast item, bool isChild, bool isExpand)
        {
            var weatherimage = ItemView.FindViewById<ImageView>(Resource.Id.weatherimg);
            var dagofuur = ItemView.FindViewById<TextView>(Resource.Id.dagofuur);

            var weatherdesc = ItemView.FindViewById<TextView>(Resource.Id.weatherdesc);
            var temperature = ItemView.FindViewById<TextView>(Resource.Id.temperature);

            var winddirection = ItemView.FindViewById<TextView>(Resource.Id.winddirection);

            var windspeed = ItemView.FindViewById<TextView>(Resource.Id.windspeed);
            var snow = ItemView.FindViewById<TextView>(Resource.Id.snow);
            var rainprob = ItemView.FindViewById<TextView>(Resource.Id.rainprob);

            var tempeenheid = ItemView.FindViewById<TextView>(Resource.Id.tempeenheid);
            var uvView = ItemView.FindViewById<TextView>(Resource.Id.uv);
            var weekendline = ItemView.FindViewById<View>(Resource.Id.weekendline);
            var expandimg = ItemView.FindViewById<ImageView>(Resource.Id.expandimg);

            // Units and clock format are read from preferences for every row, so a change shows on
            // the next redraw.
            WeatherUtils.TempUnits tempunit = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.CurrentTempUnit("");

            string windunitString = WeatherUtils.Instance.GetWindUnitString(activity);


            tempeenheid.Text = "°C";
            if (tempunit == WeatherUtils.TempUnits.FAHRENHEIT)
            {
                tempeenheid.Text = "°F";
            }
            WeatherUtils.TimeUnits tu = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance.CurrentTimeUnit("");
            string timeString = "HH:mm";
            if (tu == WeatherUtils.TimeUnits.HOUR_12)
            {
                timeString = "hh:mm tt";
            }
            // The raw uv text is shown as is; if it does not parse as an integer, the color is
            // chosen for 0.
            uvView.Text = item.uv;
            int uv = 0;
            int.TryParse(item.uv, out uv);
            Android.Graphics.Drawables.Drawable uvDrawable = uvView.Background;
            WeatherUtils.Instance.SetUVColor(activity, uvDrawable, uv);
            string formattedDate = "";

            weatherdesc.Text = item.description;
            weatherdesc.SetTextSize(ComplexUnitType.Dip, 10);
            // Children pass true only when partofday is "d"; headers override this below and
            // always pass true.
            int weathericon = Weather.General.WeatherUtils.Instance.WeatherCodeToImageResourceId(item.weathercode, item.partofday.Equals("d"));
            if (isChild)
            {
                // Child rows show only the time, e.g. "14:00", or "02:00 PM" on a 12-hour clock in
                // an English culture.
                formattedDate = item.localtime.ToString(timeString);

                expandimg.Visibility = ViewStates.Invisible;
                weatherdesc.Text = "";

                tempeenheid.Visibility = ViewStates.Invisible;
            }
            else
            {
                weathericon = WeatherUtils.Instance.WeatherCodeToImageResourceId(item.weathercode, true);
                weatherdesc.SetTextSize(ComplexUnitType.Dip, 14);
                // Headers show the short day name, then the two-digit day and month separated by a
                // slash.
                formattedDate = item.localtime.ToString("ddd, dd/MM");
                expandimg.Visibility = ViewStates.Visible;
                // Headers get a translucent black background that child rows do not.
                ItemView.SetBackgroundColor(Color.ParseColor("#26000000"));
                if (isExpand)
                {
                    expandimg.SetImageResource(Resource.Drawable.arrowup);
                }
                else
                {
                    expandimg.SetImageResource(Resource.Drawable.arrowdown);
                }

                expandimg.SetColorFilter(yellowcolor, PorterDuff.Mode.Multiply);
                // On headers the description field holds the day's minimum temperature instead of
                // text, next to the main temperature.
                weatherdesc.Text = WeatherUtils.Instance.GetDisplayTemperature(item.min_temp);

                tempeenheid.Visibility = ViewStates.Visible;

                if (item.localtime.DayOfWeek == System.DayOfWeek.Saturday || item.localtime.DayOfWeek == System.DayOfWeek.Sunday)
                { 
                   weekendline.SetBackgroundColor(yellowcolor);
                }
                else
                {
                    weekendline.SetBackgroundColor(transparentcolor);
                }


            }
            // The icon, date and the fields below are set the same way for both row kinds.
            glide.Load(weathericon).Into(weatherimage);
            dagofuur.Text = formattedDate;
            temperature.Text = WeatherUtils.Instance.GetDisplayTemperature(item.temperature);
            winddirection.Text = WeatherUtils.Instance.TranslateWindDirection(item.winddirection, activity);
            windspeed.Text = WeatherUtils.Instance.GetDisplayWind(item.windspeed, 1) + " " + windunitString;
            snow.Text = WeatherUtils.Instance.GetDisplayRainSnow(item, activity);
            // The probability is shown with the localized short suffix appended.
            rainprob.Text = item.rainprobability + " " + activity.GetString(Resource.String.small_rainprob_text);

            double rain = 0.0;
            // If parsing fails, rain stays 0 and the row keeps the normal typeface.
            double.TryParse(item.rain, NumberStyles.Float, nf, out rain);
            if (rain > 0.0)
            {
                snow.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                rainprob.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            }
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return theForecasts.ElementAt(groupPosition).ToJavaObject();
        }

        public override long GetGroupId(int groupPosition)
        {
            return theForecasts.ElementAt(groupPosition).localtime.Ticks;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(parent.Context).
            Inflate(Resource.Layout.forecast_item_layout, parent, false);

            var mitem = theForecasts.ElementAt(groupPosition);
            // isExpanded chooses between the up and down arrows on the header.
            setFields(itemView, mitem, false, isExpanded);
            return itemView;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        /// <summary>
        /// Clears the list the adapter was built with, so passing that same list in leaves it
        /// empty.
        /// </summary>
        public void Update(List<Forecast> inlist)
        {
            theForecasts.Clear();
            theForecasts.AddRange(inlist);
            NotifyDataSetChanged();
        }
    }

}
