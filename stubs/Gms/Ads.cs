// Stand-in for Google Mobile Ads (Android.Gms.Ads): ads never fill; a load ends with the listener hearing OnAdFailedToLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Sys = System.Threading.Tasks;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        static readonly List<Sys.Task> loads = new List<Sys.Task>();
        public static bool Initialized { get; private set; }
        public static string AppId { get; private set; }
        public static bool AppMuted { get; private set; }
        public static TimeSpan NoFillDelay { get; set; } = TimeSpan.FromMilliseconds(100);

        public static void Initialize(Context context, string appId) { Initialized = true; AppId = appId; }
        public static void SetAppMuted(bool muted) { AppMuted = muted; }
        public static Sys.Task WhenLoadsDone() { lock (loads) return Sys.Task.WhenAll(loads.ToList()); }

        internal static Sys.Task NoFill(Func<AdListener> listener, Action done)
        {
            var t = Sys.Task.Run(async () =>
            {
                await Sys.Task.Delay(NoFillDelay).ConfigureAwait(false);
                done();
                listener()?.OnAdFailedToLoad(AdRequest.ErrorCodeNoFill);
            });
            lock (loads)
                loads.Add(t);
            return t;
        }
    }

    public class AdRequest
    {
        public const int ErrorCodeNoFill = 3;

        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize LargeBanner = new AdSize(320, 100);
        public static readonly AdSize MediumRectangle = new AdSize(300, 250);
        public static readonly AdSize FullBanner = new AdSize(468, 60);
        public static readonly AdSize Leaderboard = new AdSize(728, 90);
        public static readonly AdSize SmartBanner = new AdSize(-1, -2);

        public AdSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public override string ToString() => Width + "x" + Height;
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailedToLoad(int p0) { }
    }

    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context) { }

        public AdView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            for (int i = 0; attrs != null && i < attrs.AttributeCount; i++)
            {
                string name = attrs.GetAttributeName(i), value = attrs.GetAttributeValue(i);
                name = name.Substring(name.IndexOf(':') + 1);
                if (name == "adUnitId")
                    AdUnitId = value;
                else if (name == "adSize")
                    AdSize = value == "BANNER" ? AdSize.Banner : value == "LARGE_BANNER" ? AdSize.LargeBanner : value == "MEDIUM_RECTANGLE" ? AdSize.MediumRectangle
                        : value == "FULL_BANNER" ? AdSize.FullBanner : value == "LEADERBOARD" ? AdSize.Leaderboard : AdSize.SmartBanner;
            }
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoading { get; private set; }
        public int Loads { get; private set; }
        public string State { get; private set; } = "created";

        /// <summary>
        /// No ad request ever goes out; after NoFillDelay, IsLoading is cleared and the listener
        /// always gets OnAdFailedToLoad with the no-fill code.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            if (AdSize == null || string.IsNullOrEmpty(AdUnitId))
                throw new Java.Lang.Exception("The ad size and ad unit ID must be set before loadAd is called.");
            Loads++;
            IsLoading = true;
            MobileAds.NoFill(() => AdListener, () => IsLoading = false);
        }

        public void Pause() { State = "paused"; }
        public void Resume() { State = "resumed"; }
        public void Destroy() { State = "destroyed"; }
    }

    public class InterstitialAd
    {
        public InterstitialAd(Context context) { }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        /// <summary>
        /// Always false here, because a load never fills.
        /// </summary>
        public bool IsLoaded => false;
        public bool IsLoading { get; private set; }
        public int Loads { get; private set; }

        public void LoadAd(AdRequest request)
        {
            if (string.IsNullOrEmpty(AdUnitId))
                throw new Java.Lang.Exception("The ad unit ID must be set on InterstitialAd before loadAd is called.");
            Loads++;
            IsLoading = true;
            MobileAds.NoFill(() => AdListener, () => IsLoading = false);
        }

        /// <summary>
        /// Empty in this stub; the real Show displays a loaded interstitial.
        /// </summary>
        public void Show() { }
    }
}
