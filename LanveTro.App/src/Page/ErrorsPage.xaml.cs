/*
 * An errors page with the search toolbar item. On each appearance it lets its view model prepare
 * before the base appearing logic runs.
 */
using LanveTro.App.ViewModel;
using Xamarin.Forms.Xaml;
using LanveTro.App.Helpers;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorsPage : BaseContentPage, IBasePage<ErrorsPageViewModel>
    {
        ErrorsPageViewModel VM => (ErrorsPageViewModel)BindingContext;

        public ErrorsPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            VM.VMOnAppearing();
            base.OnAppearing();
        }
    }
}
