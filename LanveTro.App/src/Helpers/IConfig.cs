/*
 * Contract for app configuration and platform hooks: service and Bridania endpoints, version,
 * production flag, the selectable application modes with a settable current key, a settings store,
 * plus async native requests, a flashlight check and sending email to an address with a subject.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Settings.Abstractions;

namespace LanveTro.App.Helpers
{
    public interface IConfig
    {
        string ServiceUrl { get; }
        string BridaniaUrl { get; }
        string BridaniaShoppingCartDeepLink { get; }
        string SecretKey { get; }
        string Version { get; }
        bool IsProduction { get; }
        string FeedbackMailAddress { get; }
        string CentralWarehouseCode { get; }
        Task<bool> NativeRequest(string request);
        Task<bool> HasFlashLight();
        ApplicationMode CurrentApplicationMode { get; }
        IEnumerable<ApplicationMode> ApplicationModes { get; }
        ApplicationModeKey CurrentApplicationModeKey { get; set; }
        ISettings Settings { get; }
        void SendEmail(string emailAddress, string subject);
    }
}
