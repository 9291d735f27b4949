/*
 * Android side of the shared configuration interface, registered with the Xamarin.Forms dependency
 * service so shared code can resolve it. The constructor reads the app version from the package
 * manager. HasFlashLight answers from the system feature list, and NativeRequest handles named
 * platform requests. The remaining interface members are explicit implementations that forward to
 * the inherited base values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using LanveTro.App.Helpers;
using Plugin.Settings.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(LanveTro.App.Droid.Config))]
namespace LanveTro.App.Droid
{
    public class Config : ConfigBase, IConfig
    {
        public Config() : base()
        {
            // The version name is read once per instance from the installed package info with
            // flags 0, and the private setter keeps it fixed afterwards.
            this.Version = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName,0).VersionName;
        }
        public Task<bool> HasFlashLight()
        {
            // The feature check is synchronous, so its result is wrapped in an already completed
            // task to fit the async interface.
            return Task.FromResult<bool>(Android.App.Application.Context.PackageManager.HasSystemFeature("android.hardware.camera.flash"));
        }

        public string Version { get; private set; }

        public Task<bool> NativeRequest(string request)
        {
            // Only "ToastBackButton" does anything; any other request string is ignored and still
            // reports true.
            switch (request)
            {
                case "ToastBackButton":
                    // The cast requires the application context to be MainApplication; any other
                    // context type throws here.
                    var app = (MainApplication)Android.App.Application.Context;
                    var toast = Toast.MakeText(app, "Klik 2 keer om de applicatie af te sluiten", ToastLength.Short);
                    toast.Show();
                    break;
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Callers using the interface get the same values as ConfigBase.
        /// </summary>
        bool IConfig.IsProduction => base.IsProduction;

        string IConfig.FeedbackMailAddress => base.FeedbackMailAddress;

        string IConfig.CentralWarehouseCode => base.CentralWarehouseCode;

        ApplicationMode IConfig.CurrentApplicationMode => base.CurrentApplicationMode;

		IEnumerable<ApplicationMode> IConfig.ApplicationModes => base.ApplicationModes;

		ApplicationModeKey IConfig.CurrentApplicationModeKey { get => base.CurrentApplicationModeKey ; set => base.CurrentApplicationModeKey = value ; }

		ISettings IConfig.Settings => base.Settings;
	}
}
