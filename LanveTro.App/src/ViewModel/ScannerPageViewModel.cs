/*
 * Drives the barcode scanner page. On iOS the constructor waits for a native camera-permission
 * request and then sends either a permission-needed message or a flashlight message, while other
 * platforms get the flashlight message at once. Scan results are trimmed and sent as a popup
 * message, and further methods push an article detail page, pop the scanner page when permission
 * is missing and log an analytics event.
 */
namespace LanveTro.App.ViewModel
{
    using Helpers;
    using Model;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Device = Xamarin.Forms.Device;
    using Xamvvm;
    using ZXing;

    public class ScannerPageViewModel : BasePageModel
    {
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;

        public ScannerPageViewModel(IMessagingCenter mc, IConfig config, IFirebaseConnect firebaseConnect)
        {
            _mc = mc;
            _firebaseConnect = firebaseConnect;
            if (Device.RuntimePlatform == Device.iOS)
            {
                config.NativeRequest("CameraPermision").ContinueWith(s =>
                {
                    if (!s.Result)
                    {
                        _mc.Send(this, "PermissionNeeded", "Geef de applicatie toegang tot de camera in de instellingen.");
                    }
                    else
                    {
                        _mc.Send(this, "SetFlashLight");
                    }
                });
            }
            else
            {
                _mc.Send(this, "SetFlashLight");
            }
        }

        public ScannerPopupPageViewModel ArticleVM
        {
            get => GetField<ScannerPopupPageViewModel>();
            set => SetField(value);
        }

        public string BottomText
        {
            get => GetField<string>();
            set => SetField(value);
        }

        public string PageTitle
        {
            get => "Barcode scannen";
        }

        public ICommand ScanCommand => new Command(
            (o) =>
            {
                // Parameters that are not a scan Result are ignored; leading zeros are stripped
                // only from codes longer than seven characters, so 00012345 becomes 12345 while
                // 0012345 is kept as is.
                if (o is Result result)
                {
                    //remove first auto number '0' because the number from the serviceline doesnt start with 0
                    _mc.Send(this, "ShowPopup", result.Text.Length > 7 ? result.Text.TrimStart('0') : result.Text);
                }
            });

        public async Task NavigateToArticle(Article article)
        {
            var page = this.GetPageAsNewInstance<ArticleDetailPageViewModel>();
            // The new detail page receives the article through the initializer callback; animation
            // is requested on every platform except UWP.
            await this.PushPageAsync(page, (model) =>
            {
                model.Article = article;
            }, Device.RuntimePlatform != Device.UWP);
        }

        public async Task RedirectAfterNoPermission()
        {
            await this.PopPageAsync(true);
        }

        public void TrackGA()
        {
            _firebaseConnect.SendEvent("Barcode scannen");
        }
    }
}
