// Plain stand-ins for the outside services 002 starts: Firebase Analytics (events are written to the output),
// Play Services Tag Manager and App Center (they do nothing), and the Java key store.
using System;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();
        bool _enabled = true;

        public static FirebaseAnalytics GetInstance(Context context) => Instance;

        public void SetAnalyticsCollectionEnabled(bool enabled) => _enabled = enabled;

        public void LogEvent(string name, Bundle parameters)
        {
            if (_enabled)
                Console.WriteLine("[analytics] " + name + " " + (parameters?.ToString() ?? "{}"));
        }
    }
}

namespace Android.Gms.Common
{
    public class GoogleApiAvailability
    {
    }
}

namespace Android.Gms.Common.Apis
{
    public class GoogleApiClient
    {
    }
}

namespace Android.Gms.Tagmanager
{
    public class TagManagerClass
    {
        public static TagManagerClass GetInstance(Context context) => new TagManagerClass();
    }
}

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Security
{
    public class KeyStore
    {
        public interface ILoadStoreParameter
        {
        }

        public static string DefaultType => "BKS";

        public static KeyStore GetInstance(string type) => new KeyStore();

        /// <summary>
        /// The stand-in store holds no keys, so there is nothing to load.
        /// </summary>
        public void Load(ILoadStoreParameter param)
        {
        }
    }
}
