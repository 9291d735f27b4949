/*
 * Backs the order-details page. It wraps the repository's shopping cart, loads delivery addresses
 * and non-delivery dates in the background, and writes the user's choices of address, delivery
 * date and references straight into that cart. The constructor fixes the delivery window once and
 * then starts both loads; their completion handlers fill Dates and DeliveryAddresses and preselect
 * a date and an address. Placing an order takes two steps over the messaging center:
 * SendOrderCommand only raises "Validate", and SendOrder posts the cart, empties it on success and
 * then sends "OrderPlaced" or "OrderNotPlaced". Login changes and cart updates re-wrap the cart
 * through Refresh until Unsubscribe is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using LanveTro.App.Services;
using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    public class OrderDetailPageViewModel
        : BasePageModel, IMessagingCenterUnsubscribe
    {
        /// <summary>
        /// Bounds of the delivery window, both at midnight. They are set once in the constructor
        /// and handed to the non-delivery load and to GetAvailableDates.
        /// </summary>
        private readonly DateTime _deliveryFrom;
        private readonly DateTime _deliveryUntil;
        /// <summary>
        /// Replaced on each Refresh. Every cart-derived property reads through it, which is why it
        /// is null-checked nearly everywhere.
        /// </summary>
        private NotifyTaskCompletion<ShoppingCart> _shoppingCart;
        private readonly IAuthenticationService _auth;
        private readonly ICredentialStore _cs;
        private readonly IDeliveryAddressService _deliveryAddressService;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;
        private readonly INoDeliveryDatesService _noDeliveryDatesService;
        private readonly IOrderService _orderService;
        private readonly IShoppingCartRepository _shopCartRepo;


        public OrderDetailPageViewModel(IDeliveryAddressService deliveryAddressService,
            INoDeliveryDatesService noDeliveryDatesService,
            IOrderService orderService,
            IMessagingCenter mc,
            ICredentialStore cs,
            IFirebaseConnect firebaseConnect,
            IShoppingCartRepository repository,
            IAuthenticationService auth)
        {
            _deliveryAddressService = deliveryAddressService;
            _noDeliveryDatesService = noDeliveryDatesService;
            _orderService = orderService;
            _mc = mc;
            _cs = cs;
            _firebaseConnect = firebaseConnect;
            _auth = auth;
            _shopCartRepo = repository;

            // Refresh runs before the loads start, so _shoppingCart is already set when their
            // completion handlers write into the cart.
            Refresh();
            // Hour runs from 0 to 23. An order placed up to 17:59 can be delivered tomorrow; from
            // 18:00 on, the earliest day is the day after tomorrow.
            var deliveryFrom = DateTime.Now.Hour <= 17
                ? DateTime.Now.AddDays(1)
                : DateTime.Now.AddDays(2);

            // The window ends on the last day of next month. On the 10th of a month, AddMonths
            // gives the 10th of the next month, and DaysInMonth moves that to its 30th or 31st.
            // AddMonths clamps a 31st to the last day of a shorter month, and the same step keeps
            // that day.
            var deliveryUntil = DateTime.Now.AddMonths(1);
            var lastDayOfMonth = DateTime.DaysInMonth(deliveryUntil.Year, deliveryUntil.Month);
            // Rebuilding each date from year, month and day drops the time of day. This makes
            // GetAvailableDates step through whole days at midnight and match non-delivery dates
            // exactly.
            _deliveryFrom = new DateTime(deliveryFrom.Year, deliveryFrom.Month, deliveryFrom.Day);
            _deliveryUntil = new DateTime(deliveryUntil.Year, deliveryUntil.Month, lastDayOfMonth);

            // Both loads start here and finish on their own. Each handler unhooks itself after its
            // first successful completion notice.
            NoDeliveryDates = new NotifyTaskCompletion<List<NoDeliveryDate>>(LoadNoDeliveryDates(_deliveryFrom, _deliveryUntil));
            NoDeliveryDates.PropertyChanged += NoDeliveryDates_PropertyChanged;

            DeliveryAddressesAsync = new NotifyTaskCompletion<List<DeliveryAddress>>(LoadDeliveryAddresses());
            DeliveryAddressesAsync.PropertyChanged += DeliveryAddresses_PropertyChanged;

            // The cart is re-wrapped when the login changes or the repository reports an update.
            // Unsubscribe has to remove these same two subscriptions.
            _mc.Subscribe<SettingsPageViewModel>(this, "loginChanged",
                sender =>
                {
                    Refresh();
                });
            _mc.Subscribe<ShoppingCartRepository>(this, "shoppingCartUpdated",
                sender =>
                {
                    Refresh();
                });
        }

        /// <summary>
        /// These flags are read from the credential store each time. They are not stored fields, so
        /// OnPropertyChangedShoppingCartItems has to re-raise them.
        /// </summary>
        public bool CanNotOrderAndRequestOrder =>
            !_cs.CanOrder && !_cs.CanRequestOrder;

        public bool CanOrder =>
            _cs.CanOrder;

        public bool HasTerms =>
            _cs.HasTerms;

        public bool CanRequestOrderButNotOrder =>
            _cs.CanRequestOrder && !CanOrder;

        /// <summary>
        /// Each read builds a new command. Clearing sets an empty string rather than null, then
        /// re-raises every cart-bound property so the entry field empties.
        /// </summary>
        public ICommand ClearOrderRefCommand => new Command(
            () =>
            {
                if (_shoppingCart?.Result != null)
                {
                    _shoppingCart.Result.OrderReference = "";
                    OnPropertyChangedShoppingCartItems();
                }
            });

        public List<PickerDateViewModel> Dates
        {
            get => GetField<List<PickerDateViewModel>>();
            set => SetField(value); // available delivery dates
        }

        public List<DeliveryAddress> DeliveryAddresses
        {
            get => GetField<List<DeliveryAddress>>();
            set => SetField(value); // addresses available to ship to
        }

        public NotifyTaskCompletion<List<DeliveryAddress>> DeliveryAddressesAsync
        {
            get => GetField<NotifyTaskCompletion<List<DeliveryAddress>>>();
            set => SetField(value);
        }

        public string ErrorMessage
        {
            get => GetField<string>();
            set => SetField(value);
        }

        public bool IsOrdering
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        public NotifyTaskCompletion<List<NoDeliveryDate>> NoDeliveryDates
        {
            get => GetField<NotifyTaskCompletion<List<NoDeliveryDate>>>();
            set => SetField(value);
        }

        /// <summary>
        /// Both references live on the cart itself. Writes made before the cart is loaded are
        /// dropped.
        /// </summary>
        public string OrderExtraReference
        {
            get => _shoppingCart?.Result?.OrderExtraReference;
            set { if (_shoppingCart?.Result != null) _shoppingCart.Result.OrderExtraReference = value; }
        }

        public string OrderReference
        {
            get => _shoppingCart?.Result?.OrderReference;
            set { if (_shoppingCart?.Result != null) _shoppingCart.Result.OrderReference = value; }
        }

        public string PageTitle => "Bestelinformatie";

        /// <summary>
        /// Setting the address also stores its code on the cart. A null address or an unloaded cart
        /// makes that write throw; the exception goes to _firebaseConnect and the new selection
        /// still stands.
        /// </summary>
        public DeliveryAddress SelectedAddress
        {
            get => GetField<DeliveryAddress>();
            set
            {
                SetField(value);

                try
                {
                    _shoppingCart.Result.DeliveryAddressCode = SelectedAddress.Code;
                }
                catch (Exception e)
                {
                    _firebaseConnect.SendEvent(new UnhandledExceptionEventArgs(e, false));
                }
            }
        }

        public PickerDateViewModel SelectedItem
        {
            get => Dates?.FirstOrDefault(p => p.Selected);
            set
            {
                // Without a loaded cart, or when the picker clears its selection, the selection is
                // ignored and Dates keeps its previous flags.
                if (_shoppingCart?.Result == null || value == null) return;

                foreach (var pickerDate in Dates)
                {
                    // Entries are compared by reference, so only the exact picker instance passed
                    // in gets flagged. When value is in Dates, exactly one entry ends up selected.
                    pickerDate.Selected = ReferenceEquals(pickerDate, value);
                }

                // This chosen day is the delivery date the cart carries when it is posted.
                _shoppingCart.Result.DeliveryDate = value.DateTime;
            }
        }

        public ICommand SendOrderCommand => new Command(
            () =>
            {
                // Guards against double taps; IsOrdering is reset at the end of SendOrder, or by the
                // page when its validation refuses the references.
                if (IsOrdering) return;

                // The command itself only marks the order as running and broadcasts "Validate";
                // the post happens in SendOrder.
                IsOrdering = true;
                _mc.Send(this, "Validate");
            });

        /// <summary>
        /// An empty list is the fallback, so bindings and the totals below never see null.
        /// </summary>
        public List<ShoppingCartItem> ShoppingCartItems =>
            _shoppingCart?.Result?.ShoppingCartItems ?? new List<ShoppingCartItem>();

        /// <summary>
        /// Items without an article are skipped in both totals.
        /// </summary>
        public decimal TotalCustomer => ShoppingCartItems.Where(item => item.Article != null).Sum(i => i.Quantity * i.Article.CustomerPrice);

        /// <summary>
        /// Uses the same filter as TotalCustomer. For example, 2 items at a gross price of 4.50
        /// plus 1 item at 10.00 give a TotalGross of 19.00.
        /// </summary>
        public decimal TotalGross => ShoppingCartItems.Where(item => item.Article != null).Sum(i => i.Quantity * i.Article.GrossPrice);

        public async Task NavigateToHome()
        {
            // Pops every pushed page back to the navigation root.
            await this.PopPagesToRootAsync();
        }

        public void Refresh()
        {
            // The cart the repository holds right now is wrapped in an already-completed task.
            // This lets it fit the same NotifyTaskCompletion pattern as the two remote loads.
            _shoppingCart = new NotifyTaskCompletion<ShoppingCart>(Task.FromResult(_shopCartRepo.ShoppingCart));
            // Each new wrapper gets its own handler, and that handler detaches itself after its
            // first completion notice.
            _shoppingCart.PropertyChanged += ShoppingCart_PropertyChanged;
        }

        public async Task SendOrder()
        {
            // Clears any message left over from an earlier attempt.
            ErrorMessage = null;
            // Deferred query: it runs each time it is enumerated, and each run writes the order
            // reference into the article's SupplierNumber. Items without an article are skipped.
            var articlesInCart = ShoppingCartItems.Where(i => i.Article != null).Select(i =>
            {
                var a = i.Article;
                a.SupplierNumber = _shoppingCart.Result.OrderReference;
                return a;
            });

            // Only the analytics labels differ between an order request and a real order. The post
            // below is the same in both cases.
            if (!CanOrder)
            {
                _firebaseConnect.SendEvent("Purchase",
                    articlesInCart,
                    "TapRequest",
                    "Order requested",
                    "ProductAction", GAProductAction.ACTION_PURCHASE.ToString());
            }
            else
            {
                _firebaseConnect.SendEvent("Purchase",
                    articlesInCart,
                    "TapOrder",
                    "Order placed",
                    "ProductAction", GAProductAction.ACTION_PURCHASE.ToString());
            }

            // On success the cart is emptied both in the repository and in the object still bound
            // here. All cart bindings are refreshed before "OrderPlaced" goes out.
            if (await SendOrder(_shoppingCart.Result))
            {
                await _shopCartRepo.Clear();
                _shoppingCart.Result.ShoppingCartItems.Clear(); //ook lokaal
                OnPropertyChangedShoppingCartItems();
                _mc.Send(this, "OrderPlaced");
            }
            else
            {
                _mc.Send(this, "OrderNotPlaced");
            }

            // Reached on both outcomes, which lets SendOrderCommand run again.
            IsOrdering = false;
        }

        public void TrackGA()
        {
            // Sends a page-view event named after the page title text.
            _firebaseConnect.SendEvent("Bestelinformatie");
        }

        public void Unsubscribe()
        {
            // The sender types and message names must match the constructor's Subscribe calls
            // exactly.
            _mc.Unsubscribe<SettingsPageViewModel>(this, "loginChanged");
            _mc.Unsubscribe<ShoppingCartRepository>(this, "shoppingCartUpdated");
        }

        private void DeliveryAddresses_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // NotifyTaskCompletion reports several property changes; only the
            // successful-completion notice is acted on.
            if (e.PropertyName != nameof(DeliveryAddressesAsync.IsSuccessfullyCompleted))
            {
                return;
            }

            // Detaching first makes the address selection below run once per load.
            DeliveryAddressesAsync.PropertyChanged -= DeliveryAddresses_PropertyChanged;

            DeliveryAddresses = DeliveryAddressesAsync.Result.ToList();
            if (_shoppingCart?.Result?.DeliveryAddressCode != null)
            {
                // Codes are compared after left-padding them to three characters with zeros, so a
                // cart code "1" matches address "001". Longer codes compare unchanged. When
                // nothing matches, null is selected.
                SelectedAddress = DeliveryAddressesAsync.Result?.FirstOrDefault(d => d.Code.PadLeft(3, '0') == _shoppingCart.Result.DeliveryAddressCode.PadLeft(3, '0'));
            }
            else
            {
                // With no code on the cart, address "001" is the default; the first one when it
                // occurs more than once, none when it is missing.
                SelectedAddress = DeliveryAddresses.FirstOrDefault(d => d.Code == "001");
            }
        }

        /// <summary>
        /// Returns every day from 'from' through 'until' inclusive that has no entry marked as
        /// non-delivery; the first day kept is preselected. Requires NoDeliveryDates to have a
        /// result.
        /// </summary>
        private List<PickerDateViewModel> GetAvailableDates(DateTime from, DateTime until)
        {
            var availableDates = new List<PickerDateViewModel>();
            var processDate = from;
            bool firstItem = true;

            // 'from' and 'until' are both midnights, so each pass is one calendar day and 'until'
            // itself is included. For example, from Monday to Wednesday with Tuesday marked
            // non-delivery, the result is Monday (selected) and Wednesday.
            while (processDate.CompareTo(until) <= 0)
            {
                // Filter deliverable date values
                if (NoDeliveryDates.Result.Where(d => !d.DeliveryDate).All(d => d.Date.CompareTo(processDate) != 0))
                {
                    // Picker items are resolved from the Autofac container rather than built with
                    // new.
                    PickerDateViewModel availableDate = ConfigBase.Container.Resolve<PickerDateViewModel>();
                    availableDate.Selected = firstItem;
                    availableDate.DateTime = processDate;

                    availableDates.Add(availableDate);
                    firstItem = false;
                }

                processDate = processDate.AddDays(1);
            }

            return availableDates;
        }

        private async Task<List<DeliveryAddress>> LoadDeliveryAddresses()
        {
            await _auth.TryLoginIfExpired();
            return await _deliveryAddressService.GetAddressesAsync();
        }

        private async Task<List<NoDeliveryDate>> LoadNoDeliveryDates(DateTime from, DateTime until)
        {
            await _auth.TryLoginIfExpired();
            return await _noDeliveryDatesService.GetAsync(from, until);
        }

        private void NoDeliveryDates_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(NoDeliveryDates.IsSuccessfullyCompleted))
            {
                return;
            }

            NoDeliveryDates.PropertyChanged -= NoDeliveryDates_PropertyChanged;

            // Dates are built only once the non-delivery dates are known. SelectedItem is raised
            // so the picker shows the preselected first day.
            Dates = GetAvailableDates(_deliveryFrom, _deliveryUntil);
            OnPropertyChanged(nameof(SelectedItem));
                //Hierdoor krijgt het model geselecteerd item niet mee zonder HO fix. Dit zorgt ervoor dat het toch eea wordt ingesteld
            _shoppingCart.Result.DeliveryDate = Dates.First().DateTime;
        }

        /// <summary>
        /// Cart-derived properties are computed rather than stored, so each one has to be raised by
        /// name whenever the cart or its contents change. Any new cart-bound property must be added
        /// to this list.
        /// </summary>
        private void OnPropertyChangedShoppingCartItems()
        {
            OnPropertyChanged(nameof(OrderExtraReference));
            OnPropertyChanged(nameof(OrderReference));
            OnPropertyChanged(nameof(ShoppingCartItems));
            OnPropertyChanged(nameof(CanOrder));
            OnPropertyChanged(nameof(CanRequestOrderButNotOrder));
            OnPropertyChanged(nameof(CanNotOrderAndRequestOrder));
            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged(nameof(TotalGross));
            OnPropertyChanged(nameof(TotalCustomer));
        }

        /// <summary>
        /// A post that fails, for example without a connection, counts as not placed.
        /// </summary>
        private async Task<bool> SendOrder(ShoppingCart cart)
        {
            try
            {
                // The login is renewed first if it has expired, just as in both loaders.
                await _auth.TryLoginIfExpired();
                return await _orderService.PostAsync(cart);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ShoppingCart_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof yields only the member name, so this matches the cart wrapper's own
            // "IsSuccessfullyCompleted" notice.
            if (e.PropertyName != nameof(NoDeliveryDates.IsSuccessfullyCompleted))
            {
                return;
            }

            OnPropertyChangedShoppingCartItems();

            // Unhooked after the first notice, like the other completion handlers.
            _shoppingCart.PropertyChanged -= ShoppingCart_PropertyChanged;
        }
    }
    
}
