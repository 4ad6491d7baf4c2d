/*
 * Screen for picking a favourite city: it shows WebcamFragment under a themed toolbar and returns
 * the choice to its caller. A touched favourite is sent back as JSON in the WIDGETWEBCAM extra
 * with an OK result, while the Up button or Back returns Canceled.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Widgets
{
    [Activity(Label = "WidgetWebcamActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WidgetWebcamActivity : Android.Support.V7.App.AppCompatActivity
    {
        private readonly WebcamFragment webcamFragment = new WebcamFragment();
        private LinearLayout root;
        /// <summary>
        /// Extra key under which the selected favourite's JSON is returned.
        /// </summary>
        public const string widgetlocation = "WIDGETWEBCAM";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_widget_webcam);
            root = FindViewById<LinearLayout>(Resource.Id.webcam_root);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.Title = GetString(Resource.String.select_city);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            // The theme is applied after the layout is set, because SetTheme looks up views and
            // uses root.
            SetTheme();
            SupportFragmentManager
                .BeginTransaction()
                .Add(Resource.Id.activity_widgetwebcam_fragment, webcamFragment, "1")
                .Commit();
        }

        private void SetTheme()
        {
            // With no saved theme, the layout keeps its default look.
            WeatherPortableLibrary.Data.ThemeItem currentTheme = PreferenceUtils.Instance.CurrentTheme();
            if (currentTheme != null)
            {
                var layout = FindViewById<Android.Support.Design.Widget.AppBarLayout>(Resource.Id.app_bar_layout_widget);
                layout.SetBackgroundColor(new Android.Graphics.Color(currentTheme.startColor));

                // The page background runs top to bottom from the theme's start colour to its end
                // colour, while the app bar uses the start colour alone.
                GradientDrawable drawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new[] { currentTheme.startColor, currentTheme.endColor });
                drawable.SetGradientType(GradientType.LinearGradient);
                drawable.SetShape(ShapeType.Rectangle);
                root.Background = drawable;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Up in the toolbar behaves like Back, so it also returns Canceled.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }


        public override void OnBackPressed()
        {
            base.OnBackPressed();
            SetResult(Result.Canceled);
            Finish();
        }

        public void OnFavoriteTouched(FavoriteInfo info)
        {
            string json = "";
            try
            {
                // If serialization fails, the result still returns OK but carries an empty string.
                json = JsonConvert.SerializeObject(info);
            }
            catch (Exception)
            {
            }
            Intent intent = new Intent();
            intent.PutExtra(widgetlocation, json);
            SetResult(Result.Ok, intent);
            Finish();
        }


    }
}
