/*
 * Lists colour themes as gradient swatches with names, marking locked themes with a yellow lock.
 * The selection starts from the stored "theme_key" preference and is drawn as a border. A click on
 * an enabled theme moves the selection, while a click on a locked theme only raises ItemClick when
 * showError is set.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    class ThemePrefAdapter : RecyclerView.Adapter
    {
        List<ThemeItem> themecolors;
        public event EventHandler<int> ItemClick;
        Activity activity;
        /// <summary>
        /// Read as a list index. A stored value at or past the list's end highlights no row.
        /// </summary>
        int selectedpos;
        bool useclick;
        bool showError;
        public ThemePrefAdapter(Activity inact, List<ThemeItem> inlist, bool useclick,bool showError)
        {
            this.activity = inact;
            this.themecolors = inlist;
            this.useclick = useclick;
            this.selectedpos = Xamarin.Essentials.Preferences.Get("theme_key",0);
            this.showError = showError;
        }

        public override int ItemCount
        {
            get { return themecolors.Count; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = themecolors.ElementAt(position);
            var viewholder = (holder as ThemeAdapterViewAdapter);

            // A vertical gradient running from the item's start colour at the top to its end
            // colour at the bottom.
            var gradient = new GradientDrawable(GradientDrawable.Orientation.TopBottom,
                      new int[] { item.startColor, item.endColor});

            gradient.SetGradientType(GradientType.LinearGradient);
            gradient.SetShape(ShapeType.Rectangle);

            viewholder.colorView.Background = gradient;
            viewholder.colorTitle.Text = item.name;
            // Unselected rows get back the saved background so that a recycled row loses an old
            // border.
            if (selectedpos == position)
            {
                viewholder.contraintlayout.SetBackgroundResource(Resource.Drawable.bordersquare);
            }
            else
            {
                viewholder.contraintlayout.Background = viewholder.carddefaultdrawable;
            }
            // Locked themes show the lock tinted yellow by multiplying. Unlocked rows hide it but
            // keep its space.
            if(!item.enabled)
            {
                viewholder.lockImage.Visibility = ViewStates.Visible;
                viewholder.lockImage.SetColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(activity, Resource.Color.yellow)),Android.Graphics.PorterDuff.Mode.Multiply);

            }
            else
            {
                viewholder.lockImage.Visibility = ViewStates.Invisible;

            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.color_pref_item, parent, false);

            var vh = new ThemeAdapterViewAdapter(itemView, OnClick);
            return vh;
        }

        /// <summary>
        /// For an enabled row the selection moves, every row is redrawn, and ItemClick fires when
        /// useclick is set. For a locked row the selection stays and ItemClick fires only when
        /// showError is set. Either event carries the same position, so the subscriber must check
        /// enabled itself.
        /// </summary>
        void OnClick(int position)
        {
            var themeitem = themecolors.ElementAt(position);
            if (themeitem.enabled)
            {
                selectedpos = position;
                NotifyDataSetChanged();
            }

            if (useclick && themeitem.enabled)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }

            if (showError&&!themeitem.enabled)
            {
                if (ItemClick != null)
                    ItemClick(this, position);

            }
        }

        public int GetSelectedPosition()
        {
            return selectedpos;
        }

    }
}
