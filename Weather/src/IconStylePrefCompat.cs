/*
 * Preference dialog that lists four icon styles in a RecyclerView and, when the dialog closes with
 * a positive result, saves the selected style as an int under "iconstyle_key" through
 * Xamarin.Essentials Preferences. newInstance stores the preference key under the "key" argument,
 * the form PreferenceDialogFragmentCompat reads to find its preference. The adapter is created in
 * OnBindDialogView, and the tap handler both saves and dismisses.
 */
using Android.OS;
using Android.Support.V7.Preferences;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Weather.Adapter;
using Weather.General;
using static Weather.General.PreferenceUtils;
using static Android.Support.V7.Widget.RecyclerView;
using System.Collections.Generic;
using Bumptech.Glide;
using Xamarin.Essentials;

namespace Weather
{
    class IconStylePrefCompat : PreferenceDialogFragmentCompat
    {
        RecyclerView recyclerview;

        IconStyleThemePrefAdapter adapter;

        /// <summary>
        /// The enum is stored as its int value, and only on a positive result. This relies on
        /// OnBindDialogView having created the adapter.
        /// </summary>
        public override void OnDialogClosed(bool positiveResult)
        {
            if (positiveResult)
            {
                IconStyle style = adapter.GetSelectedIconStyle();
                Preferences.Set("iconstyle_key", (int)style);
            }
        }

        public static IconStylePrefCompat newInstance(string key)
        {
            IconStylePrefCompat iconStylePreferenceDialogFragment = new IconStylePrefCompat();
            Bundle bundle = new Bundle(1);
            bundle.PutString("key", key);
            iconStylePreferenceDialogFragment.Arguments = (bundle);
            return iconStylePreferenceDialogFragment;
        }

        protected override void OnBindDialogView(View view)
        {
            base.OnBindDialogView(view);

            recyclerview = view.FindViewById<RecyclerView>(Resource.Id.theme_list);
            var layoutManager = new LinearLayoutManager(Context, (int)Orientation.Vertical, false);
            recyclerview.SetLayoutManager(layoutManager);
            // The order of these Add calls is the order in which the styles appear in the list.
            List<IconStyle> styles = new List<IconStyle>();
            styles.Add(IconStyle.DEFAULT);
            styles.Add(IconStyle.FLATICON);
            styles.Add(IconStyle.ICON3D);
            styles.Add(IconStyle.ICONSTYLE4);

            adapter = new IconStyleThemePrefAdapter(Glide.With(Activity.ApplicationContext), styles, false);
            adapter.ItemClick += Adapter_ItemClick;
            recyclerview.SetAdapter(adapter);
        }

        private void Adapter_ItemClick(object sender, int e)
        {
            // Tapping a style keeps it and closes the dialog immediately.
            OnDialogClosed(true);
            Dismiss();
        }
    }

}
