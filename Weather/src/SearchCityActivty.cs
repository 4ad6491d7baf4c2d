/*
 * Runs the city picker screen, which returns a chosen city to the activity that started it as a
 * JSON result. Cities come from three sources: text typed into the search box (debounced, then
 * looked up by name), a GPS fix, or a point tapped on the map. Each of these feeds the same result
 * list into both the list fragment and the map fragment. The fragments call back through
 * CitySearchListener when a city is touched. CityItemPressed is the single exit that builds the
 * result and finishes the activity. When the caller sets NEED_CITY, leaving the screen still
 * returns a city.
 */
using Android.Support.V7.App;
using Android.Content;
using Android.OS;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using System.Threading;
using System.Threading.Tasks;
using Android.Support.V7.Widget;
using WeatherPortableLibrary.General;
using WeatherPortableLibrary.Data;
using Weather.General;
using Weather.Interfaces;
using Console = System.Console;
using System;
using Xamarin.Essentials;
using Spotlight.Utils;
using Android.Widget;
using WeatherPortableLibrary.Services;
using Newtonsoft.Json;
using Weather.Adapter;
using Weather.Data;
using Com.Wang.Avi;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Runtime;

namespace Weather
{
    [Android.App.Activity(Label = "@string/search_city", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SearchCityActivty : AppCompatActivity, CitySearchListener
    {
        /// <summary>
        /// Intent extra key; when true, back navigation must still return a city, and the spotlight
        /// tour is shown.
        /// </summary>
        public static string NEED_CITY = "NEED_CITY";
        /// <summary>
        /// Result extra key under which CityItemPressed stores the chosen city serialized with
        /// Json.NET.
        /// </summary>
        public static string SELECTED_CITY = "selectedcity";
        /// <summary>
        /// Swapped for a fresh source on every qualifying keystroke, so only the latest pending
        /// search delay stays live.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();
        private SearchFragment searchfragment;
        Fragment active;
        SearchLocationMapFragment search_mapfragment;

        EditText sv;
        ImageView gpsImage;
        private TabLayout tabLayout;
        AVLoadingIndicatorView progress;
        CustomViewPager viewPager;
        LinearLayout root;
        TooltipHelper helper;
        bool needcity;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_search);
            root = FindViewById<LinearLayout>(Resource.Id.root);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_main);

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Defaults to false when the caller did not set the extra, which lets the user cancel.
            needcity = Intent.GetBooleanExtra(NEED_CITY, false);

            // Both fragments get this activity as their listener. They must exist before
            // setupViewPager adds them and before any search result calls their updateData.
            search_mapfragment = new SearchLocationMapFragment(this);
            searchfragment = new SearchFragment(needcity, this);

            sv = FindViewById<EditText>(Resource.Id.sv);
            sv.TextChanged += Sv_TextChanged;

            viewPager = FindViewById<CustomViewPager>(Resource.Id.pager);
            viewPager.SetScrollEnabled(false);
            setupViewPager(viewPager);

            progress = FindViewById<AVLoadingIndicatorView>(Resource.Id.progress);
            progress.Visibility = ViewStates.Invisible;

            tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
            tabLayout.SetupWithViewPager(viewPager);

            gpsImage = FindViewById<ImageView>(Resource.Id.gps);
            gpsImage.Click += GpsImage_Click;

            AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_ACTIVITY, AnalyticsUtils.Instance.KEY_ACTIVITY_SHOWN, "SEARCH");

            SetTheme();

