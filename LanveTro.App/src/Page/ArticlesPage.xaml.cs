/*
 * A page that lists articles and gets the search toolbar item from its base. On each appearance it
 * lets its view model prepare before the base appearing logic runs.
 */
using LanveTro.App.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesPage : BaseContentPage, IBasePage<ArticlesPageViewModel>
    {
        ArticlesPageViewModel VM => (ArticlesPageViewModel)BindingContext;
        public ArticlesPage() : base(true)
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
