/*
 * Shows a selectable list of map background styles in a RecyclerView and remembers which row is
 * chosen. Each row's view holder sends taps to OnClick. OnClick checks whether the style is
 * allowed (paid version or DEFAULT), moves the highlight and rebinds the list, then raises
 * ItemClick depending on the useclick and showError flags. OnBindViewHolder draws the border on
 * the selected row and restores the card's own background on the others. GetSelectedMapStyle reads
 * the style at the stored position for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    public class MapStyleAdapter: RecyclerView.Adapter
    {
        /// <summary>
        /// Held by reference, not copied, so changes to the caller's list show after the next
        /// rebind. ItemCount and every lookup index into it.
        /// </summary>
        List<PreferenceUtils.MapGIFBackgroundStyle> theList;
        Activity act;
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Starts at 0, so the first item is highlighted and returned by GetSelectedMapStyle until
        /// a permitted tap changes it.
        /// </summary>
        int selectedpos;
        /// <summary>
        /// useclick controls whether a permitted tap is reported through ItemClick. showError
        /// controls whether a refused tap is.
        /// </summary>
        bool useclick;
        bool showError;
        Bumptech.Glide.RequestManager glide;
        public MapStyleAdapter(Bumptech.Glide.RequestManager glide,Activity inact, List<PreferenceUtils.MapGIFBackgroundStyle> inlist,bool useclick,bool showerror)
        {
            this.theList = inlist;
            this.act = inact;
            this.useclick = useclick;
            this.showError = showerror;
            this.glide = glide;
        }

        public override int ItemCount
        {
            get
            {
                return theList.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = theList.ElementAt(position);
            var viewholder = (holder as MapStyleAdapterViewAdapter);
            // The lock is hidden first on every bind, because recycled rows may still show a lock
            // from a satellite item.
            viewholder.lockImage.Visibility = ViewStates.Invisible;
            // Only DEFAULT and SATTELITE get a title and image. Other values leave whatever the
            // recycled row showed before.
            if(item== PreferenceUtils.MapGIFBackgroundStyle.DEFAULT)
            {
                viewholder.styleTitle.Text =act.GetString(Resource.String.capenstreeetmap);
                glide.Load(Resource.Drawable.capenstreeetmap).Into(viewholder.image1);
            }
            else if(item == PreferenceUtils.MapGIFBackgroundStyle.SATTELITE)
            {
                viewholder.styleTitle.Text = act.GetString(Resource.String.sattelite);
                glide.Load(Resource.Drawable.sattelite).Into(viewholder.image1);

                // Satellite is locked for free users. The lock icon is tinted yellow by
                // multiplying.
                if(!PreferenceUtils.Instance.IsPayedVersion())
                {
                    viewholder.lockImage.Visibility = ViewStates.Visible;
                    viewholder.lockImage.SetColorFilter(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(act, Resource.Color.yellow)), Android.Graphics.PorterDuff.Mode.Multiply);
                }

            }

            // Highlighting depends only on the position matching selectedpos, so after a selection
            // change every row must be rebound, which OnClick does with NotifyDataSetChanged.
            if (selectedpos == position)
            {
                viewholder.root.SetBackgroundResource(Resource.Drawable.bordersquare);
            }
            else
            {
                // Restores the card background saved by the view holder, removing a border left
                // over from when this recycled view showed the selected row.
                viewholder.root.Background = viewholder.carddefaultdrawable;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.mapstyle_pref_item, parent, false);

            var vh = new MapStyleAdapterViewAdapter(itemView, OnClick);
            return vh;
        }

        void OnClick(int position)
        {
             var themeitem = theList.ElementAt(position);

            // A free user can only select DEFAULT. Satellite needs the paid version.
            bool enable = PreferenceUtils.Instance.IsPayedVersion()|| themeitem == PreferenceUtils.MapGIFBackgroundStyle.DEFAULT;

            if (enable)
            {
                // Set before ItemClick is raised, so a listener that calls GetSelectedMapStyle
                // sees the newly tapped style.
                selectedpos = position;
                NotifyDataSetChanged();
            }

            if (useclick && enable)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }

            // A locked tap still raises ItemClick when showError is set, so the listener can
            // explain the lock. The selection does not move.
            if (showError&&!enable)
            {
                if (ItemClick != null)
                    ItemClick(this, position);

            }
        }

        /// <summary>
        /// Out-of-range selection falls back to DEFAULT.
        /// </summary>
        public PreferenceUtils.MapGIFBackgroundStyle GetSelectedMapStyle()
        {
            try
            {
                // ElementAt throws for an index past the end, for example selectedpos 0 on an
                // empty list, and that case falls through to the DEFAULT return below.
                return theList.ElementAt(selectedpos);
            }
            catch (Exception e)
            { };
            return PreferenceUtils.MapGIFBackgroundStyle.DEFAULT;

        }

        public class MapStyleAdapterViewAdapter : RecyclerView.ViewHolder
        {

            public TextView styleTitle { get; set; }
            public ImageView image1 { get; set; }
            public ImageView lockImage { get; set; }
            public Android.Support.Constraints.ConstraintLayout root { get; set; }
            public Android.Graphics.Drawables.Drawable carddefaultdrawable { get; set; }

            public MapStyleAdapterViewAdapter(View itemView, Action<int> listener) : base(itemView)
            {

                styleTitle = itemView.FindViewById<TextView>(Resource.Id.styleTitle);
                this.root = itemView.FindViewById<Android.Support.Constraints.ConstraintLayout>(Resource.Id.rootlayout);
                this.lockImage = itemView.FindViewById<ImageView>(Resource.Id.lockimage);
                image1 = itemView.FindViewById<ImageView>(Resource.Id.image1);
                // Kept before any bind swaps in the border drawable, so unselected rows can go
                // back to the layout's own background.
                carddefaultdrawable = root.Background;
                // Position is read when the tap happens, not when the holder is made, so the index
                // matches the row's current place in the list.
                itemView.Click += (sender, e) => listener(Position);

            }

        }

    }
}
