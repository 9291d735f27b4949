/*
 * Settings page that checks an optional email address and shows alerts requested by view models.
 * The email validator turns the address label red while the address is invalid. The updateEmail
 * message, subscribed only while the page is visible, patches the shopping-cart email only when
 * the validator currently reports the address as valid. The alerts for plain messages, the active
 * application mode and shopping-cart conversion are subscribed once, in the constructor, rather
 * than on each appearance.
 */
using System;
using System.ComponentModel;
using LanveTro.App.Behavior;
using LanveTro.App.Helpers;
using LanveTro.App.Translation;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.Page
{
	public partial class SettingsPage : BaseContentPage, IBasePage<SettingsPageViewModel>
    {
        readonly EmailValidatorBehavior _emailValidator;
        readonly IMessagingCenter _mc;

        public SettingsPage(IMessagingCenter mc): base(false)
        {
            InitializeComponent();

            _mc = mc;

            _emailValidator = new EmailValidatorBehavior { Optional = true };

            emailAddressEntry.Behaviors.Add(_emailValidator);
            // Hooked up so that the label colour follows each change of the validator's IsValid
            // state.
            _emailValidator.PropertyChanged += EmailValidator_PropertyChanged;

            _mc.Subscribe<SettingsPageViewModel, string>(this, "ShowMessage", async (sender, message) =>
            {
                await DisplayAlert("Melding", message, "Sluit");
            });

            _mc.Subscribe<SettingsPageViewModel, ApplicationModeKey>(this, "TestModeActive", async (sender, mode) =>
            {
                // The display name comes from the resource key ApplicationMode_ followed by the
                // enum name, so a mode value X is looked up as ApplicationMode_X.
                string modeText = Translation.Translation.ResourceManager.GetString($"ApplicationMode_{mode.ToString()}");
                await DisplayAlert($"{modeText} mode actief", $"U maakt nu verbinding met de {modeText} omgeving. Deze optie is uitsluitend bedoeld voor intern gebruik bij Bridania", "Sluit");
            });

            _mc.Subscribe<ViewModel.Partial.LoginComponentViewModel, string>(this, "ShoppingCartMigrationOnDemand", async (sender, text) =>
            {
                await DisplayAlert("Conversie winkelwagen", text, "Sluit");
            });
        }

        SettingsPageViewModel VM => (SettingsPageViewModel)BindingContext;

        protected override void OnAppearing()
        {

            // The view model passes itself as the sender, so the patch runs on that instance. An
            // address the validator currently rejects is ignored without any message.
            _mc.Subscribe<SettingsPageViewModel, string>(this, "updateEmail", async (vm, email) =>
                {
                    if (_emailValidator.IsValid)
                    {
                        await vm.PatchShoppingCartEmail(email);
                    }
                }
            );

            VM.TrackGA();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _mc.Unsubscribe<SettingsPageViewModel, string>(this, "updateEmail");
            base.OnDisappearing();
            // Runs after the base call and clears the non-persistent message and the redirect
            // target, so the next visit starts without them.
            VM.DiscardNonPersistentMessage();
            VM.RedirectViewModel = null;
        }

        /// <summary>
        /// Only IsValid changes are handled: the default colour is used when the address is valid,
        /// red otherwise.
        /// </summary>
        void EmailValidator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
            {
                emailAddressLabel.TextColor = ((EmailValidatorBehavior)sender).IsValid
                    ? Color.Default
                    : Color.Red;
            }
        }
    }
}
