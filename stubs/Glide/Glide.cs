// Stand-in for Glide (Bumptech.Glide): With/Get, RequestManager, RequestBuilder; records what each target shows, downloads http(s) models.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Model;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Tasks = System.Threading.Tasks;

namespace Bumptech.Glide
{
    public class Glide
    {
        static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        static readonly List<GlideLoad> loads = new List<GlideLoad>();
        static readonly Dictionary<object, GlideLoad> current = new Dictionary<object, GlideLoad>();
        static readonly Glide instance = new Glide();

        public static RequestManager With(Context context) => new RequestManager(context);
        public static Glide Get(Context context) => instance;
        /// <summary>
        /// Empty in this stub; in Glide this deletes every file in the disk cache and must be
        /// called from a background thread.
        /// </summary>
        public void ClearDiskCache() { }

        public static IList<GlideLoad> Loads { get { lock (loads) return loads.ToList(); } }
        public static Tasks.Task WhenIdle() { lock (loads) return Tasks.Task.WhenAll(loads.Select(l => l.Done)); }

        internal static ITarget Start(RequestBuilder request, ITarget target)
        {
            var model = request.Model;
            var url = model as GlideUrl;
            string text = url != null ? url.Url : model is int ? null : model?.ToString();
            var load = new GlideLoad { Model = model, Target = target, Url = text, Headers = url?.Headers.Headers ?? new Dictionary<string, string>() };
            lock (loads)
            {
                loads.Add(load);
                current[target.Key] = load;
            }
            // A nonzero resource ID always succeeds here without checking that the resource
            // exists, and only ID 0 fails; Glide fails a load whose resource cannot be found.
            if (model is int res)
                Finish(request, load, res != 0 ? null : new GlideException("Resource ID #0x0 not found"), DataSource.Local);
            else if (text != null && (text.StartsWith("http://") || text.StartsWith("https://")))
            {
                target.Show(load, null);
                Tasks.Task.Run(() => Download(request, load));
            }
            else
            {
                // Local models are only checked for existence, and any text containing "://"
                // counts as found without being opened; Glide decodes the file and fails when it
                // cannot.
                load.LocalPath = text != null && text.StartsWith("file://") ? Uri.UnescapeDataString(text.Substring(7)) : text;
                bool found = load.LocalPath != null && (File.Exists(load.LocalPath) || load.LocalPath.Contains("://"));
                Finish(request, load, found ? null : new GlideException("Failed to load resource: " + (text ?? "null model")), DataSource.Local);
            }
            return target;
        }

