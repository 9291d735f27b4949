// Plain stand-ins for the Android halves of Xamarin.Essentials, ZXing.Net.Mobile.Forms, Rg.Plugins.Popup,
// Plugin.Permissions and Plugin.Settings: only what 002 and the plugin replacements in stubs/Libraries call.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.Permissions.Abstractions;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Xamarin.Essentials' own Android part cannot run here, so there is nothing to initialise.
    /// </summary>
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    /// <summary>
    /// There is no camera renderer to register.
    /// </summary>
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Shows a popup when it is pushed and hides it when it is removed.
        /// </summary>
        public static void Init(Context context, Bundle bundle)
        {
            PopupNavigation.Instance.Pushed -= OnPushed;
            PopupNavigation.Instance.Pushed += OnPushed;
            PopupNavigation.Instance.Popped -= OnPopped;
            PopupNavigation.Instance.Popped += OnPopped;
        }

        /// <summary>
        /// The topmost popup gets the back press first and closes unless it handles it; without a popup the
        /// handler runs. Returns whether a popup took the press.
        /// </summary>
        public static bool SendBackPressed(System.Action backPressedHandler = null)
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!popup.SendBackButtonPressed())
                PopupNavigation.Instance.RemovePageAsync(popup);
            return true;
        }

        static void OnPushed(object sender, PopupNavigationEventArgs e) => FormsPlatform.Show(e.Page);

        static void OnPopped(object sender, PopupNavigationEventArgs e) => FormsPlatform.Hide(e.Page);
    }
}

namespace Plugin.Permissions
{
    /// <summary>
    /// The stand-in device has no user to ask, so every request is answered at once with "denied".
    /// </summary>
    public class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> _statuses = new Dictionary<Permission, PermissionStatus>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            => Task.FromResult(_statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            foreach (var permission in permissions)
                _statuses[permission] = PermissionStatus.Denied;
            return Task.FromResult(permissions.ToDictionary(p => p, p => _statuses[p]));
        }

        /// <summary>
        /// Requests are answered at once, so no result arrives later from the system.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.Settings
{
    /// <summary>
    /// The settings live in the app's default shared preferences.
    /// </summary>
    public class SettingsImplementation : ISettings
    {
        static ISharedPreferences Preferences =>
            Application.Context.GetSharedPreferences(Application.Context.PackageName + "_preferences", FileCreationMode.Private);

        public string GetValueOrDefault(string key, string defaultValue) => Preferences.GetString(key, defaultValue);

        public bool GetValueOrDefault(string key, bool defaultValue) => Preferences.GetBoolean(key, defaultValue);

        public int GetValueOrDefault(string key, int defaultValue) => Preferences.GetInt(key, defaultValue);

        public bool AddOrUpdateValue(string key, string value) => Preferences.Edit().PutString(key, value).Commit();

        public bool AddOrUpdateValue(string key, bool value) => Preferences.Edit().PutBoolean(key, value).Commit();

        public bool AddOrUpdateValue(string key, int value) => Preferences.Edit().PutInt(key, value).Commit();
    }
}
