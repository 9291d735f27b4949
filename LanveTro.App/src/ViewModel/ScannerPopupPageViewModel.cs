using Rg.Plugins.Popup.Extensions;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using LanveTro.App.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    /// <summary>
    /// Popup view model for one scanned article: looks it up by code, tracks the cart item for it,
    /// and lets the user change the cart quantity in steps of the order unit.
    /// </summary>
    public class ScannerPopupPageViewModel : BasePageModel
    {
        /// <summary>
        /// Private authentication service
        /// </summary>
        private readonly IAuthenticationService _auth;

        /// <summary>
        /// Xamarin Relative MessagingCenter
        /// </summary>
        private readonly IMessagingCenter _mc;

        /// <summary>
        /// Private Search Service
        /// </summary>
        private readonly ISearchService _searchService;

        /// <summary>
        /// Provides access to the shoppingcart.
        /// </summary>
        private readonly IShoppingCartRepository _shopCartRepo;

        /// <summary>
        /// Replaced by a new retriever on every lookup; a late result from an older retriever is
        /// ignored, so only the current one sets the cart item.
        /// </summary>
        private NotifyTaskCompletion<ShoppingCartItem> ShoppingCartItemRetriever;

        /// <summary>
        /// Constructs the ViewModel
        /// </summary>
        /// <param name="searchService">Specify the search service</param>
        public ScannerPopupPageViewModel(ISearchService searchService, IMessagingCenter mc, ICredentialStore cs, IAuthenticationService auth, IShoppingCartRepository shopCartRepo)
        {
            // Both flags start false so neither the found nor the not-found state shows while the
            // lookup is still running.
            NotFound = false;
            Found = false;

            _auth = auth;
            _mc = mc;
            _searchService = searchService;
            _shopCartRepo = shopCartRepo;

            // Read once at construction, so a login or logout while the popup is open does not
            // change CanAddToCart.
            LoggedIn = cs.HasCredentials();

            // CanAddToCart is computed from Found and LoggedIn and has no field of its own, so
            // bindings must be told to re-read it.
            OnPropertyChanged("CanAddToCart");
        }

        public override void OnAppearing()
        {
            //subscribe to the messagebus when popup is shown. Needed to simulate a viewmodel first load
            _mc.Subscribe<Repository.ShoppingCartRepository>(this, "shoppingCartUpdated", (sender) =>
            {
                // Reloads the cart item after any cart change, once the code has been found.
                if (Article?.Result == null) return;
                ShoppingCartItemRetriever = new NotifyTaskCompletion<ShoppingCartItem>(
                    _shopCartRepo.GetShoppingCartItem(Article.Result.ArticleNumber));
                ShoppingCartItemRetriever.PropertyChanged += ShoppingCartItem_PropertyChanged;

                // A task that finished synchronously raises no further PropertyChanged, so the
                // handler is unhooked and called directly here.
                if (ShoppingCartItemRetriever.IsSuccessfullyCompleted)
                {
                    ShoppingCartItemRetriever.PropertyChanged -= ShoppingCartItem_PropertyChanged;
                    ShoppingCartItem_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("IsSuccessfullyCompleted"));
                }

            });

            // The quantity is committed when the entry field loses focus rather than on each
            // keystroke; a false result has already sent its message.
            _mc.Subscribe<Page.ScannerPopupPage>(this, "ItemQuantityUnfocused", async (sender) =>
            {
                //if not succeeded, does not do anything
                await this.SetItemQuantityCommand();
            });

            // Subscriptions are made here rather than in the constructor so that they stay paired
            // with the unsubscribes in OnDisappearing.
            base.OnAppearing();
        }

        public override void OnDisappearing()
        {
            //unsubscribe when ViewModel closes
            _mc.Unsubscribe<Repository.ShoppingCartRepository>(this, "shoppingCartUpdated");
            // Without these unsubscribes, a closed popup would keep reacting to cart updates and
            // focus events.
            _mc.Unsubscribe<Page.ScannerPopupPage>(this, "ItemQuantityUnfocused");
            base.OnDisappearing();
        }

        /// <summary>
        /// Closes this popup.
        /// </summary>
        public System.Windows.Input.ICommand Close
        {
            get
            {
                return new Command(async (o) => await this.PopPopupAsync());
            }
        }

        /// <summary>
        /// Command for minus an item from the shoppingcart.
        /// </summary>
        public System.Windows.Input.ICommand MinusItemQuantityCommand
        {
            get
            {
                // Removes one order unit when the unit is mandatory and larger than one, otherwise
                // a single item. The field is not updated here; it refreshes through the
                // shoppingCartUpdated message.
                return new Command(async (o) => {
                    int quantity = 1;
                    // An order unit of 0 or 1 falls back to steps of 1, which also keeps the
                    // modulo in SetItemQuantityCommand from dividing by zero.
                    if (Article.Result.IsOrderUnitMandatory && Article.Result.OrderUnit > 1)
                    {
                        quantity = Article.Result.OrderUnit;
                    }

                    // Drives the busy indicator; if the repository call throws, this stays true.
                    IsAddingToCart = true;

                    await _shopCartRepo.RemoveShoppingCartItem(Article.Result.ArticleNumber, quantity);

                    IsAddingToCart = false;
                });

            }
        }

        /// <summary>
        /// Command for adding an item to the shoppingcart.
        /// </summary>
        public System.Windows.Input.ICommand AddItemQuantityCommand
        {
            get
            {
                // Mirrors the minus command, with the same step size rule.
                return new Command(async (o) => {
                    int quantity = 1;
                    if (Article.Result.IsOrderUnitMandatory && Article.Result.OrderUnit > 1)
                    {
                        quantity = Article.Result.OrderUnit;
                    }

                    IsAddingToCart = true;

                    await _shopCartRepo.AddShoppingCartItem(Article.Result, quantity);

                    IsAddingToCart = false;
                });
            }
        }
        
        /// <summary>
        /// Command for setting an item to the shoppingcart. First empty all shoppingartitems, then add it!
        /// </summary>
        /// <returns>bool result if the execution of the command is succesfull</returns>
        public async Task<bool> SetItemQuantityCommand()
        {
            // Rounds up to a whole multiple of the order unit and then caps it at 9999. For
            // example, with a unit of 6 an entry of 10 becomes 12; with a unit of 6 an entry of
            // 9998 rounds to 10002, and stepping back by one unit gives 9996.
            int quantity = ItemQuantity;

            if (Article.Result.IsOrderUnitMandatory && Article.Result.OrderUnit > 1)
            {
                if (quantity % Article.Result.OrderUnit > 0)
                {
                    quantity = ((ItemQuantity / Article.Result.OrderUnit) + 1) * Article.Result.OrderUnit;
                    // Steps back by whole units so the result stays a multiple of the unit while
                    // fitting under the 9999 maximum.
                    while (quantity > 9999)
                    {
                        quantity -= Article.Result.OrderUnit;
                    }

                    string message = $"Besteleenheid is {Article.Result.OrderUnit}. Ingegeven aantal van {ItemQuantity} gewijzigd naar {quantity}.";
                    _mc.Send<ScannerPopupPageViewModel, string>(this, "ItemQuantityMessage", message);
                }
            }

            // Also catches zero and negative entries, because the rounding above only runs when
            // there is a remainder. For example, 0 with a unit of 6 stays 0 and is rejected here.
            if (quantity < 1 || quantity > 9999)
            {
                string message = "De bestelhoeveelheid moet een waarde hebben van minimaal 1 en maximaal 9999.";
                _mc.Send<ScannerPopupPageViewModel, string>(this, "ItemQuantityMessage", message);
                return false;
            }

            IsAddingToCart = true;
            // Emptying first and then adding sets an absolute quantity instead of adding to the
            // existing one. If the add fails, the article is left out of the cart.
            await _shopCartRepo.EmptyShoppingCartForItem(Article.Result.ArticleNumber);
            await _shopCartRepo.AddShoppingCartItem(Article.Result, quantity);
            IsAddingToCart = false;

            return true;
        }
                
        /// <summary>
        /// The current article in focus.
        /// </summary>
        public NotifyTaskCompletion<Article> Article
        {
            get
            {
                return GetField<NotifyTaskCompletion<Article>>();
            }
            set
            {
                SetField(value);
            }
        }
        
        /// <summary>
        /// The article in the shoppingcart.
        /// </summary>
        public ShoppingCartItem ShoppingCartItem
        {
            get
            {
                return GetField<ShoppingCartItem>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// The amount of items of this article in the shoppingcart.
        /// </summary>
        public int ItemQuantity
        {
            get
            {
                return GetField<int>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Whether it is possible to add the current article and amount of items to the shoppingcart.
        /// </summary>
        public bool CanAddToCart
        {
            get
            {
                return Found && LoggedIn;
            }
        }

        /// <summary>
        /// The scanned article code.
        /// </summary>
        public string Code
        {
            get
            {
                return GetField<string>();
            }
            set
            {
                // Only a new code starts a lookup, so setting the same code again does not search
                // twice.
                if (value != Code)
                {
                    SetField(value);

                    Article = new NotifyTaskCompletion<Article>(SearchArticle(Code));
                    Article.PropertyChanged += SearchArticle_PropertyChanged;
                    // This handler stays attached and runs on every PropertyChanged of the task.
                    // Each run with a found article starts a new cart retrieval; a code that
                    // matches nothing leaves the not-found state.
                    Article.PropertyChanged += (sender, args) =>
                    {
                        if (Article.Result == null) return;
                        ShoppingCartItemRetriever = new NotifyTaskCompletion<ShoppingCartItem>(
                            _shopCartRepo.GetShoppingCartItem(Article.Result.ArticleNumber));
                        ShoppingCartItemRetriever.PropertyChanged += ShoppingCartItem_PropertyChanged;

                        // Result is only non-null once the task has completed, so a cart lookup
                        // that finishes synchronously is applied straight away.
                        if(ShoppingCartItemRetriever.Result != null)
                        {
                            ShoppingCartItemRetriever.PropertyChanged -= ShoppingCartItem_PropertyChanged;
                            ShoppingCartItem_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("IsSuccessfullyCompleted"));
                        }
                    };
                }
            }
        }

        private void ShoppingCartItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the success notification carries a usable Result; faulted or cancelled
            // retrievals leave the previous quantity in place.
            if (e.PropertyName == "IsSuccessfullyCompleted")
            {
                // A retriever that a newer one has replaced is ignored; the sender is null when
                // the handler is called directly.
                if (sender != null && sender != ShoppingCartItemRetriever) return;
                ShoppingCartItemRetriever.PropertyChanged -= ShoppingCartItem_PropertyChanged;

                ShoppingCartItem = ShoppingCartItemRetriever.Result;
                // When the article is not in the cart, ItemQuantity is 0.
                if (ShoppingCartItem != null)
                {
                    ItemQuantity = ShoppingCartItem.Quantity;
                }
                else
                {
                    ItemQuantity = 0;
                }

                OnPropertyChanged("ShoppingCartItem");
            }
        }

        /// <summary>
        /// True when the article code has been found, otherwise false.
        /// </summary>
        public bool Found
        {
            get
            {
                return GetField<bool>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Whether the user is currently adding or removing an article from the shoppingcart.
        /// </summary>
        public bool IsAddingToCart
        {
            get
            {
                return GetField<bool>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Whether the user is logged in.
        /// </summary>
        public bool LoggedIn
        {
            get
            {
                return GetField<bool>();
            }
            set
            {
                SetField(value);
            }
        }

        /// <summary>
        /// Navigates to the detailpage of the current article.
        /// </summary>
        public System.Windows.Input.ICommand NavigateToArticle
        {
            get
            {
                return new Command((o) =>
                {
                    _mc.Send<ScannerPopupPageViewModel, Article>(this, "OpenArticle", Article.Result);
                });
            }
        }

        /// <summary>
        /// True when after scanning the barcode, no article has been found. Otherwise false.
        /// </summary>
        public bool NotFound
        {
            get
            {
                return GetField<bool>();
            }
            set
            {
                SetField(value);
                // Found is raised along with NotFound because the two are always set together in
                // SearchArticle_PropertyChanged.
                OnPropertyChanged(nameof(Found));
            }
        }

        /// <summary>
        /// Scan an article again.
        /// </summary>
        public System.Windows.Input.ICommand ScanAgainCommand
        {
            get
            {
                return new Command(async (o) => await this.PopPopupAsync());
            }
        }

        #region Methods

        /// <summary>
        /// Searches for an article in the background.
        /// </summary>
        /// <param name="searchValue">The barcode to search for.</param>
        /// <returns>The found article.</returns>
        private async Task<Article> SearchArticle(string searchValue)
        {
            // Refreshes an expired session before searching so that the search call is
            // authenticated.
            await _auth.TryLoginIfExpired();
            var results = await _searchService.SearchAsync(searchValue);

            // Only the first match is used; an empty result gives null, which marks the article as
            // not found.
            return results.FirstOrDefault();
        }

        private void SearchArticle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSuccessfullyCompleted")
            {
                // Detached after the first success so the Found state is set only once per lookup.
                Article.PropertyChanged -= SearchArticle_PropertyChanged;

                Found = Article.Result != null;
                NotFound = !Found;

                OnPropertyChanged("CanAddToCart");
            }
        }

        #endregion Methods
    }
}
