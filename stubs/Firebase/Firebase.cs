// Stand-in for Firebase (Firebase.Analytics, Firebase.Iid, Firebase.Messaging): recorded analytics, a generated instance-id token, the messaging service and RemoteMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Tasks = System.Threading.Tasks;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        static readonly List<AnalyticsEvent> events = new List<AnalyticsEvent>();
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();
        static readonly string appInstanceId = Guid.NewGuid().ToString("N");

        public static FirebaseAnalytics GetInstance(Context context) => instance;
        public static IList<AnalyticsEvent> Events { get { lock (events) return events.ToList(); } }
        public static void ClearEvents() { lock (events) events.Clear(); }

        /// <summary>
        /// Events are only kept in a static in-process list that the Events property copies out,
        /// unlike Firebase Analytics, which batches events and uploads them.
        /// </summary>
        public void LogEvent(string name, Bundle parameters)
        {
            lock (events)
                events.Add(new AnalyticsEvent(name, parameters));
        }

        public Android.Gms.Tasks.Task GetAppInstanceId() => Android.Gms.Tasks.Task.FromResult(new Iid.InstanceIdResult(appInstanceId, appInstanceId));
    }

    public class AnalyticsEvent
    {
        public AnalyticsEvent(string name, Bundle parameters) { Name = name; Parameters = parameters; Time = DateTime.Now; }
        public string Name { get; }
        public Bundle Parameters { get; }
        public DateTime Time { get; }
    }
}

namespace Firebase.Iid
{
    public interface IInstanceIdResult
    {
        string Id { get; }
        string Token { get; }
    }

    public class InstanceIdResult : Java.Lang.Object, IInstanceIdResult
    {
        public InstanceIdResult(string id, string token) { Id = id; Token = token; }
        public string Id { get; }
        public string Token { get; }
        public string GetToken() => Token;
        public override string ToString() => Token;
    }

    public class FirebaseInstanceId
    {
        static readonly Random random = new Random();
        static FirebaseInstanceId instance;
        InstanceIdResult result;

        public static FirebaseInstanceId Instance => instance ?? (instance = new FirebaseInstanceId());

        static string RandomText(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
            lock (random)
                return new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
        }

        /// <summary>
        /// The token is made up locally from random characters and cached for the life of the
        /// instance, unlike Firebase, which obtains its token from the messaging servers.
        /// </summary>
        public Android.Gms.Tasks.Task GetInstanceId()
        {
            if (result == null)
            {
                string id = RandomText(11);
                result = new InstanceIdResult(id, id + ":APA91b" + RandomText(134));
            }
            var r = result;
            return new Android.Gms.Tasks.Task(Tasks.Task.Run(() => (Java.Lang.Object)r));
        }

        public string Token => result?.Token;
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
        internal override void HandleWork(Intent work) { OnMessageReceived(new RemoteMessage(null, work.Extras.KeySet().ToDictionary(k => k, k => work.GetStringExtra(k)))); }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(string to, IDictionary<string, string> data) { To = to; Data = data; }
        public IDictionary<string, string> Data { get; }
        public string To { get; }

        public class Builder
        {
            readonly string to;
            readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public Builder(string to) { this.to = to; }
            public Builder AddData(string key, string value) { data[key] = value; return this; }
            public RemoteMessage Build() => new RemoteMessage(to, new Dictionary<string, string>(data));
        }
    }
}
