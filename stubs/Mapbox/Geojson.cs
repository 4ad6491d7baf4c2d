// Stand-in for Mapbox GeoJSON (Com.Mapbox.Geojson): Feature, FeatureCollection, Point, Polygon read and write real GeoJSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Com.Mapbox.Geojson
{
    public interface IGeometry
    {
        string Type();
        JsonNode ToNode();
        string ToJson();
    }

    public class Point : IGeometry
    {
        readonly double lng, lat;
        Point(double lng, double lat) { this.lng = lng; this.lat = lat; }
        public static Point FromLngLat(double longitude, double latitude) => new Point(longitude, latitude);
        public double Longitude() => lng;
        public double Latitude() => lat;
        public string Type() => "Point";
        public JsonNode ToNode() => new JsonObject { ["type"] = "Point", ["coordinates"] = Pair() };
        public string ToJson() => ToNode().ToJsonString();
        internal JsonArray Pair() => new JsonArray(lng, lat);
        /// <summary>
        /// Reads only longitude and latitude, so a third coordinate is dropped, whereas Mapbox's
        /// Point can also keep an altitude.
        /// </summary>
        internal static Point FromPair(JsonNode n) => new Point((double)n[0], (double)n[1]);
        public override string ToString() => ToJson();
    }

    public class Polygon : IGeometry
    {
        readonly IList<IList<Point>> rings;
        Polygon(IList<IList<Point>> rings) { this.rings = rings; }
        public static Polygon FromLngLats(IList<IList<Point>> coordinates) => new Polygon(coordinates.Select(r => (IList<Point>)r.ToList()).ToList());
        public IList<IList<Point>> Coordinates() => rings;
        public string Type() => "Polygon";
        public JsonNode ToNode() => new JsonObject { ["type"] = "Polygon", ["coordinates"] = new JsonArray(rings.Select(r => (JsonNode)new JsonArray(r.Select(p => (JsonNode)p.Pair()).ToArray())).ToArray()) };
        public string ToJson() => ToNode().ToJsonString();
        internal static Polygon FromNode(JsonNode n) => new Polygon(n["coordinates"].AsArray().Select(r => (IList<Point>)r.AsArray().Select(Point.FromPair).ToList()).ToList());
        public override string ToString() => ToJson();
    }

    /// <summary>
    /// Geometries other than Point and Polygon are kept here as raw JSON instead of the typed
    /// LineString, MultiPolygon and other classes Mapbox provides.
    /// </summary>
    class OtherGeometry : IGeometry
    {
        readonly JsonNode node;
        public OtherGeometry(JsonNode node) { this.node = node; }
        public string Type() => (string)node["type"];
        public JsonNode ToNode() => node.DeepClone();
        public string ToJson() => node.ToJsonString();
    }

    /// <summary>
    /// Stands where Mapbox returns a Java Number from GetNumberProperty, and offers only
    /// DoubleValue.
    /// </summary>
    public class NumberValue
    {
        readonly double value;
        public NumberValue(double value) { this.value = value; }
        public double DoubleValue() => value;
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public class Feature
    {
        readonly IGeometry geometry;
        readonly JsonObject properties;
        readonly string id;

        Feature(IGeometry geometry, JsonObject properties, string id) { this.geometry = geometry; this.properties = properties ?? new JsonObject(); this.id = id; }
        public static Feature FromGeometry(IGeometry geometry) => new Feature(geometry, null, null);

        public IGeometry Geometry() => geometry;
        public string Id() => id;
        public JsonObject Properties() => properties;
        public bool HasProperty(string key) => properties.ContainsKey(key);
        public void AddStringProperty(string key, string value) { properties[key] = value; }
        public void AddNumberProperty(string key, double value) { properties[key] = value; }
        public string GetStringProperty(string key) { var v = properties[key]; return v == null ? null : v is JsonValue jv && jv.TryGetValue(out string s) ? s : v.ToJsonString(); }
        public NumberValue GetNumberProperty(string key)
        {
            var v = properties[key];
            if (v == null)
                return null;
            if (v is JsonValue jv && jv.TryGetValue(out string s))
                return new NumberValue(double.Parse(s, CultureInfo.InvariantCulture));
            return new NumberValue((double)v);
        }

        public JsonNode ToNode()
        {
            var o = new JsonObject { ["type"] = "Feature" };
            if (id != null)
                o["id"] = id;
            o["geometry"] = geometry?.ToNode();
            o["properties"] = properties.DeepClone();
            return o;
        }
        public string ToJson() => ToNode().ToJsonString();
        public override string ToString() => ToJson();

        internal static Feature FromNode(JsonNode n)
        {
            var props = n["properties"] as JsonObject;
            var idNode = n["id"];
            return new Feature(GeometryFromNode(n["geometry"]), (JsonObject)props?.DeepClone(), idNode == null ? null : idNode is JsonValue v && v.TryGetValue(out string s) ? s : idNode.ToJsonString());
        }

        internal static IGeometry GeometryFromNode(JsonNode g)
        {
            switch ((string)g?["type"])
            {
                case null: return null;
                case "Point": return Point.FromPair(g["coordinates"]);
                case "Polygon": return Polygon.FromNode(g);
                default: return new OtherGeometry(g.DeepClone());
            }
        }
    }

    public class FeatureCollection
    {
        readonly IList<Feature> features;
        FeatureCollection(IList<Feature> features) { this.features = features; }
        public static FeatureCollection FromFeatures(Feature[] features) => new FeatureCollection(features.ToList());
        public static FeatureCollection FromFeatures(IList<Feature> features) => new FeatureCollection(features.ToList());
        public static FeatureCollection FromFeature(Feature feature) => new FeatureCollection(new List<Feature> { feature });
        public static FeatureCollection FromGeometry(IGeometry geometry) => FromFeature(Feature.FromGeometry(geometry));

        public static FeatureCollection FromJson(string json)
        {
            var n = JsonNode.Parse(json);
            switch ((string)n["type"])
            {
                case "FeatureCollection": return new FeatureCollection(n["features"].AsArray().Select(Feature.FromNode).ToList());
                case "Feature": return FromFeature(Feature.FromNode(n));
                default: return FromGeometry(Feature.GeometryFromNode(n));
            }
        }

        public IList<Feature> Features() => features;
        public string ToJson() => new JsonObject { ["type"] = "FeatureCollection", ["features"] = new JsonArray(features.Select(f => f.ToNode()).ToArray()) }.ToJsonString();
        public override string ToString() => ToJson();
    }
}
