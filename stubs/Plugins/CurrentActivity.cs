// Stand-in for Plugin.CurrentActivity: CrossCurrentActivity.Current reports the host's current activity.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Application application);
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        Activity set;
        Application application;

        /// <summary>
        /// The host's current activity wins over an assigned one, unlike the plugin, whose getter
        /// returns the assigned activity.
        /// </summary>
        public Activity Activity { get => Host.CurrentActivity ?? set; set => set = value; }
        public Context AppContext => application ?? Activity?.ApplicationContext;
        public void Init(Application application) { this.application = application; }
        public void Init(Activity activity, Bundle bundle) { set = activity; application = application ?? activity.ApplicationContext as Application; }
    }
}
