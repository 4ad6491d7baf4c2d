/*
 * Preference dialog that lists two map background styles. Tapping an entry does not select it. The
 * tap opens a dialog asking the user to make a purchase, with an exit button wired to
 * CancelClosure and a purchase button wired to BuyClosure. When the preference dialog closes with
 * a positive result, the adapter's selected style is saved as an int under "mapstyle_key" through
 * Xamarin.Essentials Preferences. The adapter is created in OnBindDialogView.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V7.Preferences;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces;
using Weather.Adapter;
using Weather.General;
using Weather.Listeners;
using static Android.Support.V7.Widget.RecyclerView;
using static Weather.General.PreferenceUtils;
using System.Collections.Generic;
using Bumptech.Glide;
using Xamarin.Essentials;

namespace Weather
{
    class MapbackgroundStylePrefCompat : PreferenceDialogFragmentCompat
    {
        RecyclerView recyclerview;
        MapStyleAdapter adapter;
        

        /// <summary>
        /// If no adapter has been bound yet, the method returns without saving, so closing before
        /// OnBindDialogView has run leaves the stored style unchanged.
        /// </summary>
        public override void OnDialogClosed(bool positiveResult)
        {
            if (adapter == null)
            {
                return;
            }
            if (positiveResult)
            {
                
                MapGIFBackgroundStyle style = adapter.GetSelectedMapStyle();
                Preferences.Set("mapstyle_key", (int)style); 
            }
        }
        public static MapbackgroundStylePrefCompat newInstance(string key)
        {
            MapbackgroundStylePrefCompat mapStylePreferenceDialogFragment = new MapbackgroundStylePrefCompat();
            Bundle bundle = new Bundle(1);
            bundle.PutString("key", key);
            mapStylePreferenceDialogFragment.Arguments = (bundle);
            return mapStylePreferenceDialogFragment;
        }

        protected override void OnBindDialogView(View view)
        {
            base.OnBindDialogView(view);

            recyclerview = view.FindViewById<RecyclerView>(Resource.Id.theme_list);
            var layoutManager = new LinearLayoutManager(Context, (int)Orientation.Vertical, false);
            recyclerview.SetLayoutManager(layoutManager);
            // The order of these Add calls is the order in which the styles appear in the list.
            List<MapGIFBackgroundStyle> styles = new List<MapGIFBackgroundStyle>();
            styles.Add(MapGIFBackgroundStyle.DEFAULT);
            
            styles.Add(MapGIFBackgroundStyle.SATTELITE);
            

            adapter = new MapStyleAdapter(Glide.With(Activity.ApplicationContext), Activity, styles, false, true);
            
            adapter.ItemClick += Adapter_ItemClick;
            recyclerview.SetAdapter(adapter);
        }
        /// <summary>
        /// Ignores which row was tapped and shows the same purchase prompt for every one. The
        /// prompt is cancelable, so the back key can close it without either closure running.
        /// Button colors are given as color resource ids.
        /// </summary>
        private void Adapter_ItemClick(object sender, int e)
        {
            AwesomeInfoDialog dialog = new AwesomeInfoDialog(Context);
            dialog.SetTitle(Resource.String.warningtitle);
            dialog.SetMessage(Resource.String.would_you_make_a_purchase);
            dialog.SetCancelable(true);
            dialog.SetNegativeButtonText(GetString(Resource.String.Exit));
            dialog.SetPositiveButtonText(GetString(Resource.String.purchase));

            dialog.SetNegativeButtonbackgroundColor(Resource.Color.cancelcolor);
            dialog.SetPositiveButtonbackgroundColor(Resource.Color.buynowcolor);

            dialog.SetNegativeButtonClick((IClosure)new CancelClosure());
            dialog.SetPositiveButtonClick((IClosure)new BuyClosure(Activity));

            dialog.SetNegativeButtonTextColor(Resource.Color.generalwhite);

            dialog.Show();
        }
    }

}
