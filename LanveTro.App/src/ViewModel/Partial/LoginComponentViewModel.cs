/*
 * Backs a login form. The LogIn command validates the index number, username and password, then
 * asks the authentication service for a token. On success it clears the fields, logs an analytics
 * event, sends a "loginChanged" message and, when a pending cart id is configured, sends a cart
 * migration message. Failures are shown as one comma-joined ErrorMessage.
 */
using LanveTro.App.Helpers;
using LanveTro.App.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.ViewModel.Partial
{
    public class LoginComponentViewModel : BasePageModel
    {
        private readonly IAuthenticationService _authService;
        private readonly ICredentialStore _cs;
        private readonly IFirebaseConnect _firebaseConnect;
		private readonly IMessagingCenter _mc;
		private readonly IConfig _config;

        public LoginComponentViewModel(ICredentialStore cs, IAuthenticationService authService, IMessagingCenter mc, IFirebaseConnect firebaseConnect, IConfig config)
        {
            _authService = authService;
            _cs = cs;
            _mc = mc;
            _firebaseConnect = firebaseConnect;
			_config = config;
		}

        public string ErrorMessage { get => GetField<string>(); set => SetField(value); }

        public string IndexNumber { get => GetField<string>(); set => SetField(value); }

        /// <summary>
        /// Read from the credential store on every access, so LogIn raises its change explicitly
        /// after a login.
        /// </summary>
        public bool LoggedIn => _cs.HasCredentials();

        /// <summary>
        /// Each read builds a new Command; all validation errors are collected first so the user
        /// sees them together.
        /// </summary>
        public ICommand LogIn => new Command(async o =>
        {
            ShowLoading = true;
            ErrorMessage = null;

            // A failed parse leaves 0, so text like "abc" or an out-of-range "40000" is caught by
            // the check below.
            short.TryParse(IndexNumber, out var indexNumber);

            var errors = new List<string>();
            if (indexNumber <= 0)
            {
                errors.Add("Volgnummer niet correct");
            }

            // Usernames must be 1 to 7 non-blank characters; the password check below needs at
            // least 2.
            if (string.IsNullOrWhiteSpace(Username) || Username.Length > 7)
            {
                errors.Add("Debiteurennummer niet correct");
            }

            if (string.IsNullOrWhiteSpace(Password) || Password.Length < 2)
            {
                errors.Add("Wachtwoord niet correct");
            }

            if (!errors.Any())
            {
                try
                {
                    // Only reached when validation found no errors; a thrown exception becomes a
                    // server error message instead of escaping the command.
                    var loggedIn = await _authService.RequestTokenAsync(Username, indexNumber, Password);
                    if (loggedIn)
                    {
                        OnPropertyChanged(nameof(LoggedIn));
                        Password = IndexNumber = Username = null;
						TriggerLoginChangedEvent();

						// An empty or missing setting means no migration message is sent.
						var migrationCartId = _config.Settings.GetValueOrDefault("ShoppingCartMigrationOnDemand", null);
						if (!string.IsNullOrEmpty(migrationCartId))
						{
							_mc.Send<LoginComponentViewModel, string>(this, "ShoppingCartMigrationOnDemand", migrationCartId);
						}
					}
                    else errors.Add("Validatie met de Bridania server is niet gelukt.");
                }
                catch(Exception)
                {
                    errors.Add("Validatie met de Bridania server is niet gelukt. (500)");
                }
            }

            // Any error, from validation or from the server, clears the password, and two errors
            // are shown as "first, second".
            if (errors.Count >= 1)
            {
                Password = null;
                ErrorMessage = String.Join(", ", errors.ToArray());
            }

            ShowLoading = false;
        });

        private void TriggerLoginChangedEvent()
        {
            _firebaseConnect.SendEvent("LogInfo", new[] { "TapLogIn", "Logged in" });
            _mc.Send(this, "loginChanged");
        }

        public string Password { get => GetField<string>(); set => SetField(value); }

        public bool ShowLoading { get => GetField<bool>(); set => SetField(value); }

        public string Username { get => GetField<string>(); set => SetField(value); }
    }
}
