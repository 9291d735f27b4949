/*
 * Loads the parts page's compiled XAML and, each time the page appears, lets its bound view model
 * react after the base page does.
 */
using LanveTro.App.UIElement;
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsPage : BaseContentPage, IBasePage<PartsPageViewModel>
    {
        /// <summary>
        /// The cast throws if BindingContext holds another type.
        /// </summary>
        private PartsPageViewModel VM => (PartsPageViewModel) BindingContext;

        public PartsPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VM.VMOnAppearing();
        }
    }
}
