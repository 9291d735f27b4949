/*
 * Backs the account tab. It tracks login state from the credential store, shows the e-mail address
 * of the current cart, turns server messages into banners or popups, and lets a user switch
 * application mode. The constructor reads the credentials, starts loading messages for the
 * platform and version, and subscribes to login and e-mail messages on the messaging center. When
 * the message task succeeds, SetBanners filters the messages using per-message discard flags kept
 * in settings. Changing the mode or logging off clears the credentials and broadcasts
 * loginChanged, which ShoppingCartPageViewModel answers with a Refresh.
 */
using Autofac;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using LanveTro.App.Services;
using LanveTro.App.ViewModel.Partial;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    public class SettingsPageViewModel : BasePageModel
    {
        /// <summary>
        /// The prefix plus a message id forms the settings key for that message's discarded flag;
        /// message 42 uses the key "SW_MESSAGE_42".
        /// </summary>
        private const string MESSAGE_PREFIX = "SW_MESSAGE_";
        private readonly IConfig _config;
        private readonly ICredentialStore _cs;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;
        /// <summary>
        /// Set once in the constructor; its Result stays null until the load task completes, which
        /// DiscardNonPersistentMessage checks for.
        /// </summary>
        private readonly NotifyTaskCompletion<IEnumerable<Message>> _messages;
        private readonly IMessageService _messageService;
        private readonly IShoppingCartRepository _shopCartRepo;
        /// <summary>
        /// Replaced on each LoadShoppingCart call; it stays null while no user was logged in, which
        /// EmailAddress tolerates.
        /// </summary>
        public NotifyTaskCompletion<ShoppingCart> ShoppingCart { get; set; }

        public Type RedirectViewModel { get; set; }

        public List<Message> Banners
        {
            // Falls back to a new empty list while nothing is stored, so the banner count in
            // TabTitle and MeldingenText reads 0 before messages arrive.
            get => GetField<List<Message>>() ?? new List<Message>();
            set => SetField(value);
        }
        public string EmailAddress => ShoppingCart?.Result?.EmailAddress;

        /// <summary>
        /// The event is logged before the mail composer opens, and the platform name is put into
        /// the subject.
        /// </summary>
        public ICommand EmailCommand => new Command(() =>
            {
                _firebaseConnect.SendEvent("LogInfo", new[] { "TapFeedback", "Feedback button" });
                _config.SendEmail(_config.FeedbackMailAddress, "Feedback over Bridania Lanvetro App (" + Device.RuntimePlatform + ")");
            });
        public string Icon => "ic_settings.png";

        public string IndexNumber => _cs.IndexNumber?.ToString();

        public bool IsLoggedIn
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        /// <summary>
        /// Credentials are cleared before loginChanged is sent, so subscribers that re-check
        /// HasCredentials see the logged-out state.
        /// </summary>
        public ICommand LogOffCommand => new Command(o =>
            {
                _firebaseConnect.SendEvent("LogInfo", new[] { "TapLogOut", "Logged out" });
                _config.Settings.AddOrUpdateValue("LoginSkipped", false);
                _cs.Clear();
                IsLoggedIn = false;
                ShowLogin = true;
                _mc.Send<SettingsPageViewModel>(this, "loginChanged");
            });

        public string MeldingenText => "Meldingen (" + Banners.Count + ")";

        public IEnumerable<ApplicationMode> ModesForPicker
        {
            // Users whose name contains INTERNAL_DEBTOR_NUMBER get every configured mode, and all
            // others only Production. For example "x090250" sees all modes, while a null or
            // unrelated name sees only Production.
            get => Username != null && Username.Contains(INTERNAL_DEBTOR_NUMBER)
            ?
                _config.ApplicationModes
            :
                _config.ApplicationModes.Where(a => a.Key == ApplicationModeKey.Production);
        }

        const string INTERNAL_DEBTOR_NUMBER = "090250";

        public bool NavigateBackAfterLogin
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        public string PageTitle => "Account";

        public ApplicationMode SelectedMode
        {
            get
            {
                return _config.CurrentApplicationMode;
            }

            set
            {
                // Picking the current mode only closes the picker; a different key switches mode,
                // which logs the user out, and then refreshes the label.
                if (value.Key != _config.CurrentApplicationModeKey)
                {
                    SetNewApplicationMode(value.Key);
                    SetApplicationModeLabel();
                }
                _showModePicker = false;
                // _showModePicker is a plain field, so the change has to be announced by hand.
                OnPropertyChanged(nameof(ShowModePicker));
            }
        }

        public bool ShowLoading
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        public bool ShowLogin
        {
            get => GetField<bool>();
            set => SetField(value);
        }

        public ICommand ShowLoginCommand => new Command(o =>
        {
            // Only the flags change; the credentials stay stored, so this just reveals the login
            // form.
            ShowLogin = true;
            IsLoggedIn = !ShowLogin;
        });

        private bool _showModePicker = false;
        public bool ShowModePicker => _showModePicker;

        /// <summary>
        /// With 2 banners this gives "Account (2)"; with none, just "Account".
        /// </summary>
        public string TabTitle => (Banners.Count == 0) ? PageTitle : $"{PageTitle} ({Banners.Count})";

        /// <summary>
        /// Built once in the constructor, so every binding receives the same command instance.
        /// </summary>
        private ICommand _tapCommand;
        public ICommand TapCommand => _tapCommand;

        public ICommand UpdateShoppingCartEmailAddress => new Command(o =>
        {
            // The parameter must be an Entry, or the cast throws. updateEmail is sent only when
            // the user is logged in and the text differs from the cart address.
            var email = ((Entry)o).Text;
            if (IsLoggedIn && email != EmailAddress)
            {
                _mc.Send(this, "updateEmail", email);
            }
        });

        public string Username => _cs.Username;
        
        public string Version => _config.Version;

        public string ApplicationMode
        {
            get => base.GetField<string>();
            set => base.SetField(value);
        }

        public Color ApplicationModeColor
        {
            get => base.GetField<Color>();
            set => base.SetField(value);
        }

        public void SetApplicationModeLabel()
        {
            // The label needs an exact username match, unlike the Contains check in
            // ModesForPicker. Production, Test and Development map to Dutch labels; any other key
            // or user gets an empty string.
            ApplicationMode = (Username == INTERNAL_DEBTOR_NUMBER) ?
                (_config.CurrentApplicationMode.Key == ApplicationModeKey.Production) ? "Productie" :
                (_config.CurrentApplicationMode.Key == ApplicationModeKey.Test) ? "Test" :
                (_config.CurrentApplicationMode.Key == ApplicationModeKey.Development) ? "Ontwikkel" : ""
                : "";

            // The color is set for every user: red for Production, green for any other mode.
            ApplicationModeColor = (_config.CurrentApplicationMode.Key == ApplicationModeKey.Production) ? Color.Red : Color.Green;
        }

        public SettingsPageViewModel(IMessageService messageService, ICredentialStore cs, IConfig config, IMessagingCenter mc,
                      IFirebaseConnect firebaseConnect,
                      IShoppingCartRepository repository)
        {
            _config = config;
            _cs = cs;
            _mc = mc;
            _firebaseConnect = firebaseConnect;
            _messageService = messageService;
            _shopCartRepo = repository;
            // Runs after _config and _cs are assigned, because the label reads both.
            SetApplicationModeLabel();

            ShowLogin = !_cs.HasCredentials();
            IsLoggedIn = !ShowLogin;

            // The load starts right away; the handler attached next turns its result into banners.
            _messages = new NotifyTaskCompletion<IEnumerable<Message>>(LoadMessages());

            _messages.PropertyChanged += Messages_PropertyChanged;

            // Without credentials no cart is wrapped, so ShoppingCart and EmailAddress stay null
            // until a later login.
            if (IsLoggedIn)
            {
                LoadShoppingCart();
            }

            //It's the click on the tabbed with close, when login was skipped
            //then this class has to subscribe to it
            mc.Subscribe<LoginComponentViewModel>(this, "loginChanged", vm =>
              {
                  // Only a successful login is handled here; a loginChanged that leaves no
                  // credentials changes nothing in this view model.
                  if (cs.HasCredentials())
                  {
                      //refresh all
                      IsLoggedIn = true;
                      ShowLogin = false;
                      LoadShoppingCart();
                      // Username and IndexNumber are read live from the credential store, so
                      // bindings must be told that they changed.
                      OnPropertyChanged(nameof(Username));
                      OnPropertyChanged(nameof(IndexNumber));
                      if (RedirectViewModel != null)
                      {
                          // A target set beforehand in RedirectViewModel is forwarded so the tab
                          // host can switch to it after login.
                          mc.Send(this, "navToTab", RedirectViewModel);
                      }
                  }
              });
            mc.Subscribe<ShoppingCartRepository>(this, "updateEmail", (cart) =>
            {
                // Only the computed address is re-raised; the getter reads the cart object again.
                OnPropertyChanged(nameof(EmailAddress));
            });

            _tapCommand = CreateTappedCommand();
        }

        private ICommand CreateTappedCommand()
        {
            return new Command(() =>
            {
                // The guard keeps repeated taps from re-raising. Username and ModesForPicker are
                // raised before the picker opens, so it lists the modes for the current user.
                if (!_showModePicker)
                {
                    OnPropertyChanged(nameof(Username));
                    OnPropertyChanged(nameof(ModesForPicker));
                    _showModePicker = true;
                    OnPropertyChanged(nameof(ShowModePicker));
                }
            });
        }

        private async Task<IEnumerable<Message>> LoadMessages()
        {
            // Messages are requested for the running platform and app version.
            return await _messageService.GetAsync(Device.RuntimePlatform, _config.Version);
                
        }

        private void LoadShoppingCart()
        {
            // Wraps the repository's current cart in a completed task; no new fetch happens here.
            // A completed task raises nothing, so the address is raised here.
            ShoppingCart = new NotifyTaskCompletion<ShoppingCart>(Task.FromResult(_shopCartRepo.ShoppingCart));
            ShoppingCart.PropertyChanged += ShoppingCart_PropertyChanged;
            OnPropertyChanged(nameof(EmailAddress));
        }

        /// <summary>
        /// Sets non-persistent messages to read
        /// </summary>
        public void DiscardNonPersistentMessage()
        {
            // Does nothing until the message task has produced a result.
            if (_messages?.Result != null)
            {
                foreach (
                    var message in _messages.Result)
                {
                    // Each non-persistent message is flagged, and the banners are rebuilt so that
                    // the flagged messages drop out.
                    MarkMessageAsDiscarded(message);
                }

                SetBanners();
            }
        }
        
        void MarkMessageAsDiscarded(Message message)
        {
            // Writes only when the flag is not yet set and the message is not persistent, so
            // persistent messages never get a flag.
            if (!_config.Settings.GetValueOrDefault(MESSAGE_PREFIX + message.Id.ToString(), false)
                && !message.Persistent)
            {
                _config.Settings.AddOrUpdateValue(MESSAGE_PREFIX + message.Id.ToString(), true);
            }
        }

        void Messages_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only success triggers the banners; after a failure they stay empty. The handler
            // detaches itself, so it runs once.
            if (e.PropertyName == "IsSuccessfullyCompleted")
            {
                SetBanners();
                _messages.PropertyChanged -= Messages_PropertyChanged;
            }
        }

        void SetBanners()
        {
            var banners = new List<Message>();
            foreach (var message in _messages.Result)
            {
                // A message qualifies if it is persistent or not yet discarded. Popups are flagged
                // at once and sent as ShowMessage with their title, so a non-persistent popup does
                // not return while its flag stays set; all other messages become banners.
                if (message.Persistent || !_config.Settings.GetValueOrDefault(MESSAGE_PREFIX + message.Id.ToString(), false))
                {
                    if (message.Popup)
                    {
                        MarkMessageAsDiscarded(message);
                        _mc.Send(this, "ShowMessage", message.Title);
                    }
                    else
                    {
                        banners.Add(message);
                    }
                }
            }

            // The count-based titles are not tied to Banners, so they are raised separately.
            Banners = banners;
            OnPropertyChanged(nameof(TabTitle));
            OnPropertyChanged(nameof(MeldingenText));
        }

        public async Task PatchShoppingCartEmail(string email)
        {
            await _shopCartRepo.SetShoppingCartEmail(email);
        }

        private void SetNewApplicationMode(ApplicationModeKey key)
        {
            // The mode key is stored and TestModeActive broadcast before the logout steps, so
            // listeners to loginChanged already see the new mode.
            _config.CurrentApplicationModeKey = key;
            _mc.Send(this, "TestModeActive", key);

            _cs.Clear();
            IsLoggedIn = false;
            ShowLogin = true;
            _mc.Send<SettingsPageViewModel>(this, "loginChanged");

            OnPropertyChanged(nameof(ShowModePicker));
            OnPropertyChanged(nameof(Username));
        }

        void ShoppingCart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSuccessfullyCompleted")
            {
                // Raised once after the cart task succeeds, then the handler detaches.
                OnPropertyChanged(nameof(EmailAddress));
                ShoppingCart.PropertyChanged -= ShoppingCart_PropertyChanged;
            }
        }

        public void TrackGA()
        {
            _firebaseConnect.SendEvent("Instellingen");
        }
    }
}
