/*
 * Shows one preview image per widget style and reports taps by position. The constructor stores
 * the style list and the screen density. OnBindViewHolder sizes the three big-clock previews in dp
 * and then chooses a bundled drawable for the style with a switch, loading it through Glide into
 * the row's only ImageView. Each holder sends its row click to the adapter's OnClick, which passes
 * the position on to ItemClick subscribers; with none attached, a tap does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using static Weather.Data.BaseWidget;

namespace Weather.Adapter
{
    /// <summary>
    /// Shows a preview image for each widget style; a tap reports the position through ItemClick.
    /// </summary>
    public class WidgetPreviewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Kept by reference, and this adapter never changes it; the caller must notify after
        /// editing it.
        /// </summary>
        List<WidgetStyle> widgetstyles;

        /// <summary>
        /// Holds the density factor (pixels per dp), not a size in dp.
        /// </summary>
        float dp;
        /// <summary>
        /// Used for every preview load, so all requests follow the Glide manager the caller passed
        /// in.
        /// </summary>
        RequestManager glide;

        public WidgetPreviewAdapter(RequestManager glide, Activity theActivity, List<WidgetStyle> inwidgetstyles)
        {
            widgetstyles = inwidgetstyles;

            // Density converts dp to pixels, e.g. 200 dp at density 2.0 gives 400 px.
            dp = theActivity.Resources.DisplayMetrics.Density;
            this.glide = glide;
        }

        public override int ItemCount
        {
            get
            {
                return widgetstyles.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The holder always comes from OnCreateViewHolder below, so the cast yields the nested
            // type.
            WidgetPreviewAdapterViewAdapter vh = holder as WidgetPreviewAdapterViewAdapter;
            WidgetStyle widget = widgetstyles.ElementAt(position);

            // The 4x3 big clock previews get a 200 by 200 dp square. Other styles never reset it,
            // so a recycled holder can keep that size.
            if (widget == WidgetStyle.Widget_4x3_ClockBig || widget == WidgetStyle.Widget_4x3_ClockBig_24Hours || widget == WidgetStyle.Widget_4x3_ClockBig_HourByHour)
            {
                try
                {
                    // Assigning LayoutParameters fields changes the size only on the next layout
                    // pass; a missing LayoutParameters is ignored.
                    vh.widgetpreview.LayoutParameters.Width = (int)(200 * dp);
                    vh.widgetpreview.LayoutParameters.Height = (int)(200 * dp);
                }
                catch { }
            }


            // Glide loads asynchronously, and Into on the same ImageView cancels that view's
            // earlier request, so fast recycling never shows a stale load.
            switch (widget)
            {
                case WidgetStyle.Widget_1x1_CityImageTemp:
                    glide.Load(Resource.Drawable.citytempwidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_Image:
                    glide.Load(Resource.Drawable.imagewidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_ImageTemp:
                    glide.Load(Resource.Drawable.imagetempwidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_Temperatuur:
                    glide.Load(Resource.Drawable.temperaturewidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_TempFeelsImage:
                    glide.Load(Resource.Drawable.temperaturefeelimagewidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_TempImage:
                    glide.Load(Resource.Drawable.tempimagewidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_TempImageCity:
                    glide.Load(Resource.Drawable.tempimagecitywidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_TempImageFeels:
                    glide.Load(Resource.Drawable.tempimagefeelswidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_TempImagewind:
                    glide.Load(Resource.Drawable.tempimagewindwidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_1x1_TempwindImage:
                    glide.Load(Resource.Drawable.tempwindimagewidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_4x3_ClockBig:
                    glide.Load(Resource.Drawable.bigclockwidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_4x3_ClockBig_24Hours:
                    glide.Load(Resource.Drawable.bigclock24hoursrwidget).Into(vh.widgetpreview);
                    break;
                case WidgetStyle.Widget_4x3_ClockBig_HourByHour:
                    glide.Load(Resource.Drawable.bigclockhourbyhourwidget).Into(vh.widgetpreview);
                    break;
                // Unlisted styles load nothing, so a recycled view keeps its previous image.
                default:
                    break;

            }
        }

        /// <summary>
        /// attachToRoot is false because the RecyclerView adds the row itself; parent is still used
        /// to resolve layout parameters.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater
                    .From(parent.Context).Inflate(Resource.Layout.widgetpreviewlayout, parent, false);
            WidgetPreviewAdapterViewAdapter vh = new WidgetPreviewAdapterViewAdapter(itemView, OnClick);
            return vh;
        }

        /// <summary>
        /// Receives the adapter position of the tapped row; it is raised only from OnClick.
        /// </summary>
        public event EventHandler<int> ItemClick;

        void OnClick(int position)
        {
            // Without subscribers the tap is dropped; no selection is stored, so nothing is
            // redrawn.
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        /// <summary>
        /// Nested holder with a single image view; each inflated row creates one, with its own
        /// click handler.
        /// </summary>
        class WidgetPreviewAdapterViewAdapter : RecyclerView.ViewHolder
        {
            public ImageView widgetpreview { get; set; }

            public WidgetPreviewAdapterViewAdapter(View itemView, Action<int> listener) : base(itemView)
            {
                widgetpreview = itemView.FindViewById<ImageView>(Resource.Id.widgetpreview);

                // Position is read when the click happens, not when the holder is created.
                itemView.Click += (sender, e) => listener(Position);

            }
        }
    }
}
