/*
 * Lists the user's favourite cities in a RecyclerView and refreshes their current weather from the
 * weather service. In normal mode, tapping an item reports it to the hosting activity's
 * FavoriteTouchListener, and removal asks for confirmation through a dialog whose OK closure leads
 * to FireAction. In widget mode, switched on by SetIsWidget before the view is built, the list
 * also gets the current city and a track-by-location entry, removal is ignored, and
 * UpdateFavorites does nothing. The favourites are held by FavoUtils; this fragment reads them and
 * asks it to update or remove entries.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Support.V7.Widget;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary;
using Weather.Adapter;
using Weather.Interfaces;
using Weather.Listeners;
using Xamarin.Essentials;
using Com.Wang.Avi;
using System.Threading.Tasks;
using System;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather
{
    /// <summary>
    /// FireAction receives the position that TheAdapter_RemoveFavoClick passed to OKClosure
    /// together with this fragment.
    /// </summary>
    public class FavoriteFragment : BaseFragment, DialogActionListener
    {
        RecyclerView recycleview;

        FavoriteAdapter theAdapter;
        /// <summary>
        /// Set by SetFavoriteCallback; it must be set before an item is tapped, or
        /// Adapter_ItemClick dereferences null.
        /// </summary>
        FavoriteTouchListener callback;
        AVLoadingIndicatorView progress;
        View theView;
        /// <summary>
        /// Must be set through SetIsWidget before OnCreateView, because the list is built from it
        /// there.
        /// </summary>
        bool iswidget = false;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
           
        }

        public void SetIsWidget()
        {
            iswidget = true;
        }
        /// <summary>
        /// The activity must implement FavoriteTouchListener; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public void SetFavoriteCallback( Activity inCallback)
        {
            callback = (FavoriteTouchListener)inCallback;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            theView = inflater.Inflate(Resource.Layout.favoritefragmentview, container, false);
            recycleview = theView.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            LinearLayoutManager mLayoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            recycleview.SetLayoutManager(mLayoutManager);
            progress = theView.FindViewById<AVLoadingIndicatorView>(Resource.Id.favoriteloading);
            // Stays hidden until UpdateFavorites starts a refresh.
            progress.Visibility = Android.Views.ViewStates.Invisible;

            //get the favorite list
            var favs = SingletonBase<FavoUtils>.Instance.GetFavoCityIDList();
            if(iswidget)
            {
                //teh widget list should have the current city in it
                var currentcity = SingletonBase<PreferenceUtils>.Instance.GetCurrentCity();

                if (currentcity != null && !SingletonBase<FavoUtils>.Instance.isFavorite(currentcity))
                {
                    // GetRange over the whole list makes a new list, so inserting the current city
                    // leaves the list returned by FavoUtils untouched.
                    var copylist = favs.GetRange(0, favs.Count);
                    var favinfo = new FavoriteInfo(currentcity);

                    copylist.Insert(0, favinfo);
                    // Gives the inserted entry the stored weather for the current city, so it
                    // shows without a refresh.
                    favinfo.currentWeather = SingletonBase<PreferenceUtils>.Instance.GetCurrentWeather();
                    favs = copylist;

                }

                // Checks whether any entry already tracks location; if none does, a track-by-user
                // entry with Id "-1" is added.
                bool trcklocparsent = false;
                for (var i = 0; i < favs.Count; i++)
                {
                    if(favs[i].city.tracklocation)
                    {
                        trcklocparsent = true;
                        break;
                    }
                }
                if(!trcklocparsent) //we add te trackbased one if any bu user
                {
                    var cityinfo = new City();
                    cityinfo.name = GetString(Resource.String.Trackbyuser);
                    cityinfo.flagUrl = "";
                    cityinfo.tracklocation = true;
                    cityinfo.Id = "-1";
                    // Inserted at index 0, so when both entries were added the order is
                    // track-by-user, current city, then the favourites.
                    favs.Insert(0, new FavoriteInfo(cityinfo));

                }
            }

            // Glide is bound to the application context, and the adapter is told about widget mode
            // before it is attached.
            theAdapter = new FavoriteAdapter(Bumptech.Glide.Glide.With(Activity.ApplicationContext), Activity, favs);
            theAdapter.setIsWidget(iswidget);
            theAdapter.ItemClick += Adapter_ItemClick;
            theAdapter.RemoveFavoClick += TheAdapter_RemoveFavoClick;
            recycleview.SetAdapter(theAdapter);

            return theView;
        }

        /// <summary>
        /// In widget mode removal is ignored. Otherwise a cancelable confirm dialog opens, and OK
        /// hands position e to OKClosure with this fragment.
        /// </summary>
        private void TheAdapter_RemoveFavoClick(object sender, int e)
        {
            if (iswidget)
            {
                return;
            }

            AwesomeInfoDialog builder = new AwesomeInfoDialog(Context);
            builder.SetTitle(Resource.String.remove_favorite_title);
            builder.SetMessage(Resource.String.remove_favorite_sub);
            builder.SetCancelable(true);

            builder.SetNegativeButtonText(GetString(Resource.String.diag_btn_cancel));
            builder.SetPositiveButtonText(GetString(Resource.String.diag_btn_ok));
            builder.SetNegativeButtonbackgroundColor(Weather.Resource.Color.cancel_button_red);

            builder.SetPositiveButtonbackgroundColor(Weather.Resource.Color.ok_button_green);
            builder.SetNegativeButtonClick(new CancelClosure());
            builder.SetPositiveButtonClick(new OKClosure(this, e));
            builder.SetNegativeButtonTextColor(Resource.Color.white);

            builder.Show();
        }

        void Adapter_ItemClick(object sender, int e)
        {
            // Maps the tapped position to its FavoriteInfo and passes it to the activity callback.
            var item = theAdapter.GetItem(e);
            callback.OnFavoriteTouched(item);
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Refetches every favourite's weather only when the stored update time is under 10 seconds
        /// or at least 15 minutes old. It returns at once in widget mode.
        /// </summary>
        public async Task UpdateFavorites()
        {
            if(iswidget)
            {
                return;
            }

            try
            {
                // On the very first call the time is stored as now, so diff is near zero and a
                // refresh runs.
                if (!Preferences.ContainsKey("FORECASTUPDATE_TIME"))
                {
                    Preferences.Set("FORECASTUPDATE_TIME", DateTime.Now);
                }

                DateTime lastupdatetime = Preferences.Get("FORECASTUPDATE_TIME", DateTime.Now);
                var diff = DateTime.Now - lastupdatetime;

                // For example, if the last stored time was 3 minutes ago, the loop is skipped and
                // only the adapter is reloaded. At 20 minutes, or within 10 seconds of the stored
                // time, every favourite is fetched again.
                if (diff.TotalSeconds < 10 || diff.TotalMinutes >= 15)
                {
                    var favolist = SingletonBase<FavoUtils>.Instance.GetFavoCityIDList();
                    progress.Visibility = ViewStates.Visible;
                    progress.Show();
                    for (var i = 0; i < favolist.Count; i++)
                    {
                        var info = favolist[i];

                        // The paid flag and the map style are sent as query parameters; style
                        // stays empty unless the satellite style is chosen.
                        var payedversion = "false";
                        if (SingletonBase<PreferenceUtils>.Instance.IsPayedVersion())
                        {
                            payedversion = "true";
                        }
                        var style = "";
                        if (Preferences.Get("mapstyle_key", (int)PreferenceUtils.MapGIFBackgroundStyle.DEFAULT) == (int)PreferenceUtils.MapGIFBackgroundStyle.SATTELITE)
                        {
                            style = "satellite";
                        }
                        // Coordinates become text in the current culture, which may use a decimal
                        // comma; for example, 52,1 becomes 52.1 for the URL path.
                        string lat = info.city.latitude + "" + "";
                        lat = lat.Replace(",", ".");
                        string lon = info.city.longitude + "" + "";
                        lon = lon.Replace(",", ".");

                        // The resulting shape is WeatherURL() followed by
                        // lat/lon?id=…&payed=…&style=…, fetched one city at a time.
                        var url = SingletonBase<Globals>.Instance.WeatherURL() + lat + "/" + lon + "?id="
                            + info.city.Id + "&payed=" + payedversion + "&style=" + style;
                        var theWeatherInfo = await SingletonBase<Utils>.Instance.DeserializeOptimizedFromStreamCallAsync<WeatherInfoResponse>(url, System.Threading.CancellationToken.None).ConfigureAwait(false);
                        // Only a non-empty weatherlist updates FavoUtils and the stored time; a
                        // null or empty response leaves that city's old weather.
                        if (theWeatherInfo != null && theWeatherInfo.weatherlist != null && theWeatherInfo.weatherlist.Count > 0)
                        {
                            Preferences.Set("FORECASTUPDATE_TIME", DateTime.Now);
                            var ninfo = theWeatherInfo.weatherlist[0];
                            SingletonBase<FavoUtils>.Instance.UpdateWeather(info.city.Id, ninfo);
                        }
                    }
                }

                // Reloads the adapter from FavoUtils on the UI thread, whether or not a fetch ran.
                Activity.RunOnUiThread(() =>
                {
                    progress.Hide();
                    var list = SingletonBase<FavoUtils>.Instance.GetFavoCityIDList();
                    theAdapter.updateData(list);
                });
                return;
            }
            catch (Exception)
            {
                // Any exception ends the refresh silently; the finally block still hides the
                // spinner.
                return;
            }
            finally
            {
                // Hides the spinner on every path, including after an exception.
                Activity.RunOnUiThread(() =>
                {
                    progress.Hide();
                });
            }
        }

        /// <summary>
        /// Handles a confirmed removal by position. A missing item or city is ignored; otherwise
        /// FavoUtils drops the city and the adapter is reloaded on the UI thread.
        /// </summary>
        public void FireAction(int position)
        {
            var info = theAdapter.GetItem(position);

            if(info == null || info.city == null)
            {
                return;
            }
            SingletonBase<FavoUtils>.Instance.RemoveFavo(info.city);
            Activity.RunOnUiThread(() =>
            {
                var list = SingletonBase<FavoUtils>.Instance.GetFavoCityIDList();
                theAdapter.updateData(list);
            });
        }
    }
}