        static async Tasks.Task Download(RequestBuilder request, GlideLoad load)
        {
            GlideException error = null;
            try
            {
                using (var message = new HttpRequestMessage(HttpMethod.Get, load.Url))
                using (var cts = new CancellationTokenSource(request.Options.Timeout))
                {
                    foreach (var h in load.Headers)
                        message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var response = await http.SendAsync(message, cts.Token).ConfigureAwait(false))
                    {
                        load.Status = (int)response.StatusCode;
                        if (response.IsSuccessStatusCode)
                            load.Length = (await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)).Length;
                        else
                            error = new GlideException("Failed to load resource", new HttpRequestException("Http request failed with status code: " + load.Status));
                    }
                }
            }
            catch (System.Exception e)
            {
                error = new GlideException("Failed to load resource", e);
            }
            Finish(request, load, error, DataSource.Remote);
        }

        static void Finish(RequestBuilder request, GlideLoad load, GlideException error, DataSource source)
        {
            load.Succeeded = error == null;
            load.Error = error;
            try
            {
                lock (loads)
                {
                    if (!current.TryGetValue(load.Target.Key, out var c) || c != load)
                        return;
                }
                var model = load.Model as Java.Lang.Object;
                var listener = request.RequestListener;
                // The listener is always given a null resource and true for isFirstResource,
                // whereas Glide passes the decoded resource and whether it is the first one for
                // that target.
                bool handled = error == null
                    ? listener != null && listener.OnResourceReady(null, model, load.Target, source, true)
                    : listener != null && listener.OnLoadFailed(error, model, load.Target, true);
                if (!handled)
                    load.Target.Show(load, error == null ? load.Model : null);
            }
            finally
            {
                load.done.TrySetResult(true);
            }
        }
    }

    public class GlideLoad
    {
        public object Model { get; internal set; }
        public string Url { get; internal set; }
        public string LocalPath { get; internal set; }
        public IDictionary<string, string> Headers { get; internal set; }
        public ITarget Target { get; internal set; }
        public int Status { get; internal set; }
        public int Length { get; internal set; }
        public bool? Succeeded { get; internal set; }
        public GlideException Error { get; internal set; }
        internal readonly Tasks.TaskCompletionSource<bool> done = new Tasks.TaskCompletionSource<bool>(Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
        public Tasks.Task Done => done.Task;
    }

    public class RequestManager
    {
        readonly Context context;
        public RequestManager(Context context) { this.context = context; }
        public RequestBuilder AsBitmap() => new RequestBuilder { AsBitmapRequest = true };
        public RequestBuilder Load(object model) => new RequestBuilder().Load(model);
    }

    public class RequestBuilder
    {
        public object Model { get; private set; }
        public bool AsBitmapRequest { get; internal set; }
        public RequestOptions Options { get; private set; } = new RequestOptions();
        public IRequestListener RequestListener { get; private set; }

        public RequestBuilder Load(object model) { Model = model; return this; }
        public RequestBuilder Apply(RequestOptions options) { Options = Options.Apply(options); return this; }
        public RequestBuilder FitCenter() { Options = Options.Apply(new RequestOptions().FitCenter()); return this; }
        public RequestBuilder Listener(IRequestListener listener) { RequestListener = listener; return this; }
        public ITarget Into(ImageView view) => Glide.Start(this, new ImageViewTarget(view));
        public ITarget Into(ITarget target) => Glide.Start(this, target);
    }
}

namespace Bumptech.Glide.Load
{
    public enum DataSource { Local, Remote, DataDiskCache, ResourceDiskCache, MemoryCache }
    public interface IKey { }
}

namespace Bumptech.Glide.Load.Engine
{
    public class GlideException : Java.Lang.Exception
    {
        public GlideException(string message) : base(message) { Causes = new List<System.Exception>(); }
        public GlideException(string message, System.Exception cause) : base(message) { Causes = new List<System.Exception> { cause }; }
        public IList<System.Exception> Causes { get; }
        public override string ToString() => Message + string.Concat(Causes.Select(c => "\n  Cause: " + c.Message));
    }
}

namespace Bumptech.Glide.Load.Model
{
    public class GlideUrl : Java.Lang.Object
    {
        public GlideUrl(string url) : this(url, new LazyHeaders.Builder().Build()) { }
        public GlideUrl(string url, LazyHeaders headers) { Url = url; Headers = headers; }
        public string Url { get; }
        public LazyHeaders Headers { get; }
        public override string ToString() => Url;
    }

    public class LazyHeaders : Java.Lang.Object
    {
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public class Builder
        {
            readonly LazyHeaders headers = new LazyHeaders();
            public Builder AddHeader(string key, string value) { headers.Headers[key] = value; return this; }
            public LazyHeaders Build() => headers;
        }
    }
}

namespace Bumptech.Glide.Load.Resource.Drawable
{
    public class DrawableTransitionOptions
    {
        public static DrawableTransitionOptions WithCrossFade() => new DrawableTransitionOptions();
    }
}

namespace Bumptech.Glide.Request
{
    using Bumptech.Glide.Request.Target;

