// Stands in for the Rg.Plugins.Popup package, which no registry serves: written from its callers in this repository.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the current page through PopupNavigation, not through a NavigationPage.
    /// </summary>
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Returns whether a tap on the background closes the popup.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}
