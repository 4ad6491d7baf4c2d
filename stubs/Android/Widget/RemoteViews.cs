// Stand-in for Android.Widget.RemoteViews, Android.Appwidget and Android.Webkit (Mono.Android): recorded remote view calls replayed onto inflated views, widget manager and provider dispatch, WebView
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Widget
{
    public class RemoteViews : Java.Lang.Object
    {
        readonly List<Tuple<string, int, object, object>> calls = new List<Tuple<string, int, object, object>>();
        public RemoteViews(string packageName, int layoutId) { Package = packageName; LayoutId = layoutId; }
        public string Package { get; }
        public int LayoutId { get; }
        public IReadOnlyList<Tuple<string, int, object, object>> Calls => calls;

        void Add(string method, int viewId, object value, object extra = null) { lock (calls) calls.Add(Tuple.Create(method, viewId, value, extra)); }
        public void SetTextViewText(int viewId, string text) { Add("text", viewId, text); }
        public void SetTextViewText(int viewId, Java.Lang.ICharSequence text) { Add("text", viewId, text?.ToString()); }
        public void SetImageViewResource(int viewId, int srcId) { Add("image", viewId, srcId); }
        public void SetImageViewBitmap(int viewId, Bitmap bitmap) { Add("bitmap", viewId, bitmap); }
        public void SetImageViewUri(int viewId, Android.Net.Uri uri) { Add("uri", viewId, uri); }
        public void SetViewVisibility(int viewId, ViewStates visibility) { Add("visibility", viewId, visibility); }
        public void AddView(int viewId, RemoteViews nestedView) { Add("add", viewId, nestedView); }
        public void RemoveAllViews(int viewId) { Add("removeall", viewId, null); }
        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) { Add("click", viewId, pendingIntent); }
        public void SetInt(int viewId, string methodName, int value) { Add("int", viewId, methodName, value); }
        public void SetTextColor(int viewId, Color color) { Add("textcolor", viewId, color); }
        public void SetTextViewTextSize(int viewId, int units, float size) { Add("textsize", viewId, units, size); }

        public PendingIntent ClickIntent(int viewId) { lock (calls) return calls.LastOrDefault(c => c.Item1 == "click" && c.Item2 == viewId)?.Item3 as PendingIntent; }
        public string Text(int viewId) { lock (calls) return calls.LastOrDefault(c => c.Item1 == "text" && c.Item2 == viewId)?.Item3 as string; }

        public View Apply(Context context, ViewGroup parent = null)
        {
            var root = LayoutInflater.From(context).Inflate(LayoutId, parent, false);
            Tuple<string, int, object, object>[] list;
            lock (calls) list = calls.ToArray();
            foreach (var c in list)
            {
                var v = root.FindViewById(c.Item2);
                switch (c.Item1)
                {
                    case "text": if (v is TextView t) t.Text = (string)c.Item3; break;
                    case "image": if (v is ImageView i) i.SetImageResource((int)c.Item3); break;
                    case "bitmap": if (v is ImageView b) b.SetImageBitmap((Bitmap)c.Item3); break;
                    case "uri": if (v is ImageView u) u.SetImageURI((Android.Net.Uri)c.Item3); break;
                    case "visibility": if (v != null) v.Visibility = (ViewStates)c.Item3; break;
                    case "add": if (v is ViewGroup g) g.AddView(((RemoteViews)c.Item3).Apply(context, g)); break;
                    case "removeall": (v as ViewGroup)?.RemoveAllViews(); break;
                    case "click": if (v != null) v.Click += (s, e) => ((PendingIntent)c.Item3).Send(); break;
                    case "textcolor": (v as TextView)?.SetTextColor((Color)c.Item3); break;
                    case "textsize": (v as TextView)?.SetTextSize((ComplexUnitType)(int)c.Item3, (float)c.Item4); break;
                    case "int": if (v != null) SetInt(v, (string)c.Item3, (int)c.Item4); break;
                }
            }
            return root;
        }

        static void SetInt(View v, string method, int value)
        {
            switch (method)
            {
                case "setBackgroundColor": v.SetBackgroundColor(new Color(value)); break;
                case "setBackgroundResource": v.SetBackgroundResource(value); break;
                case "setColorFilter": (v as ImageView)?.SetColorFilter(new Color(value)); break;
                case "setVisibility": v.Visibility = (ViewStates)value; break;
                case "setImageAlpha":
                case "setAlpha": v.Alpha = value / 255f; break;
                // This stub silently skips a method name it cannot find through reflection,
                // whereas Android throws when a RemoteViews action targets a method it cannot
                // call.
                default:
                    var m = v.GetType().GetMethod(char.ToUpperInvariant(method[0]) + method.Substring(1), new[] { typeof(int) });
                    m?.Invoke(v, new object[] { value });
                    break;
            }
        }

        public override string ToString() => "RemoteViews(" + Host.Describe("layout", LayoutId) + ")";
    }
}

