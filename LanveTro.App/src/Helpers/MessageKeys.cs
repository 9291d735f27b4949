/*
 * Internal string constants used as message names, so that the code sending a message and the code
 * receiving it share one spelling. Matching is by the string value, not the constant name, so no
 * two keys may share a value, and every value here is distinct. Being const, each value is
 * compiled into every place that uses it.
 */
namespace LanveTro.App.Helpers
{
    internal static class MessageKeys
    {
        /// <summary>
        /// Each key starting with Nav names a navigation request, and its value is the constant
        /// name with a lowercase first letter.
        /// </summary>
        internal const string NavArticle = "navArticle";
        internal const string NavArticles = "navArticles";
        internal const string NavBarcode = "navBarcode";
        internal const string NavBrand = "navBrand";
        internal const string NavLogin = "navLogin";
        internal const string NavOrderpage = "navOrderpage";
        internal const string NavBridaniaShoppingCartPage = "navBridaniaShoppingCartPage";
        internal const string NavRegionalWarehouse = "navRegionalWarehouse";
        internal const string NavRegionalWarehouses = "navRegionalWarehouses";
        internal const string NavSearch = "navSearch";
        internal const string NavToTab = "navToTab";
        /// <summary>
        /// From here most values equal their constant names exactly, but LoginChanged,
        /// ShoppingCartUpdated and UpdateEmail start lowercase, so a string typed by hand must
        /// match the value, not the name.
        /// </summary>
        internal const string ArticleAddedToShoppingCart = "ArticleAddedToShoppingCart";
        internal const string LoginChanged = "loginChanged";
        internal const string OpenArticle = "OpenArticle";
        internal const string OpenMenu = "OpenMenu";
        internal const string OrderPlaced = "OrderPlaced";
        internal const string OrderNotPlaced = "OrderNotPlaced";
        internal const string PermissionNeeded = "PermissionNeeded";
        internal const string SetFlashLight = "SetFlashLight";
        internal const string ShoppingCartUpdated = "shoppingCartUpdated";
        internal const string ShowMessage = "ShowMessage";
        internal const string ShowPopup = "ShowPopup";
        internal const string TestModeActive = "TestModeActive";
        internal const string UnAuthorizedWithCredentials = "UnAuthorizedWithCredentials";
        internal const string UpdateEmail = "updateEmail";
        internal const string Validate = "Validate";
        internal const string ShoppingCartMigrationOnDemand = "ShoppingCartMigrationOnDemand";
        internal const string ItemQuantityMessage = "ItemQuantityMessage";
        internal const string BypassScannerForUWP = "BypassScannerForUWP";
        internal const string ItemQuantityUnfocused = "ItemQuantityUnfocused";
    }
}
