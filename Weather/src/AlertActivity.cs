/*
 * Lists the severe weather alerts kept with the stored current weather. OnCreate sets up the
 * RecyclerView with an empty WeatherAlertAdapter, loads a banner ad only for the free edition,
 * applies the theme and then starts UpdateAlerts on a background task. UpdateAlerts shows the
 * loading indicator, waits on Utils.AddDelay, reads the saved weather from PreferenceUtils and
 * hands its severeAlerts and timezone to the adapter on the UI thread. The ad view is destroyed
 * together with the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Wang.Avi;
using System;
using System.Collections.Generic;
using Weather.Adapter;
using WeatherPortableLibrary.Data;
using static Android.Support.V7.Widget.RecyclerView;
using System.Threading.Tasks;
using Android.Gms.Ads;
using Weather.General;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Request.Transition;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Java.Lang;
using Android.Telephony;
using Android.Content.PM;

namespace Weather
{
    [Activity(Label = "@string/weatheralerts", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AlertActivity : AppCompatActivity
    {
        /// <summary>
        /// Created empty in OnCreate and filled later by UpdateAlerts. UpdateAlerts returns early
        /// while this is still null.
        /// </summary>
        WeatherAlertAdapter adapter;
        RecyclerView rv;
        LinearLayout root;

        AdView adview;
        AVLoadingIndicatorView progressBar;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AlertsLayout);
            root = FindViewById<LinearLayout>(Resource.Id.root);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            //Support ActionBar should be called only after setting the Toolbar as the ActionBar
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            rv = (RecyclerView)FindViewById(Resource.Id.rv);
            
            var layoutManager = new LinearLayoutManager(this, (int)Orientation.Vertical, false);
            rv.SetLayoutManager(layoutManager);

            progressBar = FindViewById<AVLoadingIndicatorView>(Resource.Id.progressbar);

            // The Glide request manager is bound to the application context rather than to this
            // activity.
            adapter = new WeatherAlertAdapter(Glide.With(this.ApplicationContext), this, new List<WeatherAlertInfo>());
            rv.SetAdapter(adapter);
            adview = FindViewById<AdView>(Resource.Id.adView);
            // Only the free edition requests an ad. The paid edition hides the view with Gone, so
            // it takes no space in the layout.
            if (!PreferenceUtils.Instance.IsPayedVersion())
            {
                AdRequest.Builder builder = new AdRequest.Builder();
               
               
                adview.LoadAd(builder.Build());
                
            }
            else
            {
                adview.Visibility = ViewStates.Gone;
            }
            SetTheme();
            // Called on every opening of this screen, whatever the edition.
            PreferenceUtils.Instance.UpdateAdsCount();

            // Started with Task.Run and the task discarded; UpdateAlerts catches its own
            // exceptions. Because it runs off the UI thread, every view change inside it goes
            // through RunOnUiThread.
            _ = Task.Run(async () => { await UpdateAlerts(); });
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (adview != null)
            {
                adview.Destroy();
            }
        }
        /// <summary>
        /// Tints the app bar with startColor and gives the root layout a top-to-bottom linear
        /// gradient from startColor to endColor. A null theme changes nothing.
        /// </summary>
        void SetTheme()
        {
            ThemeItem currenttheme = PreferenceUtils.Instance.CurrentTheme();
            if (currenttheme != null)
            {
                AppBarLayout appBarLayout = FindViewById<AppBarLayout>(Resource.Id.appbar);
                appBarLayout.SetBackgroundColor(new Color(currenttheme.startColor));
                GradientDrawable gd = new GradientDrawable(
                       GradientDrawable.Orientation.TopBottom,
                       new int[] { (currenttheme.startColor), (currenttheme.endColor) });
                gd.SetGradientType(GradientType.LinearGradient);
                gd.SetShape(ShapeType.Rectangle);
                root.Background = gd;
            }
        }
        public async Task UpdateAlerts()
        {
            try
            {
                if (adapter == null)
                {
                    return;
                }
               
                RunOnUiThread(() => {
                    progressBar.Visibility = ViewStates.Visible;
                    progressBar.Show();
                });
               
                // The indicator is made visible before this wait, so it stays on screen for at
                // least the delay.
                await Utils.Instance.AddDelay();
                
                WeatherInfo currweeather = PreferenceUtils.Instance.GetCurrentWeather();
                
                RunOnUiThread(() =>
                {
                    progressBar.Hide();
                    // With no current weather stored, GetCurrentWeather gives an empty one, so the
                    // list stays empty.
                    adapter.updateData(currweeather.severeAlerts, currweeather.timezone);
                });

            }
            catch (System.Exception exc)
            {
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            return base.OnOptionsItemSelected(item);

        }
        public override void OnBackPressed()
        {
            base.OnBackPressed();

            this.Finish();
        }

    }
}