namespace Android.Appwidget
{
    public class AppWidgetProviderInfo : Java.Lang.Object
    {
        public ComponentName Provider { get; set; }
    }

    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ActionAppwidgetDeleted = "android.appwidget.action.APPWIDGET_DELETED";
        public const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        public const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        public const string ActionAppwidgetOptionsChanged = "android.appwidget.action.APPWIDGET_UPDATE_OPTIONS";
        public const string ActionAppwidgetConfigure = "android.appwidget.action.APPWIDGET_CONFIGURE";
        public const string ExtraAppwidgetId = "appWidgetId";
        public const string ExtraAppwidgetIds = "appWidgetIds";
        public const string ExtraAppwidgetOptions = "appWidgetOptions";
        public const string MetaDataAppwidgetProvider = "android.appwidget.provider";
        public const string OptionAppwidgetMinWidth = "appWidgetMinWidth";
        public const string OptionAppwidgetMinHeight = "appWidgetMinHeight";
        public const string OptionAppwidgetMaxWidth = "appWidgetMaxWidth";
        public const string OptionAppwidgetMaxHeight = "appWidgetMaxHeight";
        public const int InvalidAppwidgetId = 0;

        static readonly AppWidgetManager instance = new AppWidgetManager();
        public static AppWidgetManager GetInstance(Context context) => instance;

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (Host.Widgets) return Host.Widgets.Values.Where(w => w.Provider.FullName == provider.ClassName).Select(w => w.Id).ToArray();
        }

        public void UpdateAppWidget(int appWidgetId, RemoteViews views)
        {
            if (Host.Stale)
            {
                return;
            }
            lock (Host.Widgets)
            {
                if (Host.Widgets.TryGetValue(appWidgetId, out var w))
                {
                    w.Views = views;
                }
            }
        }

        public void UpdateAppWidget(int[] appWidgetIds, RemoteViews views) { foreach (var id in appWidgetIds) UpdateAppWidget(id, views); }
        public void UpdateAppWidget(ComponentName provider, RemoteViews views) { UpdateAppWidget(GetAppWidgetIds(provider), views); }
        /// <summary>
        /// Only Provider is filled in here, whereas Android's provider info also carries sizes,
        /// layouts and the rest of the provider's metadata.
        /// </summary>
        public AppWidgetProviderInfo GetAppWidgetInfo(int appWidgetId) { lock (Host.Widgets) return Host.Widgets.TryGetValue(appWidgetId, out var w) ? new AppWidgetProviderInfo { Provider = new ComponentName(null, w.Provider) } : null; }
        public Bundle GetAppWidgetOptions(int appWidgetId) { lock (Host.Widgets) return Host.Widgets.TryGetValue(appWidgetId, out var w) ? w.Options : new Bundle(); }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var manager = AppWidgetManager.GetInstance(context);
            var extras = intent.Extras;
            // Android skips its handling when the intent has no extras, but this stub reads extras
            // without that check. The stub also dispatches no restored-widgets action.
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    var ids = extras.GetIntArray(AppWidgetManager.ExtraAppwidgetIds);
                    if (ids != null && ids.Length > 0)
                    {
                        OnUpdate(context, manager, ids);
                    }
                    break;
                case AppWidgetManager.ActionAppwidgetDeleted:
                    if (extras.ContainsKey(AppWidgetManager.ExtraAppwidgetId))
                    {
                        OnDeleted(context, new[] { extras.GetInt(AppWidgetManager.ExtraAppwidgetId) });
                    }
                    break;
                case AppWidgetManager.ActionAppwidgetOptionsChanged:
                    if (extras.ContainsKey(AppWidgetManager.ExtraAppwidgetId))
                    {
                        OnAppWidgetOptionsChanged(context, manager, extras.GetInt(AppWidgetManager.ExtraAppwidgetId), extras.Get(AppWidgetManager.ExtraAppwidgetOptions) as Bundle);
                    }
                    break;
                case AppWidgetManager.ActionAppwidgetEnabled: OnEnabled(context); break;
                case AppWidgetManager.ActionAppwidgetDisabled: OnDisabled(context); break;
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
        public virtual void OnDeleted(Context context, int[] appWidgetIds) { }
        public virtual void OnEnabled(Context context) { }
        public virtual void OnDisabled(Context context) { }
        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions) { }
    }
}

namespace Android.Webkit
{
    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebView : ViewGroup
    {
        WebViewClient client;
        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public void SetWebViewClient(WebViewClient client) { this.client = client; }
        internal override string ScreenLine() => Url == null ? null : "web: " + Url;

        /// <summary>
        /// Nothing is fetched here; OnPageStarted and OnPageFinished fire at once on the caller's
        /// thread. ShouldOverrideUrlLoading is never called, whereas Android loads pages
        /// asynchronously and consults the client.
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url;
            client?.OnPageStarted(this, url, null);
            client?.OnPageFinished(this, url);
        }
    }
}
