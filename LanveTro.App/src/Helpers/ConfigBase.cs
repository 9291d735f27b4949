using System.Collections.Generic;
using System.Linq;
using Autofac;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace LanveTro.App.Helpers
{
    /// <summary>
    /// The platform-independent part of IConfig. The addresses follow the current application mode, whose key
    /// is kept in Settings. Only Development's service address is real (the local stand-in server); the
    /// production and test addresses and the secret are placeholders.
    /// </summary>
    public abstract class ConfigBase
    {
        const string ApplicationModeKeySetting = "ApplicationModeKey";

#if DEBUG
        const ApplicationModeKey DefaultApplicationModeKey = ApplicationModeKey.Development;
#else
        const ApplicationModeKey DefaultApplicationModeKey = ApplicationModeKey.Production;
#endif

        static readonly ApplicationMode[] Modes =
        {
            new ApplicationMode(ApplicationModeKey.Production, "https://api.lanvetro.example/api/", "https://webshop.example/"),
            new ApplicationMode(ApplicationModeKey.Test, "https://test-api.lanvetro.example/api/", "https://test.webshop.example/"),
            new ApplicationMode(ApplicationModeKey.Development, "http://localhost:5080/api/", "https://dev.webshop.example/")
        };

        /// <summary>
        /// The built container, set by App once every page and service is registered.
        /// </summary>
        public static IContainer Container { get; set; }

        public IEnumerable<ApplicationMode> ApplicationModes => Modes;

        public ApplicationModeKey CurrentApplicationModeKey
        {
            get => (ApplicationModeKey)Settings.GetValueOrDefault(ApplicationModeKeySetting, (int)DefaultApplicationModeKey);
            set => Settings.AddOrUpdateValue(ApplicationModeKeySetting, (int)value);
        }

        public ApplicationMode CurrentApplicationMode => Modes.Single(m => m.Key == CurrentApplicationModeKey);

        public bool IsProduction => CurrentApplicationModeKey == ApplicationModeKey.Production;

        public string ServiceUrl => CurrentApplicationMode.ServiceUrl;

        public string BridaniaUrl => CurrentApplicationMode.BridaniaUrl;

        public string BridaniaShoppingCartDeepLink => BridaniaUrl + "Winkelwagen";

        public string SecretKey => "lanvetro-app-secret-placeholder";

        public string FeedbackMailAddress => "app-feedback@lanvetro.example";

        public string CentralWarehouseCode => "CM";

        public ISettings Settings => CrossSettings.Current;

        public void SendEmail(string emailAddress, string subject)
        {
            Email.ComposeAsync(subject, string.Empty, emailAddress);
        }
    }
}
