// Stand-in for the Android Support v4 library (Xamarin.Android.Support.v4): fragments and their manager, ViewPager with FragmentPagerAdapter, SwipeRefreshLayout, compat helpers, NotificationCompat, JobIntentService
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        internal int State;
        internal FragmentManager Manager;
        internal ViewGroup ContainerView;
        internal int ContainerId;
        internal bool Removing;
        FragmentManager child;

        public Fragment() { }
        public string Tag { get; internal set; }
        public int Id => ContainerId;
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager => Manager;
        public FragmentManager ChildFragmentManager => child ?? (child = new FragmentManager(null, this));
        internal FragmentManager ChildIfAny => child;
        public Fragment ParentFragment => Manager?.Parent;
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }
        public bool IsAdded => Manager != null && !Removing;
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
        public bool IsResumed => State == 4;
        public bool IsDetached => Manager == null;
        public bool UserVisibleHint { get; set; } = true;
        public bool MenuVisible { get; private set; } = true;
        public Android.Content.Res.Resources Resources => RequireContext().Resources;
        public LayoutInflater LayoutInflater => LayoutInflater.From(RequireContext());
        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to a context.");
        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to an activity.");
        public string GetString(int resId) => RequireContext().GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => RequireContext().GetString(resId, formatArgs);
        public void SetTargetFragment(Fragment fragment, int requestCode) { TargetFragment = fragment; TargetRequestCode = requestCode; }
        public void StartActivity(Intent intent) { RequireActivity().StartActivity(intent); }
        public void StartActivityForResult(Intent intent, int requestCode) { RequireActivity().StartActivityForResult(intent, requestCode); }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnLowMemory() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void SetMenuVisibility(bool menuVisible) { MenuVisible = menuVisible; }
        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        internal virtual void ViewReady() { }
        internal virtual void Started() { }
        internal virtual void ViewGone() { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly List<Fragment> added = new List<Fragment>();
        internal readonly Fragment Parent;
        int hostState;

        internal FragmentManager(FragmentActivity activity, Fragment parent) { this.activity = activity; Parent = parent; }
        FragmentActivity Activity => activity ?? Parent.Activity;
        int HostState => Parent != null ? Parent.State : hostState;
        public IList<Fragment> Fragments { get { lock (added) return added.ToList(); } }
        /// <summary>
        /// Always 0 in this stub, unlike the support library, which counts the transactions saved
        /// with AddToBackStack.
        /// </summary>
        public int BackStackEntryCount => 0;
        /// <summary>
        /// Always returns false and pops nothing in this stub, whereas the support library pops the
        /// top back stack entry and returns true when there was one.
        /// </summary>
        public bool PopBackStackImmediate() => false;
        public void PopBackStack() { }
        public bool ExecutePendingTransactions() => false;
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) => Fragments.LastOrDefault(f => f.Tag == tag);
        public Fragment FindFragmentById(int id) => Fragments.LastOrDefault(f => f.ContainerId == id);

        internal void Dispatch(int state)
        {
            hostState = state;
            foreach (var f in Fragments)
            {
                MoveTo(f, state);
            }
        }

        internal void DispatchChildren()
        {
            foreach (var f in Fragments)
            {
                MoveTo(f, HostState);
            }
        }

        internal void Add(Fragment f, int containerId, ViewGroup container, string tag)
        {
            if (f.IsAdded)
            {
                throw new Java.Lang.IllegalStateException("Fragment already added: " + f.GetType().Name);
            }
            f.ContainerId = containerId;
            f.ContainerView = container;
            f.Tag = tag ?? f.Tag;
            f.Removing = false;
            f.IsHidden = false;
            lock (added) added.Add(f);
            f.Manager = this;
            MoveTo(f, HostState);
        }

        internal void Remove(Fragment f)
        {
            lock (added)
            {
                if (!added.Remove(f))
                {
                    return;
                }
            }
            f.Removing = true;
            MoveTo(f, 0);
        }

        internal void SetHidden(Fragment f, bool hidden)
        {
            if (f.IsHidden == hidden)
            {
                return;
            }
            f.IsHidden = hidden;
            if (f.View != null)
            {
                f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
            f.OnHiddenChanged(hidden);
        }

        void MoveTo(Fragment f, int target)
        {
            if (f.Removing)
            {
                target = 0;
            }
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.Manager = this;
                        f.Activity = Activity;
                        f.OnAttach(f.Activity);
                        f.OnCreate(null);
                        f.State = 1;
                        break;
                    case 1:
                        var container = f.ContainerView ?? (f.ContainerId == 0 ? null : (Parent != null ? Parent.View?.FindViewById(f.ContainerId) : Activity.FindViewById(f.ContainerId)) as ViewGroup);
                        f.View = f.OnCreateView(LayoutInflater.From(f.Activity), container, null);
                        if (f.View != null)
                        {
                            if (container != null && f.View.Parent == null)
                            {
                                container.AddView(f.View);
                            }
                            if (f.IsHidden)
                            {
                                f.View.Visibility = ViewStates.Gone;
                            }
                            f.OnViewCreated(f.View, null);
                        }
                        f.OnActivityCreated(null);
                        f.State = 2;
                        f.ViewReady();
                        break;
                    case 2:
                        f.OnStart();
                        f.State = 3;
                        f.Started();
                        break;
                    case 3:
                        f.OnResume();
                        f.State = 4;
                        break;
                }
                f.ChildIfAny?.DispatchChildren();
            }
            while (f.State > target)
            {
                switch (f.State)
                {
                    case 4:
                        f.State = 3;
                        f.ChildIfAny?.DispatchChildren();
                        f.OnPause();
                        break;
                    case 3:
                        f.State = 2;
                        f.ChildIfAny?.DispatchChildren();
                        f.OnStop();
                        break;
                    case 2:
                        f.State = 1;
                        f.ChildIfAny?.DispatchChildren();
                        f.ViewGone();
                        f.OnDestroyView();
                        f.View?.Parent?.RemoveView(f.View);
                        f.View = null;
                        break;
                    case 1:
                        f.State = 0;
                        f.ChildIfAny?.DispatchChildren();
                        f.OnDestroy();
                        f.OnDetach();
                        f.Activity = null;
                        f.Manager = null;
                        break;
                }
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new List<Action>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        FragmentTransaction Op(Action op) { ops.Add(op); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(() => manager.Add(fragment, containerViewId, null, tag));
        public FragmentTransaction Add(Fragment fragment, string tag) => Op(() => manager.Add(fragment, 0, null, tag));
        internal FragmentTransaction Add(ViewGroup container, Fragment fragment, string tag) => Op(() => manager.Add(fragment, container.Id, container, tag));
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Remove(Fragment fragment) => Op(() => manager.Remove(fragment));
        public FragmentTransaction Hide(Fragment fragment) => Op(() => manager.SetHidden(fragment, true));
        public FragmentTransaction Show(Fragment fragment) => Op(() => manager.SetHidden(fragment, false));
        /// <summary>
        /// The name is ignored and nothing is recorded in this stub, so back navigation never
        /// undoes the transaction, unlike the support library.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) => this;
        public FragmentTransaction SetTransition(int transit) => this;

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op(() =>
        {
            foreach (var f in manager.Fragments.Where(f => f.ContainerId == containerViewId))
            {
                manager.Remove(f);
            }
            manager.Add(fragment, containerViewId, null, tag);
        });

        /// <summary>
        /// This stub runs the queued operations at once, in the caller's thread, and always returns
        /// 0. The support library schedules the commit to run later on the main thread and returns
        /// the back stack entry id, or a negative number when the transaction was not added to the
        /// back stack.
        /// </summary>
        public int Commit()
        {
            foreach (var op in ops)
            {
                op();
            }
            ops.Clear();
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
        public void CommitNow() { Commit(); }
        public void CommitNowAllowingStateLoss() { Commit(); }
    }

    public class FragmentActivity : Activity
    {
        FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ?? (fragments = new FragmentManager(this, null));
        internal override void DispatchFragments(int state) { SupportFragmentManager.Dispatch(state); }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnDismiss(IDialogInterface dialog) { }
        public void Show(FragmentManager manager, string tag) { manager.BeginTransaction().Add(this, tag).Commit(); }

        public virtual void Dismiss()
        {
            var d = Dialog;
            Dialog = null;
            d?.Dismiss();
            if (IsAdded)
            {
                Manager.BeginTransaction().Remove(this).Commit();
            }
        }

        internal override void ViewReady()
        {
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            if (View != null)
            {
                View.Parent?.RemoveView(View);
                Dialog.SetContentView(View);
            }
            var shown = Dialog;
            Dialog.DismissEvent += (s, e) =>
            {
                OnDismiss(null);
                if (Dialog == shown)
                {
                    Dismiss();
                }
            };
        }

        internal override void Started() { Dialog?.Show(); }

        internal override void ViewGone()
        {
            var d = Dialog;
            Dialog = null;
            d?.Dismiss();
        }
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager manager;
        readonly Dictionary<int, Fragment> items = new Dictionary<int, Fragment>();
        FragmentTransaction transaction;
        Fragment primary;

        public FragmentPagerAdapter(FragmentManager fm) { manager = fm; }
        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        internal override void Instantiate(Android.Support.V4.View.ViewPager pager, int position)
        {
            if (items.ContainsKey(position))
            {
                return;
            }
            var name = "android:switcher:" + pager.Id + ":" + GetItemId(position);
            var fragment = manager.FindFragmentByTag(name);
            if (fragment == null)
            {
                fragment = GetItem(position);
                if (fragment == null)
                {
                    return;
                }
                transaction = transaction ?? manager.BeginTransaction();
                transaction.Add(pager, fragment, name);
            }
            if (fragment != primary)
            {
                fragment.SetMenuVisibility(false);
                fragment.UserVisibleHint = false;
            }
            items[position] = fragment;
        }

        internal override Android.Views.View PageView(int position) => items.TryGetValue(position, out var f) ? f.View : null;

        internal override void SetPrimary(int position)
        {
            items.TryGetValue(position, out var fragment);
            if (fragment == primary)
            {
                return;
            }
            if (primary != null)
            {
                primary.SetMenuVisibility(false);
                primary.UserVisibleHint = false;
            }
            if (fragment != null)
            {
                fragment.SetMenuVisibility(true);
                fragment.UserVisibleHint = true;
            }
            primary = fragment;
        }

        internal override void FinishUpdate()
        {
            var t = transaction;
            transaction = null;
            t?.CommitNowAllowingStateLoss();
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { Host.GrantPermissions(activity, permissions, requestCode); }
        /// <summary>
        /// Always false in this stub, unlike the support library, which can return true once the
        /// user has denied the permission.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }

    public class NotificationCompat
    {
        public const int PriorityDefault = 0;
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetCustomContentView(RemoteViews contentView) { n.ContentView = contentView; return this; }
            public Builder SetContent(RemoteViews contentView) { n.ContentView = contentView; return this; }
            public Builder SetCustomBigContentView(RemoteViews contentView) { n.BigContentView = contentView; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetVibrate(long[] pattern) { n.Vibrate = pattern; return this; }
            public Builder SetSound(Android.Net.Uri sound) { n.Sound = sound; return this; }
            public Builder SetPriority(int priority) { n.Priority = priority; return this; }
            /// <summary>
            /// The flag is ignored in this stub, while the support library stores it so that
            /// updates to the same notification alert only once.
            /// </summary>
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Notification Build() => n;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        static readonly NotificationManager manager = new NotificationManager();
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void Notify(int id, Notification notification) { manager.Notify(id, notification); }
        public void Cancel(int id) { manager.Cancel(id); }
        public void CancelAll() { manager.CancelAll(); }
        /// <summary>
        /// Always true in this stub, whereas the support library reports whether the user has
        /// blocked notifications for the app.
        /// </summary>
        public bool AreNotificationsEnabled() => true;
    }

    public abstract class JobIntentService : Service
    {
        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work) { Host.RunService(cls.Type, work); }
        public static void EnqueueWork(Context context, Type cls, int jobId, Intent work) { Host.RunService(cls, work); }
        protected abstract void OnHandleWork(Intent work);
        internal override void HandleWork(Intent work) { OnHandleWork(work); }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id).ToArgb();
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
        public static Permission CheckSelfPermission(Context context, string permission) => Host.PermissionGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual void NotifyDataSetChanged() { Changed?.Invoke(); }
        internal abstract void Instantiate(ViewPager pager, int position);
        internal abstract Android.Views.View PageView(int position);
        internal virtual void SetPrimary(int position) { }
        internal virtual void FinishUpdate() { }
    }

    public class ViewPager : ViewGroup
    {
        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        PagerAdapter adapter;
        int current, limit = 1;
        bool populated, scheduled;
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }
        internal override IEnumerable<Android.Views.View> ScreenChildren => adapter?.PageView(current) is Android.Views.View v && v.Parent == this ? new[] { v } : new Android.Views.View[0];
        internal event Action PageChanged;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                current = 0;
                populated = false;
                if (adapter != null)
                {
                    adapter.Changed += () => { if (populated) Populate(); PageChanged?.Invoke(); };
                    if (!scheduled)
                    {
                        scheduled = true;
                        Host.Post(() => { scheduled = false; Populate(); });
                    }
                }
                PageChanged?.Invoke();
            }
        }

        public int OffscreenPageLimit
        {
            get => limit;
            set { limit = Math.Max(1, value); if (populated) Populate(); }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) { listeners.Add(listener); }
        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) { listeners.Remove(listener); }
        public void ClearOnPageChangeListeners() { listeners.Clear(); }
        public void SetCurrentItem(int item) { SetCurrentItem(item, true); }

        /// <summary>
        /// smoothScroll is ignored in this stub, and only OnPageSelected is called. The real
        /// ViewPager also animates the change and reports OnPageScrolled and
        /// OnPageScrollStateChanged.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(adapter.Count - 1, item));
            if (item == current)
            {
                return;
            }
            current = item;
            if (populated)
            {
                Populate();
            }
            foreach (var l in listeners.ToArray())
            {
                l.OnPageSelected(item);
            }
            PageChanged?.Invoke();
        }

        void Populate()
        {
            if (adapter == null)
            {
                return;
            }
            populated = true;
            int count = adapter.Count;
            current = Math.Max(0, Math.Min(count - 1, current));
            for (int p = Math.Max(0, current - limit); p <= Math.Min(count - 1, current + limit); p++)
            {
                adapter.Instantiate(this, p);
            }
            adapter.FinishUpdate();
            adapter.SetPrimary(current);
        }

        public override bool OnTouchEvent(MotionEvent e) => base.OnTouchEvent(e);
        /// <summary>
        /// Always false in this stub, so drags are never intercepted and pages cannot be swiped.
        /// The real ViewPager intercepts horizontal drags to page between items.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent e) => false;
        public override bool CanScrollHorizontally(int direction) => adapter != null && (direction < 0 ? current > 0 : current < adapter.Count - 1);
        public virtual bool ExecuteKeyEvent(KeyEvent evt) => false;
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public interface IOnRefreshListener : IJavaObject
        {
            void OnRefresh();
        }

        IOnRefreshListener listener;
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        public void SetOnRefreshListener(IOnRefreshListener listener) { this.listener = listener; }
        /// <summary>
        /// The colour resources are ignored in this stub, whereas the support library applies them
        /// to the progress spinner.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds) { }
        /// <summary>
        /// The background colour is ignored in this stub, unlike the support library, which applies
        /// it to the spinner circle.
        /// </summary>
        public void SetProgressBackgroundColorSchemeResource(int colorRes) { }

        public void Pull()
        {
            Refreshing = true;
            listener?.OnRefresh();
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
