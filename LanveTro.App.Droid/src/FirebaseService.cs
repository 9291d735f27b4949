/*
 * Logs analytics events to Firebase Analytics for shared code through the dependency service, and
 * is also available to platform code as a lazily created singleton. Initialize must run at startup
 * to switch collection on. SendEvent then logs an event name with its string parameters packed
 * into a Bundle.
 */
using Firebase.Analytics;
using Android.Gms.Common.Apis;
using Android.Gms.Common;
using Android.OS;
using Android.Content;
using Android.App;
using System.Collections.Generic;
using LanveTro.App.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(LanveTro.App.Droid.FirebaseService))]
namespace LanveTro.App.Droid
{
    public class FirebaseService : IFirebaseService
    {
        private static FirebaseService instance;

        public static FirebaseService GetFirebaseServiceInstance()
        {
            return instance ?? (instance = new FirebaseService());
        }

        public static void Initialize(Context context)
        {
            var analytics = FirebaseAnalytics.GetInstance(context.ApplicationContext);
            analytics.SetAnalyticsCollectionEnabled(true);
        }

        public void SendEvent(string eventId, IDictionary<string, string> parameters)
        {
            var analytics = FirebaseAnalytics.GetInstance(global::Android.App.Application.Context);
            // A null dictionary logs the event with no parameters; otherwise each key and value
            // becomes a string entry in the bundle.
            if (parameters == null)
            {
                analytics.LogEvent(eventId, null);
                return;
            }

            Bundle bundle = new Bundle();
            foreach (var param in parameters)
            {
                bundle.PutString(param.Key, param.Value);
            }

            analytics.LogEvent(eventId, bundle);
        }
    }
}
