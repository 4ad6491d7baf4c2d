// Stand-in for Android.Content (Mono.Android): Context, ContextWrapper, Intent, ComponentName, BroadcastReceiver, shared preferences
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Imitates Android.Content so app code can run off-device. Contexts resolve files, preferences
    /// and activity starts through Host, and intents carry their extras in a Bundle. Shared
    /// preferences are cached per file in a static table and saved as JSON on each commit.
    /// </summary>
    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000, NewTask = 0x10000000, MultipleTask = 0x08000000, ClearTop = 0x04000000,
        NoHistory = 0x40000000, NewDocument = 0x00080000, ClearTask = 0x00008000, ReorderToFront = 0x00020000
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";
        public const string ConnectivityService = "connectivity";

        public virtual Context ApplicationContext => Application.Context ?? this;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager();
        public virtual string PackageName => Host.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();
        public virtual Android.Content.Res.Resources.Theme Theme => new Android.Content.Res.Resources.Theme();
        public virtual Java.IO.File FilesDir => Dir("files");
        public virtual Java.IO.File CacheDir => Dir("cache");
        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);
        public Java.IO.File GetExternalFilesDir(string type) => Dir(type == null ? "external" : Path.Combine("external", type));
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        /// <summary>
        /// The override is ignored here: the returned wrapper sees the same application resources,
        /// while Android gives a context whose resources reflect the given configuration.
        /// </summary>
        public virtual Context CreateConfigurationContext(Android.Content.Res.Configuration overrideConfiguration) => new ContextWrapper(ApplicationContext);

        static Java.IO.File Dir(string name)
        {
            var path = Path.Combine(Host.DataDir, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// ConnectivityService and any other unlisted name give null in this stub, whereas Android
        /// returns the matching manager, such as a ConnectivityManager.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService: return new AlarmManager();
                case NotificationService: return new NotificationManager();
                case LayoutInflaterService: return Android.Views.LayoutInflater.From(this);
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case WindowService: return new Android.Views.WindowManager();
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) { Host.StartActivity(intent, this as Activity, -1); }
        public virtual void SendBroadcast(Intent intent) { Host.SendBroadcast(intent); }
    }

    /// <summary>
    /// Android's ContextWrapper forwards its calls to the base context, but this one only stores
    /// BaseContext and keeps the inherited Context behaviour.
    /// </summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context context) { BaseContext = context; }
        protected ContextWrapper() { }
        public Context BaseContext { get; private set; }
        protected internal virtual void AttachBaseContext(Context @base) { BaseContext = @base; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type cls) { ClassName = cls.FullName; }
        public ComponentName(Context context, Java.Lang.Class cls) { ClassName = cls.Name; }
        public ComponentName(Context context, string className) { ClassName = className; }
        /// <summary>
        /// The package argument is dropped, so PackageName always reports the host package, unlike
        /// Android, which keeps the package given.
        /// </summary>
        public ComponentName(string package, string className) { ClassName = className; }
        public string ClassName { get; }
        public string PackageName => Host.PackageName;
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent(Context packageContext, Java.Lang.Class type) { ComponentType = type.Type; }
        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type) { Action = action; Data = uri; ComponentType = type; }
        public Intent(string action, Android.Net.Uri uri, Context packageContext, Java.Lang.Class type) : this(action, uri, packageContext, type.Type) { }
        /// <summary>
        /// Package is not carried over by this copy, unlike Android's copy constructor, which
        /// copies it.
        /// </summary>
        public Intent(Intent o) { Action = o.Action; Data = o.Data; ComponentType = o.ComponentType; Flags = o.Flags; Type = o.Type; Extras = new Bundle(o.Extras); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; set; }
        public Type ComponentType { get; set; }
        public ComponentName Component => ComponentType == null ? null : new ComponentName(null, ComponentType);
        public Bundle Extras { get; private set; } = new Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// Data and Type are set independently here, while Android's SetData clears any type and
        /// SetType clears any data.
        /// </summary>
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetClass(Context context, Type type) { ComponentType = type; return this; }
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        Intent Put(string name, object value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, float value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, int[] value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);
        public Intent PutExtras(Bundle extras) { foreach (var k in extras.KeySet()) Extras.Put(k, extras.Get(k)); return this; }
        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public string GetStringExtra(string name) => Extras.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => Extras.GetLong(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => Extras.Get(name) is double d ? d : defaultValue;
        public int[] GetIntArrayExtra(string name) => Extras.GetIntArray(name);
        public string[] GetStringArrayExtra(string name) => Extras.Get(name) as string[];
        public Bundle GetBundleExtra(string name) => Extras.Get(name) as Bundle;
        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;
        public override string ToString() => "Intent { " + string.Join(" ", new[] { Action, Data?.ToString(), ComponentType?.Name }.Where(s => s != null))
            + (Extras.Size() > 0 ? " (" + string.Join(", ", Extras.KeySet().Select(k => k + "=" + Show(Extras.Get(k)))) + ")" : "") + " }";
        static string Show(object v) => v is System.Collections.IEnumerable e && !(v is string) ? "[" + string.Join(",", e.Cast<object>()) + "]" : v?.ToString();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Android.Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> stores = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Listeners are held strongly and called on the committing thread, whereas Android holds
        /// them only weakly and calls them on the main thread.
        /// </summary>
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();
        readonly string file;

        public static SharedPreferences Default => Get(Host.PackageName + "_preferences");

        public static SharedPreferences Get(string name)
        {
            lock (stores)
            {
                var file = Path.Combine(Host.DataDir, "shared_prefs", name + ".json");
                if (!stores.TryGetValue(file, out var s))
                {
                    stores[file] = s = new SharedPreferences(file);
                }
                return s;
            }
        }

        internal static void Reset() { lock (stores) stores.Clear(); }

        SharedPreferences(string file)
        {
            this.file = file;
            if (!System.IO.File.Exists(file))
            {
                return;
            }
            var saved = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string[]>>(System.IO.File.ReadAllText(file));
            foreach (var kv in saved)
            {
                var v = kv.Value[1];
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                values[kv.Key] = kv.Value[0] switch { "int" => int.Parse(v, inv), "bool" => bool.Parse(v), "long" => long.Parse(v, inv), "float" => (object)float.Parse(v, inv), _ => v };
            }
        }

        void Save()
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var data = values.ToDictionary(kv => kv.Key, kv => new[] { kv.Value switch { int _ => "int", bool _ => "bool", long _ => "long", float _ => "float", _ => "string" }, Convert.ToString(kv.Value, inv) });
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var tmp = file + "." + System.Environment.CurrentManagedThreadId;
            System.IO.File.WriteAllText(tmp, System.Text.Json.JsonSerializer.Serialize(data));
            System.IO.File.Move(tmp, file, true);
        }

        T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v))
                {
                    return defValue;
                }
                if (v is T t)
                {
                    return t;
                }
                throw new Java.Lang.ClassCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name + " (" + key + ")");
            }
        }

        public IDictionary<string, object> All { get { lock (values) return new Dictionary<string, object>(values); } }
        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) if (!listeners.Contains(listener)) listeners.Add(listener); }
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) listeners.Remove(listener); }

        void Apply(Dictionary<string, object> changes, bool clear)
        {
            if (Host.Stale)
            {
                return;
            }
            var changed = new List<string>();
            lock (values)
            {
                if (clear)
                {
                    changed.AddRange(values.Keys);
                    values.Clear();
                }
                foreach (var kv in changes)
                {
                    values.TryGetValue(kv.Key, out var old);
                    if (kv.Value == null ? !values.Remove(kv.Key) : Equals(old, kv.Value))
                    {
                        continue;
                    }
                    if (kv.Value != null)
                    {
                        values[kv.Key] = kv.Value;
                    }
                    changed.Add(kv.Key);
                }
                Save();
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] current;
            lock (listeners) current = listeners.ToArray();
            foreach (var key in changed.Distinct())
            {
                foreach (var l in current)
                {
                    l.OnSharedPreferenceChanged(this, key);
                }
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;
            public Editor(SharedPreferences owner) { this.owner = owner; }
            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            /// <summary>
            /// Commit always reports true here, and a failed write throws from Save, where Android
            /// would return false.
            /// </summary>
            public bool Commit() { owner.Apply(changes, clear); changes.Clear(); clear = false; return true; }
            /// <summary>
            /// Apply writes to disk synchronously through Commit, while Android updates memory at
            /// once and writes to disk in the background.
            /// </summary>
            public void Apply() { Commit(); }
        }
    }
}
