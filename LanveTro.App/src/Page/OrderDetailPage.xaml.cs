/*
 * Length-checks the two order reference entries and works with the order view model through the
 * messaging center. While the page is visible, it subscribes to three messages from that view
 * model. "Validate" decides whether the order is sent. "OrderPlaced" and "OrderNotPlaced" show a
 * Dutch alert and then navigate home. All three subscriptions are removed when the page
 * disappears, so a hidden page ignores them. Each behavior's IsValid change recolours its entry's
 * label.
 */
using System;
using Xamarin.Forms;
using LanveTro.App.Behavior;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailPage : BaseContentPage, IBasePage<ViewModel.OrderDetailPageViewModel>
    {
        private readonly IMessagingCenter _mc;

        private readonly LengthValidationBehavior _orderExtraRefBehavior;

        private readonly LengthValidationBehavior _orderRefBehavior;


        public OrderDetailPage(IMessagingCenter mc) : base(false)
        {
            InitializeComponent();

            // The order reference must hold 1 to 35 characters, so an empty entry fails.
            _orderRefBehavior = new LengthValidationBehavior
            {
                Minimum = 1,
                Maximum = 35
            };
            orderReferenceEntry.Behaviors.Add(_orderRefBehavior);
            _orderRefBehavior.PropertyChanged += _orderRefBehavior_PropertyChanged;


            // The extra reference may stay empty, but it may not exceed 35 characters.
            _orderExtraRefBehavior = new LengthValidationBehavior
            {
                Minimum = 0,
                Maximum = 35
            };
            orderExtraReferenceEntry.Behaviors.Add(_orderExtraRefBehavior);
            _orderExtraRefBehavior.PropertyChanged += _orderExtraRefBehavior_PropertyChanged;

            _mc = mc;
        }

        /// <summary>
        /// This is a direct cast, so a binding context of another type throws here. An unset
        /// binding context makes the first member access in OnAppearing throw.
        /// </summary>
        ViewModel.OrderDetailPageViewModel VM => (ViewModel.OrderDetailPageViewModel) BindingContext;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            VM.TrackGA();

            // Only messages whose sender is an OrderDetailPageViewModel reach these handlers. The
            // wording is read from the page's own VM, while navigation goes through the sending
            // vm.
            _mc.Subscribe<ViewModel.OrderDetailPageViewModel>(this, "OrderPlaced", async vm =>
            {
                // If CanRequestOrderButNotOrder is true, the alert says the order is being
                // prepared. Otherwise it says the order has been placed.
                var message = VM.CanRequestOrderButNotOrder ? "De bestelling wordt klaargezet." : "De order is besteld.";
                await DisplayAlert(message, string.Empty, "OK");
                await vm.NavigateToHome();
            });

            _mc.Subscribe<ViewModel.OrderDetailPageViewModel>(this, "OrderNotPlaced", async vm =>
            {
                var message = VM.CanRequestOrderButNotOrder ? "De bestelling wordt NIET klaargezet" : "De order is NIET besteld";
                await DisplayAlert($"Er is iets misgegaan. {message}.", string.Empty, "OK");
                await vm.NavigateToHome();
            });

            // The order is sent only when both reference fields pass. Otherwise nothing is sent,
            // the red labels show which field fails and the next tap may order again.
            _mc.Subscribe<ViewModel.OrderDetailPageViewModel>(this, "Validate",
                async vm =>
                {
                    if (_orderRefBehavior.IsValid && _orderExtraRefBehavior.IsValid)
                        await vm.SendOrder();
                    else
                        vm.IsOrdering = false;
                }
            );
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // These unsubscriptions pair with the subscriptions in OnAppearing, so each appearance
            // starts with a fresh set.
            _mc.Unsubscribe<ViewModel.OrderDetailPageViewModel>(this, "Validate");
            _mc.Unsubscribe<ViewModel.OrderDetailPageViewModel>(this, "OrderPlaced");
            _mc.Unsubscribe<ViewModel.OrderDetailPageViewModel>(this, "OrderNotPlaced");
        }

        private void _orderExtraRefBehavior_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
            {
                // Color.Default restores the label's normal colour once the extra reference is
                // valid again.
                orderExtraReferenceLabel.TextColor = ((LengthValidationBehavior)sender).IsValid ? Color.Default : Color.Red;
            }
        }

        private void _orderRefBehavior_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
            {
                // This is the same recolouring as for the extra reference, driven by the
                // required-reference behavior.
                orderReferenceLabel.TextColor = ((LengthValidationBehavior)sender).IsValid ? Color.Default : Color.Red;
            }
        }
    }
}
