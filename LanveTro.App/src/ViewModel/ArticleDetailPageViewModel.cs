/*
 * Backs an article detail popup that shows one article, fills it in with full data from the
 * article service, and lets the user change that article's cart quantity, switch prices, view
 * images and navigate onward. Setting Article starts the full-data load and, when logged in, a
 * lookup of the matching cart item. Both complete through NotifyTaskCompletion wrappers whose
 * PropertyChanged handlers copy results back and raise change notices. While the page is shown it
 * listens for cart updates, login changes and quantity edits, and it unsubscribes when it
 * disappears. Navigation away sends messaging-center messages and closes the popups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Page;
using LanveTro.App.Repository;
using LanveTro.App.Services;
using LanveTro.App.Security;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamvvm;
using Device = LanveTro.App.Model.Device;

namespace LanveTro.App.ViewModel
{
    public class ArticleDetailPageViewModel : BasePageModel
    {
        /// <summary>
        /// Placeholder entry that is put at the top of the device picker when the article fits more
        /// than one device; selecting it never triggers device navigation.
        /// </summary>
        const string DefaultDevice = "Kies een apparaat";
        private readonly IArticleService _articleService;
        private readonly IAuthenticationService _auth;
        private readonly IConfig _config;
        private readonly ICredentialStore _cs;
        private readonly IDeviceService _deviceService;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;
        private readonly IShoppingCartRepository _shopCartRepo;

        /// <summary>
        /// Backing list for the picker; the getter rebuilds it on every read, so the assigned value
        /// is only kept until the next read.
        /// </summary>
        List<string> _devicesForPicker;

        /// <summary>
        /// Stays false until 100 ms after Article is set (see SetAllowDevice), so a device
        /// selection made during that window does not navigate.
        /// </summary>
        bool _allowNavigateToDevice;

        /// <summary>
        /// Read once from the credential store at construction and not refreshed afterwards.
        /// </summary>
        public bool HasTerms { get; set; }

        public ArticleDetailPageViewModel(IArticleService articleService, IDeviceService deviceService,
                                        IMessagingCenter mc, ICredentialStore cs, IAuthenticationService auth,
                                        IFirebaseConnect firebaseConnect, IConfig config, IShoppingCartRepository repo)
        {
            _mc = mc;
            _firebaseConnect = firebaseConnect;
            _cs = cs;
            _auth = auth;
            _config = config;
            _shopCartRepo = repo;
            _articleService = articleService;
            _deviceService = deviceService;

            // Dependencies must be assigned before Init runs, because Init reads the credential
            // store.
            HasTerms = _cs.HasTerms;

            Init();
        }

        /// <summary>
        /// Pending lookup of this article's cart item; it is replaced on each lookup, and only the
        /// current instance's completion is applied.
        /// </summary>
        NotifyTaskCompletion<ShoppingCartItem> ShoppingCartItemRetriever;
        public bool AddArticleButtonEnabled { get => GetField<bool>(); set => SetField(value); }
        public string AddArticleToShoppingBasketText { get => GetField<string>(); set => SetField(value); }
        public ICommand AddArticleToShoppingBasket
        {
            get
            {
                return new Command(async (o) =>
                {
                    // The button is disabled and relabelled until the repository call finishes,
                    // which keeps repeated taps from starting parallel adds.
                    EnableAddArticleToShoppingBasketButton(false);

                    // Adds one unit unless the article requires ordering in multiples of its order
                    // unit, in which case a whole order unit is added, e.g. 6 for an OrderUnit of
                    // 6.
                    var orderUnit = 1;
                    if (Article.IsOrderUnitMandatory && Article.OrderUnit > 1)
                    {
                        orderUnit = Article.OrderUnit;
                    }
                    await _shopCartRepo.AddShoppingCartItem(Article, orderUnit);

                    EnableAddArticleToShoppingBasketButton(true);

                });
            }
        }
        /// <summary>
        /// Removes one order unit (or 1) from the cart; IsAddingToCart is true while the repository
        /// call runs.
        /// </summary>
        public ICommand MinusItemQuantityCommand => new Command(async (o) =>
        {
            var orderUnit = 1;
            if (Article.IsOrderUnitMandatory && Article.OrderUnit > 1)
            {
                orderUnit = Article.OrderUnit;
            }
            IsAddingToCart = true;
            await _shopCartRepo.RemoveShoppingCartItem(Article.ArticleNumber, orderUnit);
            IsAddingToCart = false;
        });
        /// <summary>
        /// Same unit rule as the minus command, but adds to the cart.
        /// </summary>
        public ICommand AddItemQuantityCommand => new Command(async (o) =>
        {
            var orderUnit = 1;
            if (Article.IsOrderUnitMandatory && Article.OrderUnit > 1)
            {
                orderUnit = Article.OrderUnit;
            }
            IsAddingToCart = true;
            await _shopCartRepo.AddShoppingCartItem(Article, orderUnit);
            IsAddingToCart = false;
        });

        /// <summary>
        /// Applies a typed quantity by emptying the cart line and re-adding the article with the
        /// new amount, so the result replaces rather than increments. Returns false when the
        /// quantity is rejected.
        /// </summary>
        public async Task<bool> SetItemQuantityCommand()
        {
            var quantity = ShoppingCartItem.Quantity;
            // Quantities that are not a multiple of a mandatory order unit are rounded up to the
            // next multiple: with OrderUnit 6, 10 becomes (10 / 6 + 1) * 6 = 12.
            if (Article.IsOrderUnitMandatory && Article.OrderUnit > 1 && quantity % Article.OrderUnit > 0)
            {
                quantity = (ShoppingCartItem.Quantity / Article.OrderUnit + 1) * Article.OrderUnit;

                // Rounding can pass the maximum; stepping down by whole units keeps it a multiple:
                // with OrderUnit 6, 9998 rounds to 10002, then drops to 9996.
                while (quantity > 9999)
                {
                    quantity -= Article.OrderUnit;
                }

                string message = string.Format("Besteleenheid is {0}. Ingegeven aantal van {1} gewijzigd naar {2}.", Article.OrderUnit, ShoppingCartItem.Quantity, quantity);
                _mc.Send<ArticleDetailPageViewModel, string>(this, "ItemQuantityMessage", message);
            }

            // Zero or negative input is not rounded (its remainder is not above zero), so it lands
            // here and is rejected with a message.
            if (quantity < 1 || quantity > 9999)
            {
                string message = "De bestelhoeveelheid moet een waarde hebben van minimaal 1 en maximaal 9999.";
                _mc.Send<ArticleDetailPageViewModel, string>(this, "ItemQuantityMessage", message);
                return false;
            }

            IsAddingToCart = true;
            // Emptying first makes the add below set the exact quantity instead of adding to the
            // existing amount.
            await _shopCartRepo.EmptyShoppingCartForItem(Article.ArticleNumber);
            await _shopCartRepo.AddShoppingCartItem(Article, quantity);
            IsAddingToCart = false;

            return true;
        }

        public Article Article
        {
            get => GetField<Article>();
            set
            {
                // The full-data load starts only once per view model; later Article assignments
                // reuse the first FullArticle.
                SetField(value);

                if (value != null && FullArticle == null)
                {
                    FullArticle = new NotifyTaskCompletion<Article>(LoadArticleData(value.ArticleNumber));
                    FullArticle.PropertyChanged += FullArticle_PropertyChanged;
                }

                // The cart lookup needs credentials, so it is skipped while the login prompt is
                // shown.
                if (!ShowLogin)
                {
                    // Get shoppingcart retriever
                    ShoppingCartItemRetriever = new NotifyTaskCompletion<ShoppingCartItem>(_shopCartRepo.GetShoppingCartItem(Article.ArticleNumber));
                    ShoppingCartItemRetriever.PropertyChanged += ShoppingCartItem_PropertyChanged;

                    // Update the article with the current state of the task.
                    if (ShoppingCartItemRetriever.Result != null)
                    {
                        ShoppingCartItemRetriever.PropertyChanged -= ShoppingCartItem_PropertyChanged;
                        ShoppingCartItem_PropertyChanged(null, new PropertyChangedEventArgs("IsSuccessfullyCompleted"));
                    }
                }

                // Restarts the 100 ms delay before picker selections may navigate.
                SetAllowDevice();
            }
        }
        public ICommand CloseCommand
        {
            // When no close command has been set, a new command that pops this popup is returned
            // on each read.
            get => GetField<ICommand>() ?? new Command(async (o) => await this.PopPopupAsync());
            set => SetField(value);
        }
        public ICommand CloseImageCommand => new Command((o) => ShowImage = false);
        public List<string> DevicesForPicker
        {
            get
            {
                // A fresh list is built on every read. With several devices and nothing selected,
                // the placeholder is added first and also selected; the assignment sets the
                // selection but does not navigate.
                _devicesForPicker = new List<string>();

                if (Article == null)
                    return _devicesForPicker;

                if (Article.DevicePartArticles != null && Article.DevicePartArticles.Count > 1 && SelectedDeviceItem == null)
                {
                    _devicesForPicker.Add(DefaultDevice);
                    SelectedDeviceItem = DefaultDevice;
                }

                // Entries have the form "BrandCode - DeviceName", e.g. "AB - Model X", which
                // NavigateToDevice splits back on " - ".
                Article.DevicePartArticles?.Select(p => p.BrandCode + " - " + p.DeviceName).ToList().ForEach((p) => _devicesForPicker.Add(p));
                return _devicesForPicker;
            }
            set => _devicesForPicker = value;
        }
        public HtmlWebViewSource ExplodedViewPage { get => GetField<HtmlWebViewSource>(); set => SetField(value); }
        public NotifyTaskCompletion<Article> FullArticle { get => GetField<NotifyTaskCompletion<Article>>(); set => SetField(value); }
        /// <summary>
        /// True only when the loaded cart item has the same article number as the shown article.
        /// </summary>
        public bool InCart
        {
            get
            {
                if (Article != null)
                    return ShoppingCartItem?.ArticleNumber == Article.ArticleNumber;
                return false;
            }
        }
        public ICommand LoginCommand => new Command(async (o) =>
        {
            await this.PopAllPopupAsync();
            _mc.Send<ArticleDetailPageViewModel>(this, "navLogin");
        });
        public NotifyTaskCompletion<Device> NavigateDevice { get => GetField<NotifyTaskCompletion<Device>>(); set => SetField(value); }
        public ICommand NavigateToCart => new Command(async (o) =>
        {
            _mc.Send<ArticleDetailPageViewModel, Type>(this, "navToTab", typeof(ShoppingCartPageViewModel));
            await this.PopAllPopupAsync();
        });
        /// <summary>
        /// Splits the picker entry into brand code and device name, starts loading that device, and
        /// navigates once the load completes.
        /// </summary>
        public ICommand NavigateToDevice => new Command((o) =>
        {
            string[] deviceParams = SelectedDeviceItem.Split(new string[] {" - "}, StringSplitOptions.None);
            string brandCode = deviceParams[0];
            string deviceName = deviceParams[1];
            NavigateDevice = new NotifyTaskCompletion<Device>(LoadDeviceData(brandCode, deviceName));
            NavigateDevice.PropertyChanged += NavigateDevice_PropertyChanged;
        });
        /// <summary>
        /// Loads the original article by number and opens a new instance of this popup for it.
        /// </summary>
        public ICommand NavigateToOriginal => new Command(async (o) =>
        {
            var art = await LoadArticleData(Article.ArticleNumberOriginal);
            await this.PushPopupAsync(this.GetPageAsNewInstance(), model => model.Article = art);
        });
        public ICommand NavigateToRevision => new Command(async (o) =>
        {
            // Opens a new instance of this popup showing the first revision article.
            await this.PushPopupAsync(this.GetPageAsNewInstance(), model => model.Article = Article.RevisionArticles.First());
        });
        public ICommand NavigateToStock => new Command(async (o) =>
        {
            // The helper carries the warehouse page and an action that copies this article's
            // number, description and image into its view model; the popups are closed before the
            // message is sent.
            var helper = new MessageCenterNavHelper<RegionalWarehousesViewModel>
            {
                Page = this.GetPageAsNewInstance<RegionalWarehousesViewModel>(),
                VMAction = vm =>
                {
                    vm.ArticleNumber = Article.ArticleNumber;
                    vm.ArticleDescription = Article.Description;
                    vm.ArticleImage = Article.ImageSource;
                }
            };
            await this.PopAllPopupAsync();
            _mc.Send(this, "navRegionalWarehouses", helper);
        });
        public ICommand OpenArticleOnBridania => new Command(o =>
        {
            // Records an outbound click event for the article before opening its product page at
            // the configured base URL.
            _firebaseConnect.SendEvent("Outbound",
                                       new List<Article> { Article },
                                       "TapLink",
                                       "Artikeldetail " + Article.ArticleNumber,
                                       "ProductAction",
                                       GAProductAction.ACTION_CLICK.ToString());

            Launcher.OpenAsync(new Uri(_config.BridaniaUrl + "Product/" + Article.ArticleNumber));
        });
        public ICommand OpenImageCommand => new Command((o) =>
        {
            // The enlarged image is only shown when a large image source exists.
            if (Article.ImageSourceBig != null)
                ShowImage = true;
        });
        public List<BasePageModel> PageViewModels { get => GetField<List<BasePageModel>>(); set => SetField(value); }
        public ICommand PriceSwitchCommand => new Command((o) => ShowCustomerPrice = !ShowCustomerPrice);
        /// <summary>
        /// Label for the price switch; ShowCustomerPrice raises its change notice, since it is
        /// computed.
        /// </summary>
        public string PriceSwitchText => !ShowCustomerPrice ? "Toon nettoprijs" : "Verberg nettoprijs";
        public ICommand RemoveItemFromCart => new Command(async (o) =>
        {
            await _shopCartRepo.EmptyShoppingCartForItem(Article.ArticleNumber);
        });
        public string SelectedDeviceItem
        {
            get => GetField<string>();
            set
            {
                // Null selections are ignored, so a picker that clears its selection leaves the
                // previous value in place.
                if (value == null)
                    return;
                SetField(value);

                // Navigation happens only for a real device entry and only after the
                // post-assignment delay has passed.
                if (value != DefaultDevice && _allowNavigateToDevice)
                    NavigateToDevice.Execute(null);
            }
        }
        public ShoppingCartItem ShoppingCartItem { get => GetField<ShoppingCartItem>(); set => SetField(value); }
        public bool ShowCustomerPrice
        {
            get => GetField<bool>();
            set
            {
                SetField(value);
                // Sends a change notice for PriceSwitchText, the computed label that depends on
                // this value.
                OnPropertyChanged(nameof(PriceSwitchText));
                _firebaseConnect.SendEvent("Purchase", "TapPriceSwitch", ShowCustomerPrice ? "Bruto" : "Netto");
            }
        }
        public bool ShowImage { get => GetField<bool>(); set => SetField(value); }
        public bool ShowStock { get => GetField<bool>(); set => SetField(value); }
        public bool ShowLogin { get => GetField<bool>(); set => SetField(value); }
        public bool IsAddingToCart { get => GetField<bool>(); set => SetField(value); }
        public bool GrossPriceIsValid { get => GetField<bool>(); set => SetField(value); }

        public void Init()
        {
            // The login prompt and the stock view are opposites, both derived from whether
            // credentials are stored.
            ShowLogin = !_cs.HasCredentials();
            ShowStock = _cs.HasCredentials();

            // Only starts a load when none exists yet, so a repeated Init after a login change
            // does not reload an already loaded article.
            if (Article != null && FullArticle == null)
            {
                FullArticle = new NotifyTaskCompletion<Article>(LoadArticleData(Article.ArticleNumber));
                FullArticle.PropertyChanged += FullArticle_PropertyChanged;
            }
        }

        public override void OnAppearing()
        {
            EnableAddArticleToShoppingBasketButton(true);

            // After any cart change, the cart item for this article is fetched again. If that task
            // has already finished, the handler is detached and applied directly, because no
            // completion notice will follow.
            _mc.Subscribe<ShoppingCartRepository>(this, "shoppingCartUpdated", sender =>
            {
                ShoppingCartItemRetriever = new NotifyTaskCompletion<ShoppingCartItem>(_shopCartRepo.GetShoppingCartItem(Article.ArticleNumber));
                ShoppingCartItemRetriever.PropertyChanged += ShoppingCartItem_PropertyChanged;

                // Update the article with the current state of the task.
                if (ShoppingCartItemRetriever.IsSuccessfullyCompleted)
                {
                    ShoppingCartItemRetriever.PropertyChanged -= ShoppingCartItem_PropertyChanged;
                    ShoppingCartItem_PropertyChanged(null, new PropertyChangedEventArgs("IsSuccessfullyCompleted"));
                }
            });

            // Re-reads the credential state so the login prompt and the stock view follow the new
            // login.
            _mc.Subscribe<SettingsPageViewModel>(this, "loginChanged", sender =>
             {
                 Init();
             });

            // Only the quantity of the popup bound to this view model; popups below it stay appeared.
            _mc.Subscribe<ArticleDetailPage>(this, "ItemQuantityUnfocused", async sender =>
            {
                if (sender.BindingContext == this)
                    await SetItemQuantityCommand();
            });

            base.OnAppearing();
        }

        public override void OnDisappearing()
        {
            // Unsubscribes the same three messages that OnAppearing subscribed, so a hidden page
            // stops reacting to cart and login changes.
            _mc.Unsubscribe<ShoppingCartRepository>(this, "shoppingCartUpdated");
            _mc.Unsubscribe<SettingsPageViewModel>(this, "loginChanged");
            _mc.Unsubscribe<ArticleDetailPage>(this, "ItemQuantityUnfocused");

            base.OnDisappearing();
        }

        /// <summary>
        /// Runs once, when the full article load succeeds. It copies the loaded values onto the
        /// existing Article object rather than replacing it, then raises change notices.
        /// </summary>
        private void FullArticle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSuccessfullyCompleted")
                return;

            FullArticle.PropertyChanged -= FullArticle_PropertyChanged;

            // A load that produced no article leaves the partial data as it is.
            if (FullArticle.Result == null)
            {
                return;
            }
            Article.GrossPrice = FullArticle.Result.GrossPrice;
            Article.CustomerPrice = FullArticle.Result.CustomerPrice;
            Article.Stock = FullArticle.Result.Stock;
            // Stock 3 sets HasStock and clears the warning; stock 0 sets the warning only; a
            // negative stock leaves both false.
            Article.HasStock = FullArticle.Result.Stock > 0;
            Article.HasStockWarning = FullArticle.Result.Stock == 0;
            Article.RevisionArticles = FullArticle.Result.RevisionArticles;
            Article.Description = FullArticle.Result.Description;
            Article.Gtin = FullArticle.Result.Gtin;
            Article.IsServiceArticle = FullArticle.Result.IsServiceArticle;
            Article.SupplierNumber = FullArticle.Result.SupplierNumber;
            Article.BrandCode = FullArticle.Result.BrandCode;
            Article.OrderUnit = FullArticle.Result.OrderUnit;

            // Device parts are copied into new DevicePartArticle objects rather than shared with
            // the loaded article.
            Article.DevicePartArticles = FullArticle.Result.DevicePartArticles?.Select(a => new DevicePartArticle
            {
                Article = a.Article,
                ArticleNumber = a.ArticleNumber,
                BrandCode = a.BrandCode,
                DeviceName = a.DeviceName,
                DevicePart = a.DevicePart,
                PartCode = a.PartCode,
                PartNumber = a.PartNumber
            }).ToList();

            Article.ArticleNumberOriginal = FullArticle.Result.ArticleNumberOriginal;
            Article.DeliveryTime = "Verwachte levertijd: " + FullArticle.Result.DeliveryTime;
            // True only for more than one device, which matches when the picker shows its
            // placeholder.
            Article.IsInMultipleDevices = Article.DevicePartArticles != null && Article.DevicePartArticles.Count > 1;
            // A negative gross price marks the price as not valid for display.
            GrossPriceIsValid = Article.GrossPrice >= 0;

            // The setter only replaces the backing field; the change notice makes the view read
            // the getter again, which rebuilds the list from the new device parts.
            DevicesForPicker = new List<string>();
            OnPropertyChanged(nameof(DevicesForPicker));
            OnPropertyChanged(nameof(Article));

            // Sends an analytics event whose custom dimension combines article number and stock,
            // e.g. "detail_123_4".
            _firebaseConnect.SendEvent("Artikeldetail",
                                       "ArticleNumber",
                                       Article.ArticleNumber,
                                       "CustomGADimensionIndex",
                                       "1",
                                       "CustomGADimensionValue",
                                       string.Format("detail_{0}_{1}", Article.ArticleNumber, Article.Stock));
        }

        /// <summary>
        /// Tries to renew the login if it has expired before calling the article service.
        /// </summary>
        private async Task<Article> LoadArticleData(string articleNumber)
        {
            await _auth.TryLoginIfExpired();
            return await _articleService.GetArticleAsync(articleNumber);
        }

        /// <summary>
        /// Same login renewal as LoadArticleData, then fetches the device by brand code and name.
        /// </summary>
        private async Task<Device> LoadDeviceData(string brandCode, string deviceName)
        {
            await _auth.TryLoginIfExpired();
            return await _deviceService.GetDeviceAsync(brandCode, deviceName);
        }

        /// <summary>
        /// On completion, passes the loaded device to a new articles page through a navigation
        /// message, then closes all popups.
        /// </summary>
        private async void NavigateDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSuccessfullyCompleted")
                return;

            NavigateDevice.PropertyChanged -= NavigateDevice_PropertyChanged;
            var helper = new MessageCenterNavHelper<ArticlesPageViewModel>
            {
                VMAction = vm => vm.Device = NavigateDevice.Result,
                Page = this.GetPageAsNewInstance<ArticlesPageViewModel>()
            };
            _mc.Send(this, "navArticles", helper);
            await this.PopAllPopupAsync();
        }

        /// <summary>
        /// Allows device navigation 100 ms after Article is set; selections made before then only
        /// update the picker.
        /// </summary>
        private async void SetAllowDevice()
        {
            await Task.Delay(100);

            _allowNavigateToDevice = true;
        }

        /// <summary>
        /// Applies a finished cart lookup to ShoppingCartItem and raises InCart, which is computed
        /// from it.
        /// </summary>
        private void ShoppingCartItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSuccessfullyCompleted")
            {
                // A retriever that a newer one has replaced is ignored; the sender is null when
                // the handler is called directly.
                if (sender != null && sender != ShoppingCartItemRetriever) return;
                ShoppingCartItemRetriever.PropertyChanged -= ShoppingCartItem_PropertyChanged;
                ShoppingCartItem = ShoppingCartItemRetriever.Result;
                OnPropertyChanged(nameof(InCart));
                OnPropertyChanged(nameof(ShoppingCartItem));
            }
        }

        /// <summary>
        /// Keeps the add button's enabled state and its label in step: one label while idle,
        /// another while an add is in progress.
        /// </summary>
        private void EnableAddArticleToShoppingBasketButton(bool enable)
        {
            AddArticleButtonEnabled = enable;
            AddArticleToShoppingBasketText = enable ? "Toevoegen aan bestellijst" : "Artikel wordt toegevoegd";
        }
    }
}
