/*
 * Runs a camera barcode scanner and turns an accepted scan into a popup, and from there into
 * navigation to an article. Each scan result goes to the view model's ScanCommand. The view model
 * answers through messaging-center messages that this page subscribes to: show the popup, show a
 * permission alert, or update the flash button. The popUpIsOpen flag and the scanner's IsAnalyzing
 * switch together hold back further scans while a popup is open, and the popup's Disappearing
 * handler restores both. Message subscriptions and the scan handler are attached when the page
 * appears and detached when it disappears.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using Xamvvm;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace LanveTro.App.Page
{
    public partial class ScannerPage : BaseContentPage, IBasePage<ScannerPageViewModel>
    {
        readonly IConfig _config;
        readonly IMessagingCenter _mc;

        /// <summary>
        /// Drawn over the camera view. Its flash button toggles the torch and starts out visible
        /// only when the scanner reports a torch.
        /// </summary>
        readonly ZXingDefaultOverlay overlay;
        /// <summary>
        /// True from the moment a scan is handed to the view model until the popup page disappears.
        /// Scan results that arrive in between are dropped.
        /// </summary>
        bool popUpIsOpen = false;
        public ScannerPage(IMessagingCenter mc, IConfig config) : base(true)
        {
            InitializeComponent();
            _mc = mc;
            _config = config;
            Subscribe();

            overlay = new ZXingDefaultOverlay
            {
                TopText = "Houd de telefoon bij de barcode",
                BottomText = "Scannen gaat automatisch. Raak eventueel het scherm aan om te focussen.",
                ShowFlashButton = Zxing.HasTorch
            };

            overlay.FlashButtonClicked += (sender, e) =>
            {
                Zxing.IsTorchOn = !Zxing.IsTorchOn;
            };
            // The overlay binds to its own properties, so later changes to ShowFlashButton, such
            // as the one made for SetFlashLight, reach its view.
            overlay.BindingContext = overlay;
            Grid.Children.Add(overlay);
            Zxing.IsAnalyzing = true;
            Zxing.IsScanning = true;
        }

        ScannerPageViewModel VM => (ScannerPageViewModel)BindingContext;

        protected override void OnAppearing()
        {
            VM.TrackGA();
            base.OnAppearing();

            // Removed again in OnDisappearing, so each appearance has one handler.
            Zxing.OnScanResult += Zxing_OnScanResult;

            // Subscribe is already called from the constructor, but it unsubscribes first, so
            // calling it again does not register each message twice.
            Subscribe();
            Device.BeginInvokeOnMainThread(() => 
            {
                // Refocuses the camera every four seconds while scanning is on. Returning false
                // once IsScanning is off, as OnDisappearing sets it, ends the timer.
                Device.StartTimer(new TimeSpan(0, 0, 0, 4), () =>
                 {
                     if (Zxing.IsScanning)
                     {
                         Zxing.AutoFocus();
                         return true;
                     }
                     return false;
                 });

                Zxing.IsScanning = true;
                Zxing.IsAnalyzing = true;

                // Turns off auto-rotation and extra-effort decoding, expects a clean barcode
                // image, and keeps the delays between analysed frames and between scans short.
                Zxing.Options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = false,
                    TryHarder = false,
                    PureBarcode = true,
                    DelayBetweenAnalyzingFrames = 5,
                    DelayBetweenContinuousScans = 5
                };
            });
        }

        protected override void OnDisappearing()
        {
            Unsubscribe();
            Zxing.OnScanResult -= Zxing_OnScanResult;
            Zxing.IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Only a result that arrives while no popup is open reaches ScanCommand. The Disappearing
        /// handler set up under ShowPopup clears the flag again.
        /// </summary>
        void Zxing_OnScanResult(ZXing.Result result)
        {
            if (!popUpIsOpen)
            {
                VM.ScanCommand.Execute(result);
                popUpIsOpen = true; 
            }
        }


        /// <summary>
        /// Shows the alert on the main thread and asks the view model to redirect only after the
        /// user has closed it.
        /// </summary>
        void PermissionNeededMessage(ScannerPageViewModel vm, string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Toegang geweigerd", message, "Sluit");
                await vm.RedirectAfterNoPermission();
            });
        }

        /// <summary>
        /// The work is queued on the main thread. Removing the old subscriptions first leaves this
        /// page with exactly one handler per message.
        /// </summary>
        void Subscribe() =>
            Device.BeginInvokeOnMainThread(() =>
            {
                Unsubscribe();

            // The payload is the scanned article number. A fresh popup page is created with its
            // view model's Code set to that number, and analysing is paused while the popup is
            // shown.
            _mc.Subscribe<ScannerPageViewModel, string>(this, "ShowPopup", (sender, articleNumber) =>
            Device.BeginInvokeOnMainThread(async () =>
            {
                var popupPage = this.GetPageAsNewInstance<ScannerPopupPageViewModel>();

                popupPage.GetPageModel().Code = articleNumber;

                    ((Xamarin.Forms.Page)popupPage).Disappearing += (s, e) => 
                    { 
                        Device.BeginInvokeOnMainThread(()=> { 
                            Zxing.IsAnalyzing = true; 
                            popUpIsOpen = false; 
                        }); 
                    };
                    Zxing.IsAnalyzing = false;
                await Navigation.PushPopupAsync((PopupPage)popupPage);
            }));

            _mc.Subscribe<ScannerPageViewModel, string>(this, "PermissionNeeded", (sender, args) =>
            {
                PermissionNeededMessage(sender, args);
            });

            // Shows the flash button only when the config reports a flashlight, replacing the
            // HasTorch value set in the constructor.
            _mc.Subscribe<ScannerPageViewModel>(this, "SetFlashLight", async sender =>
            {
                overlay.ShowFlashButton = await _config.HasFlashLight();

            });


            // Sent by the popup's view model. Analysing stops and the popup is closed before
            // navigating, so the navigation starts from this page.
            _mc.Subscribe<ScannerPopupPageViewModel, Article>(this, "OpenArticle", async (sender, article) =>
            {
                Zxing.IsAnalyzing = false;
                await Navigation.PopPopupAsync();
                await VM.NavigateToArticle(article);
            });
            });

        /// <summary>
        /// The message names and type parameters must match those used in Subscribe, or the
        /// subscription is not removed.
        /// </summary>
        void Unsubscribe()
        {
            _mc.Unsubscribe<ScannerPopupPageViewModel, Article>(this, "OpenArticle");
            _mc.Unsubscribe<ScannerPageViewModel>(this, "SetFlashLight");
            _mc.Unsubscribe<ScannerPageViewModel, string>(this, "PermissionNeeded");
            _mc.Unsubscribe<ScannerPageViewModel, string>(this, "ShowPopup");
        }
    }
}
