/*
 * Lets the user choose which saved location a widget should show. It hosts a FavoriteFragment in
 * widget mode and registers itself as the fragment's callback. A tapped favorite is serialized to
 * JSON and returned to the caller under the WIDGETLOCATION extra with Result.Ok, while the
 * toolbar's up button or the back button finishes with Result.Canceled. The app bar and background
 * take their colors from the current theme.
 */
using System;


using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using Weather;
using Weather.General;
using Weather.Interfaces;


using Android.Support.V7.App;
using Android.Support.Design.Widget;

using Newtonsoft.Json;

using WeatherPortableLibrary.Data;

namespace Weather
{
    [Activity(Label = "WidgetLocationActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WidgetLocationActivity : AppCompatActivity, Weather.Interfaces.FavoriteTouchListener
    {
       
        LinearLayout root;

        /// <summary>
        /// The extra key under which the caller reads the chosen favorite's JSON.
        /// </summary>
        public const string widgetlocation = "WIDGETLOCATION";
        readonly FavoriteFragment favoriteFragment = new FavoriteFragment();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            SetContentView(Resource.Layout.layoutwidgetlocation);
            root = FindViewById<LinearLayout>(Resource.Id.root);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.maintoolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.Title = GetString(Resource.String.locatie);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
       

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Runs after SetContentView because it looks up the app bar and root views.
            SetTheme();


            SupportFragmentManager.BeginTransaction().Add(Resource.Id.container, favoriteFragment, "1").Commit();

            // The fragment is configured right after the commit call; Commit schedules the
            // transaction rather than running it at once.
            favoriteFragment.SetIsWidget();
            favoriteFragment.SetFavoriteCallback(this);

        }


        /// <summary>
        /// Colors the app bar with the theme's start color and gives the root a top-to-bottom
        /// linear gradient from the start color to the end color. With no current theme, the layout
        /// keeps its own colors.
        /// </summary>
        void SetTheme()
        {

            var theme = SingletonBase<PreferenceUtils>.Instance.CurrentTheme();
            if (theme != null)
            {
                var appbar = FindViewById<AppBarLayout>(Resource.Id.appbar);
                appbar.SetBackgroundColor(new Color(theme.startColor));

                GradientDrawable drawable = new GradientDrawable(
                         GradientDrawable.Orientation.TopBottom,
                         new int[] { theme.startColor, theme.endColor});

                drawable.SetGradientType(GradientType.LinearGradient);
                drawable.SetShape(ShapeType.Rectangle);
                root.Background = drawable;
            }

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow is handled the same way as the back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            SetResult(Result.Canceled);
            this.Finish();
        }

   
        public void OnFavoriteTouched(FavoriteInfo info)
        {
            var output = "";
            try
            {
                // If serialization throws, the result is still Ok and the extra keeps the initial
                // value of output.
                output = Newtonsoft.Json.JsonConvert.SerializeObject(info);
            }
            catch (Exception)
            {

            }
            Intent intent = new Intent();
            intent.PutExtra(widgetlocation, output);
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
