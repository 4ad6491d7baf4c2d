// Stand-in for the Mapbox Maps SDK (Com.Mapbox.Mapboxsdk.*): MapView, MapboxMap, Style, camera, geometry, markers; keeps what the app gives and prints it, draws nothing; a drag on the MapView pans the camera, a long press or a marker tap reaches the map's listeners on the host's UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Annotations;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;

namespace Com.Mapbox.Mapboxsdk
{
    public class Mapbox
    {
        Mapbox(Context context, string accessToken) { Context = context; AccessToken = accessToken; }
        public Context Context { get; }
        public string AccessToken { get; }
        /// <summary>
        /// Returns a new instance on each call, unlike the real GetInstance, which keeps one shared
        /// instance.
        /// </summary>
        public static Mapbox GetInstance(Context context, string accessToken) => new Mapbox(context, accessToken);
    }
}

namespace Com.Mapbox.Mapboxsdk.Constants
{
    public static class MapboxConstants
    {
        public const double MinimumZoom = 0;
        public const double MaximumZoom = 25.5;
    }
}

namespace Com.Mapbox.Mapboxsdk.Location
{
    public class LocationComponent
    {
        /// <summary>
        /// Only a flag: it can be set without activating the component first, which the real
        /// component refuses with an exception.
        /// </summary>
        public bool LocationComponentEnabled { get; set; }
    }
}

namespace Com.Mapbox.Mapboxsdk.Geometry
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public double DistanceTo(LatLng other)
        {
            double r = Math.PI / 180, dLat = (other.Latitude - Latitude) * r, dLng = (other.Longitude - Longitude) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Latitude * r) * Math.Cos(other.Latitude * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 6378137 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "LatLng [latitude={0}, longitude={1}, altitude=0.0]", Latitude, Longitude);
    }

    public class LatLngBounds
    {
        LatLngBounds(double north, double east, double south, double west) { LatNorth = north; LonEast = east; LatSouth = south; LonWest = west; }
        public static LatLngBounds From(double north, double east, double south, double west) => new LatLngBounds(north, east, south, west);
        public double LatNorth { get; }
        public double LatSouth { get; }
        public double LonEast { get; }
        public double LonWest { get; }
        public LatLng NorthEast => new LatLng(LatNorth, LonEast);
        public LatLng NorthWest => new LatLng(LatNorth, LonWest);
        public LatLng SouthEast => new LatLng(LatSouth, LonEast);
        public LatLng SouthWest => new LatLng(LatSouth, LonWest);
        public LatLng Center => new LatLng((LatNorth + LatSouth) / 2, (LonEast + LonWest) / 2);
        public override string ToString() => "N:" + LatNorth + "; E:" + LonEast + "; S:" + LatSouth + "; W:" + LonWest;

        public class Builder
        {
            readonly List<LatLng> points = new List<LatLng>();
            public Builder Include(LatLng point) { points.Add(point); return this; }
            public LatLngBounds Build()
            {
                // Fewer than two points throw InvalidOperationException, where the real builder
                // throws its own InvalidLatLngBoundsException with this message.
                if (points.Count < 2)
                    throw new InvalidOperationException("Cannot create a LatLngBounds from " + points.Count + " items");
                return new LatLngBounds(points.Max(p => p.Latitude), points.Max(p => p.Longitude), points.Min(p => p.Latitude), points.Min(p => p.Longitude));
            }
        }
    }

    public class VisibleRegion
    {
        public VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }
        public LatLngBounds LatLngBounds { get; }
    }
}

namespace Com.Mapbox.Mapboxsdk.Camera
{
    public class CameraPosition
    {
        public CameraPosition(LatLng target, double zoom) { Target = target; Zoom = zoom; }
        public LatLng Target { get; }
        public double Zoom { get; }
        public override string ToString() => "Target: " + Target + ", Zoom:" + Zoom.ToString(CultureInfo.InvariantCulture);

        public class Builder
        {
            LatLng target;
            double zoom = -1;
            public Builder Target(LatLng value) { target = value; return this; }
            public Builder Zoom(double value) { zoom = value; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom);
        }
    }

    public interface ICameraUpdate
    {
        CameraPosition GetCameraPosition(Maps.MapboxMap map);
    }

