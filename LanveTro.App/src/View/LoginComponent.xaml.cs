using Autofac;
using LanveTro.App.Helpers;
using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;

namespace LanveTro.App.View
{
    /// <summary>
    /// The login fields; each component gets its own LoginComponentViewModel from the container.
    /// </summary>
    public partial class LoginComponent : ContentView
    {
        public LoginComponent()
        {
            InitializeComponent();
            BindingContext = ConfigBase.Container.Resolve<LoginComponentViewModel>();
        }
    }
}
