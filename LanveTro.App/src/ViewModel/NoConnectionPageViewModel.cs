/*
 * Empty page model, shown by MasterPageViewModel as a popup when offline.
 */
using Xamvvm;

namespace LanveTro.App.ViewModel
{
    public class NoConnectionPageViewModel : BasePageModel
    {
        public NoConnectionPageViewModel()
        {
        }
    }
}
