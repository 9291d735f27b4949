/*
 * A login page built without the search toolbar item. On each appearance it calls the view model's
 * tracking.
 */
using LanveTro.App.ViewModel;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BaseContentPage, IBasePage<LoginPageViewModel>
    {
        LoginPageViewModel VM => (LoginPageViewModel)BindingContext;
        public LoginPage() : base(false)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            VM.TrackGA();
            base.OnAppearing();
        }
    }
}
