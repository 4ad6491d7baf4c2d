/*
 * Shows forecast periods as cards, each pairing a day part with a Forecast. Binding reads the
 * current temperature unit from preferences. It formats the icon, description, rain or snow,
 * temperature and UV through the shared WeatherUtils instance. It then labels the card with the
 * localized day-part name and sets the rain text to bold when the parsed rain is above zero.
 * Update clears and refills the list handed to the constructor and rebinds every card. The holder
 * styles the card container once when it is created.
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
    class WeatherCardAdapter : RecyclerView.Adapter
    {
        Activity activity;
        RequestManager glide;
        /// <summary>
        /// Caller's list kept by reference; Update changes it in place.
        /// </summary>
        List<Tuple<WeatherUtils.DayType, Forecast>> forecastList;
        System.Globalization.NumberFormatInfo nf;

        public WeatherCardAdapter(RequestManager glide, Activity theActivity, List<Tuple<WeatherUtils.DayType, Forecast>> inForecast)
        {
            this.activity = theActivity;
            this.glide = glide;
            forecastList = inForecast;

            // A new NumberFormatInfo starts with invariant settings, so '.' stays the decimal
            // point. The Float style used for rain does not allow group separators, so a string
            // such as "0.4" parses as 0.4.
            nf = new System.Globalization.NumberFormatInfo
            {
                NumberGroupSeparator = "."
            };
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
            // The unit is read on every bind, so a change in preferences appears after the next
            // rebind. Any unit other than Fahrenheit is labeled °C.
            WeatherUtils.TempUnits tempUnits = SingletonBase<PreferenceUtils>.Instance.CurrentTempUnit();
            String tempTxt = "°C";

            if (tempUnits == WeatherUtils.TempUnits.FAHRENHEIT)
            {
                tempTxt = "°F";
            }

            Tuple<WeatherUtils.DayType, Forecast> forc = forecastList.ElementAt(position);

            WeatherCardAdapterViewHolder vh = holder as WeatherCardAdapterViewHolder;

            Forecast f = forc.Item2;


            // Passes true for the day variant only when partofday equals "d" exactly; any other
            // value selects the other variant.
            int icon = SingletonBase<WeatherUtils>.Instance.WeatherCodeToImageResourceId(f.weathercode,f.partofday.Equals("d"));
            glide.Load(icon).Into(vh.weatherImage);

            vh.weatherdesc.Text = SingletonBase<WeatherUtils>.Instance.WeatherCodeToDescription(activity, f.weathercode);

            vh.rain.Text = SingletonBase<WeatherUtils>.Instance.GetDisplayRainSnow(f, activity);
            vh.temp.Text = SingletonBase<WeatherUtils>.Instance.GetDisplayTemperature(f.temperature);
            vh.tempunit.Text = tempTxt;

            // UV text is shown as given. If it is not an integer, TryParse leaves i at 0, and that
            // value, together with the label's background drawable, goes to SetUVColor.
            vh.uvtext.Text = forc.Item2.uv;
            int.TryParse(forc.Item2.uv, out int i);

            Drawable uvdrawable = vh.uvtext.Background;
            SingletonBase<WeatherUtils>.Instance.SetUVColor(activity, uvdrawable, i);


            // A day type other than the four listed leaves the label empty.
            String text = "";
            switch (forc.Item1)
            {
                case WeatherUtils.DayType.AFTERNOON:
                    text= activity.GetString(Resource.String.afternoon);
                    break;
                case WeatherUtils.DayType.EVENING:
                    text = activity.GetString(Resource.String.evening);
                    break;
                case WeatherUtils.DayType.MORNING:
                    text = activity.GetString(Resource.String.morning);
                    break;
                case WeatherUtils.DayType.NIGHT:
                    text = activity.GetString(Resource.String.night);
                    break;
            }

            vh.time.Text = text;

            // A missing or unparsable rain value gives 0 and normal weight. A value such as "0.2"
            // parses to 0.2 and makes the rain text bold.
            double.TryParse(f.rain, System.Globalization.NumberStyles.Float, nf, out double rain);
            if (rain>0)
                vh.rain.SetTypeface(null, TypefaceStyle.Bold);
            else
                vh.rain.SetTypeface(null, TypefaceStyle.Normal);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater
                    .From(parent.Context).Inflate(Resource.Layout.weathercardlayout, parent, false);
            WeatherCardAdapterViewHolder vh = new WeatherCardAdapterViewHolder(itemView);
            return vh;
        }

        /// <summary>
        /// A null list just empties the cards. Clearing first ensures old and new entries never sit
        /// in the list together.
        /// </summary>
        public void Update(List<Tuple<WeatherUtils.DayType, Forecast>> inForecast)
        {
            forecastList.Clear();
            if (inForecast != null)
            {
                forecastList.AddRange(inForecast);
            }
            NotifyDataSetChanged();
        }
    }

    class WeatherCardAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView weatherImage { get; set; }
        public TextView day { get; set; }
        public TextView time { get; set; }
        public TextView weatherdesc { get; set; }
        public TextView temp { get; set; }
        public TextView tempunit { get; set; }
        public TextView uvtext { get; set; }

        public TextView rain { get; set; }

        public WeatherCardAdapterViewHolder(View itemView) : base(itemView)
        {

            weatherImage = itemView.FindViewById<ImageView>(Resource.Id.weatherImage);
            // The time label is taken from the view with the id summary.
            time = itemView.FindViewById<TextView>(Resource.Id.summary);
            weatherdesc = itemView.FindViewById<TextView>(Resource.Id.weatherdesc);
            temp = itemView.FindViewById<TextView>(Resource.Id.temp);
            rain = itemView.FindViewById<TextView>(Resource.Id.rain);
            tempunit = itemView.FindViewById<TextView>(Resource.Id.tempunit);
            CardView cardView = itemView.FindViewById<CardView>(Resource.Id.cardView);
            // Card style is applied once per holder, so recycled cards keep it without being
            // restyled on each bind.
            SingletonBase<Utils>.Instance.SetCardviewStyle(cardView);

            uvtext = itemView.FindViewById<TextView>(Resource.Id.uvtext);
        }
    }
}
