// Stand-in for Mapbox style objects (Com.Mapbox.Mapboxsdk.Style.*): sources, layers with their properties, expressions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Mapbox.Geojson;

namespace Com.Mapbox.Mapboxsdk.Style.Sources
{
    public abstract class Source
    {
        protected Source(string id) { Id = id; }
        public string Id { get; }
    }

    public class GeoJsonSource : Source
    {
        public GeoJsonSource(string id) : base(id) { Features = FeatureCollection.FromFeatures(new Feature[0]); }
        public GeoJsonSource(string id, string geoJson) : base(id) { SetGeoJson(geoJson); }

        public FeatureCollection Features { get; private set; }
        public int Updates { get; private set; }

        /// <summary>
        /// Updates has no counterpart in Mapbox. Each SetGeoJson overload raises it by one, so the
        /// constructor that takes JSON leaves it at 1 and the id-only constructor leaves it at 0.
        /// </summary>
        public void SetGeoJson(string json) { Features = FeatureCollection.FromJson(json); Updates++; }
        public void SetGeoJson(Feature feature) { Features = FeatureCollection.FromFeature(feature); Updates++; }
        public void SetGeoJson(FeatureCollection features) { Features = features; Updates++; }
    }

    public class TileSet
    {
        public TileSet(string tilejson, params string[] tiles) { TileJson = tilejson; Tiles = tiles; }
        public string TileJson { get; }
        public string[] Tiles { get; }
    }

    public class RasterSource : Source
    {
        public RasterSource(string id, TileSet tileSet, int tileSize) : base(id) { TileSet = tileSet; TileSize = tileSize; }
        public TileSet TileSet { get; }
        public int TileSize { get; }
    }

    public class CannotAddSourceException : Java.Lang.Exception
    {
        public CannotAddSourceException(string message) : base(message) { }
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Layers
{
    public class PropertyValue
    {
        public PropertyValue(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
        public override string ToString() => Name + ": " + Expressions.Expression.Format(Value);
    }

    public abstract class Layer
    {
        /// <summary>
        /// Properties live only in this dictionary, keyed by name, so a later value with the same
        /// name replaces the earlier one; unlike Mapbox, nothing is applied to a rendered map.
        /// </summary>
        readonly Dictionary<string, PropertyValue> properties = new Dictionary<string, PropertyValue>();
        protected Layer(string id, string sourceId) { Id = id; SourceId = sourceId; }
        public string Id { get; }
        public string SourceId { get; }
        public PropertyValue Visibility => GetProperty("visibility") ?? new PropertyValue("visibility", Property.Visible);

        public void SetProperties(params PropertyValue[] values)
        {
            lock (properties)
                foreach (var v in values)
                    properties[v.Name] = v;
        }
        public PropertyValue GetProperty(string name) { lock (properties) return properties.TryGetValue(name, out var v) ? v : null; }
        public IList<PropertyValue> Properties { get { lock (properties) return properties.Values.ToList(); } }
    }

    public class CircleLayer : Layer
    {
        public CircleLayer(string id, string sourceId) : base(id, sourceId) { }
    }

    public class FillLayer : Layer
    {
        public FillLayer(string id, string sourceId) : base(id, sourceId) { }
        public FillLayer WithProperties(params PropertyValue[] values) { SetProperties(values); return this; }
    }

    public class SymbolLayer : Layer
    {
        public SymbolLayer(string id, string sourceId) : base(id, sourceId) { }
        public SymbolLayer WithProperties(params PropertyValue[] values) { SetProperties(values); return this; }
    }

    public class RasterLayer : Layer
    {
        public RasterLayer(string id, string sourceId) : base(id, sourceId) { }
    }

    public static class Property
    {
        public const string Visible = "visible";
        public const string None = "none";
    }

    public static class PropertyFactory
    {
        static PropertyValue P(string name, object value) => new PropertyValue(name, value);
        public static PropertyValue CircleColor(object value) => P("circle-color", value);
        public static PropertyValue CircleRadius(object value) => P("circle-radius", value);
        public static PropertyValue CircleStrokeColor(object value) => P("circle-stroke-color", value);
        public static PropertyValue CircleStrokeWidth(object value) => P("circle-stroke-width", value);
        public static PropertyValue FillColor(object value) => P("fill-color", value);
        public static PropertyValue FillOpacity(object value) => P("fill-opacity", value);
        public static PropertyValue IconAllowOverlap(object value) => P("icon-allow-overlap", value);
        public static PropertyValue IconIgnorePlacement(object value) => P("icon-ignore-placement", value);
        public static PropertyValue IconImage(object value) => P("icon-image", value);
        public static PropertyValue RasterOpacity(object value) => P("raster-opacity", value);
        public static PropertyValue TextAllowOverlap(object value) => P("text-allow-overlap", value);
        public static PropertyValue TextColor(object value) => P("text-color", value);
        public static PropertyValue TextField(object value) => P("text-field", value);
        public static PropertyValue TextIgnorePlacement(object value) => P("text-ignore-placement", value);
        public static PropertyValue TextSize(object value) => P("text-size", value);
        public static PropertyValue Visibility(string value) => P("visibility", value);
    }

    public class CannotAddLayerException : Java.Lang.Exception
    {
        public CannotAddLayerException(string message) : base(message) { }
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Expressions
{
    public class Expression
    {
        readonly string op;
        readonly object[] args;
        Expression(string op, params object[] args) { this.op = op; this.args = args; }

        public class Stop
        {
            public Stop(object input, object output) { Input = input; Output = output; }
            public object Input { get; }
            public object Output { get; }
        }

        public string Operator => op;
        public IList<object> Arguments => args;

        public static Expression Get(string key) => new Expression("get", key);
        public static Expression Rgb(object red, object green, object blue) => new Expression("rgb", red, green, blue);
        public static Stop CreateStop(object input, object output) => new Stop(input, output);
        public static Expression Match(Expression input, Expression defaultOutput, params Stop[] stops) =>
            new Expression("match", new object[] { input }.Concat(stops.SelectMany(s => new[] { s.Input, s.Output })).Concat(new object[] { defaultOutput }).ToArray());

        internal static string Format(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        public override string ToString() => "[\"" + op + "\"" + string.Concat(args.Select(a => ", " + Format(a))) + "]";
    }
}
