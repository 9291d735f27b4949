/*
 * Exposes the shopping-cart deep link, read once from the injected configuration in the
 * constructor, as a bindable string property that raises a change notification each time it is
 * assigned.
 */
namespace LanveTro.App.ViewModel
{
    using Helpers;
    using Xamvvm;

    public class BridaniaShoppingCartPageViewModel : BasePageModel
    {
        private readonly IConfig _config;

        public BridaniaShoppingCartPageViewModel(IConfig config)
        {
            _config = config;
            BridaniaShoppingCartDeepLink = _config.BridaniaShoppingCartDeepLink;
        }

        public string BridaniaShoppingCartDeepLink
        {
            get => GetField<string>();
            set
            {
                SetField(value);
                OnPropertyChanged(nameof(BridaniaShoppingCartDeepLink));
            }
        }
    }
}
