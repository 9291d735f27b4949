using LanveTro.App.Helpers;
using System.Windows.Input;
using Xamarin.Forms;
using Xamvvm;
using System;
using LanveTro.App.Security;
using LanveTro.App.ViewModel.Partial;

namespace LanveTro.App.ViewModel
{
    public class LoginPageViewModel : BasePageModel
    {
        private readonly IConfig _config;
        private readonly ICredentialStore _cs;
        private readonly IFirebaseConnect _firebaseConnect;
        private readonly IMessagingCenter _mc;

        public LoginPageViewModel(
            IFirebaseConnect firebaseConnect,
            IConfig config,
            IMessagingCenter mc,
            ICredentialStore cs)
        {
            _firebaseConnect = firebaseConnect;
            _config = config;
            _mc = mc;
            _cs = cs;
        }

        public ICommand Continue
        {
            get
            {
                return new Command(
                    o =>
                    {
                        // Skipping is remembered in settings before the main page replaces this
                        // one.
                        _config.Settings.AddOrUpdateValue("LoginSkipped", true);
                        _config.Settings.AddOrUpdateValue("CurrentAppVersion", _config.Version);
                        Application.Current.MainPage = this.GetPageAsNewInstance<MasterPageViewModel>() as Xamarin.Forms.Page;
                    }
                );
            }
        }

        public string PageTitle => "Login";

        public string Version => _config.Version.Trim();

        /// <summary>
        /// True when no version was stored yet, or the stored one differs from the running build.
        /// </summary>
        public bool NewVersionInstalled => _config.Version != _config.Settings.GetValueOrDefault("CurrentAppVersion", "");

        public override void OnAppearing()
        {
            // MessagingCenter adds a handler on every Subscribe, so the one of an earlier appearance
            // is removed first.
            _mc.Unsubscribe<LoginComponentViewModel>(this, "loginChanged");
            _mc.Subscribe<LoginComponentViewModel>(this, "loginChanged", _ =>
                {
                    // A login change that left no credentials keeps this page shown.
                    if ( _cs.HasCredentials())
                    {
                        // The version is stored after a login as after a skip, so the next start
                        // shows the login page only after a version change.
                        _config.Settings.AddOrUpdateValue("CurrentAppVersion", _config.Version);
                        Application.Current.MainPage = this.GetPageAsNewInstance<MasterPageViewModel>() as Xamarin.Forms.Page;
                    }
                });

            base.OnAppearing();
        }

        /// <summary>
        /// Once the login page is gone, a login elsewhere (the Account tab) must not replace the main page.
        /// </summary>
        public override void OnDisappearing()
        {
            _mc.Unsubscribe<LoginComponentViewModel>(this, "loginChanged");
            base.OnDisappearing();
        }

        public void TrackGA()
        {
            _firebaseConnect.SendEvent("Login");
        }
    }
}