    public interface IRequestListener
    {
        bool OnLoadFailed(GlideException p0, Java.Lang.Object p1, ITarget p2, bool p3);
        bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, ITarget p2, DataSource p3, bool p4);
    }

    public class RequestOptions
    {
        public int Timeout { get; private set; } = 2500;
        public IKey Signature { get; private set; }
        public int Width { get; private set; } = -1;
        public int Height { get; private set; } = -1;
        public bool FitCenterScale { get; private set; }

        public static RequestOptions SignatureOf(IKey key) => new RequestOptions { Signature = key };
        public static RequestOptions TimeoutOf(int ms) => new RequestOptions { Timeout = ms, timeoutSet = true };
        bool timeoutSet;
        /// <summary>
        /// Fit-center and Override only record values for later inspection; nothing is scaled or
        /// resized here, unlike in Glide, which applies them when it decodes.
        /// </summary>
        public RequestOptions FitCenter() { FitCenterScale = true; return this; }
        public RequestOptions Override(int width, int height) { Width = width; Height = height; return this; }
        public RequestOptions Apply(RequestOptions o)
        {
            return new RequestOptions
            {
                Timeout = o.timeoutSet ? o.Timeout : Timeout, timeoutSet = timeoutSet || o.timeoutSet,
                Signature = o.Signature ?? Signature, Width = o.Width >= 0 ? o.Width : Width, Height = o.Height >= 0 ? o.Height : Height,
                FitCenterScale = FitCenterScale || o.FitCenterScale,
            };
        }
    }
}

namespace Bumptech.Glide.Request.Transition
{
    public interface ITransition { }
}

namespace Bumptech.Glide.Request.Target
{
    public interface ITarget
    {
        object Key { get; }
        void Show(GlideLoad load, object model);
    }

    public class ImageViewTarget : Java.Lang.Object, ITarget
    {
        public ImageViewTarget(ImageView view) { View = view; }
        public ImageView View { get; }
        public object Key => View;
        public void Show(GlideLoad load, object model)
        {
            if (model is int id)
                View.SetImageResource(id);
            else if (model == null)
                View.ImageSource = null;
            else
                View.ImageSource = load.LocalPath ?? load.Url;
        }
    }

    public abstract class RemoteViewsTarget : Java.Lang.Object, ITarget
    {
        protected RemoteViewsTarget(Context context, int viewId, RemoteViews remoteViews) { ViewId = viewId; RemoteViews = remoteViews; }
        public int ViewId { get; }
        public RemoteViews RemoteViews { get; }
        public object Key => this;
        /// <summary>
        /// Only the RemoteViews object is changed, with a 1x1 bitmap when there is no readable
        /// local file; Glide's app-widget and notification targets also push the update to
        /// AppWidgetManager or NotificationManager.
        /// </summary>
        public void Show(GlideLoad load, object model)
        {
            if (model is int id)
                RemoteViews.SetImageViewResource(ViewId, id);
            else if (model != null)
                RemoteViews.SetImageViewBitmap(ViewId, (load.LocalPath != null ? BitmapFactory.DecodeFile(load.LocalPath) : null) ?? Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888));
        }
    }

    public class AppWidgetTarget : RemoteViewsTarget
    {
        public AppWidgetTarget(Context context, int viewId, RemoteViews remoteViews, params int[] widgetIds) : base(context, viewId, remoteViews) { WidgetIds = widgetIds; }
        public int[] WidgetIds { get; }
    }

    public class NotificationTarget : RemoteViewsTarget
    {
        public NotificationTarget(Context context, int viewId, RemoteViews remoteViews, Android.App.Notification notification, int notificationId) : base(context, viewId, remoteViews)
        {
            Notification = notification;
            NotificationId = notificationId;
        }
        public Android.App.Notification Notification { get; }
        public int NotificationId { get; }
    }
}

namespace Bumptech.Glide.Signature
{
    public class ObjectKey : Java.Lang.Object, IKey
    {
        public ObjectKey(object key) { Key = key; }
        public object Key { get; }
        public override string ToString() => "ObjectKey{object=" + Key + "}";
    }
}