    public static class CameraUpdateFactory
    {
        class Update : ICameraUpdate
        {
            readonly Func<Maps.MapboxMap, CameraPosition> make;
            public Update(Func<Maps.MapboxMap, CameraPosition> make) { this.make = make; }
            public CameraPosition GetCameraPosition(Maps.MapboxMap map) => make(map);
        }

        public static ICameraUpdate NewCameraPosition(CameraPosition position) =>
            new Update(m => new CameraPosition(position.Target ?? m.CameraPosition.Target, position.Zoom < 0 ? m.CameraPosition.Zoom : position.Zoom));
        public static ICameraUpdate NewLatLngZoom(LatLng target, double zoom) => new Update(m => new CameraPosition(target, zoom));
        public static ICameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new Update(m => m.Projection.Fit(bounds, padding));
    }
}

namespace Com.Mapbox.Mapboxsdk.Annotations
{
    public class MarkerOptions
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
    }

    public class Marker
    {
        public Marker(MarkerOptions options) { Position = options.Position; Title = options.Title; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
    }
}

namespace Com.Mapbox.Mapboxsdk.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(MapboxMap p0);
    }

    public class MapView : FrameLayout
    {
        readonly List<IOnMapReadyCallback> waiting = new List<IOnMapReadyCallback>();
        bool ready;

        public MapView(Context context) : base(context) { Map = new MapboxMap(this); }
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { Map = new MapboxMap(this); }

        public MapboxMap Map { get; }
        public string State { get; private set; } = "new";

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (ready)
                Map.Post(() => callback.OnMapReady(Map));
            else
                waiting.Add(callback);
        }

        void Ready()
        {
            if (ready || State == "destroyed")
                return;
            ready = true;
            var callbacks = waiting.ToList();
            waiting.Clear();
            foreach (var c in callbacks)
                Map.Post(() => c.OnMapReady(Map));
        }

        PointF down;

        /// <summary>
        /// Each event after a press pans by the finger's offset from the previous event. For
        /// example, moving 100 px right sets the target to the place 100 px left of centre, so the
        /// map follows the finger. Only one pointer is read, so there is no pinch zoom, rotation or
        /// fling as in the real MapView.
        /// </summary>
        public override bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            if (e.Action != Android.Views.MotionEventActions.Down && down != null)
            {
                var target = Map.Projection.FromScreenLocation(new PointF(Map.ViewWidth / 2f - (e.X - down.X), Map.ViewHeight / 2f - (e.Y - down.Y)));
                Map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(target, Map.CameraPosition.Zoom));
            }
            down = e.Action == Android.Views.MotionEventActions.Up ? null : new PointF(e.X, e.Y);
            return true;
        }

        // The screen shows the style, the camera, the markers, the sources and layers, and the points of the shown symbol layers with their text.
        internal override string ScreenLine()
        {
            var style = Map.Style;
            var lines = new List<string> { "map " + (style?.Url ?? "(loading " + Map.LoadingStyleUri + ")") + " at " + Format(Map.CameraPosition.Target) + " zoom " + Map.CameraPosition.Zoom.ToString("0.##", CultureInfo.InvariantCulture) };
            lines.AddRange(Map.Markers.ToList().Select(m => "marker " + Title(m)));
            if (style != null)
            {
                lines.Add("sources: " + string.Join(", ", style.Sources.Select(s => s.Id)));
                lines.Add("layers: " + string.Join(", ", style.Layers.Select(l => l.Id + (Hidden(l) ? " (hidden)" : ""))));
                lines.AddRange(Points(style).GroupBy(p => p.Layer).Select(g => g.Key + ": " + string.Join(" | ", g.Select(p => p.Title + (p.Text == null ? "" : " " + p.Text)))));
            }
            return string.Join("\n", lines);
        }

        // A long press at "lat,lon", as the screen prints places.
        public bool LongPress(string latLon)
        {
            var p = latLon.Split(',');
            if (p.Length != 2 || !double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
            {
                return false;
            }
            Android.App.Host.Run(() => Map.LongClick(new LatLng(lat, lon)));
            return true;
        }

        // A tap on the marker or symbol shown with that title (its "name", else its "lat,lon").
        public bool TapMarker(string title)
        {
            var at = Map.Markers.ToList().Where(m => Title(m) == title).Select(m => m.Position)
                .Concat(Points(Map.Style).Where(p => p.Title == title).Select(p => p.Position)).FirstOrDefault();
            if (at != null)
            {
                Android.App.Host.Run(() => Map.Click(at));
            }
            return at != null;
        }

        static string Title(Marker m) => m.Title ?? Format(m.Position);
        static string Format(LatLng p) => p == null ? "-" : p.Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + "," + p.Longitude.ToString("0.#####", CultureInfo.InvariantCulture);
        static bool Hidden(Layer layer) => Equals(layer.GetProperty("visibility")?.Value, Property.None);

        static IEnumerable<(string Layer, string Title, string Text, LatLng Position)> Points(Style style)
        {
            foreach (var layer in style?.Layers.OfType<SymbolLayer>() ?? Enumerable.Empty<SymbolLayer>())
            {
                if (Hidden(layer) || !(style.GetSource(layer.SourceId) is GeoJsonSource source))
                {
                    continue;
                }
                var field = layer.GetProperty("text-field")?.Value as string;
                foreach (var f in source.Features.Features())
                {
                    if (f.Geometry() is Point p)
                    {
                        var at = new LatLng(p.Latitude(), p.Longitude());
                        yield return (layer.Id, f.GetStringProperty("name") ?? Format(at), field == null ? null : Regex.Replace(field, @"\{(\w+)\}", m => f.GetStringProperty(m.Groups[1].Value) ?? ""), at);
                    }
                }
            }
        }

        public void OnCreate(Bundle savedInstanceState) { State = "created"; }
        public void OnStart() { State = "started"; Ready(); }
        public void OnResume() { State = "resumed"; Ready(); }
        public void OnPause() { State = "paused"; }
        public void OnStop() { State = "stopped"; }
        public void OnLowMemory() { }
        public void OnDestroy() { State = "destroyed"; waiting.Clear(); }
    }

    public class UiSettings
    {
        public bool CompassEnabled { get; set; } = true;
    }

    public class Projection
    {
        const double TileSize = 512;
        readonly MapboxMap map;
        internal Projection(MapboxMap map) { this.map = map; }

        static double X(double lng) => (lng + 180) / 360;
        static double Y(double lat)
        {
            double s = Math.Sin(Math.Max(-85.051128, Math.Min(85.051128, lat)) * Math.PI / 180);
            return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);
        }
        double World => TileSize * Math.Pow(2, map.CameraPosition.Zoom);

        public PointF ToScreenLocation(LatLng p)
        {
            var c = map.CameraPosition.Target;
            return new PointF((float)((X(p.Longitude) - X(c.Longitude)) * World + map.ViewWidth / 2.0), (float)((Y(p.Latitude) - Y(c.Latitude)) * World + map.ViewHeight / 2.0));
        }

        public LatLng FromScreenLocation(PointF p)
        {
            var c = map.CameraPosition.Target;
            double x = X(c.Longitude) + (p.X - map.ViewWidth / 2.0) / World, y = Y(c.Latitude) + (p.Y - map.ViewHeight / 2.0) / World;
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y))) * 180 / Math.PI;
            return new LatLng(Math.Max(-85.051128, Math.Min(85.051128, lat)), Math.Max(-180, Math.Min(180, x * 360 - 180)));
        }

        public VisibleRegion VisibleRegion
        {
            get
            {
                var nw = FromScreenLocation(new PointF(0, 0));
                var se = FromScreenLocation(new PointF(map.ViewWidth, map.ViewHeight));
                return new VisibleRegion(LatLngBounds.From(nw.Latitude, se.Longitude, se.Latitude, nw.Longitude));
            }
        }

        internal CameraPosition Fit(LatLngBounds b, int padding)
        {
            double fx = X(b.LonEast) - X(b.LonWest), fy = Y(b.LatSouth) - Y(b.LatNorth);
            double zx = fx > 0 ? Math.Log((map.ViewWidth - 2 * padding) / (fx * TileSize), 2) : double.MaxValue;
            double zy = fy > 0 ? Math.Log((map.ViewHeight - 2 * padding) / (fy * TileSize), 2) : double.MaxValue;
            double zoom = Math.Max(Constants.MapboxConstants.MinimumZoom, Math.Min(Constants.MapboxConstants.MaximumZoom, Math.Min(zx, zy)));
            double cy = (Y(b.LatNorth) + Y(b.LatSouth)) / 2;
            return new CameraPosition(new LatLng(Math.Atan(Math.Sinh(Math.PI * (1 - 2 * cy))) * 180 / Math.PI, (b.LonEast + b.LonWest) / 2), zoom);
        }
    }

    public class MapboxMap
    {
        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng p0) { P0 = p0; }
            public LatLng P0 { get; }
            public bool Handled { get; set; }
        }

        public class MapLongClickEventArgs : EventArgs
        {
            public MapLongClickEventArgs(LatLng p0) { P0 = p0; }
            public LatLng P0 { get; }
            public bool Handled { get; set; }
        }

        readonly Queue<Action> later = new Queue<Action>();
        int depth;

        internal MapboxMap(MapView view)
        {
            MapView = view;
            Projection = new Projection(this);
        }

        public MapView MapView { get; }
        /// <summary>
        /// Fixed at 1080 by 1920 unless set, whereas the real map takes its size from the laid-out
        /// view.
        /// </summary>
        public int ViewWidth { get; set; } = 1080;
        public int ViewHeight { get; set; } = 1920;
        public UiSettings UiSettings { get; } = new UiSettings();
        public Projection Projection { get; }
        public Style Style { get; private set; }
        public string LoadingStyleUri { get; private set; }
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 0);
        public int CameraAnimationMillis { get; private set; }
        public IList<Marker> Markers { get; } = new List<Marker>();

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MapLongClickEventArgs> MapLongClick;

        /// <summary>
        /// Runs the action at once unless another posted action is still running; in that case it
        /// is queued and run, in order, after the running one returns. Style callbacks therefore
        /// finish before SetStyle returns, whereas the real SDK delivers a style load later.
        /// </summary>
        internal void Post(Action action)
        {
            if (depth > 0)
            {
                later.Enqueue(action);
                return;
            }
            depth++;
            try { action(); }
            finally { depth--; }
            while (depth == 0 && later.Count > 0)
                Post(later.Dequeue());
        }

        public void SetStyle(string uri, Style.IOnStyleLoaded callback) => SetStyle(new Style.Builder().FromUri(uri), callback);

        public void SetStyle(Style.Builder builder, Style.IOnStyleLoaded callback)
        {
            Style = null;
            LoadingStyleUri = builder.Uri;
            Post(() =>
            {
                if (LoadingStyleUri != builder.Uri)
                    return;
                Style = new Style(builder);
                callback?.OnStyleLoaded(Style);
            });
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            Markers.Add(marker);
            return marker;
        }

        public void MoveCamera(ICameraUpdate update) { CameraPosition = update.GetCameraPosition(this); }
        public void AnimateCamera(ICameraUpdate update) => AnimateCamera(update, 300);
        /// <summary>
        /// The camera jumps at once and the duration is only recorded in CameraAnimationMillis,
        /// unlike the real map, which moves over that time.
        /// </summary>
        public void AnimateCamera(ICameraUpdate update, int durationMs) { CameraAnimationMillis = durationMs; MoveCamera(update); }
        public void EaseCamera(ICameraUpdate update, int durationMs) { CameraAnimationMillis = durationMs; MoveCamera(update); }

        /// <summary>
        /// Only Point features of GeoJSON sources in visible layers count, topmost layer first. A
        /// feature is hit when its projected position lies within 24 px of the point on both axes,
        /// whereas the real query tests rendered geometry of every kind and source.
        /// </summary>
        public IList<Feature> QueryRenderedFeatures(PointF point, params string[] layerIds)
        {
            var found = new List<Feature>();
            if (Style == null)
                return found;
            foreach (var layer in Style.Layers.Reverse().Where(l => layerIds.Length == 0 || layerIds.Contains(l.Id)))
            {
                if (Equals(layer.GetProperty("visibility")?.Value, Property.None) || !(Style.GetSource(layer.SourceId) is GeoJsonSource source))
                    continue;
                foreach (var f in source.Features.Features())
                {
                    if (f.Geometry() is Point p)
                    {
                        var s = Projection.ToScreenLocation(new LatLng(p.Latitude(), p.Longitude()));
                        if (Math.Abs(s.X - point.X) <= 24 && Math.Abs(s.Y - point.Y) <= 24)
                            found.Add(f);
                    }
                }
            }
            return found;
        }

        public void Click(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));
        public void LongClick(LatLng point) => MapLongClick?.Invoke(this, new MapLongClickEventArgs(point));
    }

    public class Style
    {
        public interface IOnStyleLoaded
        {
            void OnStyleLoaded(Style p0);
        }

        public class Builder
        {
            internal readonly List<Source> sources = new List<Source>();
            internal readonly List<Layer> layers = new List<Layer>();
            internal readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
            public string Uri { get; private set; }
            public Builder FromUri(string uri) { Uri = uri; return this; }
            public Builder WithSource(Source source) { sources.Add(source); return this; }
            public Builder WithLayer(Layer layer) { layers.Add(layer); return this; }
            public Builder WithImage(string id, Bitmap image) { images[id] = image; return this; }
        }

        readonly List<Source> sources = new List<Source>();
        readonly List<Layer> layers = new List<Layer>();

        internal Style(Builder builder)
        {
            Url = builder.Uri;
            foreach (var s in builder.sources)
                AddSource(s);
            foreach (var l in builder.layers)
                AddLayer(l);
            foreach (var i in builder.images)
                AddImage(i.Key, i.Value);
        }

        public string Url { get; }
        /// <summary>
        /// Always true, since the style is complete when built here, whereas the real style reports
        /// false while it is still loading.
        /// </summary>
        public bool IsFullyLoaded => true;
        public IList<Layer> Layers { get { lock (layers) return layers.ToList(); } }
        public IList<Source> Sources { get { lock (sources) return sources.ToList(); } }
        public IDictionary<string, Bitmap> Images { get; } = new Dictionary<string, Bitmap>();

        public void AddImage(string name, Bitmap image) { Images[name] = image; }

        public void AddSource(Source source)
        {
            lock (sources)
            {
                if (sources.Any(s => s.Id == source.Id))
                    throw new CannotAddSourceException("Source " + source.Id + " already exists");
                sources.Add(source);
            }
        }

        public void AddLayer(Layer layer) => InsertLayer(layer, layers.Count);
        public void AddLayerAbove(Layer layer, string above) { int i = layers.FindIndex(l => l.Id == above); InsertLayer(layer, i < 0 ? layers.Count : i + 1); }
        public void AddLayerBelow(Layer layer, string below) { int i = layers.FindIndex(l => l.Id == below); InsertLayer(layer, i < 0 ? layers.Count : i); }

        void InsertLayer(Layer layer, int index)
        {
            lock (layers)
            {
                if (layers.Any(l => l.Id == layer.Id))
                    throw new CannotAddLayerException("Layer " + layer.Id + " already exists");
                layers.Insert(Math.Min(index, layers.Count), layer);
            }
        }

        public Source GetSource(string id) { lock (sources) return sources.FirstOrDefault(s => s.Id == id); }
        public Source GetSourceAs(string id) => GetSource(id);
        public Layer GetLayer(string id) { lock (layers) return layers.FirstOrDefault(l => l.Id == id); }
        public bool RemoveLayer(string id) { lock (layers) return layers.RemoveAll(l => l.Id == id) > 0; }
        public bool RemoveSource(string id) { lock (sources) return sources.RemoveAll(s => s.Id == id) > 0; }
    }
}

namespace Com.Mapbox.Mapboxsdk.Plugins.Localization
{
    public class LocalizationPlugin
    {
        public LocalizationPlugin(Maps.MapView mapView, Maps.MapboxMap mapboxMap, Maps.Style style) { Style = style; }
        public Maps.Style Style { get; }
        public string Language { get; private set; }
        /// <summary>
        /// Only records the UI language and no layer's text field changes, unlike the real plugin,
        /// which switches the map labels to that language.
        /// </summary>
        public void MatchMapLanguageWithDeviceDefault(bool acceptFallback) { Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
    }
}
