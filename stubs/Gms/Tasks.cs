// Stand-in for Google Play services base/tasks (Android.Gms.Tasks, Android.Gms.Common): a Task that hands its result to success listeners.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Sys = System.Threading.Tasks;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public class Task : Java.Lang.Object
    {
        static readonly List<Sys.Task> deliveries = new List<Sys.Task>();
        readonly Sys.Task<Java.Lang.Object> work;

        public Task(Sys.Task<Java.Lang.Object> work) { this.work = work; }
        public static Task FromResult(Java.Lang.Object result) => new Task(Sys.Task.FromResult(result));

        public bool IsComplete => work.IsCompleted;
        public bool IsSuccessful => work.Status == Sys.TaskStatus.RanToCompletion;
        public Java.Lang.Object Result => work.Result;

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            // The listener runs on the default thread pool, not the main thread as in Play
            // services.
            var delivery = work.ContinueWith(t =>
            {
                if (t.Status == Sys.TaskStatus.RanToCompletion)
                    listener.OnSuccess(t.Result);
            }, Sys.TaskScheduler.Default);
            lock (deliveries)
                deliveries.Add(delivery);
            return this;
        }

        /// <summary>
        /// The activity is ignored; Play services removes the listener at the activity's onStop.
        /// </summary>
        public Task AddOnSuccessListener(Activity activity, IOnSuccessListener listener) => AddOnSuccessListener(listener);

        public static Sys.Task WhenListenersDone() { lock (deliveries) return Sys.Task.WhenAll(deliveries.ToList()); }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }
}
