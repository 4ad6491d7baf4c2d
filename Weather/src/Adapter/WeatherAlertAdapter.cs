/*
 * Binds a list of weather alerts to RecyclerView rows. Each row shows a title, a description, an
 * icon chosen from the alert, and a start and end line converted into a configurable time zone.
 * The adapter keeps the caller's list by reference, and updateData clears and refills that same
 * list, sets the zone and rebinds every row. OnCreateViewHolder inflates the row layout once, and
 * the holder caches its four views for OnBindViewHolder to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    public class WeatherAlertAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Same list object passed to the constructor, so the clearing and refilling in updateData
        /// also changes the caller's list.
        /// </summary>
        List<WeatherAlertInfo> weatherAlerts;

        RequestManager glide;
        Activity activity;
        /// <summary>
        /// Time zone id used to convert alert times from UTC; it stays Europe/Amsterdam until
        /// updateData supplies another.
        /// </summary>
        String tz;

        public WeatherAlertAdapter(RequestManager glide, Activity theActivity, List<WeatherAlertInfo> alerts)
        {
            this.activity = theActivity;
            weatherAlerts = alerts;
            this.glide = glide;
            this.tz = "Europe/Amsterdam";
        }

        public override int ItemCount
        {
            get
            {
                return weatherAlerts.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // If any step throws, for example FindSystemTimeZoneById with an unknown id, the
            // remaining assignments for this row are skipped without an error reaching the
            // RecyclerView.
            try
            {
                WeatherAlertInfo item = weatherAlerts.ElementAt(position);

                WeatherAlertAdapterViewHolder vh = holder as WeatherAlertAdapterViewHolder;
                vh.alertTitle.Text = item.title;
                vh.alertDescription.Text = item.description;

                RequestOptions requestOptions = new RequestOptions();
                // The shared WeatherUtils instance picks the icon resource from the whole alert,
                // and Glide scales it to fit the image view.
                int imageid = SingletonBase<WeatherUtils>.Instance.AlarmCodeToImage(item);
                glide.Load(imageid).Apply(requestOptions.FitCenter()).Into(vh.alertImage);

                String stime = "";
                String etime = "";

                // The zone is resolved on every bind. The DateTimeOffset's DateTime part is read
                // as UTC and shifted, so 12:00 UTC with Europe/Amsterdam under summer time shows
                // as 14:00 in the day-month hour:minute format.
                TimeZoneInfo target = TimeZoneInfo.FindSystemTimeZoneById(tz);
                stime = TimeZoneInfo.ConvertTimeFromUtc(item.start_utc.DateTime, target).ToString("dd-MM HH:mm");
                etime = TimeZoneInfo.ConvertTimeFromUtc(item.end_utc.DateTime, target).ToString("dd-MM HH:mm");

                // Text is the localized "from" label, the start, the localized "until" label and
                // the end, joined by single spaces.
                String txt = activity.GetString(Resource.String.from) + " " + stime + " " + activity.GetString(Resource.String.until) + " " + etime;
                vh.startTime.Text = txt;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A null tz falls back to the default zone. newData must be non-null because AddRange runs
        /// after Clear. NotifyDataSetChanged rebinds all rows so the new zone applies everywhere.
        /// </summary>
        public void updateData(List<WeatherAlertInfo> newData, String tz)
        {
            this.tz = tz;
            if (this.tz == null) { this.tz = "Europe/Amsterdam"; }
            weatherAlerts.Clear();
            weatherAlerts.AddRange(newData);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Inflates without attaching to the parent, because RecyclerView attaches rows itself.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater
                    .From(parent.Context).Inflate(Resource.Layout.weatheralertitem, parent, false);
            WeatherAlertAdapterViewHolder vh = new WeatherAlertAdapterViewHolder(itemView);
            return vh;
        }

    }

    /// <summary>
    /// Looks up the row's views once at creation, so binding does not repeat FindViewById for
    /// recycled rows.
    /// </summary>
    class WeatherAlertAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView alertImage { get; set; }
        public TextView alertTitle { get; set; }
        public TextView alertDescription { get; set; }
        public TextView startTime { get; set; }


        public WeatherAlertAdapterViewHolder(View itemView) : base(itemView)
        {
            alertImage = itemView.FindViewById<ImageView>(Resource.Id.alertImage);
            alertTitle = itemView.FindViewById<TextView>(Resource.Id.alertTitle);
            alertDescription = itemView.FindViewById<TextView>(Resource.Id.alertDescription);
            startTime = itemView.FindViewById<TextView>(Resource.Id.startTime);
        }
    }
}
