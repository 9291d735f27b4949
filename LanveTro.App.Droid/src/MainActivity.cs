/*
 * Main Android activity that starts the Forms app and its plugins, then hands platform callbacks
 * to them. OnCreate starts crash and analytics reporting first, sets the tab and toolbar layouts
 * before Forms initializes, initializes the plugins, and loads the shared App last. Unhandled
 * managed exceptions are sent to Firebase as an "Exception" event, permission results go to the
 * permissions plugin, and the back button passes through the popup plugin first.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Plugin.Permissions;
using Android.Views;
using Android.Graphics;
using Java.Lang;
using System.Linq.Expressions;
using Android.Content;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Android.Gms.Tagmanager;

namespace LanveTro.App.Droid
{
    /// <summary>
    /// The activity handles screen size and orientation changes itself instead of being recreated,
    /// so the loaded Forms app survives rotation.
    /// </summary>
    [Activity(Label = "Lanvetro", Theme = "@style/BridaniaAppTheme", ConfigurationChanges = (ConfigChanges.ScreenSize | ConfigChanges.Orientation))]
    public class MainActivity : FormsAppCompatActivity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
            AppCenter.Start("APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));

            base.OnCreate(savedInstanceState);

            // These layouts must be assigned before Forms.Init and LoadApplication so the app
            // compat renderers use the custom tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            Rg.Plugins.Popup.Popup.Init(this, savedInstanceState);
            FirebaseService.Initialize(this);
            TagManagerClass.GetInstance(this);
            LoadApplication(new App());
            // The handler is attached only after the app has loaded, so exceptions thrown earlier
            // in OnCreate are not forwarded.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var firebaseService = FirebaseService.GetFirebaseServiceInstance();
            // The exception text and the terminating flag are both sent as strings, because
            // SendEvent accepts only string parameters.
            firebaseService.SendEvent("Exception", new Dictionary<string, string>() { { "Exception", e.ExceptionObject.ToString() }, { "IsTerminating", e.IsTerminating.ToString() } });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // The plugin receives the result before the base activity does.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            // The base back handling is passed to the popup plugin as the action it runs when it
            // does not handle the press itself.
            Rg.Plugins.Popup.Popup.SendBackPressed(() => base.OnBackPressed());
        }
    }
}
