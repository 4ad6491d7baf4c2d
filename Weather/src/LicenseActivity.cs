/*
 * Shows one license in its own screen, with the title and source taken from two intent extras. A
 * source beginning with "http" is loaded in a WebView with JavaScript enabled, and the text view
 * is hidden. Any other non-empty value is read as an asset file into the text view. A missing or
 * empty path leaves the text view blank. The app bar then takes the theme colour, if a theme is
 * set.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Plugin.CurrentActivity;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather
{
    [Activity(Label = "LicenseActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LicenseActivity : AppCompatActivity
    {
        /// <summary>
        /// Intent extra keys that a caller uses to pass the source path and the toolbar title.
        /// </summary>
        public const String licensepath = "licensepath";
        public const String licensename = "licensename";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.LicenseActivity);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            String name = Intent.GetStringExtra(licensename);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.Title = name;

            TextView licensetext = FindViewById<TextView>(Resource.Id.licensetext);
            licensetext.Text = "";

            String path = Intent.GetStringExtra(licensepath);
            WebView webView = FindViewById<WebView>(Resource.Id.weblicense);
      
            if (!String.IsNullOrEmpty(path))
            {
                // Any value starting with "http", including "https", goes to the WebView branch.
                if (path.StartsWith("http"))
                {
                    licensetext.Visibility = ViewStates.Gone;
                    webView.Visibility = ViewStates.Visible;
                    webView.Settings.JavaScriptEnabled = true;
                    webView.SetWebViewClient(new BaseWebViewClient(webView));

                    webView.LoadUrl(path);
                }
                else
                {
                    String body = "";
                    AssetManager assetManager = this.Assets;
                    // The path is relative to the app's assets, and the whole file is read into
                    // memory.
                    using (StreamReader sr = new StreamReader(assetManager.Open(path)))
                    {
                        body = sr.ReadToEnd();
                    }

                    licensetext.Text = body;
                }
            }

            // Runs after the content view is set, because it looks up the app bar view.
            SetTheme();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow acts like the back button.
            if(item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }
        
        private void SetTheme()
        {
            ThemeItem theme = PreferenceUtils.Instance.CurrentTheme();
            if (theme != null)
            {
                AppBarLayout abarlayout = FindViewById<AppBarLayout>(Resource.Id.appbar);
                abarlayout.SetBackgroundColor(new Android.Graphics.Color(theme.startColor));
            }
        }

        /// <summary>
        /// Calls Finish after the base back handling, so the activity is closed on back.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Finish();
        }
    }
}
