/*
 * Runs the app's main screen: a toolbar for the current city, a bottom navigation bar that
 * switches between five fragments sharing one container, and a banner ad. On create it restores
 * the last city and weather from preferences, or opens the start wizard when no city is stored,
 * and then lets a widget, notification or severe-weather intent pick the city to show.
 * LoadWeatherData is the central refresh: it fetches weather and alerts for currentCity, at most
 * once per 15 minutes unless forced, and passes the result to the home fragment, favorites,
 * widgets and the notification. The 5-minute timer, OnResume and city changes from the search
 * screen all trigger that refresh; when the city tracks location, FindNearbyCity first turns a GPS
 * fix into a city. currentCity and currentWeather are shared fields that UI callbacks and
 * background tasks both read and write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware.Display;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary;
using Firebase.Analytics;
using Firebase.Iid;
using Naxam.Controls.ViewPagerIndicator.Enums;
using Newtonsoft.Json;
using WeatherPortableLibrary.Data;
using Xamarin.Essentials;
using Plugin.CurrentActivity;
using Bumptech.Glide;
using Weather.Data;
using Weather.General;
using Android.Gms.Ads;
using Weather.Listeners;
using Weather.Notifications;
using Weather.Wizzard;
using WeatherPortableLibrary.General;

namespace Weather
{
    /// <summary>
    /// Locked to portrait. The listener interfaces let fragments, the favorites list, the Firebase
    /// instance-id task and a dialog call back into this activity.
    /// </summary>
    [Activity(Label = "@string/app_name",ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, Interfaces.FragmentTouchListener, Interfaces.FavoriteTouchListener, Android.Gms.Tasks.IOnSuccessListener, Interfaces.DialogActionListener
    {       

        /// <summary>
        /// Created in OnCreate rather than at declaration because its constructor takes this
        /// activity; it is the first and initial active fragment.
        /// </summary>
        HomeFragment homeFragment;
        /// <summary>
        /// The other four fragments exist from construction but are added to the container only on
        /// the first bottom-navigation selection (see needtoaddfragments).
        /// </summary>
        private readonly ForecastFragment forecastFragment = new ForecastFragment();
        private readonly Android.Support.V4.App.Fragment mapFragment = new MapFragment();
        private readonly Android.Support.V4.App.Fragment webcamFragment = new WebcamFragment();
        private readonly FavoriteFragment favoriteFragment = new FavoriteFragment();
        /// <summary>
        /// The fragment currently shown. Every navigation hides it before showing the new one, and
        /// OnSaveInstanceState maps it back to a Fragments value by reference comparison.
        /// </summary>
        Android.Support.V4.App.Fragment active;
        /// <summary>
        /// Last GPS fix used to look up a city. FindNearbyCity repeats the city lookup only when
        /// this is null or the new fix is more than 1 km away; choosing a city in search resets it
        /// to null.
        /// </summary>
        Xamarin.Essentials.Location previousLocation = null;
        /// <summary>
        /// Set by MoveToForecastDays just before clicking the forecast tab; the navigation handler
        /// reads it, switches the forecast fragment to days and clears it.
        /// </summary>
        bool showdays = false;
        /// <summary>
        /// Rating picked in the rate dialog. ShowRateDialog resets it to 0; rateApp sends 4 or 5
        /// stars to the store listing and anything lower to the feedback email.
        /// </summary>
        int stars = 0;

        /// <summary>
        /// Request codes for StartActivityForResult; OnActivityResult branches on them, and only
        /// for Result.Ok.
        /// </summary>
        internal const int REQUEST_SEARCH_CITY = 1;
        internal const int REQUEST_SETTINGS = 2;
        internal const int REQUEST_BUY = 3;
        internal const int REQUEST_WIZARD = 4;
        /// <summary>
        /// Values double as fragment tags in the transactions and as the integer saved under
        /// SELECTEDFRAGMENT. They start at 1, so -1 can mean "nothing saved".
        /// </summary>
        private enum Fragments
        {
            Home = 1,
            Forecast = 2,
            Map = 3,
            Webcam = 4,
            Favorite = 5
        }
        /// <summary>
        /// Star icon in the toolbar that toggles the current city as a favorite; setFavoIcon
        /// chooses its image and visibility.
        /// </summary>
        ImageView favoclick;
        /// <summary>
        /// City currently displayed, persisted through PreferenceUtils.SetCurrentCity. It stays
        /// null until a city is loaded or chosen, and Id "-1" marks a GPS-tracked location.
        /// </summary>
        City currentCity;
        /// <summary>
        /// Latest weather for currentCity. It comes from preferences, a widget, a notification, a
        /// favorite or LoadWeatherData, and is what gets pushed to fragments, widgets and the
        /// notification.
        /// </summary>
        WeatherInfo currentWeather;
        FrameLayout adContainerView;

        private TextView cityTitle, municipalTitle;
        private ImageView countryFlag, shareImage;
        private ImageView settingsView,tracklocationImage, alertImage;
        private ImageView searchImage;
        private BottomNavigationView bt;
        /// <summary>
        /// System.Timers.Timer, so Elapsed fires on a thread-pool thread, not the UI thread.
        /// OnPause stops it and OnResume starts it again.
        /// </summary>
        Timer updatetimer;
        AdView adview;
        LinearLayout mainLayout;
        /// <summary>
        /// Popup menu anchored to the settings icon; built in OnCreate with forced icons where
        /// reflection allows.
        /// </summary>
        Android.Support.V7.Widget.PopupMenu settingsmenu;

        /// <summary>
        /// True after OnCreate adds only the home fragment. The first navigation selection adds the
        /// remaining four hidden fragments and clears it, so they are added exactly once.
        /// </summary>
        bool needtoaddfragments;
        // keys to know what the notification was triggered
        public const string widgetaction = "WIDGETACTION_ID";
        /// <summary>
        /// widgetaction carries an int widget id (read with a -1 default). The notification and
        /// severe-weather keys carry strings, and a null read means the extra is absent.
        /// </summary>
        public const string notificationaction = "NOTIFICATIONACTION_ID";
        public const string severeweatheraction = "SEVEREWEATHERACTION_ID";

        /// <summary>
        /// Step order matters: default settings and plugin init come before any Preferences or
        /// permission use, the layout must be set before FindViewById, and LoadCurrentData runs
        /// before the widget and notification handlers so they can override the stored city.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            var thetime = DateTime.Now;
            base.OnCreate(savedInstanceState);
            PreferenceUtils.Instance.SetDefaultSettings();

            //First Intialize Plugins                  
            try
            {
                // Xamarin.Essentials needs this init for Share, Geolocation, permissions and
                // Preferences on this activity. Failures are swallowed so startup continues.
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);
                CrossCurrentActivity.Current.Init(this, savedInstanceState);

            }catch(Exception e)
            {

            }
            // Must precede every FindViewById below; all view lookups resolve inside
            // activity_main.
            SetContentView(Resource.Layout.activity_main);

            // Made active before any navigation, so the first Hide(active) has a fragment that is
            // really in the container.
            homeFragment = new HomeFragment(this);
            active = homeFragment;

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // check for notifications pressed if so load the intent and display     
            int widgetid = Intent.GetIntExtra(widgetaction, -1);
            // Launch extras are read now but acted on only after LoadCurrentData, so a widget or
            // notification city replaces the stored one.
            string notificatoinid = Intent.GetStringExtra(notificationaction);
            string severeweatherid = Intent.GetStringExtra(severeweatheraction);

            bt = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            adContainerView = FindViewById<FrameLayout>(Resource.Id.ad_view_container);
            // The banner is created in code and added to its container for every user. Its size
            // and ad request are set later only for the unpaid version, and SetAdviewVisible hides
            // it for paid users.
            adview = new AdView(this);
            adview.AdUnitId = ApiUtils.Instance.GetHomeAdId();
            adContainerView.AddView(adview);

            //remove all other instance of fragments first
            ClearStack();

            // ClearStack first removes any fragments the fragment manager kept, so home is the
            // only fragment in the container until the first navigation adds the rest.
            needtoaddfragments = true;
            // The tag is the string of Fragments.Home, that is "1".
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.frameLayout, homeFragment, ((int)Fragments.Home).ToString()).Commit();


            searchImage = FindViewById<ImageView>(Resource.Id.image_search);
            // Search icon: opens city search and may show an interstitial (see SearchImage_Click).
            searchImage.Click += SearchImage_Click;
            favoclick = FindViewById<ImageView>(Resource.Id.image_favoclick);
            favoclick.Click += Favoclick_Click;
            cityTitle = FindViewById<TextView>(Resource.Id.weathertext);
            municipalTitle = FindViewById<TextView>(Resource.Id.municipaltextview);
            countryFlag = FindViewById<ImageView>(Resource.Id.image_flag);
            tracklocationImage = FindViewById<ImageView>(Resource.Id.image_tracklocaiton);
            // Taps on a favorite in the list come back to OnFavoriteTouched.
            favoriteFragment.SetFavoriteCallback(this);
            // Tapping the city name also opens city search, but without the interstitial attempt.
            cityTitle.Click += CityTitle_Click;
            shareImage = FindViewById<ImageView>(Resource.Id.image_share);
            shareImage.Click += ShareImage_Click;
            // Hidden at start; ChangeToolbar shows it only while the forecast tab is active,
            // because sharing renders the forecast image.
            shareImage.Visibility = ViewStates.Gone;
            settingsView = FindViewById<ImageView>(Resource.Id.image_settings);
            settingsView.Click += SettingsView_Click;

            //create the settings menu
            settingsmenu = new Android.Support.V7.Widget.PopupMenu(this, settingsView);
            // full circle icons only working with newer api so have to handle it in a special way
            try
            {
                // Reflection reaches the support PopupMenu's private mPopup helper and calls its
                // setForceShowIcon(true) so menu items show their icons. These are internal
                // library names, so any lookup failure falls to the catch.
                Java.Lang.Reflect.Field field = settingsmenu.Class.GetDeclaredField("mPopup");
                field.Accessible = true;
                Java.Lang.Object menuPopupHelper = field.Get(settingsmenu);
                Java.Lang.Class popupHelperClass = menuPopupHelper.Class;
                Java.Lang.Reflect.Method setForceIcons = popupHelperClass.GetDeclaredMethod("setForceShowIcon", new Java.Lang.Class[] { Java.Lang.Boolean.Type });
                setForceIcons.Invoke(menuPopupHelper, new Java.Lang.Object[] { true });

                // Inflation sits inside the try so that any failure in the reflection steps skips
                // it and the catch inflates the menu itself.
                settingsmenu.MenuInflater.Inflate(Resource.Menu.settingsmenu, settingsmenu.Menu);
            }catch(Exception ex)
            {
                // Fallback: a fresh PopupMenu without forced icons, inflated with the same menu
                // resource.
                settingsmenu = new Android.Support.V7.Widget.PopupMenu(this, settingsView);
                settingsmenu.MenuInflater.Inflate(Resource.Menu.settingsmenu, settingsmenu.Menu);
            }
            // The buy entry is removed when IsUnlimited returns true; SetAdviewVisible uses the
            // separate IsPayedVersion check.
            if (PreferenceUtils.Instance.IsUnlimited())
            {
                settingsmenu.Menu.RemoveItem(Resource.Id.action_buy);
            }
            settingsmenu.MenuItemClick += Settingsmenu_MenuItemClick;
            // setup click event for the bottom in app menu         
            bt.NavigationItemSelected += On_NavigationItemSelected;
            Utils.Instance.SetShiftMode(bt, false, false);
            // Process-wide Json.NET defaults for every JsonConvert call made without explicit
            // settings. Populate fills members missing from the JSON with their default values
            // during deserialization, and nulls are skipped both when reading and when writing,
            // which affects every City and WeatherInfo parsed below.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Populate,
                NullValueHandling = NullValueHandling.Ignore
            };

            // Ads are requested only when IsPayedVersion is false. The adaptive size must be set
            // before LoadAd, and any exception here leaves the banner empty without stopping
            // startup.
            if(!PreferenceUtils.Instance.IsPayedVersion())
            {
                AdRequest.Builder builder = new AdRequest.Builder();
                try
                {
                    // See GetAdSize: the width in density-independent pixels decides the adaptive
                    // banner height.
                    adview.AdSize = GetAdSize();
                    adview.LoadAd(builder.Build());
                    adview.AdListener = new BannerAdListener(this);
                }catch(Exception e)
                {

                }
            }
            // Needed by SetTheme for the background gradient and used as the anchor for snackbars.
            mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

            // For paid users this pauses and hides the banner that was added above.
            SetAdviewVisible();
            //whats the current city to display?
            LoadCurrentData();

            //if we started from notification or widget show the city
            if (widgetid > 0)
            {
                // Only positive ids count, so the -1 default is ignored. WidgetPressed is async
                // void: it runs synchronously up to its first await (city, toolbar, home tab), and
                // the weather fetch finishes later.
                WidgetPressed(widgetid);
            }
            if (notificatoinid != null)
            {
                // Like WidgetPressed, this takes the city from stored notification info and then
                // forces a weather refresh.
                NotificationPressed(notificatoinid);
            }
            if(severeweatherid != null)
            {
                // Shows the notification city and then opens the alert screen on top.
                SevereAlarmPressed(severeweatherid);
            }
            // set the old one, so we know how long the app has ran.
            PreferenceUtils.Instance.SetStartDateTime();
            // Runs after mainLayout is assigned because the gradient goes onto it.
            SetTheme();

            // 5*60*1000 = 300000 ms. Ticks for a fixed city still fetch at most once per 15
            // minutes because LoadWeatherData checks the stored update time: a fetch at minute 0
            // is followed by skipped ticks at 5 and 10 and a real fetch at 15.
            updatetimer = new Timer();
            updatetimer.Elapsed +=Updatetimer_Elapsed;
            updatetimer.Interval = 5*60*1000; //each 5 minutes
            updatetimer.AutoReset = true;
            updatetimer.Start();

            // set the token for firebase notifications and load the default settings
            try
            {
                FirebaseAnalytics mFirebaseAnalytics = FirebaseAnalytics.GetInstance(this);
                // The instance-id result arrives asynchronously in OnSuccess, which stores the
                // token and saves the notification info again.
                FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(this);
                var appId = mFirebaseAnalytics.GetAppInstanceId();

                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();

                // Only the first alarm's enabled flag decides whether the weather notification is
                // shown now. An empty alarm list throws here and the catch skips it.
                if (info != null && info.alarms[0].enabled)
                {
                    NotificationUtils.Instance.ShowWeatherNotification(this);
                }

            } catch(Exception ex)
            {

            }            

            // Stored start tab as a string "1" to "5" matching Fragments. Any value other than "2"
            // to "5" keeps home. PerformClick on the menu item view runs On_NavigationItemSelected
            // as if the user had tapped it, which also adds the hidden fragments.
            string hometab = Xamarin.Essentials.Preferences.Get("hometab", "1");

            try
            {
                if (hometab != "1")
                {
                    if (hometab == "2")
                    {
                        bt.FindViewById(Resource.Id.navigation_forecast).PerformClick();
                    }
                    else if (hometab == "3")
                    {
                        bt.FindViewById(Resource.Id.navigation_map).PerformClick();
                    }
                    else if (hometab == "4")
                    {
                        bt.FindViewById(Resource.Id.navigation_webcam).PerformClick();

                    }
                    else if (hometab == "5")
                    {
                        bt.FindViewById(Resource.Id.navigation_favorites).PerformClick();
                    }
                }
            }catch(Exception e)
            {

            }

            // Can show a dialog about background location when a GPS-tracked city is used by the
            // notification or a widget.
            checkGPSPermissions();
            InterstitialUtils.Instance.SendLastShownAdd();
        }

        /// <summary>
        /// Width for an adaptive banner in density-independent pixels: pixel width divided by
        /// density, truncated by the int cast. Example: 1080 px at density 2.75 gives 392.7, stored
        /// as 392.
        /// </summary>
        private AdSize GetAdSize()
        {
            // Step 2 - Determine the screen width (less decorations) to use for the ad width.
            Display display = WindowManager.DefaultDisplay;
            DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);

            float widthPixels = outMetrics.WidthPixels;
            float density = outMetrics.Density;

            int adWidth = (int)(widthPixels / density);

            // Step 3 - Get adaptive ad size and return for setting on the ad view.
            return AdUtils.Instance.GetCurrentOrientationAnchoredAdaptiveBannerAdSize(this, adWidth);
        }
        /// <summary>
        /// Switches to the forecast tab by clicking its navigation item. showdays is not set, so
        /// the forecast fragment keeps its current view.
        /// </summary>
        internal void MoveToForecastHours()
        {
            try
            {
                bt.FindViewById(Resource.Id.navigation_forecast).PerformClick();
            }catch(Exception e)
            {

            }
        }
        /// <summary>
        /// showdays must be set before PerformClick, because the click handler reads and clears it
        /// synchronously during the click.
        /// </summary>
        internal void MoveToForecastDays()
        {
            try
            {
                var v = bt.FindViewById(Resource.Id.navigation_forecast);
                showdays = true;
                v.PerformClick();

            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// every 5 minutes
        /// </summary>
        private async void Updatetimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //find current gps location; with no city yet LoadWeatherData does nothing
            if (currentCity?.tracklocation == true)
            {
                // find this on a thread because its to slow
                Task.Run(() => FindNearbyCity());

            }
            else
            {
                // A fixed city leaves the decision to the 15-minute check inside LoadWeatherData.
                // This runs on the timer thread, and LoadWeatherData marshals its own screen
                // updates through RunOnUiThread.
                await LoadWeatherData(false).ConfigureAwait(false);

            }

        }

        /// <summary>
        /// Dispatches on the menu item id. Settings and buy are started for a result so
        /// OnActivityResult can apply new settings or hide the ad afterwards.
        /// </summary>
        private void Settingsmenu_MenuItemClick(object sender, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs e)
        {
            if(e.Item.ItemId == Resource.Id.action_settings)
            {
                var intent = new Intent(this, typeof(SettingsActivity));

                StartActivityForResult(intent, REQUEST_SETTINGS);
            }
            else if(e.Item.ItemId == Resource.Id.action_buy)
            {
                var intent = new Intent(this, typeof(BuyActivity));

                StartActivityForResult(intent, REQUEST_BUY);
            }
            else if(e.Item.ItemId == Resource.Id.action_shareapp)
            {
                // The share request is not awaited, so the handler returns while the system share
                // sheet opens.
                ExperimentalFeatures.Enable(ExperimentalFeatures.ShareFileRequest);
                Share.RequestAsync(new ShareTextRequest("https://play.google.com/store/apps/details?id=" + "nl.norrenex.Weather", "Great weather app"));
            }
            else if(e.Item.ItemId == Resource.Id.action_rate)
            {
                rateApp();
            }
            else if(e.Item.ItemId == Resource.Id.action_feedback)
            {
                // The email helper runs on a pool thread through Task.Run and is not awaited, so
                // the menu closes immediately.
                Task.Run(async () => {

                    await Utils.Instance.SendEmail(this, "feedback@appsupport.example", "Feedback: ");
                });
               
            }
            
        }

        /// <summary>
        /// Resets all five stars to the outline image, then fills the first nrOfstar with the solid
        /// star. For 1 to 3 stars the OK button gets the rateapp_ratingcta_lo text, for 4 or 5 it
        /// gets rateapp_ratingcta, matching the threshold of 4 in rateApp.
        /// </summary>
        private void pressedRateStart(int nrOfstar, View ratelayout)
        {
            try
            {
                // Stored first so that rateApp, called when OK is pressed, sees the latest choice.
                stars = nrOfstar;
                // find all the stars
                var s1 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView1);
                var s2 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView2);
                var s3 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView3);
                var s4 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView4);
                var s5 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView5);

                // Every star starts as the outline so that a lower second tap (for example 5, then
                // 2) clears the stars filled by the earlier tap.
                s1.SetImageResource(Resource.Drawable.starbutton);
                s1.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s2.SetImageResource(Resource.Drawable.starbutton);
                s2.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s3.SetImageResource(Resource.Drawable.starbutton);
                s3.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s4.SetImageResource(Resource.Drawable.starbutton);
                s4.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s5.SetImageResource(Resource.Drawable.starbutton);
                s5.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);

                // show the buttons
                ratelayout.FindViewById<Button>(Resource.Id.rate_cancel).Visibility = ViewStates.Visible;
                // The OK and cancel buttons stay hidden until the first star tap, so OK can only
                // be pressed once stars is between 1 and 5.
                var rateok = ratelayout.FindViewById<Button>(Resource.Id.rate_ok);
                rateok.Visibility = ViewStates.Visible;

                var starLayout = ratelayout.FindViewById<LinearLayout>(Resource.Id.starLayout);
                switch (nrOfstar)
                {
                    case 1:
                        s1.SetImageResource(Resource.Drawable.star);
                        s1.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        rateok.Text = GetString(Resource.String.rateapp_ratingcta_lo);
                        break;
                    case 2:
                        s1.SetImageResource(Resource.Drawable.star);
                        s1.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s2.SetImageResource(Resource.Drawable.star);
                        s2.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        rateok.Text = GetString(Resource.String.rateapp_ratingcta_lo);
                        break;
                    case 3:
                        s1.SetImageResource(Resource.Drawable.star);
                        s1.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s2.SetImageResource(Resource.Drawable.star);
                        s2.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s3.SetImageResource(Resource.Drawable.star);
                        s3.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        rateok.Text = GetString(Resource.String.rateapp_ratingcta_lo);
                        break;
                    case 4:
                        s1.SetImageResource(Resource.Drawable.star);
                        s1.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s2.SetImageResource(Resource.Drawable.star);
                        s2.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s3.SetImageResource(Resource.Drawable.star);
                        s3.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s4.SetImageResource(Resource.Drawable.star);
                        s4.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        rateok.Text = GetString(Resource.String.rateapp_ratingcta);
                        break;
                    case 5:
                        s1.SetImageResource(Resource.Drawable.star);
                        s1.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s2.SetImageResource(Resource.Drawable.star);
                        s2.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s3.SetImageResource(Resource.Drawable.star);
                        s3.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s4.SetImageResource(Resource.Drawable.star);
                        s4.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        s5.SetImageResource(Resource.Drawable.star);
                        s5.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                        rateok.Text = GetString(Resource.String.rateapp_ratingcta);
                        break;
                }
                // Forces a new layout pass after the visibility and text changes above.
                ratelayout.RequestLayout();
            }catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Four or more stars opens this package's store page; fewer stars runs the feedback email
        /// on a pool thread without awaiting it.
        /// </summary>
        private void rateApp()
        {
            try
            {
                if(stars >= 4)
                {
                    // Uses the market URI scheme so the store app handles the page; the flags keep
                    // the store out of this task's history.
                    var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + PackageName));
                    // To count with Play market backstack, After pressing back button,
                    // to taken back to our application, we need to add following flags to intent.
                    intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);
                    try
                    {
                        StartActivity(intent);
                    }
                    catch (ActivityNotFoundException)
                    {
                        // Runs when no installed app handles the market scheme: the same listing
                        // is opened through a web URL instead.
                        StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + PackageName)));
                    }
                }
                else
                {
                    Task.Run(async () => {

                        await Utils.Instance.SendEmail(this, "feedback@appsupport.example", "Feedback: ");
                    });
                }
               
            }catch(Exception e)
            {

            }
        }
        /// <summary>
        /// Asks for write permission first; only when it is granted does it render the forecast to
        /// an image and share that file with a caption.
        /// </summary>
        private async void ShareImage_Click(object sender, EventArgs e)
        {
            try
            {
                // Continues on the UI thread, where RunOnUiThread runs the image at once.
                if (await Utils.Instance.RequestWritePermissions())
                {

                    // Caption: city name, a comma, the country code and a localized suffix. A null
                    // currentCity throws here and the catch ends the handler silently.
                    string sharetext = currentCity.name+", "+currentCity.countryCode + " " + this.GetString(Resource.String.displayimage_current_conditions);

                    //generate the correct image based on the state of the fragment
                    string path = "";
                    // path starts as an empty string, so a generator that returns an empty path
                    // leads to the failure snackbar below.
                    RunOnUiThread(() => {

                        path = forecastFragment.GenerateForecastImage();
                    });
                    
                    // A non-empty path is shared as a file; an empty one shows the failure message
                    // on mainLayout.
                    if(path.Length > 0)
                    {
                        ExperimentalFeatures.Enable(ExperimentalFeatures.ShareFileRequest);
                        await Share.RequestAsync(new ShareFileRequest(sharetext, new ShareFile(path)));

                    }
                    else
                    {
                        Utils.Instance.ShowSnackbarText(mainLayout, this.GetString(Resource.String.displayimage_failedimage));
                    }
                }
            }catch(Exception ex)
            {

            }
        }

        private void SettingsView_Click(object sender, EventArgs e)
        {
            settingsmenu.Show();
        }
        /// <summary>
        /// The caller supplies the info and share icons. Stored spotlight state is reset, then a
        /// sequence of six highlights is posted 100 ms later on the main looper in this order:
        /// favorite star, search, settings, share, info, bottom navigation. The string ids passed
        /// last must stay unique within the sequence.
        /// </summary>
        public void ShowSpotLight(ImageView info, ImageView share)
        {
            try
            {

           
            var config = Utils.Instance.GetSpotlightConfig();
            // Resetting clears the record of seen spotlights so the whole sequence can play again.
            Spotlight.Utils.SpotlightSequence.ResetSpotlights(this);
            new Handler(Looper.MainLooper).PostDelayed(new Java.Lang.Runnable(() =>
            {
                Spotlight.Utils.SpotlightSequence.getInstance(this, config)
                        .AddSpotlight(favoclick, GetString(Resource.String.spotlight_favoritetitle),
                                GetString(Resource.String.spotlight_favoritedescription), "favoclick")  // add some as many spotlights as you need, with different unique IDs
                        .AddSpotlight(searchImage, GetString(Resource.String.spotlight_searchtitle),
                                GetString(Resource.String.spotlight_searchdescription), "searchImage")  // add some as many spotlights as you need, with different unique IDs
                        .AddSpotlight(settingsView, GetString(Resource.String.action_settings),
                                GetString(Resource.String.spotlight_settingsdescription), "settingsView")
                        .AddSpotlight(share, GetString(Resource.String.spotlight_sharetitle),
                                GetString(Resource.String.spotlight_sharedescription), "Share")
                        .AddSpotlight(info, GetString(Resource.String.spotlight_notificationtitle),
                                GetString(Resource.String.spotlight_notificationdescription), "info")
                        .AddSpotlight(bt, GetString(Resource.String.spotlight_bottomnavigationtitle),
                                GetString(Resource.String.spotlight_bottomnavigationdescription), "nav")
            .StartSequence();
            }), 100);
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Called on search taps and on every non-home navigation. Paid users return early;
        /// otherwise TryShowInterstitialAd decides whether an ad is actually shown.
        /// </summary>
        private void NeedToShowAdd()
        {
            try
            {
                // check if show ad
                if (PreferenceUtils.Instance.IsPayedVersion())
                {
                    return;
                }
                InterstitialUtils.Instance.TryShowInterstitialAd();
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Same search screen and request code as the search icon, so the result goes through the
        /// REQUEST_SEARCH_CITY branch.
        /// </summary>
        private void CityTitle_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SearchCityActivty));
            StartActivityForResult(intent, REQUEST_SEARCH_CITY);

        }
        /// <summary>
        /// Passes the result to Xamarin.Essentials so its pending permission requests (such as the
        /// write check before sharing) complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Only ever hides: for the paid version the banner is paused and set to Gone, and nothing
        /// here makes it visible again. Called from OnCreate, OnResume and after the settings and
        /// buy screens.
        /// </summary>
        private void SetAdviewVisible()
        {

            if (PreferenceUtils.Instance.IsPayedVersion())
            {
                adview.Pause();
                adview.Visibility = ViewStates.Gone;
            }           

        }
        /// <summary>
        /// Runs after OnCreate in the lifecycle, so bt already exists. The saved tab is reopened by
        /// clicking its item; Home and -1 fall through, leaving home, which OnCreate already shows.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            var currentfragment = -1;
            if(savedInstanceState != null)
            {
                currentfragment = savedInstanceState.GetInt("SELECTEDFRAGMENT", -1);

            }
            if (currentfragment != -1)
            {
                switch (currentfragment)
                {
                    case (int)Fragments.Favorite:
                        bt.FindViewById(Resource.Id.navigation_favorites).PerformClick();
                        break;
                    case (int)Fragments.Webcam:
                        bt.FindViewById(Resource.Id.navigation_webcam).PerformClick();
                        break;
                    case (int)Fragments.Map:
                        bt.FindViewById(Resource.Id.navigation_map).PerformClick();
                        break;
                    case (int)Fragments.Forecast:
                        bt.FindViewById(Resource.Id.navigation_forecast).PerformClick();
                        break;

                }
            }
        }

        //save the current app so we can reopen it again when needed
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // -1 is saved when active matches none of the five fields by reference;
            // OnRestoreInstanceState then leaves the home tab in place.
            var currentfragment = -1;
            if(active == homeFragment)
            {
                currentfragment = (int)Fragments.Home;
            }
            else if(active == favoriteFragment)
            {
                currentfragment = (int)Fragments.Favorite;
            }
            else if(active == mapFragment)
            {
                currentfragment = (int)Fragments.Map;
            }
            else if(active == webcamFragment)
            {
                currentfragment = (int)Fragments.Webcam;
            }
            else if(active == forecastFragment)
            {
                currentfragment = (int)Fragments.Forecast;
            }
            outState.PutInt("SELECTEDFRAGMENT", currentfragment);
            base.OnSaveInstanceState(outState);
        }
        /// <summary>
        /// Pops every back-stack entry and then removes every fragment still held by the manager,
        /// so the home fragment added afterwards is alone in the container. Exceptions are
        /// swallowed so startup continues.
        /// </summary>
        private void ClearStack()
        {
            try
            {
                // The count is read once before popping, since each PopBackStackImmediate shortens
                // the stack.
                var count = SupportFragmentManager.BackStackEntryCount;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        SupportFragmentManager.PopBackStackImmediate();
                    }
                }

                if (SupportFragmentManager.Fragments != null &&
                    SupportFragmentManager.Fragments.Count > 0)
                {
                    // Commit only schedules each removal, so the Fragments list is not changed
                    // while this loop walks it.
                    for (var i = 0; i < SupportFragmentManager.Fragments.Count; i++)
                    {
                        var fragment =
                            SupportFragmentManager.Fragments[i];
                        if (fragment != null)
                        {
                            SupportFragmentManager.BeginTransaction()
                                .Remove(fragment)
                                .Commit();
                        }
                    }
                }
            }catch(Exception e)
            {

            }
        }

        /// <summary>
        /// A GPS-tracked city hides the star (Invisible, so its space is kept); other cities show
        /// it. Favorites get the solid star tinted gray_500, others the outline tinted gray_200.
        /// With a null city the visibility is untouched and only the favorite check picks the
        /// image.
        /// </summary>
        void setFavoIcon()
        {
            try
            {
                if (currentCity != null)
                {
                    if (currentCity.tracklocation)
                    {
                        favoclick.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        favoclick.Visibility = ViewStates.Visible;
                    }
                }
                if (FavoUtils.Instance.isFavorite(currentCity))
                {
                    favoclick.SetImageResource(Resource.Drawable.star);
                    favoclick.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);

                }
                else
                {
                    favoclick.SetImageResource(Resource.Drawable.starbutton);
                    favoclick.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_200), PorterDuff.Mode.Multiply);
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Toggles favorite status. AddFavo returning -1 means the city was not added: paid users
        /// get a plain limit warning, others a dialog offering to buy. After any add attempt,
        /// accepted or refused, the stored favorite weather is updated and the star redrawn.
        /// </summary>
        private void Favoclick_Click(object sender, EventArgs e)
        {
            // No city chosen yet, for example after leaving the start wizard: nothing to add.
            if (currentCity == null)
            {
                return;
            }
            if (FavoUtils.Instance.isFavorite(currentCity))
            {
                //remove from favorites
                FavoUtils.Instance.RemoveFavo(currentCity);
                // Snackbar text: the city name followed by the localized removal message.
                string msg = currentCity.name + " " + this.GetString(Resource.String.ziplist_favtoggle_remove);
                Utils.Instance.ShowSnackbarText(mainLayout, msg);
            }
            else
            {
                //need to add, check if we can and if payed
                if (FavoUtils.Instance.AddFavo(currentCity) == -1)
                {
                    // Paid users already have the full favorites limit, so the only option offered
                    // is OK.
                    if (PreferenceUtils.Instance.IsPayedVersion())
                    {
                        //display dialog to state that to many favorites made too app, must remove from favs
                        AwesomeWarningDialog snackbar = new AwesomeWarningDialog(this);
                        snackbar.SetTitle(GetString(Resource.String.favoriteweatherfav_fav_limit_title));
                        snackbar.SetMessage(GetString(Resource.String.favoriteweatherfav_fav_limit));
                        snackbar.SetCancelable(false);
                        snackbar.SetButtonText(GetString(Resource.String.dialog_ok));
                        snackbar.SetButtonBackgroundColor(Resource.Color.primary_material_dark);
                        snackbar.SetWarningButtonClick(new CancelClosure());
                        snackbar.Show();
                    }
                    else
                    {
                        // Unpaid users: the negative button is labelled buy and opens the buy flow
                        // through BuyClosure; the positive button cancels.
                        AwesomeInfoDialog snackbar = new AwesomeInfoDialog(this);
                        snackbar.SetTitle(GetString(Resource.String.favoriteweatherfav_fav_limit_title));
                        snackbar.SetMessage(GetString(Resource.String.favoriteweatherfav_fav_limittrial));
                        snackbar.SetCancelable(true);
                        snackbar.SetNegativeButtonText(GetString(Resource.String.menu_buy));
                        snackbar.SetPositiveButtonText(GetString(Resource.String.dialog_cancel));
                        snackbar.SetNegativeButtonbackgroundColor(Resource.Color.progressBackSecond);
                        snackbar.SetPositiveButtonbackgroundColor(Resource.Color.progressback);
                        // setting click actions to the buttons
                        snackbar.SetNegativeButtonClick(new BuyClosure(this));
                        snackbar.SetPositiveButtonClick(new CancelClosure());
                        snackbar.SetNegativeButtonTextColor(Resource.Color.gray_200);
                        snackbar.Show();
                    }
                }
                else
                {
                    // Success text: the city name followed by the localized favorite message.
                    string msg = currentCity.name + " " + this.GetString(Resource.String.favocreen_favorite);
                    Utils.Instance.ShowSnackbarText(mainLayout, msg);
                }
                // need to update my own stuff
                FavoUtils.Instance.UpdateWeather(currentCity, currentWeather);
            }
            // Redraws the star for the new state, whether the city was removed, added or refused.
            setFavoIcon();
        }

        /// <summary>
        /// Does nothing when currentCity is null. Touches views, so callers on background threads
        /// wrap it in RunOnUiThread.
        /// </summary>
        void updateToolbar()
        {
            if (currentCity != null)
            {

                if (!string.IsNullOrEmpty(currentCity.flagUrl))
                {
                    // Glide uses the application context so the load is not tied to this
                    // activity's lifecycle.
                    Bumptech.Glide.Glide.With(this.ApplicationContext).Load(currentCity.flagUrl).Into(countryFlag);
                }
                else
                {
                    // An empty flag URL clears the image, so the previous city's flag does not
                    // stay visible.
                    countryFlag.SetImageDrawable(null);
                }

                cityTitle.Text = currentCity.name;
                municipalTitle.Text = currentCity.municipal;
                setFavoIcon();
                // The live-location badge appears only for a tracked city; otherwise it is
                // Invisible, keeping its space in the toolbar.
                if (currentCity.tracklocation)
                {
                    tracklocationImage.Visibility = ViewStates.Visible;
                    Glide.With(this.ApplicationContext).Load(Resource.Drawable.livelocation).Into(tracklocationImage);
                }
                else
                {
                    tracklocationImage.Visibility = ViewStates.Invisible;
                }
            }
        }
        /// <summary>
        /// Async void handler: after the first awaited LoadWeatherData it returns to the framework,
        /// and the rest of that branch continues later. Only Result.Ok is handled; cancelled
        /// screens change nothing.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                if (requestCode == REQUEST_SEARCH_CITY)
                {
                    // The search screen returns the chosen city as JSON under SELECTED_CITY; an
                    // empty or missing value leaves everything unchanged.
                    string json = data.GetStringExtra(SearchCityActivty.SELECTED_CITY);
                    if (!String.IsNullOrEmpty(json))
                    {
                        try
                        {
                            // Cleared so that a later switch to a GPS-tracked city always performs
                            // a fresh city lookup.
                            previousLocation = null;
                            currentCity = JsonConvert.DeserializeObject<City>(json);
                            // Read before SetCurrentCity overwrites it: a null old city means this
                            // is the first city ever chosen.
                            var oldcity = PreferenceUtils.Instance.GetCurrentCity();
                            PreferenceUtils.Instance.SetCurrentCity(currentCity);
                            updateToolbar();

                            //store the city immideatedly to default notification
                            if (oldcity == null)
                            {
                                // First city: it becomes the notification's city together with the
                                // current weather, is saved, and the home fragment's
                                // InfoImage_Click handler runs with null sender and args.
                                var info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                                info.currentweather = currentWeather;
                                info.city = currentCity;
                                NotificationUtils.Instance.SaveNotificationInfo(info, true);

                                homeFragment.InfoImage_Click(null, null);
                            }
                            // GPS-tracked cities are not loaded here; their data comes from
                            // FindNearbyCity on the next timer tick or resume.
                            if (!currentCity.tracklocation)
                            {
                                //last update time is different lets load the data
                                await LoadWeatherData(true).ConfigureAwait(false);
                            }

                        }catch(Exception e)
                        {

                        }
                    }
                }else if (requestCode == REQUEST_SETTINGS)
                {
                    //refresh the data
                   
                    homeFragment.UpdateWeather(currentWeather, currentCity);

                    //this updates the theme if needed
                    SetTheme();

                    //notify notification service about settings
                    SetAdviewVisible();
                    // Settings branch: these preference keys are read fresh after the settings
                    // screen closes. A locations_key of "-1" means the notification follows the
                    // GPS location, matching Id "-1" set in FindNearbyCity.
                    string cityId = Xamarin.Essentials.Preferences.Get("locations_key","");
                    bool weathernotification = Xamarin.Essentials.Preferences.Get("defaultweather_notification", true);
                    bool rainnotification = Xamarin.Essentials.Preferences.Get("rain_notification", true);
                    bool severeweathernotification = Xamarin.Essentials.Preferences.Get("severeweather_notification", false);
                    // Stored as a string; "15" and "30" are minutes, "1" to "8" are hours. Any
                    // other value leaves updateTimeAfter as it was.
                    string updateafter = Xamarin.Essentials.Preferences.Get("defaultweather_updatetime", "1");

                    try
                    {
                        NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                        info.oldJsonAlarms = "";
                        if (updateafter == "15")
                        {
                            info.updateTimeAfter = NotificationInfo.NotificationUpdateTime.MIN_15;
                        }else if(updateafter == "30")
                        {
                            info.updateTimeAfter = NotificationInfo.NotificationUpdateTime.MIN_30;
                        }else if (updateafter == "1")
                        {
                            info.updateTimeAfter = NotificationInfo.NotificationUpdateTime.HOUR_1;
                        }
                        else if (updateafter == "2")
                        {
                            info.updateTimeAfter = NotificationInfo.NotificationUpdateTime.HOUR_2;
                        }
                        else if (updateafter == "4")
                        {
                            info.updateTimeAfter = NotificationInfo.NotificationUpdateTime.HOUR_4;
                        }
                        else if (updateafter == "8")
                        {
                            info.updateTimeAfter = NotificationInfo.NotificationUpdateTime.HOUR_8;
                        }
                        // Each alarm's flags come from its own preference; the GPS update alarm is
                        // enabled only when the notification city is "-1".
                        for (int i =0; i < info.alarms.Count; i ++)
                        {
                            
                            if(info.alarms[i].alarmType == Alarm.AlarmType.DEFAULT_WEATHERALARM)
                            {
                                info.alarms[i].enabled = weathernotification;
                            }
                            if (info.alarms[i].alarmType == Alarm.AlarmType.RAIN_ALARM)
                            {
                                info.alarms[i].enabled = rainnotification;
                                info.alarms[i].vibrate = Xamarin.Essentials.Preferences.Get("rain_notification_vibrate", true);
                            }
                            if (info.alarms[i].alarmType == Alarm.AlarmType.GPSUPATE_ALARM)
                            {
                                info.alarms[i].enabled = cityId == "-1";
                            }
                            if (info.alarms[i].alarmType == Alarm.AlarmType.SEVEREWEATHER_ALARM)
                            {
                                info.alarms[i].enabled = severeweathernotification;
                                info.alarms[i].vibrate = Xamarin.Essentials.Preferences.Get("severeweather_notification_vibrate", true);
                            }
                        }
                        // update the city in info
                        if(cityId == currentCity.Id)
                        {
                            info.city = currentCity;
                        }
                        else
                        {
                            var fav = FavoUtils.Instance.GetFavoCityIDList().Find(favorite => favorite.city.Id == cityId);
                            if(fav != null)
                            {
                                info.city = fav.city;
                            }
                        }
                        //special casus for gps updated
                        if(cityId == "-1" && currentCity.tracklocation == true)
                        {
                            info.city = currentCity;
                        }
                        if(cityId == "-1")
                        {
                            info.city.tracklocation = true;
                        }
                        NotificationUtils.Instance.SaveNotificationInfo(info,true);

                        // An enabled weather notification queues work for NotificationService with
                        // alarmtype 1; a disabled one cancels the default notification.
                        if (weathernotification)
                        {
                            // update scheduled work
                            var service = new Intent();
                            service.PutExtra("alarmtype", 1);

                            Notifications.NotificationService.EnqueueWork(this.ApplicationContext, service);
                        }
                        else
                        {
                            NotificationUtils.Instance.CancelDefaultNotification(this);
                        }
                    }catch(Exception ex)
                    {

                    }
                }else if(requestCode == REQUEST_BUY)
                {
                    // After the buy screen, hides the banner if IsPayedVersion now returns true.
                    SetAdviewVisible();
                }else if(requestCode == REQUEST_WIZARD)
                {
                    // show the list search
                    Intent searchintent = new Intent(this, typeof(SearchCityActivty));
                    searchintent.PutExtra(SearchCityActivty.NEED_CITY, true);

                    StartActivityForResult(searchintent, REQUEST_SEARCH_CITY);
                }
            }
            // Runs once the branch above has finished or reached its first await.
            base.OnActivityResult(requestCode, resultCode, data);
        }
        /// <summary>
        /// Only on Android 10 (Q) and later, where background location is a separate permission,
        /// and only when it is not yet granted. The dialog is shown if the notification city or any
        /// widget's favorite city tracks location; it cannot be cancelled, and its OK button gets
        /// an OKClosure built with this activity and action 1.
        /// </summary>
        private void checkGPSPermissions()
        {
            try
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
                {
                    return;
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessBackgroundLocation) == Permission.Granted)
                {
                    return;
                }
                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                if(info == null)
                {
                    return;
                }
                bool needtoshowinfo = false;
                if (info.city != null)
                {
                    if (info.city.tracklocation == true)
                    {
                        needtoshowinfo = true;
                    }
                }
                if(!needtoshowinfo)
                {
                    var widgets = WidgetUtils.Instance.GetWidgetsList();
                    // The loop keeps going after a match; one tracked widget is enough to show the
                    // dialog.
                    for(int i =0; i < widgets.Count; i ++)
                    {
                        if (widgets[i].favorite.city.tracklocation == true)
                        {
                            needtoshowinfo = true;
                        }
                    }
                }
                if(needtoshowinfo)
                {
                    AwesomeWarningDialog dialog = new AwesomeWarningDialog(this);
                    dialog.SetTitle(GetString(Resource.String.permission_gps_title));
                    dialog.SetMessage(GetString(Resource.String.permission_gps_message));
                    dialog.SetCancelable(false);
                    dialog.SetButtonText(GetString(Resource.String.dialog_ok));
                    
                    dialog.SetWarningButtonClick(new OKClosure(this, 1));
                    dialog.Show();
                }
            }catch(Exception e)
            {

            }
        }
        /// <summary>
        /// Builds a vertical linear gradient from the theme's start color to its end color for
        /// mainLayout, gives the app bar the solid start color, and lets the forecast fragment
        /// apply the theme. Without a theme nothing changes.
        /// </summary>
        private void SetTheme()
        {
            var item = PreferenceUtils.Instance.CurrentTheme();           
            if (item != null)
            {
                GradientDrawable gd = new GradientDrawable(
                       GradientDrawable.Orientation.TopBottom,
                       new int[] { item.startColor, item.endColor });
                gd.SetGradientType(GradientType.LinearGradient);
                // set the shape based on the theme.
                gd.SetShape(ShapeType.Rectangle);
                mainLayout.Background = gd;

                // set for toolbar as well
                var appbar = FindViewById<AppBarLayout>(Resource.Id.appbar);
                appbar.SetBackgroundColor(new Android.Graphics.Color(item.startColor));
                forecastFragment.SetTheme();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
        /// <summary>
        /// Stops the timer so no refresh runs while the activity is in the background, and pauses
        /// the banner.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if(adview != null)
            {
                adview.Pause();
            }
            updatetimer.Stop();
        }
        /// <summary>
        /// Each resume resumes the banner, loads an interstitial, restarts the timer and refreshes
        /// data. A fixed city calls LoadWeatherData(false) without awaiting, so the 15-minute check
        /// applies; a tracked city resolves its location on a pool thread. Expiry dialog, ad
        /// visibility and the buy banner are checked again.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (adview != null)
            {
                adview.Resume();
            }
            InterstitialUtils.Instance.loadInterstitialAd();

            //lets update this only every 15 minutes unless we change the city
            updatetimer.Start();
            if (currentCity != null)
            {
                if (!currentCity.tracklocation)
                {
                    //last update time is different lets load the data
                    LoadWeatherData(false);
                }
                else
                {
                    //find out if we have the same latlong if not update the data

                    Task.Run(() => FindNearbyCity());

                }
            }
            // set the start date we need to know the latest time the user opened the app
            PreferenceUtils.Instance.SetStartDateTime();

            // The favorites list is reloaded only when that tab is visible.
            if(active is FavoriteFragment)
            {
                favoriteFragment.UpdateFavorites();
            }

            ShowExpireMessage();
            SetAdviewVisible();
            ShowBuyAdInfo();
        }

        /// <summary>
        /// Runs on a pool thread through Task.Run. Gets a low-accuracy fix with a 10-second
        /// timeout, falling back to the last known location. Without a fix it only refreshes the
        /// weather for the stored city; with a fix it may look up a new city first, then refreshes
        /// the weather and the notification info.
        /// </summary>
        private async Task FindNearbyCity()
        {
            try
            {
                Xamarin.Essentials.Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Low, TimeSpan.FromSeconds(10)));

                if (location == null)
                {
                    location = await Geolocation.GetLastKnownLocationAsync();
                }
                // -1 marks "no previous fix"; CalculateDistance is only used when previousLocation
                // exists.
                double delta = -1;
                string name = currentCity.name;
                // name and curname start equal. name becomes "" when a new lookup starts and then
                // the found name, so a differing name forces a refresh. Example: current city "A",
                // lookup returns "B" gives a forced refresh; returning "A" leaves the 15-minute
                // check in place; an empty result leaves "" and also forces one.
                string curname = currentCity.name;
                if (location != null)
                {
                   
                    if (previousLocation != null)
                    {
                        delta = Xamarin.Essentials.Location.CalculateDistance(previousLocation, location, DistanceUnits.Kilometers);
                    }
                    
                    // A first fix or a move of more than 1 km triggers a lookup; smaller moves
                    // keep the current city.
                    if (delta > 1 || delta == -1)
                    {
                        previousLocation = location;
                        // Provisional values: a localized location label and Id "-1", replaced
                        // below when the lookup returns at least one city.
                        currentCity.name = this.GetString(Resource.String.favocreen_location);
                        currentCity.Id = "-1";
                        currentCity.latitude = Utils.Instance.Truncate(location.Latitude, 3);
                        currentCity.longitude = Utils.Instance.Truncate(location.Longitude, 3);
                        name = "";
                        // The URL uses the raw coordinates, not the truncated ones. The
                        // comma-to-dot swap fixes cultures that write decimals with a comma, for
                        // example "52,1" becomes "52.1".
                        string lat = location.Latitude.ToString() ?? "";
                        lat = lat.Replace(",", ".");
                        string lon = location.Longitude.ToString() ?? "";
                        lon = lon.Replace(",", ".");

                        // The two-letter language of the current culture is sent so the service
                        // can return localized names.
                        string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                        string CityByLocationURL = Globals.Instance.CityByLocationURL() + lat + "/" + lon + "?lang="+lang;

                        CityResponse response = await Utils.Instance.DeserializeOptimizedFromStreamCallAsync<CityResponse>(CityByLocationURL, System.Threading.CancellationToken.None).ConfigureAwait(false);

                        // The first returned city supplies name, Id, flag and municipal; the
                        // coordinates stay those of the fix.
                        if (response.cities.Count > 0)
                        {
                            currentCity.name = response.cities[0].name;
                            currentCity.Id = response.cities[0].Id;
                            currentCity.flagUrl = response.cities[0].flagUrl;
                            currentCity.municipal = response.cities[0].municipal;
                            name = response.cities[0].name;
                        }
                        
                    }
                    // Saved even when the move was under 1 km, so the stored city always matches
                    // currentCity.
                    PreferenceUtils.Instance.SetCurrentCity(currentCity);
                    RunOnUiThread(() => {
                        updateToolbar();
                    });
                }
                // ConfigureAwait(false) lets the rest continue on a pool thread; nothing after
                // this touches views directly.
                await LoadWeatherData(!name.Equals(curname)).ConfigureAwait(false);
                 // also store this as default for notification
                var info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                info.currentweather = currentWeather;
                info.city = currentCity;
                NotificationUtils.Instance.SaveNotificationInfo(info, !name.Equals(curname));

            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Preference key holding the time of the last successful weather fetch, used by the
        /// 15-minute check.
        /// </summary>
        private const string WEATHERUPDATE_TIME = "WEATHERUPDATE_TIME";

        /// <summary>
        /// Returns early when less than 15 minutes have passed and needRefresh is false, or when a
        /// GPS city still has coordinates 0,0. Otherwise fetches weather, then severe alerts, and
        /// pushes the result to preferences, the home fragment, widgets and the notification. Any
        /// exception hides the progress and shows a dialog when offline or a snackbar otherwise.
        /// </summary>
        public async Task LoadWeatherData(bool needRefresh)
        {
            try
            {
                if (currentCity != null)
                {
                    // On the very first call the key is seeded with now, so without needRefresh
                    // that call skips the fetch.
                    if (!Xamarin.Essentials.Preferences.ContainsKey(WEATHERUPDATE_TIME))
                    {
                        Xamarin.Essentials.Preferences.Set(WEATHERUPDATE_TIME, DateTime.Now);
                    }
                    DateTime oldwtime = Xamarin.Essentials.Preferences.Get(WEATHERUPDATE_TIME, DateTime.Now);
                    //find out the current time 
                    TimeSpan ts = DateTime.Now - oldwtime;


                    // Example: 12 minutes after the last fetch with needRefresh false returns
                    // here; at 15 minutes or more, or with needRefresh true, it goes on.
                    if (!needRefresh && ts.TotalMinutes < 15)
                    {
                        return;
                    }

                    // Coordinates are formatted with the current culture, so a decimal comma is
                    // replaced by a dot for the URL.
                    string lat = currentCity.latitude.ToString() ?? "";
                    lat = lat.Replace(",", ".");
                    string lon = currentCity.longitude.ToString() ?? "";
                    lon = lon.Replace(",", ".");

                    homeFragment.ShowProgress(true);



                    // The paid status goes into the query as the text "true" or "false".
                    string payed = "false";
                    if (PreferenceUtils.Instance.IsPayedVersion())
                    {
                        payed = "true";
                    }
                    // A GPS city that has no fix yet (0,0) is not fetched.
                    if (currentCity.Id == "-1" && currentCity.longitude == 0 && currentCity.latitude == 0)
                    {
                        return;
                    }

                    // is map in settingsmode?
                    string style = "";
                    // Only the satellite map style adds "satellite" to the query; every other
                    // style sends an empty style.
                    if(Xamarin.Essentials.Preferences.Get("mapstyle_key", (int)PreferenceUtils.MapGIFBackgroundStyle.DEFAULT) == (int)PreferenceUtils.MapGIFBackgroundStyle.SATTELITE)
                    {
                        style = "satellite";
                    }
                    string ID = currentCity.Id;
                    // URL form: base, then latitude/longitude in the path, then id, payed and
                    // style as query parameters.
                    string WeatherURL = Globals.Instance.WeatherURL() + lat + "/" + lon + "?id=" + ID +"&payed="+payed+"&style="+style;
                    WeatherInfoResponse response = await Utils.Instance.DeserializeOptimizedFromStreamCallAsync<WeatherInfoResponse>(WeatherURL, System.Threading.CancellationToken.None).ConfigureAwait(false);

                    if (response != null)
                    {
                        if(response.weatherlist != null)
                        {
                            if(response.weatherlist.Count > 0)
                            {
                                // The first list entry becomes currentWeather. The timestamp is
                                // updated only on success, so an empty or failed response is tried
                                // again on the next tick.
                                currentWeather = response.weatherlist[0];
                                Xamarin.Essentials.Preferences.Set(WEATHERUPDATE_TIME, DateTime.Now);
                                CheckForRainAlert(currentWeather);
                            }                            
                        }
                    }
                    // get possible severe weather alerts
                    WeatherURL = Globals.Instance.SeverWeatherAlertsUrl() + lat + "/" + lon;
                    // Alerts arrive as raw text and are parsed here; text that fails to parse
                    // gives an empty alert list on currentWeather.
                    string severewethertext = await Utils.Instance.StringFromStreamCallAsync(WeatherURL, System.Threading.CancellationToken.None).ConfigureAwait(false);

                    var alertlist = new List<WeatherAlertInfo>();
                    if (severewethertext!= null)
                    {
                        try
                        {
                            alertlist = JsonConvert.DeserializeObject<List<WeatherAlertInfo>>(severewethertext);
                            currentWeather.severeAlerts = alertlist;
                        }
                        catch (Exception e)
                        {
                            currentWeather.severeAlerts = new List<WeatherAlertInfo>();
                        }
                    }

                    homeFragment.ShowProgress(false);

                    // Favorites keep their own weather copy, so a favorite city's entry is updated
                    // with the new data.
                    if (FavoUtils.Instance.isFavorite(currentCity))
                    {
                        FavoUtils.Instance.UpdateWeather(currentCity,currentWeather);
                    }
                }
                // These steps sit outside the city check, so they also run when currentCity is
                // null; the early returns above skip them.
                PreferenceUtils.Instance.SetCurrentWeather(currentWeather);

                // we are on a thread update screen
                RunOnUiThread(() => {
                    // The home fragment is updated on the UI thread because this method usually
                    // continues on a pool thread.
                    homeFragment.UpdateWeather(currentWeather, currentCity);
                });


                //we need to store the last values we currently have to app immidatly
                WidgetUtils.Instance.UpdateWeatherByCity(currentCity, currentWeather);
                //update the widgets we have saved with new info

                WidgetUtils.Instance.SendUpdatesToWidgets(currentWeather.cityid, this);

                // The notification and cached images are updated after widgets have received the
                // same weather.
                NotificationUtils.Instance.UpdateNotificationByWeather(currentWeather, currentCity, this);
                WeatherUtils.Instance.removeImages(this);
            }
            catch (Exception e)
            {
                // Any failure in the chain lands here: progress is hidden, and with no internet
                // access a blocking error dialog is shown; otherwise a short snackbar reports a
                // data problem.
                homeFragment.ShowProgress(false);
                if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    RunOnUiThread(() =>
                    {
                        AwesomeErrorDialog dialog = new AwesomeErrorDialog(this);
                        dialog.SetTitle(GetString(Resource.String.messages_security_errormessage_title));
                        dialog.SetMessage(GetString(Resource.String.messages_security_errormessage));
                        dialog.SetCancelable(false);
                        dialog.SetButtonText(GetString(Resource.String.dialog_ok));
                        dialog.SetButtonBackgroundColor(Resource.Color.red);
                        dialog.SetErrorButtonClick(new CancelClosure());
                        dialog.Show();
                    });

                }
                else
                {
                    Utils.Instance.ShowSnackbarText(mainLayout, this.GetString(Resource.String.messages_data_problems_internet));
                }
            }
        }

        /// <summary>
        /// When NeedtoShowBuyAd says so, shows a custom banner over the fragment container for
        /// 10000 ms (10 s) whose yes button opens the buy screen.
        /// </summary>
        private void ShowBuyAdInfo()
        {
            try
            {
                if (PreferenceUtils.Instance.NeedtoShowBuyAd(this))
                {
                    var mSnackbar = Irozon.SneakerLib.Sneaker.With(FindViewById<FrameLayout>(Resource.Id.frameLayout));
                    var view = LayoutInflater.From(this).Inflate(Resource.Layout.snackadlayout, mSnackbar.View, false);
                    view.FindViewById<Button>(Resource.Id.yesbutton).Click += buybutton_Click ;
                    mSnackbar.SetDuration(10000).SneakCustom(view);

                }
            }
            catch (Exception e)
            {

            }
      
        }

        /// <summary>
        /// Started for a result, so closing the buy screen re-checks ad visibility.
        /// </summary>
        private void buybutton_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(BuyActivity));
            StartActivityForResult(intent, REQUEST_BUY);
        }

        /// <summary>
        /// Runs only when minutestorain is positive. The rain icon code gives both the banner icon
        /// and its title; the message is that description plus the alert_rain_message text
        /// formatted with the minute count.
        /// </summary>
        private void CheckForRainAlert(WeatherInfo currentWeather)
        {
            try
            {
                if (currentWeather.rainalert.minutestorain > 0)
                {
                    // this will always start a notification alarm every 15 minutes to show a notification
                    // for one hour
                    NotificationMessage message = new NotificationMessage();
                    message.BackColor = ContextCompat.GetColor(this, Resource.Color.primary_material_light);
                    message.Icon = WeatherUtils.Instance.WeatherCodeToImageResourceId(currentWeather.rainalert.rainicon.ToString() ?? "", true);

                    string description = WeatherUtils.Instance.WeatherCodeToDescription(this,currentWeather.rainalert.rainicon.ToString() ?? "");
                    message.Title = description;
                    string rainmessage = string.Format(GetString(Resource.String.alert_rain_message),(currentWeather.rainalert.minutestorain.ToString() ?? ""));
                    message.Message = description + " " + rainmessage;

                    ShowNotification(message);
                }
            }catch(Exception e)
            {

            }

        }
        /// <summary>
        /// GetExpireAlertString returns the text to show; null or empty means nothing is due. The
        /// dialog offers buy through BuyClosure and cancel.
        /// </summary>
        private void ShowExpireMessage()
        {
            string message = this.GetString(Resource.String.expire_message);
            message = PreferenceUtils.Instance.GetExpireAlertString(message);
            if (!String.IsNullOrEmpty(message))
            {
                AwesomeInfoDialog snackbar = new AwesomeInfoDialog(this);
                snackbar.SetTitle(GetString(Resource.String.expire_message_title));
                snackbar.SetMessage(message);
                snackbar.SetCancelable(true);
                snackbar.SetNegativeButtonText(GetString(Resource.String.menu_buy));
                snackbar.SetPositiveButtonText(GetString(Resource.String.dialog_cancel));
                snackbar.SetNegativeButtonbackgroundColor(Resource.Color.progressBackSecond);
                snackbar.SetPositiveButtonbackgroundColor(Resource.Color.progressback);
                // setting click actions to the buttons
                snackbar.SetNegativeButtonClick(new BuyClosure(this));
                snackbar.SetPositiveButtonClick(new CancelClosure());
                snackbar.SetNegativeButtonTextColor(Resource.Color.gray_200);
                snackbar.Show();
            }
        }

        /// <summary>
        /// Reads the JSON stored under CURRENT_CITY and CURRENT_WEATHER. An empty city string opens
        /// the start wizard, whose result leads to a city search. A JSON parse error jumps to the
        /// catch and skips the wizard check.
        /// </summary>
        private void LoadCurrentData()
        {
            try
            {
                // get city first.
                string json = Xamarin.Essentials.Preferences.Get("CURRENT_CITY","");
                if (json.Length > 0)
                {
                    currentCity = JsonConvert.DeserializeObject<City>(json);
                    updateToolbar();

                }
                string weatherjson = Xamarin.Essentials.Preferences.Get("CURRENT_WEATHER", "");
                if(weatherjson.Length > 0)
                {
                    currentWeather = JsonConvert.DeserializeObject<WeatherInfo>(weatherjson);
                }
                //First time opening? Need to know where we are, open the browse window
                if(string.IsNullOrEmpty(json))
                {
                    //can happen on first setup
                    var startintent = new Intent(this,typeof(StartWizard));
                    StartActivityForResult(startintent, REQUEST_WIZARD);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens search first, then gives the interstitial a chance to appear.
        /// </summary>
        private void SearchImage_Click(object sender, System.EventArgs e)
        {
            var intent = new Intent(this, typeof(SearchCityActivty));
            StartActivityForResult(intent, REQUEST_SEARCH_CITY);
            NeedToShowAdd();
        }

        /// <summary>
        /// Sets toolbar icons per tab. Home shows everything except share; forecast, map and webcam
        /// hide search (share only on forecast); favorites hides the city details and shows a
        /// favorites title instead. updateToolbar is called again on leaving favorites to restore
        /// the city title.
        /// </summary>
        void ChangeToolbar(int action)
        {
            switch (action)
            {

                case Resource.Id.navigation_home:
                    searchImage.Visibility = ViewStates.Visible;
                    favoclick.Visibility = ViewStates.Visible;
                    countryFlag.Visibility = ViewStates.Visible;
                    shareImage.Visibility = ViewStates.Gone;
                    updateToolbar();
                    break;
                case Resource.Id.navigation_forecast:
                case Resource.Id.navigation_map:
                case Resource.Id.navigation_webcam:
                        // Share appears only on forecast, since ShareImage_Click always renders
                        // the forecast fragment.
                        if(action == Resource.Id.navigation_forecast)
                    {
                        shareImage.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        shareImage.Visibility = ViewStates.Gone;
                    }
                        
                        countryFlag.Visibility = ViewStates.Visible;
                    // updateToolbar may hide the star again for a tracked city, but the next line
                    // shows it anyway.
                    updateToolbar();
                    searchImage.Visibility = ViewStates.Invisible;
                    favoclick.Visibility = ViewStates.Visible;
                    break;

                case Resource.Id.navigation_favorites:
                    shareImage.Visibility = ViewStates.Gone;
                    searchImage.Visibility = ViewStates.Invisible;
                    favoclick.Visibility = ViewStates.Invisible;
                    countryFlag.Visibility = ViewStates.Invisible;
                    
                    cityTitle.Text = this.GetString(Resource.String.spotlight_favoritetitle);

                    break;
            }
        }

        /// <summary>
        /// Every selection may show an interstitial (not for home) and the rate dialog. The first
        /// selection adds the other four fragments, each hidden and tagged with its Fragments
        /// number. Each case hides active, shows the target, updates active, logs an analytics
        /// event and refreshes the target fragment.
        /// </summary>
        private void On_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            if (e.Item.ItemId != Resource.Id.navigation_home)
            {
                NeedToShowAdd();
            }
            ShowRateDialog();
            try
            {
                if (needtoaddfragments)
                {
                    needtoaddfragments = false;

                    // One transaction per fragment; all are hidden at once so the tab shown next
                    // becomes visible alone.
                    SupportFragmentManager.BeginTransaction().Add(Resource.Id.frameLayout, favoriteFragment, ((int)Fragments.Favorite).ToString()).Hide(favoriteFragment).Commit();
                    SupportFragmentManager.BeginTransaction().Add(Resource.Id.frameLayout, webcamFragment, ((int)Fragments.Webcam).ToString()).Hide(webcamFragment).Commit();
                    SupportFragmentManager.BeginTransaction().Add(Resource.Id.frameLayout, mapFragment, ((int)Fragments.Map).ToString()).Hide(mapFragment).Commit();
                    SupportFragmentManager.BeginTransaction().Add(Resource.Id.frameLayout, forecastFragment, ((int)Fragments.Forecast).ToString()).Hide(forecastFragment).Commit();               
                    
                }


                switch (e.Item.ItemId)
                {
                    case Resource.Id.navigation_home:
                        ChangeToolbar(Resource.Id.navigation_home);
                        // Home is refreshed through updateToolbar in ChangeToolbar; its weather
                        // arrives through LoadWeatherData.
                        SupportFragmentManager.BeginTransaction().Hide(active).Show(homeFragment).Commit();
                        active = homeFragment;
                        AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_ACTIVITY,
                        AnalyticsUtils.Instance.KEY_ACTIVITY_SHOWN,"HOME");
                        return;
                    case Resource.Id.navigation_forecast:
                        ChangeToolbar(Resource.Id.navigation_forecast);
                        SupportFragmentManager.BeginTransaction().Hide(active).Show(forecastFragment).Commit();
                        active = forecastFragment;
                        AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_ACTIVITY,
                        AnalyticsUtils.Instance.KEY_ACTIVITY_SHOWN,"FORECAST");
                        // Refreshes the forecast first, then applies a pending request from
                        // MoveToForecastDays.
                        forecastFragment.UpdateForecast();
                        if (showdays)
                        {
                            showdays = false;
                            forecastFragment.SwitchToDays();
                        }
                        return;
                    case Resource.Id.navigation_map:
                        AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_ACTIVITY,
                        AnalyticsUtils.Instance.KEY_ACTIVITY_SHOWN,"MAP");
                        ChangeToolbar(Resource.Id.navigation_map);
                        SupportFragmentManager.BeginTransaction().Hide(active).Show(mapFragment).Commit();
                        // The map follows currentCity at the moment the tab is opened.
                        active = mapFragment;
                        ((MapFragment)mapFragment).Update(currentCity);
                        return;
                    case Resource.Id.navigation_webcam:
                        AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_ACTIVITY,
                        AnalyticsUtils.Instance.KEY_ACTIVITY_SHOWN,"WEBCAM");
                        // Webcams are reloaded every time the tab is opened.
                        SupportFragmentManager.BeginTransaction().Hide(active).Show(webcamFragment).Commit();
                        active = webcamFragment;
                        ChangeToolbar(Resource.Id.navigation_webcam);
                        ((WebcamFragment)webcamFragment).UpdateWebcams();
                        return;
                    case Resource.Id.navigation_favorites:
                        SupportFragmentManager.BeginTransaction().Hide(active).Show(favoriteFragment).Commit();
                        AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_ACTIVITY,
                        AnalyticsUtils.Instance.KEY_ACTIVITY_SHOWN,"FAVORITES");
                        active = favoriteFragment;
                        ChangeToolbar(Resource.Id.navigation_favorites);
                        // The favorites list is reloaded on each visit, the same as in OnResume.
                        favoriteFragment.UpdateFavorites();
                        return;
                }
            }catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Every touch action is accepted and ignored.
        /// </summary>
        public void OnFragmentTouched(MotionEventActions mev)
        {
            switch (mev)
            {
                case MotionEventActions.Down:
                    break;
                case MotionEventActions.Move:
                    break;
                case MotionEventActions.Up:
                    break;
                case MotionEventActions.Cancel:
                    break;
                default:
                    break;

            }
        }
        /// <summary>
        /// The city is loaded first through NotificationPressed, which is async void and not
        /// awaited, so the alert screen opens right away while the weather still loads.
        /// </summary>
        public async void SevereAlarmPressed(string cityid)
        {
            try
            {
                NotificationPressed(cityid);    

                //need to open the SevereWeather view                
                var intent = new Intent(this,typeof(AlertActivity));

                StartActivity(intent);

            }catch(Exception e)
            {

            }
        }
        /// <summary>
        /// The city and weather come from the stored notification info, not from cityid. The home
        /// tab is clicked, the city saved, then a forced refresh runs. A null info throws into the
        /// catch.
        /// </summary>
        public async void NotificationPressed(string cityid)
        {
            try
            {
                
                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                currentCity = info.city;
                RunOnUiThread(() => {
                    updateToolbar();
                });

                currentWeather = info.currentweather;
                bt.FindViewById(Resource.Id.navigation_home).PerformClick();
                PreferenceUtils.Instance.SetCurrentCity(currentCity);
                await LoadWeatherData(true).ConfigureAwait(false);
            }catch(Exception ex)
            {

            }
        }
        public async void WidgetPressed(int widgetid)
        {
            try
            {
                // An unknown widget id returns without changing anything.
                var widgetinfo = WidgetUtils.Instance.GetWidgetByID(widgetid);

                if (widgetinfo == null)
                {
                    return;
                }

                // City and weather come from the widget's stored favorite; the forced refresh
                // below then replaces the weather.
                currentCity = widgetinfo.favorite.city;
                
                RunOnUiThread(() => { 
                    updateToolbar();
                });
                
                currentWeather = widgetinfo.favorite.currentWeather;
                bt.FindViewById(Resource.Id.navigation_home).PerformClick();
                PreferenceUtils.Instance.SetCurrentCity(currentCity);
                await LoadWeatherData(true).ConfigureAwait(false);
            }catch(Exception ex)
            {

            }
        }
        //after click in favorite screen go back to main fragment and show info
        public void OnFavoriteTouched(FavoriteInfo info)
        {
            if (info != null)
            {
                currentCity = info.city;                
                currentWeather = info.currentWeather;
            }
            bt.FindViewById(Resource.Id.navigation_home).PerformClick();
            RunOnUiThread(() => { 
                homeFragment.UpdateWeather(currentWeather, currentCity);
            });
            PreferenceUtils.Instance.SetCurrentCity(currentCity);
            PreferenceUtils.Instance.SetCurrentWeather(currentWeather);
        }

        /// <summary>
        /// Caps the system font scale at 1.05 for this activity: a scale of 1.3 becomes 1.05, and
        /// 1.0 stays 1.0. The capped configuration wraps the application context.
        /// </summary>
        protected override void AttachBaseContext(Context @base)
        {
            Android.Content.Res.Configuration conf = new Android.Content.Res.Configuration(@base.Resources.Configuration);
            if (conf.FontScale > 1.05) 
            {
                conf.FontScale = (float)1.05; 
            }                
            base.AttachBaseContext(Android.App.Application.Context.CreateConfigurationContext(conf));
            
        }
        /// <summary>
        /// Returns early unless needToRateUS says a prompt is due. Builds a dialog from rateusview
        /// that cannot be cancelled by back or outside taps. The close icon sets
        /// LAST_RATE_APP_MESSAGE_DATE to now plus 3 days, the cancel button only closes, and OK
        /// calls rateApp with the selected stars.
        /// </summary>
        public void ShowRateDialog()
        {
            try
            {
                if (!PreferenceUtils.Instance.needToRateUS())
                {
                    return;
                }
                // Reset so a choice from an earlier dialog does not carry over.
                stars = 0;
                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                View ratelayout = LayoutInflater.From(this).Inflate(Resource.Layout.rateusview, null);
                var image = ratelayout.FindViewById<ImageView>(Resource.Id.imageView6);
                var linear = ratelayout.FindViewById<View>(Resource.Id.rate_maincontainer);
                builder.SetView(ratelayout);
                image.SetImageResource(Resource.Drawable.star);

                image.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);

                var item = PreferenceUtils.Instance.CurrentTheme();

                if (item != null)
                {
                    GradientDrawable gd2 = new GradientDrawable(
                           GradientDrawable.Orientation.TopBottom,
                           new int[] { item.startColor, item.endColor });
                    gd2.SetGradientType(GradientType.LinearGradient);
                    gd2.SetShape(ShapeType.Rectangle);

                    // Uses the same theme gradient as the main screen.
                    linear.Background = gd2;
                }

                // Shown before the handlers are attached; each handler captures this dialog to
                // close it.
                var dialog = builder.Show();
                dialog.SetCancelable(false);

                var cancelb = ratelayout.FindViewById<ImageView>(Resource.Id.image_cancel);
                cancelb.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                cancelb.Click += (object sender, EventArgs e) => {
                    int timeremove = 3; // 72 Hour
                    Xamarin.Essentials.Preferences.Set("LAST_RATE_APP_MESSAGE_DATE", DateTime.Now.AddDays(timeremove));
                    dialog.Dismiss();
                };
                ratelayout.FindViewById<Button>(Resource.Id.rate_cancel).Click += (object sender, EventArgs e) => {
                    dialog.Dismiss();
                };
                ratelayout.FindViewById<Button>(Resource.Id.rate_ok).Click += (object sender, EventArgs e) => {
                    rateApp();
                    dialog.Dismiss();
                };

                // Each star passes its position 1 to 5 to pressedRateStart along with the dialog
                // view.
                var s1 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView1);
                s1.Click += (object sender, EventArgs e) => { pressedRateStart(1, ratelayout); };
                var s2 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView2);
                s2.Click += (object sender, EventArgs e) => { pressedRateStart(2, ratelayout); };
                var s3 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView3);
                s3.Click += (object sender, EventArgs e) => { pressedRateStart(3, ratelayout); };
                var s4 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView4);
                s4.Click += (object sender, EventArgs e) => { pressedRateStart(4, ratelayout); };
                var s5 = ratelayout.FindViewById<ImageView>(Resource.Id.imageView5);
                s5.Click += (object sender, EventArgs e) => { pressedRateStart(5, ratelayout); };

                // All five stars start as outlines until one is tapped.
                s1.SetImageResource(Resource.Drawable.starbutton);
                s1.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s2.SetImageResource(Resource.Drawable.starbutton);
                s2.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s3.SetImageResource(Resource.Drawable.starbutton);
                s3.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s4.SetImageResource(Resource.Drawable.starbutton);
                s4.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
                s5.SetImageResource(Resource.Drawable.starbutton);
                s5.SetColorFilter(this.Resources.GetColor(Resource.Color.gray_500), PorterDuff.Mode.Multiply);
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Builds the banner on the UI thread so background callers can use it: wrap-content
        /// height, black title and text, hidden automatically after 10000 ms, icon size 50,
        /// background from the message.
        /// </summary>
        private void ShowNotification(NotificationMessage inMessage)
        {
            try {

                RunOnUiThread(() => {
                    
                    Irozon.SneakerLib.Sneaker.With(FindViewById<FrameLayout>(Resource.Id.frameLayout))
                        .SetHeight(ViewGroup.LayoutParams.WrapContent)
                                                .SetTitle(inMessage.Title, Android.Graphics.Color.Black)
                                                .SetMessage(inMessage.Message, Android.Graphics.Color.Black)
                                                .AutoHide(true)
                                                .SetDuration(10000)
                                                .SetIcon(inMessage.Icon, false)
                                                .SetIconSize(50)
                                                .Sneak(inMessage.BackColor);
                  
                });
            }catch(Exception ex)
            {

            }
         
        }

        /// <summary>
        /// Receives the Firebase instance-id result. The token is read by calling getToken through
        /// Java reflection on the result object, stored through SetFireBaseId, and the notification
        /// info is saved again.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result)
        {
         
            try
            {
                // grr handmade work around
                var newToken = result.Class.GetMethod("getToken").Invoke(result).ToString();

                var oldToken = PreferenceUtils.Instance.GetFirebaseId();

                NotificationInfo info = NotificationUtils.Instance.GetCurrentNotificationInfo();
                PreferenceUtils.Instance.SetFireBaseId(newToken);
                NotificationUtils.Instance.SaveNotificationInfo(info, true);

            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Ignores action and requests fine, coarse and background location under request code 123;
        /// the result comes back through OnRequestPermissionsResult.
        /// </summary>
        public void FireAction(int action)
        {
           ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessBackgroundLocation }, 123);
        }
    }
}
