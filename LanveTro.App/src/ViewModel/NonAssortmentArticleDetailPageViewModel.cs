/*
 * Backs a popup that shows a non-assortment article and lets the user jump to a device that uses
 * it. Assigning Article starts a background load of the full article, wrapped in
 * NotifyTaskCompletion. When that load reports success, the handler copies selected data onto the
 * shown Article, clears price and stock fields, loads the image, refreshes the bindings and sends
 * an analytics event. The device picker is built from the article's device parts. Picking a device
 * loads it, sends a "navArticles" message to open the articles page for it, and closes all popups.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;
using LanveTro.App.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;
using Device = LanveTro.App.Model.Device;
using static LanveTro.App.Helpers.ExtensionMethods;

namespace LanveTro.App.ViewModel
{
    public class NonAssortmentArticleDetailPageViewModel : BasePageModel
    {
        private readonly IArticleService _articleService;
        private readonly IAuthenticationService _auth;
        private readonly IDeviceService _deviceService;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;
        /// <summary>
        /// Rebuilt on every read of DevicesForPicker, so a value stored through the setter is
        /// replaced on the next read.
        /// </summary>
        private List<string> _devicesForPicker;
        /// <summary>
        /// Stays false until SetAllowDevice's 100 ms delay has passed after Article was set.
        /// Selections made before then are stored but do not navigate.
        /// </summary>
        private bool _allowNavigateToDevice;
        /// <summary>
        /// Placeholder entry that SelectedDeviceItem accepts without ever navigating.
        /// </summary>
        private const string DefaultDevice = "Kies een apparaat";
        private NotifyTaskCompletion<ShoppingCartItem> ShoppingCartItemRetriever;

        public NonAssortmentArticleDetailPageViewModel(IArticleService articleService
            , IDeviceService deviceService
            , IMessagingCenter mc
            , IAuthenticationService auth
            , IFirebaseConnect firebaseConnect)
        {
            _firebaseConnect = firebaseConnect;
            _auth = auth;
            _articleService = articleService;
            _deviceService = deviceService;
            _mc = mc;
            // Returns at once while Article is null. The Article setter starts the same load when
            // a value arrives.
            Init();
        }

        public Article Article
        {
            get => GetField<Article>();
            set
            {
                SetField(value);
                // The FullArticle check means only the first non-null assignment starts a fetch.
                // Later assignments keep the existing load.
                if (value != null && FullArticle == null)
                {
                    FullArticle = new NotifyTaskCompletion<Article>(LoadArticleData(value.BrandCode, value.SupplierNumber));
                    FullArticle.PropertyChanged += FullArticle_PropertyChanged;
                }
                // Fire-and-forget: each assignment starts another delay that sets the flag.
                SetAllowDevice();
            }
        }

        public ICommand CloseCommand
        {
            // When nothing was stored, each read creates a new command that closes this popup.
            // That command is not saved.
            get => GetField<ICommand>() ?? new Command(async o => await this.PopPopupAsync());
            set => SetField(value);
        }

        public ICommand CloseImageCommand => new Command(o =>
        {
            ShowImage = false;
        });

        public List<string> DevicesForPicker
        {
            get
            {
                _devicesForPicker = new List<string>();
                if (Article == null)
                    return _devicesForPicker;

                // Example: three device parts and no selection give the placeholder plus three
                // entries. A single part gives just that entry, with no placeholder.
                if ((Article.DevicePartArticles != null && Article.DevicePartArticles.Count > 1)
                    && SelectedDeviceItem == null)
                {
                    _devicesForPicker.Add(DefaultDevice);
                    // Setting the placeholder passes the setter's null check but never triggers
                    // navigation.
                    SelectedDeviceItem = DefaultDevice;
                }
                
                Article.DevicePartArticles?.Select(p => $"{p.BrandCode} - {p.DeviceName}").ToList().ForEach(p =>
                {
                    _devicesForPicker.Add(p);
                });                

                return _devicesForPicker;
            }
            set { _devicesForPicker = value; }
        }

        public NotifyTaskCompletion<Article> FullArticle
        {
            get => GetField<NotifyTaskCompletion<Article>>();
            set => SetField(value);
        }

        public NotifyTaskCompletion<Device> NavigateDevice
        {
            get => GetField<NotifyTaskCompletion<Device>>();
            set => SetField(value);
        }

        public ICommand NavigateToDevice => new Command(o =>
        {
            // Relies on the "brand - device" format built in DevicesForPicker: parts[0] is the
            // brand code and parts[1] is the device name.
            var parts = SelectedDeviceItem.Split(new string[] { " - " }, StringSplitOptions.None);
            var brandCode = parts[0];
            var deviceName = parts[1];
            // The handler reacts once the wrapped load completes successfully.
            NavigateDevice = new NotifyTaskCompletion<Device>(LoadDeviceData(brandCode, deviceName));
            NavigateDevice.PropertyChanged += NavigateDevice_PropertyChanged;
        });

        public ICommand OpenImageCommand => new Command(o =>
        {
            // The image overlay only opens when a large image exists.
            if (Article.ImageSourceBig != null)
            {
                ShowImage = true;
            }
        });

        public List<BasePageModel> PageViewModels
        {
            get => GetField<List<BasePageModel>>();
            set => SetField(value);
        }

        public string SelectedDeviceItem
        {
            get => GetField<string>();
            set
            {
                // A null from the picker is ignored, so the previous selection is kept.
                if (value == null)
                    return;

                SetField(value);
                // Navigation needs a real device entry and the expired delay.
                if (value != DefaultDevice && _allowNavigateToDevice)
                    NavigateToDevice.Execute(null);
            }
        }

        public bool ShowImage
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        public bool ArticleDiscontinuedBySupplier
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        public void Init()
        {
            if (Article == null)
                return;

            if (FullArticle == null)
            {
                FullArticle = new NotifyTaskCompletion<Article>(LoadArticleData(Article.BrandCode, Article.SupplierNumber));
                FullArticle.PropertyChanged += FullArticle_PropertyChanged;
            }
        }

        private async void FullArticle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of IsSuccessfullyCompleted is handled. On failure, the handler stays
            // attached and does nothing.
            if (e.PropertyName != nameof(FullArticle.IsSuccessfullyCompleted))
                return;

            // Unsubscribing makes the copy below run at most once per load.
            FullArticle.PropertyChanged -= FullArticle_PropertyChanged;

            // A null result leaves the shown Article untouched.
            if (FullArticle.Result == null)
                return;

            // Price, stock, order unit and several text fields are set to zero or empty.
            // Description, numbers, brand, device parts and status come from the loaded article.
            Article.GrossPrice = 0;
            Article.CustomerPrice = 0;
            Article.Stock = 0;
            Article.HasStock = false;
            Article.HasStockWarning = false;
            Article.RevisionArticles = null;
            Article.Description = FullArticle.Result.Description;
            Article.Gtin = "";
            Article.IsServiceArticle = false;
            Article.SupplierNumber = FullArticle.Result.SupplierNumber;
            Article.BrandCode = FullArticle.Result.BrandCode;
            Article.OrderUnit = 0;
            // Each device part is copied into a new object. The list stays null when the result
            // has no parts.
            Article.DevicePartArticles = FullArticle.Result.DevicePartArticles?.Select(a => new DevicePartArticle()
            {
                Article = a.Article,
                ArticleNumber = a.ArticleNumber,
                BrandCode = a.BrandCode,
                DeviceName = a.DeviceName,
                DevicePart = a.DevicePart,
                PartCode = a.PartCode,
                PartNumber = a.PartNumber
            })?.ToList();
            Article.ArticleNumberOriginal = "";
            Article.DeliveryTime = "";
            // True only when more than one device part exists.
            Article.IsInMultipleDevices = Article.DevicePartArticles != null && Article.DevicePartArticles.Count > 1;
            // The image is awaited before the notifications below, so the refreshed view already
            // has it.
            Article.ItemImage = await _articleService.GetItemImage(Article.BrandCode, Article.SupplierNumber);
            Article.ProductStatus = FullArticle.Result.ProductStatus;
            // ProductStatus is a flag set; any overlap with DiscontinuedBySupplier marks the part
            // discontinued.
            ArticleDiscontinuedBySupplier = (Article.ProductStatus & ProductStatus.DiscontinuedBySupplier) > 0;

            // Raising the change makes the view re-read DevicesForPicker, which rebuilds the list
            // from the new device parts.
            DevicesForPicker = new List<string>();
            OnPropertyChanged(nameof(DevicesForPicker));
            OnPropertyChanged(nameof(Article));
            // Stock was set to 0 above, so the dimension value always reads
            // detail_{ArticleNumber}_0.
            _firebaseConnect.SendEvent("Artikeldetail", "ArticleNumber", Article.ArticleNumber, "CustomGADimensionIndex", "1", "CustomGADimensionValue", $"detail_{Article.ArticleNumber}_{Article.Stock}");
        }

        private async Task<Article> LoadArticleData(string brandCode, string supplierNumber)
        {
            // Refreshes the login before the request when it has expired.
            await _auth.TryLoginIfExpired();

            return await _articleService.GetArticleAsync(brandCode, supplierNumber);
        }

        private async Task<Device> LoadDeviceData(string brandCode, string deviceName)
        {
            await _auth.TryLoginIfExpired();

            return await _deviceService.GetDeviceAsync(brandCode, deviceName);
        }

        private async void NavigateDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(NavigateDevice.IsSuccessfullyCompleted))
                return;
            
            NavigateDevice.PropertyChanged -= NavigateDevice_PropertyChanged;
            // The receiver opens a new ArticlesPageViewModel page and runs VMAction on it, which
            // sets its Device to the loaded result.
            var helper = new MessageCenterNavHelper<ArticlesPageViewModel>()
            {
                VMAction = vm => vm.Device = NavigateDevice.Result,
                Page = this.GetPageAsNewInstance<ArticlesPageViewModel>()
            };
            _mc.Send(this, "navArticles", helper);
            // All popups are closed only after the navigation message has been sent.
            await this.PopAllPopupAsync();
        }

        private async void SetAllowDevice()
        {
            // Opens the navigation gate 100 ms after Article is set.
            await Task.Delay(100);
            _allowNavigateToDevice = true;
        }
    }
}
