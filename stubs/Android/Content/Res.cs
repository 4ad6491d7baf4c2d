// Stand-in for Android.Content.Res and Android.Content.PM (Mono.Android): Resources read Resources/values/*.xml by the app's Resource names; assets, configuration, package info
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Imitates Android.Content.Res and PM. Resources lazily loads every values XML file under
    /// Host.ResourcesDir into one table keyed by kind and name, and maps ids to names through Host.
    /// Assets are read from Host.AssetsDir, and package info is given only for the host package.
    /// </summary>
    public enum Orientation
    {
        Undefined = 0, Portrait = 1, Landscape = 2, Square = 3
    }

    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }
        public Configuration(Configuration o) { FontScale = o.FontScale; Orientation = o.Orientation; }
        public float FontScale { get; set; } = 1f;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            var path = System.IO.Path.Combine(Host.AssetsDir, fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return File.OpenRead(path);
        }

        public string[] List(string path) => Directory.Exists(System.IO.Path.Combine(Host.AssetsDir, path)) ? Directory.GetFiles(System.IO.Path.Combine(Host.AssetsDir, path)).Select(System.IO.Path.GetFileName).ToArray() : new string[0];
    }

    public class Resources : Java.Lang.Object
    {
        static Resources instance;
        public static Resources Instance => instance ?? (instance = new Resources());
        internal static void Reset() { instance = null; }
        public static Resources System => Instance;

        Dictionary<string, XElement> values;
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
        }

        XElement Value(string kind, string name)
        {
            Load();
            if (!values.TryGetValue(kind + "/" + name, out var v))
            {
                throw new NotFoundException("Resource " + kind + "/" + name + " not found");
            }
            return v;
        }

        void Load()
        {
            if (values == null)
            {
                var all = new Dictionary<string, XElement>();
                var dir = global::System.IO.Path.Combine(Host.ResourcesDir, "values");
                if (Directory.Exists(dir))
                {
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                    {
                        foreach (var e in XDocument.Load(file).Root.Elements())
                        {
                            var n = (string)e.Attribute("name");
                            var k = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                            if (n != null && k != null)
                            {
                                all[k + "/" + n] = e;
                            }
                        }
                    }
                }
                values = all;
            }
        }

        XElement Value(string kind, int id) => Value(kind, Host.ResourceName(kind, id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x")));

        public string GetString(int id) => Unescape(Value("string", id).Value);
        /// <summary>
        /// Placeholders follow .NET string.Format ({0}) here, while Android formats with Java's
        /// String.format (%1$s).
        /// </summary>
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => string.Format(GetString(id), formatArgs.Select(a => (object)a?.ToString()).ToArray());
        public string[] GetStringArray(int id) => Value("string-array", id).Elements().Select(e => ResolveText(e.Value)).ToArray();
        public Color GetColor(int id) => new Color(ParseColorValue(Value("color", id).Value.Trim()));
        public Color GetColor(int id, Theme theme) => GetColor(id);
        /// <summary>
        /// This returns a GradientDrawable naming the resource whatever the resource holds, where
        /// Android inflates the actual drawable.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.GradientDrawable { Source = Host.Describe("drawable", id) };
        public string GetResourceEntryName(int id) => Host.ResourceName("id", id) ?? throw new NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
            {
                s = s.Substring(1, s.Length - 2);
            }
            return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\?", "?").Replace("\\\\", "\\");
        }

        internal string ResolveText(string value)
        {
            if (value == null || !value.StartsWith("@"))
            {
                return value;
            }
            var parts = value.TrimStart('@', '+').Split('/');
            return parts.Length == 2 && parts[0] == "string" ? Unescape(Value("string", parts[1]).Value) : value;
        }

        internal string[] ResolveArray(string value)
        {
            Load();
            var name = Host.RefName(value);
            var e = new[] { "string-array", "array", "integer-array" }.Select(k => values.TryGetValue(k + "/" + name, out var x) ? x : null).FirstOrDefault(x => x != null);
            return e?.Elements().Select(i => ResolveText(i.Value)).ToArray();
        }

        internal int ParseColorValue(string value)
        {
            if (value.StartsWith("@android:color/"))
            {
                // Only white and black are known here, and every other system color gives 0
                // (transparent), where Android returns the real color.
                return value.EndsWith("white") ? -1 : value.EndsWith("black") ? unchecked((int)0xFF000000) : 0;
            }
            if (value.StartsWith("@color/"))
            {
                return ParseColorValue(Value("color", Host.RefName(value)).Value.Trim());
            }
            var hex = value.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            return Color.ParseColor("#" + hex).ToArgb();
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1, Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode => VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string message) : base(message) { }
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Host.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { PackageName = packageName, VersionName = Host.VersionName, VersionCode = Host.VersionCode };
        }
    }
}