            PreferenceUtils.Instance.UpdateAdsCount();


        }

        protected override void OnStart()
        {
            base.OnStart();
            // Runs on every start, not only the first, so returning to the screen replays the tour
            // while a city is required.
            if (needcity)
            {
                ShowSpotLight();
            }
        }

        public void setupViewPager(ViewPager viewPager)
        {
            SearchPageAdapter adapter = new SearchPageAdapter(SupportFragmentManager);
            adapter.addFragment(searchfragment, GetString(Resource.String.search_city));
            adapter.addFragment(search_mapfragment, GetString(Resource.String.map));
            // With both pages kept alive, updateData on the page that is not shown still reaches a
            // live fragment.
            viewPager.OffscreenPageLimit = 2;
            viewPager.Adapter = adapter;
        }

        public void ShowSpotLight()
        {
            try
            {
                Spotlight.SpotlightConfig config = Utils.Instance.GetSpotlightConfig();
                // Clears earlier spotlight state first, so the sequence shows again rather than
                // being skipped as already seen.
                SpotlightSequence.ResetSpotlights(this);

                // Posted 50 ms later on the main looper, so the sequence is built after the
                // current UI pass has run. Any exception while scheduling is swallowed and the
                // screen works without the tour.
                new Handler(Looper.MainLooper).PostDelayed(() =>
                {
                    var sequence = SpotlightSequence.getInstance(this, config);
                    sequence.AddSpotlight(sv, GetString(Resource.String.searchspotlight_title), GetString(Resource.String.searchspotlight_subtitle), "Search");
                    sequence.AddSpotlight(gpsImage, GetString(Resource.String.gpsspotlight_title), GetString(Resource.String.gpsspotlight_subtitle), "searchGPS");
                    sequence.StartSequence();
                }, 50);
            }
            catch
            {

            }
        }

        private void GpsImage_Click(object sender, EventArgs e)
        {
            AnalyticsUtils.Instance.sendEvent(this, AnalyticsUtils.Instance.EVENT_ACTIVITY, AnalyticsUtils.Instance.KEY_ACTIVITY_SHOWN, "SEARCH_GPS");
            PreferenceUtils.Instance.UpdateAdsCount();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Only fine location is checked. If it is denied, all three location permissions
                // are requested with code 130, and OnRequestPermissionsResult resumes the GPS
                // search when the first one is granted.
                if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Denied)
                {
                    Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessBackgroundLocation }, 130);
                    return;
                }
                await searchCityByGPS();
            });

        }

        private async void Sv_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Queries shorter than 3 characters never reach the service, and the last results stay
            // on screen.
            if (sv.Text.Length >= 3)
            {
                await DelayedQueryForKeyboardTypingSearches(sv.Text).ConfigureAwait(false);
            }
        }
        public async Task DelayedQueryForKeyboardTypingSearches(String query)
        {
            try
            {
                // Each call installs a new source and cancels the previous one. If "Par" and then
                // "Pari" are typed within 700 ms, the first delay is cancelled, its continuation
                // never runs, and only "Pari" is searched.
                var cts = Interlocked.Exchange(ref throttleCts, new CancellationTokenSource());
                cts.Cancel();
                // The delay reads the new token. OnlyOnRanToCompletion drops cancelled delays, and
                // awaiting that cancelled continuation throws, which the catch below absorbs. The
                // continuation runs on the synchronization context captured when this call starts.
                await Task.Delay(TimeSpan.FromMilliseconds(700), throttleCts.Token)
                          .ContinueWith(async (task) => { await GetCityData(query); },
                                        CancellationToken.None,
                                        TaskContinuationOptions.OnlyOnRanToCompletion,
                                        TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch
            {
                Console.WriteLine("error task");
            }
        }

        private async Task GetCityData(string newText)
        {
            try
            {
                // Progress is toggled through RunOnUiThread because this method may resume on a
                // background thread after the service call.
                RunOnUiThread(() =>
                {
                    progress.Visibility = ViewStates.Visible;
                    progress.Show();
                });
                var citylist = await SearchLocationService.Instance.searchCitiesByText(newText);

                RunOnUiThread(() =>
                {
                    // The same list goes to both fragments, so the list page and the map page stay
                    // in step.
                    searchfragment.updateData(citylist);
                    search_mapfragment.updateData(citylist);
                    progress.Hide();
                });


            }
            catch (Exception ex)
            {
                // A failed search hides the progress and says why: the request limit or a server
                // or network error.
                RunOnUiThread(() =>
                {
                    progress.Hide();
                    // Status 429 maps to the request-limit message. Any other failure, including
                    // non-API exceptions, gets the generic server error text.
                    Utils.Instance.ShowSnackbarText(root, GetString(ex is ApiException ae && ae.StatusCode == 429 ? Resource.String.api_limit : Resource.String.server_error));
                });
            }
        }
        private void SearchImage_Click(object sender, EventArgs e)
        {
            sv.Visibility = ViewStates.Visible;
            gpsImage.Visibility = ViewStates.Visible;

            if (active != searchfragment)
            {
                SupportFragmentManager.BeginTransaction().Hide(active).Show(searchfragment).Commit();
                active = searchfragment;
            }



            sv.RequestFocus();
            try
            {
                Android.Views.InputMethods.InputMethodManager imm = GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                imm.ShowSoftInputFromInputMethod(this.sv.WindowToken, 0);
            }
            catch
            {
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Drops focus from the search box each time the screen resumes.
            sv.ClearFocus();

        }
        private void SetTheme()
        {
            var theme = PreferenceUtils.Instance.CurrentTheme();
            // With no saved theme, the layout's own background and app bar colour stay.
            if (theme != null)
            {
                // The root gets a vertical gradient from the theme's start colour to its end
                // colour, and the app bar is filled with the start colour so the two join.
                Android.Graphics.Drawables.GradientDrawable gd = new Android.Graphics.Drawables.GradientDrawable(
                    Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom, new int[] { theme.startColor, theme.endColor });
                gd.SetGradientType(Android.Graphics.Drawables.GradientType.LinearGradient);
                gd.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
                root.Background = gd;
                FindViewById<Android.Support.Design.Widget.AppBarLayout>(Resource.Id.appbatLayout).SetBackgroundColor(new Android.Graphics.Color(theme.startColor));

            }
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarded to Xamarin.Essentials first, so its own pending permission requests, such
            // as Geolocation's, can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            try
            {
                // Only the first result is checked, which is fine location in both requests here.
                // An empty grantResults array throws, and the catch ignores it.
                if (grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    {
                        // Code 123 comes from checkGPSPermissions. Instead of the touched city, a
                        // fresh tracking city named "my location" with Id "-1" is built and
                        // returned.
                        if (requestCode == 123) //track my location
                        {
                            var cityitem = new City();
                            cityitem.name = GetString(Resource.String.my_location);
                            cityitem.flagUrl = "";
                            cityitem.tracklocation = true;
                            cityitem.Id = "-1";

                            CityItemPressed(cityitem);


                        }
                        else if (requestCode == 130) //search city by gps
                        {
                            // Code 130 comes from the GPS button. The search runs on a pool
                            // thread.
                            Task.Run(async () =>
                            {
                                await searchCityByGPS();
                            });

                        }


                    }
                }
            }
            catch (Exception e) { }
        }
        public async Task searchCityByGPS()
        {
            try
            {
                // Medium accuracy with a 10-second timeout. A disabled, refused or timed-out
                // lookup throws into the catch below.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, new TimeSpan(0, 0, 10)));

                await searchCityLocation(location, false);
            }
            catch (Exception ex)
            {
                // Location off, refused or timed out: the same message as no fix.
                Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.permission_location_fix));
            }
        }
        public async Task searchCityLocation(Location location, bool mapclick)
        {
            try
            {
                // A null location, which is possible with no fix, skips the service call and only
                // shows the location message.
                if (location != null)
                {
                    RunOnUiThread(() =>
                    {
                        progress.Visibility = ViewStates.Visible;
                        progress.Show();
                    });

                    var citylist = await SearchLocationService.Instance.searchCitiesByLocation(location);

                    // A map tap puts a "coordinates" entry at the head of the list, holding the
                    // tapped point passed through Truncate with 5. Each tap gets a new GUID Id, so
                    // two taps never share an Id.
                    if (mapclick)
                    {
                        var city = new City();
                        city.name = GetString(Resource.String.coordinates);
                        city.latitude = Utils.Instance.Truncate(location.Latitude, 5);
                        city.longitude = Utils.Instance.Truncate(location.Longitude, 5);
                        city.Id = System.Guid.NewGuid().ToString();
                        citylist.Insert(0, city);
                    }

                    RunOnUiThread(() =>
                    {
                        searchfragment.updateData(citylist);
                        search_mapfragment.updateData(citylist);
                        progress.Hide();
                    });


                }
                else
                {
                    Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.permission_location_fix));
                }
            }
            catch (ApiException ae)
            {
                // Only 429 and 500 produce a message. Other API statuses and other exceptions end
                // silently.
                if (ae.StatusCode == 429)
                {
                    try
                    {
                        Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.api_limit));
                    }
                    catch
                    {
                    }
                }
                else if (ae.StatusCode == 500)
                {
                    try
                    {
                        Utils.Instance.ShowSnackbarText(root, GetString(Resource.String.server_error));
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex) { }

            // Reached after every path, including errors, so the indicator never stays spinning.
            RunOnUiThread(() =>
            {
                progress.Hide();
            });
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow goes through OnBackPressed, so it returns the same result as
            // the back key.
            if (item.ItemId == Android.Resource.Id.Home)
                OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }
        public override void OnBackPressed()
        {
            if (needcity)
            {
                // When the caller needs a city, backing out returns the list fragment's default
                // city as an Ok result instead of cancelling.
                CityItemPressed(searchfragment.GetDefaultCity());
            }
            else
            {
                SetResult(Android.App.Result.Canceled);
            }
            Finish();
        }

        private async void Sv_QueryTextChange(object sender, Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
        {
            if (e.NewText.Length >= 3)
            {
                await DelayedQueryForKeyboardTypingSearches(e.NewText).ConfigureAwait(false);
            }

        }

        private async Task checkGPSPermissions(WeatherPortableLibrary.Data.City theCity)
        {
            try
            {
                // If fine location is denied, the request uses code 123, and
                // OnRequestPermissionsResult returns the tracking city itself. When permission is
                // already held, the touched city is returned directly.
                if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Denied)
                {
                    Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessBackgroundLocation }, 123);
                    return;
                }
                CityItemPressed(theCity);
            }
            catch (Exception ex) { };

        }
        void CityItemPressed(WeatherPortableLibrary.Data.City theCity)
        {
            // Only fixed cities are added to the recent list. A tracking city is instead
            // relabelled with the localized "my location" name before it is returned.
            if (!theCity.tracklocation)
            {
                PreferenceUtils.Instance.AddLastCity(theCity);
            }
            else
            {
                theCity.name = GetString(Resource.String.my_location);
            }

            // The caller must read SELECTED_CITY and deserialize it back into City. Finish follows
            // immediately, so this is always the last step.
            var city_string = JsonConvert.SerializeObject(theCity);
            var result_intent = new Intent();
            result_intent.PutExtra(SELECTED_CITY, city_string);
            SetResult(Android.App.Result.Ok, result_intent);
            Finish();
        }
        public void OnCityTouched(City info)
        {
            // A tracking city needs location permission before it can be returned. Ordinary cities
            // are returned at once.
            if (info.tracklocation)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await checkGPSPermissions(info);
                });
            }
            else
            {
                CityItemPressed(info);

            }

        }

        public void OnMapSearch(Com.Mapbox.Mapboxsdk.Geometry.LatLng latlng)
        {
            try
            {

                var location = new Location(latlng.Latitude, latlng.Longitude);
                // Not awaited: the map search finishes in the background, and searchCityLocation
                // handles its own errors and hides the progress indicator.
                searchCityLocation(location, true);
            }
            catch (Exception ex) { }

        }

        public void OnSelectCity(string Id)
        {
        }

        public void OnSearchByGPS()
        {
            // Runs the GPS search on a pool thread without awaiting it.
            Task.Run(async () =>
            {
                await searchCityByGPS();
            });
        }
    }
}
