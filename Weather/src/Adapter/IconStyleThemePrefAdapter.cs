/*
 * Lists icon styles, each row showing a label and four sample icons loaded through Glide. A click
 * stores the position as the selection, redraws every row so that only the selected one has the
 * border, and raises ItemClick when useclick is set. GetSelectedIconStyle maps the selection back
 * to a style.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    class IconStyleThemePrefAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// This is the caller's list itself, not a copy.
        /// </summary>
        private List<PreferenceUtils.IconStyle> iconstylelist;

        public event EventHandler<int> ItemClick;

        /// <summary>
        /// Starts at 0, so the first row is highlighted until a click.
        /// </summary>
        int selectedpos;
        Bumptech.Glide.RequestManager glide;
        /// <summary>
        /// When false, clicks only move the selection and no ItemClick is raised.
        /// </summary>
        bool useclick;
        public IconStyleThemePrefAdapter(Bumptech.Glide.RequestManager glide,List<PreferenceUtils.IconStyle> inlist, bool useclick)
        {
            this.glide = glide;
            iconstylelist = inlist;
            this.useclick = useclick;
        }

        public override int ItemCount
        {
            get { return iconstylelist.Count; }
        }

        /// <summary>
        /// Styles other than DEFAULT, FLATICON and ICON3D all fall through to "Style 3" with its
        /// icons.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = iconstylelist.ElementAt(position);
            var viewholder = (holder as IconStyleAdapterViewAdapter);

            if(item == PreferenceUtils.IconStyle.DEFAULT)
            {
                viewholder.iconStyleTyle.Text = "Default icons";
                glide.Load(Resource.Drawable.d01).Into(viewholder.image1);
                glide.Load(Resource.Drawable.n02).Into(viewholder.image2);
                glide.Load(Resource.Drawable.d08).Into(viewholder.image3);
                glide.Load(Resource.Drawable.n20).Into(viewholder.image4);
            }
            else if (item == PreferenceUtils.IconStyle.FLATICON)
            {
                viewholder.iconStyleTyle.Text = "Style 1";
                glide.Load(Resource.Drawable.flatdropday).Into(viewholder.image1);
                glide.Load(Resource.Drawable.flatdropnight).Into(viewholder.image2);
                glide.Load(Resource.Drawable.flatpartialrainday).Into(viewholder.image3);
                glide.Load(Resource.Drawable.flattornadoday).Into(viewholder.image4);
            }
            else if (item == PreferenceUtils.IconStyle.ICON3D)
            {
                viewholder.iconStyleTyle.Text = "Style 2";
                glide.Load(Resource.Drawable.icons3dday).Into(viewholder.image1);
                glide.Load(Resource.Drawable.icons3dnight).Into(viewholder.image2);
                glide.Load(Resource.Drawable.icons3dpartialrainday).Into(viewholder.image3);
                glide.Load(Resource.Drawable.icons3dtornadoday).Into(viewholder.image4);
            }
            else
            {
                viewholder.iconStyleTyle.Text = "Style 3";
                glide.Load(Resource.Drawable.breeze).Into(viewholder.image1);
                glide.Load(Resource.Drawable.cloudynight).Into(viewholder.image2);
                glide.Load(Resource.Drawable.partialrainday).Into(viewholder.image3);
                glide.Load(Resource.Drawable.sleet).Into(viewholder.image4);
            }

            // Unselected rows get back the background saved by the holder, which clears a border
            // left over from recycling.
            if(selectedpos==position)
            {
                viewholder.root.SetBackgroundResource(Resource.Drawable.bordersquare);
            }
            else
            {
                viewholder.root.Background = viewholder.carddefaultdrawable;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.icon_pref_item, parent, false);

            var vh = new IconStyleAdapterViewAdapter(itemView, OnClick);
            return vh;
        }

        /// <summary>
        /// The full redraw is needed because the previously selected row must lose its border as
        /// well.
        /// </summary>
        void OnClick(int position)
        {
            selectedpos = position;
            NotifyDataSetChanged();
            if (useclick)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }
        }

        /// <summary>
        /// If selectedpos is past the list's end, ElementAt throws, and DEFAULT is returned.
        /// </summary>
        public PreferenceUtils.IconStyle GetSelectedIconStyle()
        {
            try
            {
                return iconstylelist.ElementAt(selectedpos);
            }
            catch (Exception e)
            { };
            return PreferenceUtils.IconStyle.DEFAULT;

        }

        public int GetSelectedPosition()
        {
            return selectedpos;
        }

    }
}
