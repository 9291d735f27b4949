// Plain stand-in for Mono.Android's application, context, package, preference and main-loop types: only what 002
// and the host call. The device's storage is a folder: $ANDROID_STANDIN_DATA, else ~/.local/share/android-standin.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Resource ids are fixed in the stand-in, so there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// Answers from the app's AndroidManifest.xml, which the build puts beside the program.
    /// </summary>
    public class PackageManager
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Lazy<XElement> Manifest =
            new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

        internal static string PackageName => (string)Manifest.Value.Attribute("package");

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = (string)Manifest.Value.Attribute(AndroidNs + "versionName") };
        }

        /// <summary>
        /// The stand-in device has no camera, flash or other optional hardware.
        /// </summary>
        public bool HasSystemFeature(string name) => false;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Looks the id up in the app's Resource class, as the resource table built from Resources/ would;
        /// 0 when there is none.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var resourceType = Android.App.Application.Context.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null);
            var group = resourceType?.GetNestedType(char.ToUpperInvariant(defType[0]) + defType.Substring(1));
            return group?.GetField(name)?.GetValue(null) is int id ? id : 0;
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public abstract class Context
    {
        internal static string DataDirectory => Path.Combine(
            Environment.GetEnvironmentVariable("ANDROID_STANDIN_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android-standin"),
            PackageManager.PackageName);

        public string PackageName => PackageManager.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Resources Resources { get; } = new Resources();

        public Context ApplicationContext => Android.App.Application.Context;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(Path.Combine(DataDirectory, "shared_prefs", name + ".json"));
        }

        /// <summary>
        /// Preferences kept as one JSON object per file; the values are stored as text. Reads and commits from
        /// any thread are serialised, as Android's preferences are safe to use from any thread.
        /// </summary>
        class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
        {
            static readonly object FileLock = new object();
            readonly string _file;
            readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

            public SharedPreferences(string file)
            {
                _file = file;
            }

            Dictionary<string, string> Load()
            {
                lock (FileLock)
                {
                    return File.Exists(_file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file))
                        : new Dictionary<string, string>();
                }
            }

            public string GetString(string key, string defValue) => Load().TryGetValue(key, out var value) ? value : defValue;

            public int GetInt(string key, int defValue) => int.Parse(GetString(key, defValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

            public bool GetBoolean(string key, bool defValue) => bool.Parse(GetString(key, defValue.ToString()));

            public ISharedPreferencesEditor Edit() => new SharedPreferences(_file);

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value) => PutString(key, value.ToString(CultureInfo.InvariantCulture));

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => PutString(key, value.ToString());

            public ISharedPreferencesEditor Remove(string key) => PutString(key, null);

            public bool Commit()
            {
                lock (FileLock)
                {
                    var values = Load();
                    foreach (var change in _changes)
                    {
                        if (change.Value == null)
                            values.Remove(change.Key);
                        else
                            values[change.Key] = change.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(_file));
                    File.WriteAllText(_file, JsonSerializer.Serialize(values));
                }
                _changes.Clear();
                return true;
            }
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public override string ToString() => "{" + string.Join(", ", _values.Select(v => v.Key + "=" + v.Value)) + "}";
    }

    /// <summary>
    /// The main thread's message loop: actions posted to it run one at a time on the thread that runs the loop,
    /// which is then the main thread. An action that throws ends the loop, as an uncaught exception ends an app.
    /// </summary>
    public sealed class Looper
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly SynchronizationContext _context;
        Thread _thread;
        bool _quit;

        Looper()
        {
            _context = new LooperSynchronizationContext(this);
        }

        public static Looper MainLooper { get; private set; }

        /// <summary>
        /// Starts a new main loop; what was posted to an earlier one never runs.
        /// </summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper();
        }

        /// <summary>
        /// Runs the main loop on this thread until Quit.
        /// </summary>
        public static void Loop()
        {
            MainLooper.RunUntil(() => false, Timeout.InfiniteTimeSpan);
        }

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        public void Post(Action action)
        {
            _queue.Add(action);
        }

        public void Quit()
        {
            Post(() => _quit = true);
        }

        /// <summary>
        /// Runs posted actions on this thread until the condition holds, Quit is called or the time is up;
        /// returns whether the condition holds.
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var previous = SynchronizationContext.Current;
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                var deadline = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
                while (!condition() && !_quit)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    if (_queue.TryTake(out var action, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50)))
                        action();
                }
                return condition();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    /// <summary>
    /// Android creates one application object per process before any activity; Context is that object.
    /// </summary>
    public class Application : Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Context = this;
        }

        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// With nothing left to go back to, the activity closes and the app goes to the background.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Console.WriteLine("[activity] back: the activity closes");
        }
    }

    /// <summary>
    /// How the system drives an activity's life cycle.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
    }
}
