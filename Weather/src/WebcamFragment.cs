/*
 * Shows webcams near the user's current city as a two-column grid, with a web view that plays the
 * selected webcam. UpdateWebcams can be called before the view exists; in that case it only sets a
 * flag, and OnCreateView starts the load on a background task once the adapter is in place. A load
 * hides the grid and web view behind a progress indicator, fetches webcams by the city's
 * coordinates, fills the adapter and opens the first result. Tapping a grid item opens that webcam
 * instead. View changes are posted with RunOnUiThread because the load runs off the UI thread.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using Android.Webkit;
using Weather.General;
using System.Threading.Tasks;
using WeatherPortableLibrary.Services;
using Weather.Adapter;
using System.Collections.Generic;
using WeatherPortableLibrary.Data;
using Android.Support.V7.Widget;
using Bumptech.Glide;
using Com.Wang.Avi;

namespace Weather
{
    public class WebcamFragment : BaseFragment
    {
        AVLoadingIndicatorView progress;
        public WebView webview;
        public TextView titleText;
        public TextView countryName;
        public TextView distanceText;
        public TextView cityText;
        public TextView lastupdate;
        public FrameLayout root;
        public Button active;

        View theView;
        RecyclerView recycleview;
        WebcamAdapter adapter;
        bool needUpdateadapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override  View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            theView = inflater.Inflate(Resource.Layout.webcamview, container, false);
            webview = theView.FindViewById<WebView>(Resource.Id.webview);
            progress = theView.FindViewById<AVLoadingIndicatorView>(Resource.Id.progress);
            // The indicator stays hidden until UpdateWebcams shows it.
            progress.Visibility = ViewStates.Invisible;

            var gridLayoutManager = new GridLayoutManager(Context, 2);
            recycleview = theView.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            recycleview.SetLayoutManager(gridLayoutManager);
            // The adapter starts empty, and UpdateWebcams supplies its data.
            adapter = new WebcamAdapter(Glide.With(Activity.ApplicationContext), Activity, new List<Webcam>());
            adapter.ItemClick += Adapter_ItemClick;

            recycleview.SetAdapter(adapter);
            root = theView.FindViewById<FrameLayout>(Resource.Id.root);

            // Picks up a load that was requested before the views existed.
            if (needUpdateadapter == true)
            {
                Task.Run(() => { return UpdateWebcams(); });
            }
            return theView;
        }

        private void Adapter_ItemClick(object sender, int e)
        {
            var item = adapter.GetItem(e);
            if(item != null)
            {

                updateLayout(item);
            }
        }

        public async Task UpdateWebcams()
        {
            try
            {

                // A null adapter means OnCreateView has not run yet, so the request is put off
                // through the flag.
                if(adapter == null)
                {
                    needUpdateadapter = true;
                    return;
                }
                
                Activity.RunOnUiThread(() =>
                {

                  
                    webview.Visibility = ViewStates.Gone;
                    recycleview.Visibility = ViewStates.Gone;
                    progress.Visibility = ViewStates.Visible;
                    progress.Show();
                });


                var city = SingletonBase<PreferenceUtils>.Instance.GetCurrentCity();
                List<Webcam> webcamList = new List<Webcam>();
                // With no current city, nothing is fetched.
                if (city != null)
                {
                    webcamList = await WeatherPortableLibrary.General.SingletonBase<WebcamService>.Instance.GetWebcamsByLocation(city.latitude, city.longitude);
                    if (webcamList.Count == 0)
                    {
                        // An empty result shows a snackbar, but the adapter is still emptied and
                        // the progress indicator still stopped.
                        SingletonBase<Utils>.Instance.ShowSnackbarText(root, GetString(Resource.String.nodatafound));
                    }
                    Activity.RunOnUiThread(() =>
                    {
                        adapter.updateData(webcamList);
                        progress.Hide();
                    });

                    if(webcamList.Count > 0)
                    {
                        var item = webcamList.ElementAt(0);
                        // The first webcam in the result opens automatically.
                        updateLayout(item);
                    }
                }
             
            }
            catch (Exception)
            {
                // On any failure, the indicator is stopped and a general error snackbar is shown.
                Activity.RunOnUiThread(() =>{ progress.Hide(); });
                SingletonBase<Utils>.Instance.ShowSnackbarText(root, GetString(Resource.String.there_was_an_erro));
            }
        }

        /// <summary>
        /// Points the web view at the webcam's page with JavaScript enabled and makes the grid
        /// visible again. The web view's own visibility is not changed here.
        /// </summary>
        void updateLayout(Webcam item)
        {
            Activity.RunOnUiThread(() => {

                webview.Settings.JavaScriptEnabled = true;
                webview.SetWebViewClient(new BaseWebViewClient(webview));
                webview.LoadUrl(item.webviewUrl);
                
                recycleview.Visibility = ViewStates.Visible;
            });
        }
    }
}
