/*
 * Reuses the base item list adapter for widget settings and restyles each bound row with white
 * title and subtitle text and an 18sp title. SetSubTitle finds the first item whose Id matches,
 * replaces its subtitle and redraws only that row.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Adapter
{
    class WidgetSettingsAdapter : BaseItemAdapter
    {

        public WidgetSettingsAdapter(Activity theActivity, List<BaseItem> inItems) : base(theActivity, inItems)
        {
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Base binding runs first, so these style changes override whatever it set.
            base.OnBindViewHolder(holder, position);
            BaseItemAdapterViewHolder vh = holder as BaseItemAdapterViewHolder;
            vh.titleView.SetTextColor(Color.White);
            vh.titleView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            vh.subTitleView.SetTextColor(Color.White);
        }

        /// <summary>
        /// If no item has the id, nothing changes. Stopping at the first match means duplicate ids
        /// after it keep their old subtitle.
        /// </summary>
        public void SetSubTitle(int id,String txt)
        {
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    BaseItem item = items[i];
                    if (item.Id == id)
                    {
                        item.SubTitle = txt;
                        NotifyItemChanged(i);
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
