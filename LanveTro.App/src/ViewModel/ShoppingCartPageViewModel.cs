/*
 * Backs the order tab. It mirrors the repository's cart into an observable list of item view
 * models, exposes totals and order rights from the credential store, and sends navigation messages
 * for the scanner, login, order details and the Bridania cart. The constructor starts Init without
 * awaiting it; Init subscribes to login, cart-update and order-placed messages and then runs a
 * first Refresh. Refresh reloads the repository only when credentials exist.
 * UpdateShoppingCartItems matches items by article number, so existing item view models are kept
 * and updated in place.
 */
using Autofac;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using LanveTro.App.ViewModel.Partial;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    public class ShoppingCartPageViewModel : BasePageModel
    {
        private readonly IConfig _config;
        private readonly ICredentialStore _cs;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;
        private readonly IShoppingCartRepository _shopCartRepo;

        public ShoppingCartPageViewModel(IConfig config,
                                         ICredentialStore cs,
                                         IMessagingCenter mc,
                                         IFirebaseConnect firebaseConnect,
                                         IShoppingCartRepository shopCartRepo)
        {
            _config = config;
            _cs = cs;
            _mc = mc;
            _shopCartRepo = shopCartRepo;
            _firebaseConnect = firebaseConnect;

            ShowMovingToShoppingCartBridaniaNL = false;

#pragma warning disable CS4014
            // Init starts on this (the main) thread without waiting, so the cart lines arrive after
            // the constructor; ShowLogo and totals handle an empty or null list.
            Init();
#pragma warning restore CS4014
        }

        async Task Init()
        {
            AllowBridaniaCart = true;
            // The list exists before any subscription, because UpdateShoppingCartItems diffs
            // against it and would fail on null.
            ShoppingCartItems = new ObservableCollection<ShoppingCartItemViewModel>();

            // Login changes from both view models trigger a full Refresh, while cart updates and
            // placed orders only re-diff against the repository's current cart.
            _mc.Subscribe<SettingsPageViewModel>(this,
                                                              "loginChanged",
                                                              async sender => { await Refresh(); });
            _mc.Subscribe<LoginComponentViewModel>(this,
                                                              "loginChanged",
                                                              async sender => { await Refresh(); });
            _mc.Subscribe<ShoppingCartRepository>(this,
                                                              "shoppingCartUpdated",
                                                              sender => { UpdateShoppingCartItems(); });
            _mc.Subscribe<OrderDetailPageViewModel>(this,
                                                              "OrderPlaced",
                                                              (vm) => { UpdateShoppingCartItems(); });


            await Refresh();
        }

        public ICommand BarcodeCommand => new Command(o =>
            {
                // On UWP the scanner is skipped and a fixed account number is sent instead; the
                // return prevents the scanner navigation.
                if (Device.RuntimePlatform == "UWP")
                {
                    string accountNumber = "0590383";

                    _mc.Send(this, "BypassScannerForUWP", accountNumber);
                    return;
                }
                // Each tap creates a fresh scanner page instance for the navigation message.
                var newNavHelper = new MessageCenterNavHelper<ScannerPageViewModel>()
                {
                    Page = this.GetPageAsNewInstance<ScannerPageViewModel>()
                };
                _mc.Send(this, "navBarcode", newNavHelper);
            });


        /// <summary>
        /// True only when the user may neither order nor request an order.
        /// </summary>
        public bool CanNotOrderAndRequestOrder => !_cs.CanOrder && !_cs.CanRequestOrder;

        public bool CanOrder => _cs.CanOrder;

        public bool CanRequestOrderButNotOrder => _cs.CanRequestOrder && !CanOrder;

        public bool HasTerms => _cs.HasTerms;

        public string Icon => "ic_shopping_cart_white.png";

        public ICommand LoginCommand => new Command(o =>
            {
                _mc.Send(this, "navLogin");
            });

        public ICommand NextCommand => new Command(o =>
            {
                // Each tap builds a new order detail page, which is handed over through the
                // navigation helper.
                var newOrderPage = this.GetPageAsNewInstance<OrderDetailPageViewModel>();
                var newNavHelper = new MessageCenterNavHelper<OrderDetailPageViewModel>()
                {
                    Page = newOrderPage
                };
                _mc.Send(this, "navOrderpage", newNavHelper);
            });

        public string PageTitle => "Bestellen";

        public NotifyTaskCompletion<ShoppingCart> ShoppingCart
        {
            get => GetField<NotifyTaskCompletion<ShoppingCart>>();
            set => SetField(value);
        }



        public ObservableCollection<ShoppingCartItemViewModel> ShoppingCartItems
        {
            get => GetField<ObservableCollection<ShoppingCartItemViewModel>>();
            set => SetField(value);
        }

        public bool ShowLogin
        {
            get => GetField<bool>();
            set
            {
                SetField(value);
                // ShowLogo depends on ShowLogin, so it is re-raised with it.
                OnPropertyChanged(nameof(ShowLogo));
            }
        }

        public bool ShowMovingToShoppingCartBridaniaNL
        {
            get => GetField<bool>();
            set
            {
                SetField(value);
                OnPropertyChanged(nameof(ShowMovingToShoppingCartBridaniaNL));
            }
        }

        public bool AllowBridaniaCart
        {
            get => GetField<bool>();
            set
            {
                SetField(value);
                OnPropertyChanged(nameof(AllowBridaniaCart));
            }
        }

        /// <summary>
        /// The logo shows while login is required or the list is empty or null; logged in with 3
        /// items, it is hidden.
        /// </summary>
        public bool ShowLogo => ShowLogin ? true : (ShoppingCartItems?.Count ?? 0) == 0;

        public string TabTitle
        {
            get
            {
                // The count is shown only when the user is logged in; 2 items give "Bestellen
                // (2)", and an empty list gives "Bestellen (0)".
                if (ShoppingCartItems != null && ShoppingCartItems.Count >= 0 && !ShowLogin)
                {
                    return PageTitle + " (" + ShoppingCartItems.Count + ")";
                }
                else
                {
                    return PageTitle;
                }
            }
        }

        /// <summary>
        /// Items without an Article add 0, and a null list gives 0. For example 2 × 3.50 + 1 × 4.00
        /// = 11.00.
        /// </summary>
        public decimal TotalCustomer => ShoppingCartItems?.Select(i => i.Article != null ? i.Quantity * i.Article.CustomerPrice : 0).Sum() ?? 0;

        public decimal TotalGross => ShoppingCartItems?.Select(i => i.Article != null ? i.Quantity * i.Article.GrossPrice : 0).Sum() ?? 0;

        public async Task Refresh()
        {
            // ShowLogin is set first. The repository is refreshed only with credentials, and the
            // list is diffed only when that refresh returns true. The notifications below are sent
            // either way.
            ShowLogin = !_cs.HasCredentials();
            if (!ShowLogin)
            {
                if (await _shopCartRepo.Refresh())
                {
                    UpdateShoppingCartItems();
                }
            }
            OnPropertyChanged(nameof(CanNotOrderAndRequestOrder));
            OnPropertyChanged(nameof(CanRequestOrderButNotOrder));
            OnPropertyChanged(nameof(CanOrder));
            OnPropertyChanged(nameof(HasTerms));

            OnPropertyChangedShoppingCartItems();
        }

        public void TrackGA()
        {
            _firebaseConnect.SendEvent("Winkelwagen");
        }

        public async Task<bool> MoveToShoppingCartBridaniaNLCommand()
        {
            // The flag is cleared whatever the outcome. On success the local cart is cleared and
            // reloaded before the navigation to the Bridania cart page.
            var movedOk = await _shopCartRepo.FillBridaniaShoppingCartAsync();
            ShowMovingToShoppingCartBridaniaNL = false;
            if (movedOk)
            {
                await _shopCartRepo.Clear();
                await _shopCartRepo.Refresh();

                var cartPage = this.GetPageAsNewInstance<BridaniaShoppingCartPageViewModel>();
                var cartNavHelper = new MessageCenterNavHelper<BridaniaShoppingCartPageViewModel>()
                {
                    Page = cartPage
                };
                _mc.Send(this, "navBridaniaShoppingCartPage", cartNavHelper);
            }
            // The caller gets the result of the move, so it can react when moving fails.
            return movedOk;
        }

        private void OnPropertyChangedShoppingCartItems()
        {
            // Raised on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(ShoppingCartItems));
                OnPropertyChanged(nameof(TotalCustomer));
                OnPropertyChanged(nameof(TotalGross));
                OnPropertyChanged(nameof(TabTitle));
                OnPropertyChanged(nameof(ShowLogo));
            });
        }

        private void UpdateShoppingCartItems()
        {
            //Get new shoppingcartitems which articles arent null
            var newShoppingCartItems = _shopCartRepo.ShoppingCart.ShoppingCartItems.Where(s => s.Article != null);

            //Remove old / unknown
            foreach (var item in ShoppingCartItems.Where(i => newShoppingCartItems.All(ni => ni.ArticleNumber != i.ArticleNumber)).ToArray())
            {
                ShoppingCartItems.Remove(item);
            }

            //Replace with new / update
            foreach (var newShoppingCartItem in newShoppingCartItems)
            {
                // Matches by article number; an unmatched item gets a new view model resolved from
                // the container, whose quantity of 1 is overwritten just below.
                var item = ShoppingCartItems.FirstOrDefault(i => i.ArticleNumber == newShoppingCartItem.ArticleNumber);
                if (item == null)
                {
                    item = ConfigBase.Container.Resolve<ShoppingCartItemViewModel>();
                    item.DebtorNumber = newShoppingCartItem.DebtorNumber;
                    item.IndexNumber = newShoppingCartItem.IndexNumber;
                    item.ArticleNumber = newShoppingCartItem.ArticleNumber;
                    item.Quantity = 1;
                    item.Article = newShoppingCartItem.Article;

                    ShoppingCartItems.Add(item);
                }
                //item is a reference, changing it's value, also changes it in the List
                item.IndexNumber = newShoppingCartItem.IndexNumber;
                // New and existing items alike take their index number and quantity from the
                // repository item.
                item.Quantity = newShoppingCartItem.Quantity;
            }

            // Totals, title and logo are computed from the list, so they are re-raised after every
            // diff.
            OnPropertyChangedShoppingCartItems();
        }
    }
}
