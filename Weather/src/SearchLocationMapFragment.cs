/*
 * Map screen for choosing a city by hand. Once the map is ready, the style is built and the load
 * callback adds layers for the tapped point and the search results, then hooks up the click
 * handlers. A long-press places a marker and saves the point. After an 800 ms debounce, the point
 * goes to the listener, which runs the search and hands the results back through updateData.
 * updateData plots the results and frames them in the camera. Tapping a marker opens a bottom
 * sheet, and its button returns the city to the listener. The city can be renamed first when its
 * Id is a Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using Bumptech.Glide;

using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Constants;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Location;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Plugins.Localization;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;

using Weather.General;
using Weather.Interfaces;
using WeatherPortableLibrary.Data;
using GeoJson = Com.Mapbox.Geojson;

namespace Weather
{
    /// <summary>
    /// Acts both as the map-ready callback and as the style-loaded callback, so the map's setup
    /// runs in two stages through the same instance.
    /// </summary>
    class SearchLocationMapFragment : Android.Support.V4.App.Fragment, IOnMapReadyCallback, Style.IOnStyleLoaded
    {
        View theView;
        MapView mapView;
        MapboxMap mapboxMap;
        LocalizationPlugin localizationPlugin;
        LatLng lastSelectedLatLng;
        private static string MAP_CLICK_SOURCE_ID = "MAP_CLICK_SOURCE_ID";
        private static string MAP_CLICK_MARKER_ICON_ID = "MAP_CLICK_MARKER_ICON_ID";
        private static string MAP_CLICK_MARKER_LAYER_ID = "MAP_CLICK_MARKER_LAYER_ID";

        private static string MAP_CITY_MARKER_ICON_ID = "MAP_CITY_MARKER_ICON_ID";
        private static string MAP_CITY_SOURCE_ID = "MAP_CITY_SOURCE_ID";
        private static string MAP_CITY_MARKER_LAYER_ID = "MAP_CITY_MARKER_LAYER_ID";

        private static string MAP_CIRCLE_SOURCE_ID = "MAP_CIRCLE_SOURCE_ID";
        private static string MAP_CIRCLE_LAYER_ID = "MAP_CITY_LAYER_ID";
        CitySearchListener callback;
        WeatherPortableLibrary.Data.City selectedCity;
        /// <summary>
        /// The city list from the most recent updateData call, searched by id or name when a marker
        /// is tapped.
        /// </summary>
        List<WeatherPortableLibrary.Data.City> searchcities = new List<WeatherPortableLibrary.Data.City>();
        /// <summary>
        /// Swapped out and cancelled on each long-press, so only the last press within the debounce
        /// window leads to a search.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();

        public SearchLocationMapFragment() { }
        /// <summary>
        /// The listener receives both the map-search requests and the city the user picks, so it
        /// must be non-null for those paths to work.
        /// </summary>
        public SearchLocationMapFragment(CitySearchListener callb)
        {
            callback = callb;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Mapbox has to be initialised with its access token before the MapView in the layout
            // is inflated, which is why this step sits in OnCreate.
            Mapbox.GetInstance(Context, WeatherPortableLibrary.General.SingletonBase<WeatherPortableLibrary.General.ApiUtils>.Instance.GetMapboxApiKey());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            theView = inflater.Inflate(Resource.Layout.fragment_searchlocmap, container, false);
            mapView = theView.FindViewById<MapView>(Resource.Id.mapview);
            // MapView needs each fragment lifecycle event passed to it by hand, starting with this
            // one. The overrides at the end of the class pass on the rest.
            mapView.OnCreate(savedInstanceState);
            // Loads the map asynchronously and later calls OnMapReady on this fragment.
            mapView.GetMapAsync(this);

            SingletonBase<Utils>.Instance.ShowSnackbarText(theView, GetString(Resource.String.instructionssearchlocationsnackbar));

            return theView;
        }

        public void OnMapReady(MapboxMap p0)
        {
            mapboxMap = p0;
            // The bitmap is registered under the click-marker icon id so that the symbol layer
            // below can refer to it by that name.
            Bitmap bitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.cdas);

            // The style is built with the long-press marker's image, source and layer. This
            // instance is passed as the load listener, so OnStyleLoaded adds the rest once the
            // style exists.
            mapboxMap.SetStyle(
            new Style.Builder().FromUri("mapbox://styles/mapbox/streets-v11")
                        .WithImage(MAP_CLICK_MARKER_ICON_ID, bitmap)
                        .WithSource(new GeoJsonSource(MAP_CLICK_SOURCE_ID))
                        .WithLayer(new SymbolLayer(MAP_CLICK_MARKER_LAYER_ID, MAP_CLICK_SOURCE_ID).WithProperties(
                            PropertyFactory.IconImage(MAP_CLICK_MARKER_ICON_ID),
                            PropertyFactory.IconAllowOverlap(true)
                )), this);
        }

        public void OnStyleLoaded(Com.Mapbox.Mapboxsdk.Maps.Style p0)
        {
            // The handlers are attached only after the style has loaded, so the sources and layers
            // they query are already there.
            mapboxMap.MapLongClick += mapboxMap_MapLongClick;
            mapboxMap.MapClick += MapboxMap_MapClick;

            // The city-marker source starts empty and gets its features from updateData.
            p0.AddImage(MAP_CITY_MARKER_ICON_ID, BitmapFactory.DecodeResource(Resources, Resource.Drawable.marker));
            p0.AddSource(new GeoJsonSource(MAP_CITY_SOURCE_ID));
            var symbolLayer = new SymbolLayer(MAP_CITY_MARKER_LAYER_ID, MAP_CITY_SOURCE_ID);
            symbolLayer.WithProperties(PropertyFactory.IconImage(MAP_CITY_MARKER_ICON_ID),
                PropertyFactory.IconAllowOverlap(true));
            p0.AddLayer(symbolLayer);

            p0.AddSource(new GeoJsonSource(MAP_CIRCLE_SOURCE_ID));
            var fillLayer = new FillLayer(MAP_CIRCLE_LAYER_ID, MAP_CIRCLE_SOURCE_ID)
                .WithProperties(PropertyFactory.FillColor(Color.Blue))
                .WithProperties(PropertyFactory.FillOpacity(0.2f));
            // The fill layer is placed below the city markers so that the translucent blue fill
            // never covers the marker icons.
            p0.AddLayerBelow(fillLayer, MAP_CITY_MARKER_LAYER_ID);

            try
            {
                localizationPlugin = new LocalizationPlugin(mapView, mapboxMap, p0);
                localizationPlugin.MatchMapLanguageWithDeviceDefault(true);

                // Zoom to last lat long
                string lastCoord = Xamarin.Essentials.Preferences.Get("LASTLATLNG_SEARCHMAP", "");
                if (lastCoord.Length > 0)
                {
                    var latlong = lastCoord.Split(";");
                    if (latlong.Length == 2)
                    {
                        double lat = Convert.ToDouble(latlong[0]);
                        double lng = Convert.ToDouble(latlong[1]);
                        LatLng startLL = new LatLng(lat, lng);
                        CameraPosition position = new CameraPosition.Builder()
                        .Target(startLL) // Sets the new camera position
                        .Zoom(6) // Sets the zoom
                        .Build(); // Creates a CameraPosition from the builder
                        // Moves the camera to zoom level 6 around that point over 1000 ms.
                        mapboxMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(position), 1000);
                    }
                }
            }
            catch { }
        }

        void mapboxMap_MapLongClick(object sender, MapboxMap.MapLongClickEventArgs e)
        {
            try
            {
                var screenPoint = mapboxMap.Projection.ToScreenLocation(e.P0);
                // Presses within 6000 metres of the previous point (the distance measured by
                // LatLng.DistanceTo) are ignored, so a small shift does not start a new search.
                if ((lastSelectedLatLng != null) && (lastSelectedLatLng.DistanceTo(e.P0) < 6000))
                {
                    return;
                }
                lastSelectedLatLng = e.P0;
                string sLL = lastSelectedLatLng.Latitude + ";" + lastSelectedLatLng.Longitude;
                // Saved so that the next time the style loads, the camera starts here.
                Xamarin.Essentials.Preferences.Set("LASTLATLNG_SEARCHMAP", sLL);
                if (mapboxMap != null)
                {
                    var style = mapboxMap.Style;
                    if (style != null)
                    {
                        var source = (GeoJsonSource)style.GetSourceAs(MAP_CLICK_SOURCE_ID);
                        if (source != null)
                        {
                            var feature = Feature.FromGeometry(Com.Mapbox.Geojson.Point.FromLngLat(lastSelectedLatLng.Longitude, lastSelectedLatLng.Latitude));
                            // The id "-1" marks the user's own point. The click handler matches it
                            // to the entry named as the current location and not by city Id.
                            feature.AddStringProperty("id", "-1");
                            source.SetGeoJson(feature);

                            var _ = DelayedSearches(lastSelectedLatLng); // This is a fire and forget call.
                        }
                    }
                }
            }
            catch { }
        }

        public Polygon createGeoJSONCircle(LatLng center, int radiusInKm, int points)
        {
            // Passing 0 points falls back to 64 vertices.
            if (points == 0)
            {
                points = 64;
            }

            int radius = radiusInKm;
            IList<IList<Com.Mapbox.Geojson.Point>> coordinates = new List<IList<Com.Mapbox.Geojson.Point>>();
            IList<Com.Mapbox.Geojson.Point> latLngs = new List<Com.Mapbox.Geojson.Point>();

            // The longitude offset is the radius divided by km per degree of longitude at this
            // latitude (111.32·cos lat). For example, 10 km at 60° gives 10/55.66 ≈ 0.18°. Both
            // values are in degrees.
            double lonOffset = radius / (111.32 * Math.Cos(center.Latitude * Math.PI / 180));
            // One degree of latitude is taken as about 110.574 km, so 10 km gives about 0.0904°.
            double latOffset = radius / 110.574;

            for (int i = 0; i < points; i++)
            {
                // Spreads the vertices evenly around the circle. With 64 points, each one is 2π/64
                // radians further on, and the offsets trace an ellipse in degrees that is a circle
                // on the ground.
                double circleVertex = ((double)i / points) * 2 * Math.PI;
                double xPoint = lonOffset * Math.Cos(circleVertex);
                double yPoint = latOffset * Math.Sin(circleVertex);
                var nearlatlng = Com.Mapbox.Geojson.Point.FromLngLat(center.Longitude + xPoint, center.Latitude + yPoint);
                latLngs.Add(nearlatlng);
            }
            // Appends the first vertex again, because a GeoJSON polygon ring must end where it
            // starts.
            latLngs.Add(latLngs.ElementAt(0));
            coordinates.Add(latLngs);

            return Polygon.FromLngLats(coordinates);
        }

        /// <summary>
        /// Shows the details of the tapped city in a bottom sheet.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void MapboxMap_MapClick(object sender, MapboxMap.MapClickEventArgs e)
        {
            try
            {
                var screenPoint = mapboxMap.Projection.ToScreenLocation(e.P0);

                // City markers are checked first, so a city marker wins when it sits on top of the
                // long-press marker. Only when no city is under the tap is the long-press marker
                // layer checked.
                var selectedFeatures = mapboxMap.QueryRenderedFeatures(screenPoint, MAP_CITY_MARKER_LAYER_ID);

                if (selectedFeatures.Count == 0)
                {
                    selectedFeatures = mapboxMap.QueryRenderedFeatures(screenPoint, MAP_CLICK_MARKER_LAYER_ID);
                }

                if (selectedFeatures.Count() > 0)
                {
                    string cityid = selectedFeatures[0].GetStringProperty("id");
                    if (cityid == "-1") // own position
                    {
                        // The long-press marker has no city Id, so it is matched by the localised
                        // current-location name among the latest results.
                        selectedCity = searchcities.Find(obj => obj.name == GetString(Resource.String.your_current_location));
                    }
                    else
                    {
                        selectedCity = searchcities.Find(obj => obj.Id == cityid);
                    }

                    if (selectedCity != null)
                    {
                        View view = LayoutInflater.Inflate(Resource.Layout.bottomsheet_cityinfo, null);

                        LinearLayout addedItem = view.FindViewById<LinearLayout>(Resource.Id.lay_bottomsheet);

                        var theme = SingletonBase<PreferenceUtils>.Instance.CurrentTheme();
                        // When a theme is set, the sheet's background is a top-to-bottom gradient
                        // of that theme's start and end colours. Without one, the layout's own
                        // background stays.
                        if (theme != null)
                        {
                            GradientDrawable gradientDrawable = new GradientDrawable(
                                            GradientDrawable.Orientation.TopBottom,
                                            new int[] { theme.startColor, theme.endColor });
                            gradientDrawable.SetGradientType(GradientType.LinearGradient);
                            gradientDrawable.SetShape(ShapeType.Rectangle);
                            addedItem.Background = gradientDrawable;
                        }

                        var image = view.FindViewById<ImageView>(Resource.Id.image);
                        var name = view.FindViewById<TextView>(Resource.Id.name);
                        var country = view.FindViewById<TextView>(Resource.Id.country);
                        var state = view.FindViewById<TextView>(Resource.Id.state);

                        var btn_use = view.FindViewById<Android.Support.Design.Button.MaterialButton>(Resource.Id.btn_use);
                        // The button acts on the selectedCity field, which holds the city from
                        // this tap until the next tap replaces it.
                        btn_use.Click += use_Click;

                        country.Text = selectedCity.countryName;
                        name.Text = selectedCity.name;
                        state.Text = selectedCity.department;

                        if (!string.IsNullOrEmpty(selectedCity.flagUrl))
                        {
                            Glide.With(Activity.ApplicationContext).Load(selectedCity.flagUrl)
                           .Into(image);
                        }

                        var dialog = new Android.Support.Design.Widget.BottomSheetDialog(this.Context);
                        dialog.SetContentView(view);
                        dialog.Show();
                    }
                }
            }
            catch (Exception x)
            {
                System.Console.WriteLine(x.ToString());
            }
        }

        void use_Click(object sender, EventArgs e)
        {
            if (selectedCity != null)
            {
                Guid result;
                // Cities whose Id parses as a Guid get a name prompt before they go to the
                // listener. Any other Id is passed on at once, unchanged.
                if (Guid.TryParse(selectedCity.Id, out result))
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
                    alert.SetTitle(GetString(Resource.String.cityediting));
                    alert.SetMessage(GetString(Resource.String.editcityname));

                    // Set an EditText view to get user input 
                    EditText input = new EditText(Activity);
                    LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                        LinearLayout.LayoutParams.MatchParent,
                        LinearLayout.LayoutParams.MatchParent);
                    input.LayoutParameters = lp;
                    alert.SetView(input);

                    alert.SetPositiveButton(GetString(Resource.String.ok), (senderAlert, args) =>
                    {
                        // The typed name overwrites the city's name in place, and only on OK.
                        // Cancel closes the dialog and leaves the city unsent.
                        selectedCity.name = input.Text;
                        callback.OnCityTouched(selectedCity);
                    });

                    alert.SetNegativeButton(GetString(Resource.String.cancel), (senderAlert, args) =>
                    {
                    });
                    alert.Show();
                }
                else
                {
                    callback.OnCityTouched(selectedCity);
                }
            }
        }

        async Task DelayedSearches(LatLng latlng)
        {
            try
            {
                // The atomic swap puts a fresh source in place before the old one is cancelled.
                // Any delay still waiting from an earlier press is cancelled, and its continuation
                // does not run.
                var localCts = Interlocked.Exchange(ref throttleCts, new CancellationTokenSource());
                localCts.Cancel();

                // The delay uses the new token, so a later press cancels it. OnlyOnRanToCompletion
                // stops a cancelled delay from starting a search. The scheduler from the current
                // context runs the search on the calling thread's context, here the UI thread.
                // Awaiting a cancelled continuation throws, and the catch absorbs that.
                await Task.Delay(TimeSpan.FromMilliseconds(800), throttleCts.Token)
                .ContinueWith(async (task) => await SearchLocationsByLatLng(latlng),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch { }
        }

        private async Task SearchLocationsByLatLng(LatLng latlng)
        {
            // A null Activity means the fragment is no longer attached when the debounce ends, so
            // no search is made.
            if (Activity == null)
            {
                return;
            }
            SingletonBase<PreferenceUtils>.Instance.UpdateAdsCount();

            // The listener is expected to run the search and then call updateData with the cities
            // it found.
            callback.OnMapSearch(latlng);
        }

        public void updateData(List<WeatherPortableLibrary.Data.City> cities)
        {
            try
            {
                // -1 marks a bound that is not set yet. Each one takes the first city's value and
                // then widens. For example, cities at (52.1, 4.3) and (51.9, 5.1) give latitudes
                // 51.9 to 52.1 and longitudes 4.3 to 5.1.
                double minLng = -1;
                double maxLng = -1;
                double minLat = -1;
                double maxLat = -1;
                var style = mapboxMap.Style;
                List<Com.Mapbox.Geojson.Feature> features = new List<GeoJson.Feature>();
                if (style != null)
                {
                    // The list is replaced only when the style exists, so later taps look up the
                    // same cities that were plotted.
                    searchcities = cities;
                    var source = (GeoJsonSource)style.GetSourceAs(MAP_CITY_SOURCE_ID);

                    foreach (var city in cities)
                    {
                        double lng = city.longitude;
                        double lat = city.latitude;

                        if (minLng == -1) minLng = lng;
                        if (maxLng == -1) maxLng = lng;
                        if (minLat == -1) minLat = lat;
                        if (maxLat == -1) maxLat = lat;

                        minLng = (minLng < lng) ? (minLng) : (lng);
                        maxLng = (maxLng > lng) ? (maxLng) : (lng);
                        minLat = (minLat < lat) ? (minLat) : (lat);
                        maxLat = (maxLat > lat) ? (maxLat) : (lat);

                        // The current-location entry still counts toward the bounds but gets no
                        // city marker. The long-press marker already shows that point.
                        if (city.name != GetString(Resource.String.your_current_location))
                        {
                            var feature = Feature.FromGeometry(Com.Mapbox.Geojson.Point.FromLngLat(city.longitude, city.latitude));
                            feature.AddStringProperty("name", city.name);
                            feature.AddStringProperty("id", city.Id);
                            features.Add(feature);
                        }
                    }

                    var collection = FeatureCollection.FromFeatures(features.ToArray());
                    source.SetGeoJson(collection);

                    // Each corner is padded by 0.001° so that a single city still gives a box with
                    // an area.
                    var bounds = new LatLngBounds.Builder()
                    .Include(new LatLng(minLat - 0.001, minLng - 0.001)) // Southwest
                    .Include(new LatLng(maxLat + 0.001, maxLng + 0.001))// Northeast
                    .Build();

                    // Zoom to bounds.
                    if (areBoundsTooSmall(bounds, 15) || (cities.Count <= 1))
                    {
                        mapboxMap.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(bounds.Center, 10));
                    }
                    else mapboxMap.EaseCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 50), 2000);
                }
            }
            catch (Exception x)
            {
            }
        }

        bool areBoundsTooSmall(LatLngBounds bounds, double disInKm)
        {
            // Measures the great-circle distance between the south-west and north-east corners, so
            // the test is on the box's diagonal.
            return (Xamarin.Essentials.Location.CalculateDistance(bounds.SouthWest.Latitude, bounds.SouthWest.Longitude,
                bounds.NorthEast.Latitude, bounds.NorthEast.Longitude, Xamarin.Essentials.DistanceUnits.Kilometers) < disInKm);
        }

        public override void OnStart()
        {
            base.OnStart();
            mapView.OnStart();
        }

        public override void OnResume()
        {
            base.OnResume();
            mapView.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
            mapView.OnPause();
        }

        public override void OnStop()
        {
            base.OnStop();
            mapView.OnStop();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            mapView.OnLowMemory();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            mapView.OnDestroy();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            mapView.OnDestroy();
        }
    }
}
