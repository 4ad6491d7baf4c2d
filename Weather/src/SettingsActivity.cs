/*
 * Hosts the settings fragment under a toolbar with an up arrow, colours the toolbar from the saved
 * theme, and always reports Ok when closed.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Spotlight;
using Weather.General;
using WeatherPortableLibrary.General;

namespace Weather
{
    [Android.App.Activity(Label = "SettingsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SettingsActivity : AppCompatActivity
    {
     
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_settings);

            Title = GetString(Resource.String.settings);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_main);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // A new SettingsFragment replaces whatever is in the container each time OnCreate
            // runs.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.settingsFragmentContainer, new SettingsFragment()).Commit();

            SetTheme();
        }

        private void SetTheme()
        {
            // With no saved theme, the toolbar keeps its layout colour. Otherwise it is filled
            // with the theme's start colour.
            var theme = PreferenceUtils.Instance.CurrentTheme();
            if (theme != null)
            {
                Android.Graphics.Drawables.GradientDrawable gd = new Android.Graphics.Drawables.GradientDrawable(
                    Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom, new int[] { theme.startColor, theme.endColor });
                gd.SetGradientType(Android.Graphics.Drawables.GradientType.LinearGradient);
                gd.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
                var tb = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_main);
                tb.SetBackgroundColor(new Android.Graphics.Color(theme.startColor));
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow follows the same path as the back key.
            if (item.ItemId == Android.Resource.Id.Home)
                OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }
        public override void OnBackPressed()
        {
            // The caller receives Ok whether or not any setting changed. The activity never
            // reports Canceled.
            SetResult(Result.Ok);
            Finish();
        }

        

    }
}
