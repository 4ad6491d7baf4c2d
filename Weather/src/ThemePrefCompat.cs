/*
 * Presents the app's themes as a two-column grid inside a preference dialog and saves the chosen
 * position when the dialog closes with a positive result. newInstance builds the fragment with the
 * preference key in its arguments. OnBindDialogView creates the adapter from ThemeUtils' available
 * themes, and OnDialogClosed reads the selection back from that adapter, so the view must be bound
 * before the dialog closes. Tapping a grid item opens a purchase prompt rather than changing
 * anything here.
 */
using System;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces;
using Android.OS;

using Weather.Adapter;
using Weather.Listeners;
using Android.Content;

using Android.Support.V7.Widget;
using Android.Views;
using Weather.General;

using Xamarin.Essentials;
using Android.Support.V7.Preferences;

namespace Weather
{
    class ThemePrefCompat : PreferenceDialogFragmentCompat
    {
        private RecyclerView recyclerview;
        ThemePrefAdapter adapter;
        View theView;

        public override void OnDialogClosed(bool positiveResult)
        {
            // Only a confirming close saves anything; cancelling leaves "theme_key" at its
            // previous value. The saved value is the adapter's selected position, an index into
            // the list that GetAvailableThemes returned.
            if (positiveResult)
            {
                int selPos = adapter.GetSelectedPosition();
                Preferences.Set("theme_key", selPos);
            }
        }

        public static ThemePrefCompat newInstance(string key)
        {
            ThemePrefCompat fragment = new ThemePrefCompat();
            Bundle bundle = new Bundle(1);
            // PreferenceDialogFragmentCompat looks up its preference through the "key" argument,
            // so this name must stay as it is.
            bundle.PutString("key", key);
            fragment.Arguments = bundle;

            return fragment;
        }

        protected override void OnBindDialogView(View view)
        {
            base.OnBindDialogView(view);
            theView = view;
            recyclerview = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);

            var gridLayoutManager = new GridLayoutManager(this.Context, 2);
            recyclerview.SetLayoutManager(gridLayoutManager);
            var temes = SingletonBase<ThemeUtils>.Instance.GetAvailableThemes();
            adapter = new ThemePrefAdapter(Activity, temes, false, true);
            // The handler ignores which item was tapped, so every tap shows the same dialog.
            adapter.ItemClick += Adapter_ItemClick;
            recyclerview.SetAdapter(adapter);

        }

        private void Adapter_ItemClick(object sender, int e)
        {
            var dialog = new AwesomeInfoDialog(this.Context);
            dialog.SetTitle(Resource.String.app_name);
            dialog.SetMessage(Resource.String.buybuy);
            dialog.SetCancelable(true);
            dialog.SetNegativeButtonText(base.GetString(Resource.String.buybuymember));
            dialog.SetPositiveButtonText(base.GetString(Resource.String.buybuybuy));
            dialog.SetNegativeButtonbackgroundColor(Resource.Color.cancelcolor);
            dialog.SetPositiveButtonbackgroundColor(Resource.Color.buypurchasecolor);
            dialog.SetNegativeButtonClick(new CancelClosure());
            dialog.SetPositiveButtonClick(new BuyClosure(Activity));
            dialog.SetNegativeButtonTextColor(Resource.Color.white);
            dialog.Show();
        }
    }
}
