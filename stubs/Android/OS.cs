// Stand-in for Android.OS, Android.Net, Android.Util, Android.Text, Android.Animation (Mono.Android): Bundle, Build, Handler, Uri, Log, spans, ValueAnimator
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, OMr1 = 27, P = 28, Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }

        public static string Manufacturer => "Host";
        public static string Model => "net10.0";
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDownloads = "Download";
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(int capacity) { }
        public Bundle(Bundle b) { if (b != null) foreach (var kv in b.map) map[kv.Key] = kv.Value; }
        internal void Put(string key, object value) { map[key] = value; }
        public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public ICollection<string> KeySet() => map.Keys.ToList();
        public int Size() => map.Count;
        public bool IsEmpty => map.Count == 0;
        public void Remove(string key) { map.Remove(key); }
        public void PutString(string key, string value) { map[key] = value; }
        public void PutInt(string key, int value) { map[key] = value; }
        public void PutBoolean(string key, bool value) { map[key] = value; }
        public void PutLong(string key, long value) { map[key] = value; }
        public void PutIntArray(string key, int[] value) { map[key] = value; }
        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool b ? b : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => Get(key) is long l ? l : Get(key) is int i ? i : defaultValue;
        public int[] GetIntArray(string key) => Get(key) as int[];
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => MainLooper;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(Action action) { Android.App.Host.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable r) => Post(r.Run);
        public bool PostDelayed(Action action, long delayMillis) => Post(action);
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => Post(r.Run);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.AbsolutePath : text;
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType
    {
        Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;
        public float ScaledDensity { get; set; } = 2f;
        public int DensityDpi { get; set; } = 320;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Xdpi { get; set; } = 320;
        public float Ydpi { get; set; } = 320;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }

    public static class Log
    {
        public static readonly List<string> Lines = new List<string>();
        static int Add(string level, string tag, string msg) { lock (Lines) Lines.Add(level + "/" + tag + ": " + msg); return 0; }
        public static int Debug(string tag, string msg) => Add("D", tag, msg);
        public static int Info(string tag, string msg) => Add("I", tag, msg);
        public static int Warn(string tag, string msg) => Add("W", tag, msg);
        public static int Error(string tag, string msg) => Add("E", tag, msg);
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33, InclusiveInclusive = 18
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly string text;
        public readonly List<object> Spans = new List<object>();
        public SpannableString(string text) { this.text = text ?? ""; }
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { Spans.Add(what); }
        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style) { Style = style; }
        public Android.Graphics.TypefaceStyle Style { get; }
    }
}

namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object
    {
        public interface IAnimatorUpdateListener : Android.Runtime.IJavaObject
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }

        int to;
        readonly List<IAnimatorUpdateListener> listeners = new List<IAnimatorUpdateListener>();
        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { to = values[values.Length - 1] };
        public long Duration { get; private set; }
        public Java.Lang.Object AnimatedValue { get; private set; }
        public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
        public void AddUpdateListener(IAnimatorUpdateListener listener) { listeners.Add(listener); }

        public void Start()
        {
            AnimatedValue = to;
            foreach (var l in listeners.ToArray())
            {
                l.OnAnimationUpdate(this);
            }
        }
    }
}
