/*
 * Shows a Mapbox map inside an Android fragment, with one of three base styles (streets,
 * satellite, terrain) and one weather overlay: an animated rain radar, a cloud satellite raster or
 * temperature points. OnCreateView builds the views and menu and asks for the map; OnMapReady
 * centres on the saved city and loads a style; each finished style load calls OnStyleLoaded, which
 * stores the style and adds the overlay for currentAction. Menu clicks change currentAction or the
 * base style and then reload a style, so overlays are rebuilt only from OnStyleLoaded. A timer
 * steps through the radar frames, and map touches, which are forwarded to the map view by hand,
 * trigger new temperature fetches for the visible area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk;
using Com.Mapbox.Mapboxsdk.Annotations;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using Com.Nightonke.Boommenu;
using Com.Nightonke.Boommenu.BoomButtons;
using Newtonsoft.Json;
using WeatherPortableLibrary;
using WeatherPortableLibrary.Data;
using WeatherPortableLibrary.General;
using Weather.Data;
using Weather.General;
using String = System.String;

namespace Weather
{
    public class MapFragment : Android.Support.V4.App.Fragment, IOnMapReadyCallback, IOnBoomListener, IOnBMClickListener, Com.Mapbox.Mapboxsdk.Maps.Style.IOnStyleLoaded
    {
        /// <summary>
        /// Receives every lifecycle call forwarded from this fragment; OnCreate must be forwarded
        /// before GetMapAsync.
        /// </summary>
        private MapView mapView;
        private Weather.Interfaces.FragmentTouchListener callback;
        private Marker marker;
        private View theView;
        /// <summary>
        /// Null until OnMapReady runs, so code that reads the projection before that fails.
        /// </summary>
        private MapboxMap mapboxMap;
        /// <summary>
        /// Holds only the most recently created tile set; each radar frame keeps its own source and
        /// layer in its MapRasterInfo.
        /// </summary>
        private TileSet tileset;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, which is why the handler posts
        /// its work to the UI thread.
        /// </summary>
        private System.Timers.Timer updateTilesTimer;
        /// <summary>
        /// Index of the next radar frame to show; reset to 0 whenever the frame list is rebuilt and
        /// wrapped when it reaches the list's count.
        /// </summary>
        private short stepTile = 0;
        /// <summary>
        /// Radar frames in display order, oldest first; their names also build the "source" and
        /// "layer" ids used to remove them again.
        /// </summary>
        private MapRasterInfoList tileTimeList = new MapRasterInfoList();
        private MapRasterInfoList knmiTimeList = new MapRasterInfoList();
        /// <summary>
        /// Swapped and cancelled on each debounced temperature search so that only the latest
        /// pending delay survives.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();
        private TextView timeTextView, rainview;
        private City CurrentCity = null;
        private SymbolLayer temperatureLayer;
        private CircleLayer circleLayer;
        private BoomMenuButton boomMenu;
        private GeoJsonSource temperatureSource;
        /// <summary>
        /// The numeric values are also the boom menu button indexes: AddMenuEnties builds button i
        /// for action i and OnClicked compares the clicked index with these values.
        /// </summary>
        public enum MapActions { StreetAction = 0, SatelliteAction = 1, TerrainAction = 2, RainAction = 3, CloudAction = 4, TempAction = 5 };
        /// <summary>
        /// Only the three overlay actions are ever assigned here; base style choices go straight to
        /// SetStyle.
        /// </summary>
        private MapActions currentAction = MapActions.RainAction;
        private string TemperatureSourceName = "temperature";
        private string TemperatureLayerName = "templayer";
        private string CircleLayerName = "circlelayer";
        /// <summary>
        /// North-west corner at the last temperature fetch; null means no fetch has happened yet,
        /// so the next touch release always fetches.
        /// </summary>
        private LatLng prevnw = null;
        private RasterSource cloudSource;
        private RasterLayer cloudLayer;
        private string CloudSourceName = "cloudsource";
        private string CloudLayerName = "cloudlayername";
        private Com.Wang.Avi.AVLoadingIndicatorView progressBar;
        /// <summary>
        /// Null until the first style load finishes; every method that adds sources or layers
        /// returns or fails without it.
        /// </summary>
        private Com.Mapbox.Mapboxsdk.Maps.Style currentStyle = null;
        private Com.Mapbox.Mapboxsdk.Plugins.Localization.LocalizationPlugin localizationPlugin;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Registers the Mapbox access token before any MapView is inflated in OnCreateView.
            Mapbox.GetInstance(Context, ApiUtils.Instance.GetMapboxApiKey());
        }
        /// <summary>
        /// Advances the radar animation by one frame per tick: shows the frame at stepTile, writes
        /// its time in local time and moves the index on.
        /// </summary>
        private void UpdateTilesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (currentStyle != null)
            {
                try
                {

                    // An empty list means no radar frames have been fetched yet, so the tick does
                    // nothing.
                    if (tileTimeList.Count == 0)
                        return;

                    // Views and the map style must only be touched on the UI thread; the try
                    // around this only covers posting the callback, not the code that later runs
                    // inside it.
                    Activity.RunOnUiThread(() => { 
                    // Wrap-around: with 10 frames the index runs 0 to 9, becomes 10 after showing
                    // the last frame, and the next tick starts again at 0.
                    if (stepTile >= tileTimeList.Count)
                        stepTile = 0;

                    //show the current layer, hide the old one
                    tileTimeList.SetLayerVisibile(stepTile);

                    //update the text time 
                    Utils.Instance.UnixUTCTimeToDate(tileTimeList.ElementAt(stepTile).TileName, "", out DateTime dt);
                    // Incremented after the name has been read, so stepTile always points to the
                    // frame the next tick will show.
                    stepTile += 1;

                    dt = dt.ToLocalTime();

                    var timeunit = PreferenceUtils.Instance.CurrentTimeUnit("");

                    var format="HH:mm";

                    // The 12-hour preference switches to "hh:mm tt", so a frame at 14:30 local
                    // time reads "02:30 PM" there and "14:30" otherwise.
                    if (timeunit == WeatherUtils.TimeUnits.HOUR_12)
                    {
                        format = "hh:mm tt";
                    }

                    timeTextView.Text = dt.ToString(format);
                    });

                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Builds six radar frames, ten minutes apart, from a WMS radar service, each as its own
        /// raster source and layer, skipping the rebuild when the newest slot is unchanged.
        /// </summary>
        private void setupKNMITilest(bool needtorefresh)
        {
            if (currentStyle == null)
                return;

            string lasttile = "";

            if (tileTimeList.Count > 0)
            { 
                lasttile=tileTimeList.Last().TileName;
            }

            DateTime utcTime = DateTime.UtcNow;

            var minutes = utcTime.Minute;

            // Rounds down to a ten-minute slot: at 14:37 UTC the remainder is 7 and the slot
            // starts at 14:30.
            var remainder = minutes % 10;
            
            var t =new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour,minutes-remainder,0);

            // The newest frame is named by the seconds from 1970-01-01 to the slot start; this is
            // compared with the last frame's name to detect a new slot.
            var tilename=((t- new DateTime(1970, 1, 1)).TotalSeconds).ToString();

            // needtorefresh forces a rebuild even when the newest slot has not changed.
            if ((tilename==lasttile) && (!needtorefresh))//nothing changed
                return;

            // Removes the layer and source of every existing frame before the list is cleared;
            // errors from removals are ignored.
            foreach (var l in currentStyle.Layers)
            {

                foreach (var item in tileTimeList)
                {
                    try
                    {
                        currentStyle.RemoveLayer("layer" + item.TileName);
                        currentStyle.RemoveSource("source" + item.TileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            stepTile = 0;

            tileTimeList.Clear();

            var currentTileTimeList =new List<MapRasterInfo>();

            currentTileTimeList.Add(new MapRasterInfo(tilename));

            // Adds five older slots, each ten minutes before the previous one, so six frames cover
            // the last 50 minutes.
            for (int index = 1; index < 6; index++)
            {
                t = t.AddMinutes(-10);
                string tileDate = t.ToString("s");
                currentTileTimeList.Add(new MapRasterInfo(tileDate));
            }

            // Reversing puts the oldest frame first, so the animation runs forward in time.
            currentTileTimeList = Enumerable.Reverse(currentTileTimeList).ToList();
            tileTimeList.AddRange(currentTileTimeList);

            foreach (var item in tileTimeList)
            {
                //https://geoservices.knmi.nl/cgi-bin/RADNL_OPER_R___25PCPRR_L3.cgi?request=GetCapabilities&service=WMS&version=1.3.0

                var tileurl = "https://geoservices.knmi.nl/cgi-bin/RADNL_OPER_R___25PCPRR_L3.cgi?bbox={bbox-epsg-3857}&SERVICE=WMS&VERSION=1.3.0&REQUEST=GetMap&LAYERS=RADNL_OPER_R___25PCPRR_L3_COLOR&WIDTH=400&HEIGHT=500&TRANSPARENT=TRUE&FORMAT=image/png&style=rainbow/nearest&time=" + item.TileName; ;
                // The {bbox-epsg-3857} token in the URL is replaced by Mapbox with each tile's Web
                // Mercator bounds when the tile is requested.
                tileset = new TileSet("tileset" + item.TileName, tileurl);

                var s = new RasterSource("source" + item.TileName, tileset, 256);
                currentStyle.AddSource(s);
                item.Source = s;

                var l = new RasterLayer("layer" + item.TileName, "source" + item.TileName);
                item.Layer = l;
                l.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.Visibility(Com.Mapbox.Mapboxsdk.Style.Layers.Property.Visible));
                // Every frame is added with opacity 0, so it shows nothing until its opacity is
                // raised.
                l.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.RasterOpacity(Java.Lang.Float.ValueOf(0.0f)));
                currentStyle.AddLayer(l);
            }
        }
        /// <summary>
        /// Fetches the list of radar frame names and replaces the current frames with the newest
        /// ten, each as a raster source and layer in the current style.
        /// </summary>
        private async Task setupTileList(bool needtorefresh)
        {
            if (currentStyle == null)
                return;

            try
            {
                // Callers do not await this task, so it runs alongside them; any failure is
                // swallowed by the outer catch.
                using var client = new HttpClient();

                // The RAINVIEWER_SERVER environment variable, when set, replaces the default base
                // address; the value must end with a slash because "public/maps.json" is appended
                // directly.
                var url = (System.Environment.GetEnvironmentVariable("RAINVIEWER_SERVER") ?? "https://api.rainviewer.com/") + "public/maps.json";
                using var response = await client.GetAsync(url);

                var responsestring = await response.Content.ReadAsStringAsync();

                var tilenames = JsonConvert.DeserializeObject<List<string>>(responsestring);

                // Keeps the last ten names in their original order: for 12 names n1..n12 this
                // yields n3..n12; with fewer than ten all are kept.
                tilenames = Enumerable.Reverse(Enumerable.Reverse(tilenames).Take(10)).ToList();

                // Old frames are removed only after the new list has been fetched and parsed, so a
                // network or parse failure leaves the current animation in place.
                foreach (var l in currentStyle.Layers)
                {

                    foreach (var item in tileTimeList)
                    {
                        try
                        {
                            currentStyle.RemoveLayer("layer" + item.TileName);
                            currentStyle.RemoveSource("source" + item.TileName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Resetting the index makes the next timer tick start at the first frame of the
                // new list.
                stepTile = 0;

                tileTimeList.Clear();

                var currentTileTimeList = new List<MapRasterInfo>();
                for (int i = 0; i < tilenames.Count; i++)
                {
                    currentTileTimeList.Add(new MapRasterInfo(tilenames[i]));
                }
                tileTimeList.AddRange(currentTileTimeList);

                foreach (var item in tileTimeList)
                {
                    // Tile URL with the frame name in the path and Mapbox's {z}/{x}/{y} tile
                    // placeholders, requested at 256 pixels.
                    var tileurl = "https://tilecache.rainviewer.com/v2/radar/" + item.TileName + "/256/{z}/{x}/{y}/2/1_1.png"; ;

                    tileset = new TileSet("tileset" + item.TileName, tileurl);

                    var s = new RasterSource("source" + item.TileName, tileset, 256);
                    currentStyle.AddSource(s);
                    item.Source = s;

                    var l = new RasterLayer("layer" + item.TileName, "source" + item.TileName);
                    item.Layer = l;
                    l.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.Visibility(Com.Mapbox.Mapboxsdk.Style.Layers.Property.Visible));
                    l.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.RasterOpacity(Java.Lang.Float.ValueOf(0.0f)));
                    currentStyle.AddLayer(l);
                }
            }
            catch (System.Exception)
            {
            }
        }
        public void SetFragmentTouchListener(Activity inCallback)
        {
            // The hosting activity must implement FragmentTouchListener; otherwise this cast
            // throws InvalidCastException.
            callback = (Weather.Interfaces.FragmentTouchListener)inCallback;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            theView = inflater.Inflate(Resource.Layout.mapfragment, container, false);

            mapView = (MapView)theView.FindViewById(Resource.Id.mapView);

            timeTextView = (TextView)theView.FindViewById(Resource.Id.timeTextView);
            timeTextView.SetTextColor(Color.Black);

            rainview = (TextView)theView.FindViewById(Resource.Id.rainview);
            rainview.SetTextColor(Color.Black);

            mapView.OnCreate(savedInstanceState);
            mapView.GetMapAsync(this);

            // Subscribing to Touch replaces the view's own touch listener, so TouchEvent forwards
            // each event to mapView.OnTouchEvent to keep panning and zooming working.
            mapView.Touch += TouchEvent;
            theView.Touch += TouchEvent;

            progressBar = (Com.Wang.Avi.AVLoadingIndicatorView)theView.FindViewById(Resource.Id.progress_bar);
            progressBar.Visibility = ViewStates.Invisible;

            // The timer is configured here but only started by OnResume, setupLayers or
            // OnBoomDidHide when the rain overlay is active; 850 ms is the time each frame stays
            // on screen.
            updateTilesTimer = new System.Timers.Timer();
            updateTilesTimer.AutoReset = true;
            updateTilesTimer.Elapsed += UpdateTilesTimer_Elapsed;
            updateTilesTimer.Interval = 850;

            boomMenu = (BoomMenuButton)theView.FindViewById(Resource.Id.bmb);

            // Every new view starts with the rain overlay, whatever was chosen before the view was
            // destroyed.
            currentAction = MapActions.RainAction;

            // Buttons must exist before SetTheme, which recolours the builders already added.
            AddMenuEnties();

            SetTheme();

            return theView;
        }
        /// <summary>
        /// Applies the theme's title colour to the menu button and to every button builder added so
        /// far.
        /// </summary>
        public void SetTheme()
        {
            boomMenu.NormalColor = ThemeUtils.Instance.GetTitleColor();
            boomMenu.HighlightedColor = ThemeUtils.Instance.GetTitleColor();

            for (int i = 0; i < boomMenu.Builders.Count; i++)
            {
                var builder = boomMenu.Builders.ElementAt(i);
                builder.NormalColor(ThemeUtils.Instance.GetTitleColor());
            }
        }
        /// <summary>
        /// Creates one menu button per place in the layout, using each index as a MapActions value,
        /// and routes clicks and show or hide events to this fragment.
        /// </summary>
        private void AddMenuEnties()
        {
            int enableColor = ThemeUtils.Instance.GetTitleColor();

            // Indexes beyond the six MapActions values get no image or text but still get the
            // shared settings below.
            for (int i = 0; i < boomMenu.ButtonPlaceEnum.ButtonNumber(); i++)
            {
                TextOutsideCircleButton.Builder builder = new TextOutsideCircleButton.Builder();

                if (i == (int)MapActions.StreetAction)
                {
                    builder.NormalImageRes(Resource.Drawable.maps);

                    builder.NormalText(GetString(Resource.String.map_street));

                }
                else if (i == (int)MapActions.SatelliteAction)
                {
                    builder.NormalImageRes(Resource.Drawable.satelita);

                    builder.NormalText(GetString(Resource.String.map_satellite));
                }
                else if (i == (int)MapActions.TerrainAction)
                {
                    builder.NormalImageRes(Resource.Drawable.terrain);

                    builder.NormalText(GetString(Resource.String.map_terrain));
                }
                else if (i == (int)MapActions.CloudAction)
                {
                    builder.NormalImageRes(Resource.Drawable.cloudocast);

                    builder.NormalText(GetString(Resource.String.map_cloud));
                }
                else if (i == (int)MapActions.RainAction)
                {
                    builder.NormalImageRes(Resource.Drawable.radar);

                    builder.NormalText(GetString(Resource.String.map_rain));
                }
                else if (i == (int)MapActions.TempAction)
                {
                    builder.NormalImageRes(Resource.Drawable.temperature);

                    builder.NormalText(GetString(Resource.String.map_temperature));
                }
                builder.RippleEffect(true);
                // The image square runs from 10 to 50 dp inside the button, a 40 dp icon, and the
                // button radius is 30 dp; Dp2px converts these to pixels for the current screen
                // density.
                builder.ImageRect(new Rect(Util.Dp2px(10), Util.Dp2px(10), Util.Dp2px(50), Util.Dp2px(50)));
                builder.InvokeButtonRadius(Util.Dp2px(30));
                builder.NormalColor(enableColor);
                builder.PieceColor(ContextCompat.GetColor(Activity, Resource.Color.white));
                builder.Listener(this);
                boomMenu.AddBuilder(builder);
            }
            boomMenu.OnBoomListener=this;
        }
        /// <summary>
        /// Forwards touches to the map and, in temperature mode, starts a new temperature fetch
        /// when a touch ends after a large enough pan.
        /// </summary>
        private async void TouchEvent(object sender, View.TouchEventArgs e)
        {
            mapView.OnTouchEvent(e.Event);

            if (currentAction != MapActions.TempAction)
                return;

            if (e.Event.Action == MotionEventActions.Up)
            {
                Globals.Instance.MapTemperatureURL();

                var currentnw = mapboxMap.Projection.VisibleRegion.LatLngBounds.NorthWest;
                var currentse = mapboxMap.Projection.VisibleRegion.LatLngBounds.SouthEast;

                // The distance to NorthEast spans the visible width. A move of
                // the north-west corner smaller than 20% of that width is ignored. For example,
                // with a 500 km wide view, a pan of less than 100 km does not start a fetch.
                var totalwidth = currentnw.DistanceTo(mapboxMap.Projection.VisibleRegion.LatLngBounds.NorthEast);
                // Starts at 100 so the first release after the view is created always fetches.
                var percentage = 100.0;

                if (prevnw != null)
                {
                    var pandistance = currentnw.DistanceTo(prevnw);
                    // Example: with a 400 km wide view, a 90 km move of the corner gives 22.5
                    // percent and starts a fetch, while 60 km gives 15 percent and is ignored.
                    percentage = pandistance / totalwidth * 100;
                }
                if (percentage < 20)
                    return;

                // Updated only when a fetch starts, so several small pans add up, measured from
                // the position of the last fetch.
                prevnw = currentnw;

                // Not awaited; the fetch finishes on its own and updates the source through the UI
                // thread.
                GetTemperatureGeoJson();
            }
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

            // Refetches the radar frames on every resume so the animation shows current data after
            // the fragment was in the background.
            if (currentAction == MapActions.RainAction)
            {
                setupTileList(false);
                updateTilesTimer.Start();
            }
        }
        public override void OnPause()
        {
            base.OnPause();
            mapView.OnPause();
            // Stopping here and in OnStop keeps the timer from touching views while the fragment
            // is not visible.
            updateTilesTimer.Stop();
        }
        public override void OnStop()
        {
            base.OnStop();
            updateTilesTimer.Stop();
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

        /// <summary>
        /// Called once the map is ready: enables the compass, centres on the saved city and loads
        /// the street style, whose completion arrives in OnStyleLoaded.
        /// </summary>
        public void OnMapReady(MapboxMap p0)
        {
            mapboxMap = p0;
            mapboxMap.UiSettings.CompassEnabled = true;

            // The saved city is stored as JSON text; an empty string means no city has been
            // chosen.
            var strCity = Xamarin.Essentials.Preferences.Get("CURRENT_CITY", "");

            if (strCity.Length > 0)
            {
                City curcity = JsonConvert.DeserializeObject<City>(strCity);
                Update(curcity);
            }

            // The style loads asynchronously; this fragment is passed as the callback, so
            // OnStyleLoaded runs when it is done.
            mapboxMap.SetStyle("mapbox://styles/mapbox/streets-v11", this);
            // Does nothing unless a style has already been stored in currentStyle.
            SetupTemperatureLayer();
        }

        /// <summary>
        /// Moves the marker and camera to a new city and refreshes the radar frames; calls before
        /// the map is ready or with a null city are ignored.
        /// </summary>
        public void Update(City inCity)
        {
            if (inCity == null)
                return;

            if (mapboxMap == null)
                return;

            // The camera moves only when the city id differs from the current one, so repeated
            // calls for the same city do not re-animate.
            if ((CurrentCity == null) || (CurrentCity!=null && CurrentCity.Id != inCity.Id))
            {
                CurrentCity = inCity;

                double Lat = Convert.ToDouble(CurrentCity.latitude);
                double Lon = Convert.ToDouble(CurrentCity.longitude);

                var location = new LatLng(Lat, Lon);

                // The marker is created once and then only moved.
                if (marker == null)
                {
                    var markerOptions = new MarkerOptions();
                    markerOptions.SetPosition(location);

                    if (mapboxMap != null)
                    {
                        marker = mapboxMap.AddMarker(markerOptions);
                    }
                }

                if (marker != null)
                {
                    marker.Position = location;
                }

                // Zoom level 6 is used for every city; the camera animates there over 1000 ms.
                CameraPosition position = new CameraPosition.Builder()
                        .Target(location)
                        .Zoom(6)
                        .Build();

                mapboxMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(position), 1000);
            }

            // Runs on every call that gets past the null checks, even when the city did not
            // change.
            setupTileList(false);
        }

        /// <summary>
        /// These listener methods are required by the boom menu interfaces; only OnBoomWillShow and
        /// OnBoomDidHide act.
        /// </summary>
        public void OnBackgroundClick()
        {
        }

        public void OnBoomDidHide()
        {
            // Restarts the radar animation paused in OnBoomWillShow, but only when radar is the
            // active overlay.
            if (currentAction == MapActions.RainAction)
            {
                updateTilesTimer.Start();
            }
        }

        public void OnBoomDidShow()
        {
        }

        public void OnBoomWillHide()
        {


        }

        public void OnBoomWillShow()
        {
            // Pauses the radar animation while the menu is open.
            updateTilesTimer.Stop();
        }

        /// <summary>
        /// Handles a menu button: p0 is the button index, equal to a MapActions value; overlay
        /// buttons reload the current base style and base buttons load their own style.
        /// </summary>
        public void OnClicked(int p0, Com.Nightonke.Boommenu.BoomButtons.BoomButton p1)
        {
            // currentAction only ever holds an overlay action, so this only ignores a repeated
            // click on the active overlay.
            if ((int)currentAction == p0)
                return;

            try
            {
                updateTilesTimer.Stop();

                // Text is reset to black here and set to white only for the satellite style, where
                // dark text would be hard to read.
                timeTextView.SetTextColor(Color.Black);
                rainview.SetTextColor(Color.Black);


                // Overlay choices change currentAction, then map the current style URL back to its
                // base action so the same style is reloaded and OnStyleLoaded builds the new
                // overlay on it.
                if ((p0 == (int)MapActions.RainAction) || (p0 == (int)MapActions.CloudAction) || (p0 == (int)MapActions.TempAction))
                {
                    currentAction = (MapActions)p0;

                    // If the URL matches none of the three styles, p0 keeps the overlay value, no
                    // SetStyle call follows and the new overlay waits for the next style load.
                    if (currentStyle.Url == "mapbox://styles/mapbox/satellite-streets-v11")
                    {
                        p0 = (int)MapActions.SatelliteAction;
                    }
                    else if (currentStyle.Url == "mapbox://styles/mapbox/streets-v11")
                    {
                        p0 = (int)MapActions.StreetAction;
                    }
                    else if (currentStyle.Url == "mapbox://styles/mapbox/outdoors-v9")
                    {
                        p0 = (int)MapActions.TerrainAction;
                    }
                }

                if (p0 == (int)MapActions.SatelliteAction)
                {
                    timeTextView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.white)));
                    rainview.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.white)));
                    // Each SetStyle call ends in OnStyleLoaded, which adds the overlay for
                    // currentAction to the new style.
                    mapboxMap.SetStyle("mapbox://styles/mapbox/satellite-streets-v11", this);
                }

                else if (p0 == (int)MapActions.StreetAction)
                {
                    mapboxMap.SetStyle("mapbox://styles/mapbox/streets-v11", this);
                }
                else if (p0 == (int)MapActions.TerrainAction)
                {
                    mapboxMap.SetStyle("mapbox://styles/mapbox/outdoors-v9", this);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Adds the overlay for currentAction to the style just loaded and shows the time and rain
        /// texts only for the radar overlay.
        /// </summary>
        private void setupLayers(bool removeLayers)
        {
            timeTextView.Visibility = ViewStates.Invisible;
            rainview.Visibility = ViewStates.Invisible;

            if (currentAction == MapActions.RainAction)
            {
                timeTextView.Visibility = ViewStates.Visible;
                rainview.Visibility = ViewStates.Visible;

                // The timer is stopped while the frames are rebuilt and started again at once;
                // setupTileList is not awaited, so the first ticks may still see the old frames or
                // none.
                updateTilesTimer.Stop();
                setupTileList(true);
                updateTilesTimer.Start();
            }

            else if (currentAction == MapActions.TempAction)
            {
                // SetupTemperatureLayer runs synchronously up to its only await, so circleLayer
                // and temperatureLayer are assigned before the next two lines use them, provided
                // currentStyle is set.
                SetupTemperatureLayer();
                circleLayer.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.Visibility(Com.Mapbox.Mapboxsdk.Style.Layers.Property.Visible));
                temperatureLayer.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.Visibility(Com.Mapbox.Mapboxsdk.Style.Layers.Property.Visible));
            }

            else if (currentAction == MapActions.CloudAction)
            {
                SetupSatelliteCloudLayer();
            }
        }
        /// <summary>
        /// Adds the temperature source, a coloured circle layer and a text layer above it, both
        /// hidden, to the current style and then starts a debounced fetch of real data.
        /// </summary>
        private async void SetupTemperatureLayer()
        {
            if (currentStyle == null)
                return;

            // A single placeholder point without properties gives the source valid content until
            // the fetched data replaces it.
            string innerGeoJson = "{\"type\": \"FeatureCollection\",\"features\": [  { \"type\": \"Feature\",\"properties\": { },\"geometry\": {\"type\": \"Point\",\"coordinates\": [-2.8125,29.2288900301942]}}]}";

            temperatureSource = new GeoJsonSource(TemperatureSourceName, innerGeoJson);
            currentStyle.AddSource(temperatureSource);

            circleLayer = new CircleLayer(CircleLayerName, TemperatureSourceName);

            // Maps the "color" property of each feature to a colour; the server is expected to
            // send keys such as "color_20" or "color_min4", 33 in all, matching the stops listed
            // here.
            var colors = new Expression.Stop[33];
            colors[0] = Expression.CreateStop("color_42", Expression.Rgb(new Java.Lang.Integer(136), new Java.Lang.Integer(0), new Java.Lang.Integer(187))); //8800BB violet
            colors[1] = Expression.CreateStop("color_40", Expression.Rgb(new Java.Lang.Integer(136), new Java.Lang.Integer(0), new Java.Lang.Integer(136)));//880088
            colors[2] = Expression.CreateStop("color_38", Expression.Rgb(new Java.Lang.Integer(136), new Java.Lang.Integer(0), new Java.Lang.Integer(68))); //880044
            colors[3] = Expression.CreateStop("color_36", Expression.Rgb(new Java.Lang.Integer(153), new Java.Lang.Integer(0), new Java.Lang.Integer(0))); //990000
            colors[4] = Expression.CreateStop("color_34", Expression.Rgb(new Java.Lang.Integer(187), new Java.Lang.Integer(0), new Java.Lang.Integer(0))); //BB0000
            colors[5] = Expression.CreateStop("color_32", Expression.Rgb(new Java.Lang.Integer(221), new Java.Lang.Integer(0), new Java.Lang.Integer(0))); // DD0000
            colors[6] = Expression.CreateStop("color_30", Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(0), new Java.Lang.Integer(0))); //FF0000
            colors[7] = Expression.CreateStop("color_28", Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(51), new Java.Lang.Integer(0))); //FF3300
            colors[8] = Expression.CreateStop("color_26", Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(85), new Java.Lang.Integer(0))); // FF5500
            colors[9] = Expression.CreateStop("color_24", Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(136), new Java.Lang.Integer(0))); // FF8800
            colors[10] = Expression.CreateStop("color_22", Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(187), new Java.Lang.Integer(0))); // FFBB00
            colors[11] = Expression.CreateStop("color_20", Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(238), new Java.Lang.Integer(0))); //FFEE00
            colors[12] = Expression.CreateStop("color_18", Expression.Rgb(new Java.Lang.Integer(230), new Java.Lang.Integer(230), new Java.Lang.Integer(0))); //E6E600
            colors[13] = Expression.CreateStop("color_16", Expression.Rgb(new Java.Lang.Integer(221), new Java.Lang.Integer(238), new Java.Lang.Integer(0))); //DDEE00
            colors[14] = Expression.CreateStop("color_14", Expression.Rgb(new Java.Lang.Integer(170), new Java.Lang.Integer(221), new Java.Lang.Integer(0))); //AADD00
            colors[15] = Expression.CreateStop("color_12", Expression.Rgb(new Java.Lang.Integer(119), new Java.Lang.Integer(221), new Java.Lang.Integer(0))); //77DD00
            colors[16] = Expression.CreateStop("color_10", Expression.Rgb(new Java.Lang.Integer(68), new Java.Lang.Integer(221), new Java.Lang.Integer(0))); //44DD00
            colors[17] = Expression.CreateStop("color_8", Expression.Rgb(new Java.Lang.Integer(17), new Java.Lang.Integer(221), new Java.Lang.Integer(0))); //11DD00
            colors[18] = Expression.CreateStop("color_6", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(187), new Java.Lang.Integer(17))); //00BB11
            colors[19] = Expression.CreateStop("color_4", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(170), new Java.Lang.Integer(34))); //00AA22
            colors[20] = Expression.CreateStop("color_2", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(136), new Java.Lang.Integer(68))); //008844
            colors[21] = Expression.CreateStop("color_0", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(102), new Java.Lang.Integer(85))); //006655
            colors[22] = Expression.CreateStop("color_min2", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(119), new Java.Lang.Integer(238))); //0077EE
            colors[23] = Expression.CreateStop("color_min4", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(102), new Java.Lang.Integer(221))); //0066DD
            colors[24] = Expression.CreateStop("color_min6", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(68), new Java.Lang.Integer(204))); //0044CC
            colors[25] = Expression.CreateStop("color_min8", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(51), new Java.Lang.Integer(170))); //0033AA
            colors[26] = Expression.CreateStop("color_min10", Expression.Rgb(new Java.Lang.Integer(0), new Java.Lang.Integer(17), new Java.Lang.Integer(153))); //001199
            colors[27] = Expression.CreateStop("color_min12", Expression.Rgb(new Java.Lang.Integer(17), new Java.Lang.Integer(0), new Java.Lang.Integer(136))); //110088
            colors[28] = Expression.CreateStop("color_min14", Expression.Rgb(new Java.Lang.Integer(51), new Java.Lang.Integer(0), new Java.Lang.Integer(136))); //330088
            colors[29] = Expression.CreateStop("color_min16", Expression.Rgb(new Java.Lang.Integer(102), new Java.Lang.Integer(0), new Java.Lang.Integer(136))); //660088
            colors[30] = Expression.CreateStop("color_min18", Expression.Rgb(new Java.Lang.Integer(136), new Java.Lang.Integer(17), new Java.Lang.Integer(136))); //881188
            colors[31] = Expression.CreateStop("color_min20", Expression.Rgb(new Java.Lang.Integer(187), new Java.Lang.Integer(102), new Java.Lang.Integer(187))); //BB66BB
            colors[32] = Expression.CreateStop("color_min21", Expression.Rgb(new Java.Lang.Integer(204), new Java.Lang.Integer(153), new Java.Lang.Integer(204))); //CC99CC

            Expression expr = Expression.Match(Expression.Get("color"), Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(0), new Java.Lang.Integer(0)), colors);

            // Features whose "color" value matches no stop, including the placeholder, are drawn
            // in pure red.
            circleLayer.SetProperties(
                    PropertyFactory.CircleColor(Expression.Match(Expression.Get("color"),
                    Expression.Rgb(new Java.Lang.Integer(255), new Java.Lang.Integer(0), new Java.Lang.Integer(0)), colors)));

            circleLayer.SetProperties(
                    PropertyFactory.CircleRadius(Java.Lang.Float.ValueOf(12.0f))
                    );

            circleLayer.SetProperties(
                       PropertyFactory.CircleStrokeColor((int)Color.White)
                   );

            circleLayer.SetProperties(
                       PropertyFactory.CircleStrokeWidth(Java.Lang.Float.ValueOf(2.0f))
                   );

            circleLayer.SetProperties(
               PropertyFactory.IconAllowOverlap(Java.Lang.Boolean.True),
               PropertyFactory.IconIgnorePlacement(Java.Lang.Boolean.True)
            );

            temperatureLayer = new SymbolLayer(TemperatureLayerName, TemperatureSourceName);
            temperatureLayer.SetProperties(
            PropertyFactory.TextColor((int)Color.White),
            PropertyFactory.TextSize(Java.Lang.Float.ValueOf(12f)),
            PropertyFactory.TextField("{temperature}"),
            PropertyFactory.TextIgnorePlacement(Java.Lang.Boolean.True),
            PropertyFactory.TextAllowOverlap(Java.Lang.Boolean.True)
            );

            // Both layers start hidden; setupLayers makes them visible when the temperature
            // overlay is selected.
            circleLayer.SetProperties(
               PropertyFactory.Visibility(Com.Mapbox.Mapboxsdk.Style.Layers.Property.None)
            );

            temperatureLayer.SetProperties(
               PropertyFactory.Visibility(Com.Mapbox.Mapboxsdk.Style.Layers.Property.None)
            );

            currentStyle.AddLayer(circleLayer);
            // The circle layer must be added first, because the text layer is placed above it by
            // its id.
            currentStyle.AddLayerAbove(temperatureLayer, CircleLayerName);

            await DelayedSearchTemperatureTask().ConfigureAwait(false);
        }

        /// <summary>
        /// Debounces temperature fetches: each call cancels the previous pending 500 ms delay, so
        /// only the last call in a burst fetches, for example calls at 0 and 300 ms lead to one
        /// fetch at about 800 ms.
        /// </summary>
        private async Task DelayedSearchTemperatureTask()
        {
            try
            {
                // Swaps in a new token source and cancels the old one in one step, so the earlier
                // call's delay ends in cancellation.
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

                // The continuation runs only when the delay completed without cancellation, on the
                // caller's synchronization context; the method returns once the fetch has started,
                // not when it finishes.
                await Task.Delay(TimeSpan.FromMilliseconds(500d), throttleCts.Token)
                          .ContinueWith(async (task) =>
                          {
                              await GetTemperatureGeoJson();
                          },
                          CancellationToken.None,
                          TaskContinuationOptions.OnlyOnRanToCompletion,
                          TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch
            {
                // do nothing if the task get cancelled.
            }
        }

        /// <summary>
        /// Fetches temperature points for the visible map area, converts them to Fahrenheit strings
        /// when that unit is chosen, and loads the result into the temperature source on the UI
        /// thread.
        /// </summary>
        public async Task GetTemperatureGeoJson()
        {
#pragma warning disable RECS0022 // A catch clause that catches System.Exception and has an empty body
            try
            {
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
                Activity.RunOnUiThread(() =>
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
                {
                    progressBar.Show();
                });

                var url = Globals.Instance.MapTemperatureURL();

                var currentnw = mapboxMap.Projection.VisibleRegion.LatLngBounds.NorthWest;
                var currentse = mapboxMap.Projection.VisibleRegion.LatLngBounds.SouthEast;

                // Coordinates use two decimals and a dot as separator; in a culture with a comma
                // separator 12.3 formats as "12,30" and the Replace turns it into "12.30".
                var nw_lat = currentnw.Latitude.ToString("F2").Replace(",", ".");
                var nw_lon = currentnw.Longitude.ToString("F2").Replace(",", ".");

                var se_lat = currentse.Latitude.ToString("F2").Replace(",", ".");
                var se_lon = currentse.Longitude.ToString("F2").Replace(",", ".");

                // The request appends the box as "nwLat,nwLon/seLat,seLon" to the base temperature
                // URL.
                var currentbbox = url + nw_lat + "," + nw_lon + "/" + se_lat + "," + se_lon;

                string geojson = "";

                try
                {
                    // ConfigureAwait(false) lets the rest run off the UI thread, which is why the
                    // progress bar and source are updated through RunOnUiThread below.
                    geojson = await Utils.Instance.StringFromStreamCallAsync(currentbbox).ConfigureAwait(false);

                    FeatureCollection collection = FeatureCollection.FromJson(geojson);

                    // In Fahrenheit mode each numeric "temperature" property is replaced by the
                    // display string of the same name; otherwise the numbers are kept as sent.
                    if (PreferenceUtils.Instance.CurrentTempUnit("") == WeatherUtils.TempUnits.FAHRENHEIT)
                    {
                        //convert the temperature
                        var features = collection.Features();

                        for (int i = 0; i < collection.Features().Count(); i++)
                        {
                            var feature = features[i];

                            if (feature != null)
                            {
                                var temp = feature.GetNumberProperty("temperature");

                                var str = WeatherUtils.Instance.GetDisplayTemperature(temp.DoubleValue().ToString());

                                feature.AddStringProperty("temperature", str);

                            }
                        }
                    }

                    geojson = collection.ToJson();

                }
                catch (ApiException apiex)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        // A status of 400 is passed over without a message; other API errors show
                        // a snackbar, and geojson stays empty so the source keeps its old data.
                        if (apiex.StatusCode != 400)
                        { 

                        Utils.Instance.ShowSnackbarText(theView, GetString(Resource.String.temperature_error));
                        }
                    });
                }
                catch (Exception)
                {
                    // An answer that does not parse, or a point without a numeric temperature,
                    // leaves the source as it was.
                    geojson = "";
                }

#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
                Activity.RunOnUiThread(() =>
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
                {

                    progressBar.Hide();

                    // An empty result means nothing usable was received, so the source is left
                    // unchanged.
                    if (geojson.Length > 0)
                    {
                        temperatureSource.SetGeoJson(geojson);
                    }
                });
            }
            catch (OperationCanceledException)
            {
                //Just eat this exception, the task was cancelled
            }
            catch (Exception)
            {
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
                // Any other failure, for example before the map is ready, still hides the progress
                // bar shown at the start.
                Activity.RunOnUiThread(() =>
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
                {
                    try
                    {
                        progressBar.Hide();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Adds a cloud satellite raster from a WMS service over the base map; any failure leaves
        /// the map without the overlay.
        /// </summary>
        private void SetupSatelliteCloudLayer()
        {
            try
            {
                cloudSource = new RasterSource(CloudSourceName, 
                    new TileSet("cloudtiles", new String[]{ "https://nowcoast.noaa.gov/arcgis/services/nowcoast/sat_meteo_imagery_time/MapServer/WmsServer?request=GetMap&service=WMS&layers=5&styles=&srs=EPSG:3857&width=256&height=256&format=image/png&version=1.1.1&bbox={bbox-epsg-3857}" }), 256);
                currentStyle.AddSource(cloudSource);

                cloudLayer = new RasterLayer(CloudLayerName, CloudSourceName);
                // Opacity 0.6 keeps the base map visible under the clouds.
                cloudLayer.SetProperties(
                                    PropertyFactory.RasterOpacity(Java.Lang.Float.ValueOf(0.6f))
                                    );

                currentStyle.AddLayer(cloudLayer);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Stores each newly loaded style and rebuilds the active overlay on it, then sets the map
        /// labels to the device language.
        /// </summary>
        public void OnStyleLoaded(Com.Mapbox.Mapboxsdk.Maps.Style p0)
        {
            currentStyle = p0;
            // Since currentAction only holds overlay actions, this check always passes.
            if ((currentAction == MapActions.RainAction) || (currentAction == MapActions.TempAction) || (currentAction == MapActions.CloudAction))
            {
                setupLayers(true);
            }

            try
            {
                // A new localization plugin is created for every style load; any failure leaves
                // the labels in the style's default language.
                localizationPlugin = new Com.Mapbox.Mapboxsdk.Plugins.Localization.LocalizationPlugin(mapView, mapboxMap, currentStyle);
                localizationPlugin.MatchMapLanguageWithDeviceDefault(true);
            }
            catch
            {

            }

        }
        public void OnBoomButtonClick(int p0)
        {
        }
    }
}
