/*
 * Drives the app end to end with xUnit facts. Each fact starts the app in an AppSession, acts
 * through that session (Do, Tap, Click, Type, Answer, SelectTab), and uses Wait until the expected
 * page, view model state or server record appears. The helpers at the end build on each other:
 * OpenArticle and OpenExplodedView call OpenDevice, which calls OpenBrand, so every path to a
 * device's articles starts from the first tab's BrandsPage. State that must survive a restart
 * lives in the session's DataDirectory, which a second AppSession can reopen. The server cart is
 * seeded and read through static AppSession members. Assertions check both UI state and the
 * session's Output log, whose lines carry tags such as [screen], [analytics], [device] and
 * [toast].
 */
using System.IO;
using System.Linq;
using LanveTro.App.Model;
using LanveTro.App.Page;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using LanveTro.App.UIElement;
using LanveTro.App.ViewModel;
using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;
using Xunit;
using Device = LanveTro.App.Model.Device;

namespace LanveTro.Tests
{
    /// <summary>
    /// One test per job of the app, each through the app as the host starts it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsLoginFirstThenMasterPageWithFourTabsOnceALoginIsStored()
        {
            // Keeps the first session's data directory so the second session starts on the same
            // stored state, as after an app restart.
            string device;
            using (var first = new AppSession())
            {
                // With no stored login the host's first page is the login page, so LogIn acts on
                // it directly.
                Assert.IsType<LoginPage>(Application.Current.MainPage);
                first.LogIn(Application.Current.MainPage, "123456", "1", "welkom01");
                device = first.DataDirectory;
            }

            // Reopening the same directory means the stored login is read at start, so the master
            // page appears without logging in again.
            using var again = new AppSession(device);
            // Each tab is a NavigationPage, and its root page type fixes the order of the four
            // tabs.
            Assert.Equal(new[] { typeof(BrandsPage), typeof(ShoppingCartPage), typeof(RegionalWarehousesPage), typeof(SettingsPage) },
                again.Master.Children.Select(tab => ((NavigationPage)tab).RootPage.GetType()));
            // Only the first word of each title is compared, because titles can carry a count
            // suffix such as "Bestellen (2)" in the cart test.
            Assert.Equal(new[] { "Merken", "Bestellen", "Servicebalies", "Account" }, again.Master.Children.Select(tab => tab.Title.Split(' ')[0]));
            // The session log records each shown screen, which confirms the master page was
            // actually displayed on the second start.
            Assert.Contains("[screen] shown MasterPage", again.Output);
        }

        [Fact]
        public void LoginStoresTheCredentialsWithEncryptedPasswordAndRightsThenShowsMasterPage()
        {
            using var s = new AppSession();
            s.LogIn(Application.Current.MainPage, "123456", "1", "welkom01");

            // The wait lets the login finish and be stored before the preferences file is read.
            s.Wait(() => Application.Current.MainPage is MasterPage);
            // Preferences are kept as JSON in a shared_prefs folder under the app's directory
            // inside the session data directory.
            var prefs = File.ReadAllText(Path.Combine(s.DataDirectory, "nl.lanvetro.app", "shared_prefs", "LanveTro.json"));
            Assert.Contains("\"Username\":\"123456\"", prefs);
            // The plain password must not appear in the file, yet the credential store still
            // returns it as plain text below.
            Assert.DoesNotContain("welkom01", prefs);
            // Rights are stored as one comma-separated string. With this set, CanOrder reads true
            // and CanRequestOrder stays false.
            Assert.Contains("\"Rights\":\"Bestellen,Condities\"", prefs);
            var store = DependencyService.Get<ICredentialStore>();
            // One tuple compares the password, the index number parsed from "1" to short 1, and
            // both rights flags.
            Assert.Equal(("welkom01", (short?)1, true, false), (store.Password, store.IndexNumber, store.CanOrder, store.CanRequestOrder));
        }

        [Fact]
        public void ContinueWithoutLoginShowsMasterPageAndIsRememberedAtTheNextStart()
        {
            string device;
            using (var first = new AppSession())
            {
                // Skips login by running the login view model's Continue command directly.
                var login = (LoginPageViewModel)Application.Current.MainPage.BindingContext;
                first.Do(() => login.Continue.Execute(null));
                first.Wait(() => Application.Current.MainPage is MasterPage);
                device = first.DataDirectory;
            }

            using var again = new AppSession(device);
            // The choice to continue without login is persisted, so the next start goes straight
            // to the master page.
            Assert.IsType<MasterPage>(Application.Current.MainPage);
        }

        [Fact]
        public void BrandsTabListsTheBrandsByNameAndATapOpensTheBrand()
        {
            using var s = LoggedIn();
            var brands = s.Top<BrandsPage>(0);
            var list = AppSession.Find<CommandList>(brands);
            // The brand list loads asynchronously, and ItemsSource stays null until it arrives.
            s.Wait(() => list.ItemsSource != null);
            // Brands appear sorted by name.
            Assert.Equal(new[] { "Atlanta", "Boreal" }, list.ItemsSource.Cast<Brand>().Select(b => b.Name));

            // Tapping the first brand pushes a BrandPage whose view model holds that brand.
            s.Tap(list, list.ItemsSource.Cast<Brand>().First());
            Assert.Equal("Atlanta", ((BrandPageViewModel)s.Top<BrandPage>(0).BindingContext).Brand.Name);
        }

        [Fact]
        public void BrandPageListsDevicesByNameFiltersByKindAndOpensADevice()
        {
            using var s = LoggedIn();
            var page = OpenBrand(s, "Atlanta");
            var vm = (BrandPageViewModel)page.BindingContext;
            var picker = AppSession.Find<Picker>(page);
            var list = AppSession.Find<CommandList>(page);
            // The kind picker becomes visible only once devices are loaded, so this wait also
            // covers the device list.
            s.Wait(() => picker.IsVisible);
            Assert.Equal(new[] { "OV450", "OV600", "VW300" }, list.ItemsSource.Cast<Device>().Select(d => d.Name));
            // The picker lists one extra first entry before the device kinds, all here in
            // alphabetical order.
            Assert.Equal(new[] { "Filteren", "Oven", "Vaatwasser" }, picker.ItemsSource.Cast<string>());

            // Selecting a kind narrows the list to devices of that kind, which leaves only VW300
            // of the three.
            s.Do(() => picker.SelectedItem = "Vaatwasser");
            Assert.Equal(new[] { "VW300" }, list.ItemsSource.Cast<Device>().Select(d => d.Name));
            // Single also asserts that the filter left exactly one device.
            s.Tap(list, list.ItemsSource.Cast<Device>().Single());
            Assert.Equal("VW300", ((ArticlesPageViewModel)s.Top<ArticlesPage>(0).BindingContext).Device.Name);
        }

        [Fact]
        public void DeviceArticlesAreGroupedAndOpenDetailPartsAndErrorCodes()
        {
            using var s = LoggedIn();
            var page = OpenDevice(s, "Atlanta", "OV600");
            var list = AppSession.Find<CommandList>(page);
            // The articles page builds three groups: device parts, most-ordered articles, and all
            // articles alphabetically.
            var groups = ((ArticlesPageViewModel)page.BindingContext).ListItems;
            Assert.Equal(new[] { "Apparaat-gedeelte", "Meest bestelde onderdelen", "Alle onderdelen (alfabetisch)" }, groups.Select(g => g.LongName));
            // The parts group holds PickerPartViewModel items, while the other two groups hold
            // ArticleViewModel items.
            Assert.Equal(new[] { "Deur", "Motor" }, groups[0].Cast<PickerPartViewModel>().Select(p => p.Part.Name));
            // The most-ordered group is not in article-number order: 100210 comes before 100200.
            Assert.Equal(new[] { "100210", "100200", "100230" }, groups[1].Cast<ArticleViewModel>().Select(a => a.Article.ArticleNumber));
            Assert.Equal(8, groups[2].Count);

            // Each popup is closed with its CloseCommand before the next tap, so only one article
            // popup is open at a time.
            s.Tap(list, groups[1][0]);
            Assert.Equal("100210", ((ArticleDetailPageViewModel)s.Popup<ArticleDetailPage>().BindingContext).Article.ArticleNumber);
            s.Do(() => ((ArticleDetailPageViewModel)s.Popup<ArticleDetailPage>().BindingContext).CloseCommand.Execute(null));
            // A non-assortment article opens a different popup type than a regular article does.
            s.Tap(list, groups[2].Cast<ArticleViewModel>().First(a => a.Article.IsNonAssortment));
            s.Popup<NonAssortmentArticleDetailPage>();
            s.Do(() => ((NonAssortmentArticleDetailPageViewModel)s.Popup<NonAssortmentArticleDetailPage>().BindingContext).CloseCommand.Execute(null));
            // Tapping the second part, Motor, pushes the parts page with that part already
            // selected.
            s.Tap(list, groups[0][1]);
            Assert.Equal("Motor", ((PartsPageViewModel)s.Top<PartsPage>(0).BindingContext).SelectedItem.Part.Name);
            // Pops back to the articles page so its error-codes button can be clicked. The lambda
            // returns 0 because Run is given a function with a result.
            s.Run(async () => { await page.Navigation.PopAsync(); return 0; });
            s.Do(() => AppSession.Find<Button>(page, b => b.Text == "Storingscodes").SendClicked());
            Assert.Equal("OV600", ((ErrorsPageViewModel)s.Top<ErrorsPage>(0).BindingContext).Device.Name);
        }

        [Fact]
        public void PartsPageShowsThePartsArticlesInNaturalPartNumberOrderAndTheExplodedViewButton()
        {
            using var s = LoggedIn();
            var articles = OpenDevice(s, "Atlanta", "OV600");
            // The first entry of the parts group is Deur, so this opens the parts page for that
            // part.
            s.Tap(AppSession.Find<CommandList>(articles), ((ArticlesPageViewModel)articles.BindingContext).ListItems[0][0]);
            var page = s.Top<PartsPage>(0);
            var vm = (PartsPageViewModel)page.BindingContext;
            // Article view models load after the page appears. The null-conditional keeps the wait
            // false until the list exists.
            s.Wait(() => vm.ArticleVMs?.Count > 0);

            // Part numbers sort numerically, so 10 and 11 follow 2; in string order they would
            // come before it.
            Assert.Equal(new[] { "1", "2", "10", "11" }, vm.ArticleVMs.Select(a => a.PartNumber));
            // The first part shows the exploded-view button. After switching to Motor the button
            // is hidden.
            Assert.True(AppSession.Find<Button>(page, b => b.Text == "Exploded view").IsVisible);
            // Selecting another part in the bound picker reloads the articles for that part, hence
            // the second wait.
            s.Do(() => AppSession.Find<BoundPicker>(page).SelectedItem = vm.PartsForPicker.Single(p => p.Part.Name == "Motor"));
            s.Wait(() => vm.ArticleVMs?.Count > 0);
            Assert.Equal(new[] { "1", "2", "3", "4" }, vm.ArticleVMs.Select(a => a.PartNumber));
            Assert.False(AppSession.Find<Button>(page, b => b.Text == "Exploded view").IsVisible);
        }

        [Fact]
        public void ExplodedViewLinksEachTagToItsArticleAndAlertsForAnUnknownNumber()
        {
            using var s = LoggedIn();
            var popup = OpenExplodedView(s);
            var vm = (ExplodedViewPopupPageViewModel)popup.BindingContext;
            // The exploded-view HTML is produced asynchronously, after the popup opens.
            s.Wait(() => vm.HtmlWebViewSource != null);
            // Each tag links to partloader.html with a part number, then an index after the
            // ampersand. The navigation handler turns the number into an article.
            Assert.Contains("href=\"partloader.html?10&0\"", vm.HtmlWebViewSource.Html);
            Assert.Contains("href=\"partloader.html?11&1\"", vm.HtmlWebViewSource.Html);

            var web = popup.FindByName<WebView>("MyWebView");
            // Navigating to a number with no matching article raises an alert titled "Let op!",
            // which Answer dismisses.
            s.Do(() => web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "file:///partloader.html?99&0")));
            s.Answer("Let op!", true);
            // Number 10 resolves to article 100200 and opens its detail popup.
            s.Do(() => web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "file:///partloader.html?10&0")));
            Assert.Equal("100200", ((ArticleDetailPageViewModel)s.Popup<ArticleDetailPage>().BindingContext).Article.ArticleNumber);
        }

        [Fact]
        public void ErrorCodesAreOrderedByCodeAndATapSelectsAndASecondTapClears()
        {
            using var s = LoggedIn();
            var articles = OpenDevice(s, "Atlanta", "OV600");
            s.Do(() => AppSession.Find<Button>(articles, b => b.Text == "Storingscodes").SendClicked());
            var page = s.Top<ErrorsPage>(0);
            var list = AppSession.Find<CommandList>(page);
            // Waits until at least one error is loaded. Comparing to true treats a null source as
            // not ready.
            s.Wait(() => list.ItemsSource?.Cast<Error>().Any() == true);
            var errors = list.ItemsSource.Cast<Error>().ToList();
            // Codes are ordered by their numeric part, so E2 comes before E07 and E10. Plain
            // string order would put it last.
            Assert.Equal(new[] { "E2", "E07", "E10" }, errors.Select(e => e.Code));

            // The first tap selects the error and makes its caption bold. Tapping the same error
            // again clears both.
            s.Tap(list, errors[2]);
            Assert.True(errors[2].IsSelectedAndHasReasons);
            Assert.Equal(FontAttributes.Bold, errors[2].FontAttributesCaption);
            s.Tap(list, errors[2]);
            Assert.False(errors[2].IsSelectedAndHasReasons);
            Assert.Equal(FontAttributes.None, errors[2].FontAttributesCaption);
        }

        [Fact]
        public void ArticleDetailLoadsTheFullArticleAndAddsItToTheCartAndChangesItsQuantity()
        {
            using var s = LoggedIn();
            var detail = OpenArticle(s, "100200");
            var vm = (ArticleDetailPageViewModel)detail.BindingContext;
            // Once FullArticle completes, the view model holds the prices, stock and delivery text
            // of the full record.
            Assert.Equal((24.95m, 21.21m, 12, "Verwachte levertijd: 1 werkdag"), (vm.Article.GrossPrice, vm.Article.CustomerPrice, vm.Article.Stock, vm.Article.DeliveryTime));
            // Each device that uses the article is listed as a short brand code, a dash and the
            // device name.
            Assert.Equal(new[] { "ATL - OV600", "ATL - OV450" }, vm.DevicesForPicker);

            // Adding creates a cart line. The + and - clicks then change its quantity, and
            // ServerCart reads each result back from the server.
            s.Click(detail, "Toevoegen aan bestellijst");
            s.Wait(() => vm.InCart, "the article in the cart");
            s.Click(detail, "+");
            s.Wait(() => vm.ShoppingCartItem?.Quantity == 2, "quantity 2");
            Assert.Equal(new[] { ("100200", 2) }, AppSession.ServerCart());
            s.Click(detail, "-");
            s.Wait(() => vm.ShoppingCartItem?.Quantity == 1, "quantity 1");
            Assert.Equal(new[] { ("100200", 1) }, AppSession.ServerCart());

            // The net price label stays hidden until the toggle is clicked. The click also changes
            // the toggle text to its hide form.
            Assert.False(AppSession.Find<Label>(detail, l => l.Text == "Nettoprijs: € 21.21").IsVisible);
            s.Click(detail, "Toon nettoprijs");
            Assert.True(AppSession.Find<Label>(detail, l => l.Text == "Nettoprijs: € 21.21").IsVisible);
            Assert.Equal("Verberg nettoprijs", vm.PriceSwitchText);
        }

        [Fact]
        public void NonAssortmentArticleShowsItsImageAndDiscontinuedMarkAndOpensItsDevice()
        {
            using var s = LoggedIn();
            var articles = OpenDevice(s, "Atlanta", "OV600");
            var groups = ((ArticlesPageViewModel)articles.BindingContext).ListItems;
            // Article 100510 is the non-assortment article in the alphabetical group.
            s.Tap(AppSession.Find<CommandList>(articles), groups[2].Cast<ArticleViewModel>().Single(a => a.Article.ArticleNumber == "100510"));
            var popup = s.Popup<NonAssortmentArticleDetailPage>();
            var vm = (NonAssortmentArticleDetailPageViewModel)popup.BindingContext;
            // The discontinued flag loads after the popup has opened.
            s.Wait(() => vm.ArticleDiscontinuedBySupplier, "the discontinued mark");
            Assert.NotNull(vm.Article.ItemImage);
            Assert.Equal(new[] { "ATL - OV600" }, vm.DevicesForPicker);

            s.Settle();
            s.Do(() => AppSession.Find<Picker>(popup).SelectedItem = "ATL - OV600");
            // Choosing a device closes the popup and pushes that device's articles. The first
            // tab's stack then holds brands, brand, articles and the new articles page, four in
            // all.
            s.Wait(() => s.Tab(0).Navigation.NavigationStack.Count == 4 && !Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any(), "the device's articles");
            Assert.Equal("OV600", ((ArticlesPageViewModel)s.Top<ArticlesPage>(0).BindingContext).Device.Name);
        }

        [Fact]
        public void SearchPopupGroupsServiceAndRegularArticlesAndOpensAResult()
        {
            using var s = LoggedIn();
            // The brands page's search toolbar item opens the search popup.
            s.Do(() => s.Top<BrandsPage>(0).ToolbarItems.Single(t => t.Text == "Zoeken").Command.Execute(null));
            var search = s.Popup<SearchPage>();
            var bar = search.FindByName<SearchBar>("Searchbar");
            s.Do(() =>
            {
                // Setting Text alone does not search; pressing the search button starts it.
                bar.Text = "oven";
                bar.OnSearchButtonPressed();
            });
            var list = AppSession.Find<CommandList>(search);
            var vm = (SearchPageViewModel)search.BindingContext;
            // Results count as ready only when the list is set and IsSearching is false.
            s.Wait(() => list.ItemsSource != null && !vm.IsSearching, "the results");
            var groups = list.ItemsSource.Cast<ArticleGroup>().ToList();
            // Results split into a service group and a regular group, and each title carries its
            // item count.
            Assert.Equal(new[] { "Service artikelen (1)", "Bridania artikelen (2)" }, groups.Select(g => g.LongName));
            Assert.Equal(new[] { "900100" }, groups[0].Select(a => a.ArticleNumber));
            s.Do(() =>
            {
                // A query that matches nothing still yields both groups, each with a count of 0.
                bar.Text = "deurrubber & lamp";
                bar.OnSearchButtonPressed();
            });
            s.Wait(() => !vm.IsSearching, "the second results");
            Assert.Equal(new[] { "Service artikelen (0)", "Bridania artikelen (0)" }, list.ItemsSource.Cast<ArticleGroup>().Select(g => g.LongName));

            // groups still holds the first search's results, so tapping its entry opens that
            // article even after the list has been replaced.
            s.Tap(list, groups[1][0]);
            Assert.Equal(groups[1][0].ArticleNumber, ((ArticleDetailPageViewModel)s.Popup<ArticleDetailPage>().BindingContext).Article.ArticleNumber);
        }

        [Fact]
        public void AScannedCodeIsSearchedInAPopupThatAddsItToTheCartOrSaysNotFound()
        {
            using var s = LoggedIn();
            // Tab 1 is the cart tab, which hosts the barcode scanner.
            s.SelectTab(1);
            s.Click(s.Top<ShoppingCartPage>(1), "Barcode scannen");
            var scanner = s.Top<ScannerPage>(1).FindByName<ZXing.Net.Mobile.Forms.ZXingScannerView>("Zxing");
            s.Wait(() => scanner.IsScanning, "the scanner");

            // The scanned EAN-13 has a leading zero that the popup's code drops, giving
            // 8712345678906, which resolves to article 100200.
            s.Do(() => scanner.RaiseScanResult(new ZXing.Result("08712345678906", null, null, ZXing.BarcodeFormat.EAN_13)));
            var popup = s.Popup<ScannerPopupPage>();
            var vm = (ScannerPopupPageViewModel)popup.BindingContext;
            s.Wait(() => vm.Found, "the article");
            Assert.Equal(("8712345678906", "100200"), (vm.Code, vm.Article.Result.ArticleNumber));
            // Clicking + on an article not yet in the cart creates a line of quantity 1. Clicking
            // - at 1 removes the line, leaving ShoppingCartItem null and the entry showing 0.
            s.Click(popup, "+");
            s.Wait(() => vm.ItemQuantity == 1, "the cart line");
            Assert.Equal(new[] { ("100200", 1) }, AppSession.ServerCart());
            s.Click(popup, "-");
            s.Wait(() => vm.ShoppingCartItem == null, "the removal");
            Assert.Equal((0, "0"), (vm.ItemQuantity, popup.FindByName<Entry>("ItemAmount").Text));
            Assert.Empty(AppSession.ServerCart());
            // Viewing the article pushes a detail page onto the cart tab rather than opening a
            // popup. That page is popped before the next scan.
            s.Click(popup, "Bekijk artikel");
            Assert.Equal("100200", ((ArticleDetailPageViewModel)s.Top<ArticleDetailPage>(1).BindingContext).Article.ArticleNumber);
            s.Run(async () => { await s.Tab(1).PopAsync(); return 0; });

            // A code with no article makes the popup report not found, with the activity indicator
            // stopped and the not-found label shown.
            s.Do(() => scanner.RaiseScanResult(new ZXing.Result("1234", null, null, ZXing.BarcodeFormat.EAN_13)));
            var notFound = (ScannerPopupPageViewModel)s.Popup<ScannerPopupPage>().BindingContext;
            s.Wait(() => notFound.NotFound, "not found");
            Assert.False(AppSession.Find<ActivityIndicator>(s.Popup<ScannerPopupPage>()).IsRunning);
            Assert.True(AppSession.IsShown(AppSession.Find<Label>(s.Popup<ScannerPopupPage>(), l => l.Text?.StartsWith("Er is geen artikel") == true)));
        }

        [Fact]
        public void CartShowsTheServersCartWithTermsPricesRemovesLinesAndMovesToTheWebshop()
        {
            using var s = new AppSession();
            // The server cart is filled before logging in, so the cart tab loads these two lines
            // when first shown.
            AppSession.AddToServerCart("100200", 2);
            AppSession.AddToServerCart("100230", 1);
            var offTheMainThread = false;
            // Records whether any cart-updated message is handled on a background thread.
            // IsInvokeRequired is true off the main thread.
            MessagingCenter.Subscribe<ShoppingCartRepository>(s, "shoppingCartUpdated", _ => offTheMainThread |= Xamarin.Forms.Device.IsInvokeRequired);
            s.LogIn(Application.Current.MainPage, "123456", "1", "welkom01");
            s.Wait(() => Application.Current.MainPage is MasterPage);
            s.SelectTab(1);
            var page = s.Top<ShoppingCartPage>(1);
            var vm = (ShoppingCartPageViewModel)page.BindingContext;
            s.Wait(() => vm.ShoppingCartItems?.Count == 2, "the cart");
            // Settle lets any remaining updates arrive before the thread flag is checked.
            s.Settle();
            Assert.False(offTheMainThread, "the cart list changed off the main thread");
            // Each line shows the customer price under the net price header.
            Assert.Equal(("Nettoprijs:", 21.21m), (vm.ShoppingCartItems[0].PriceHeader, vm.ShoppingCartItems[0].Price));
            // The totals add both lines: gross 2 × 24.95 + 6.20 = 56.10, and customer 2 × 21.21 +
            // 5.27 = 47.69.
            Assert.Equal((56.10m, 47.69m), (vm.TotalGross, vm.TotalCustomer));
            // The cart tab title carries the number of lines.
            Assert.Equal("Bestellen (2)", s.Tab(1).Title);

            s.Do(() => vm.ShoppingCartItems.Single(i => i.ArticleNumber == "100230").RemoveCommand.Execute(null));
            s.Wait(() => vm.ShoppingCartItems.Count == 1, "the removal");
            Assert.Equal(new[] { ("100200", 2) }, AppSession.ServerCart());

            // Moving to the webshop asks for confirmation first. Confirming empties the app's
            // server cart and copies its lines into the webshop cart for this debtor number.
            s.Click(page, "Naar winkelwagen webshop");
            s.Answer("Let op!", true);
            var webshop = s.Top<BridaniaShoppingCartPage>(1);
            Assert.Equal("https://dev.webshop.example/Winkelwagen", ((UrlWebViewSource)AppSession.Find<WebView>(webshop).Source).Url);
            Assert.Empty(AppSession.ServerCart());
            Assert.Equal(new[] { ("100200", 2) }, s.Store.WebshopCartOf("123456").Select(l => (l.ArticleNumber, l.Quantity)));
        }

        [Fact]
        public void OrderIsPlacedForTheDefaultAddressAndFirstDeliverableDateThenTheCartEmpties()
        {
            // There is no login here, because OpenOrderPage logs in itself after the cart has been
            // seeded.
            using var s = new AppSession();
            AppSession.AddToServerCart("100200", 2);
            var order = OpenOrderPage(s);
            var vm = (OrderDetailPageViewModel)order.BindingContext;
            // Two delivery addresses load, and 001 is selected by default.
            Assert.Equal(new[] { "001", "003" }, vm.DeliveryAddresses.Select(a => a.Code));
            Assert.Equal("001", vm.SelectedAddress.Code);

            // The typed order reference is carried into the placed order.
            s.Type(order.FindByName<Entry>("orderReferenceEntry"), "Werkbon 42");
            s.Click(order, "Bestellen");
            // A successful order raises this alert; answering it leads back to the cart page.
            s.Answer("De order is besteld.", true);
            s.Top<ShoppingCartPage>(1);
            var placed = s.Store.Orders.Single();
            // The placed order uses the selected address, the typed reference, the first offered
            // date and the cart quantity.
            Assert.Equal(("001", "Werkbon 42", vm.Dates[0].DateTime, 2), (placed.DeliveryAddressCode, placed.OrderReference, placed.DeliveryDate, placed.Lines.Single().Quantity));
            Assert.Empty(AppSession.ServerCart());
        }

        [Fact]
        public void CountersListTheCentralOneFirstOpenADetailAndShowStockForAnArticle()
        {
            using var s = LoggedIn();
            s.SelectTab(2);
            var list = AppSession.Find<CommandList>(s.Top<RegionalWarehousesPage>(2));
            s.Wait(() => list.ItemsSource != null, "the counters");
            // The central counter CM comes first, and the others follow in code order.
            Assert.Equal(new[] { "CM", "AMS", "EHV", "GRN" }, list.ItemsSource.Cast<RegionalWarehouse>().Select(c => c.Code));
            // Index 2 is EHV, whose detail page shows its name.
            s.Tap(list, list.ItemsSource.Cast<RegionalWarehouse>().ElementAt(2));
            Assert.Equal("Balie Eindhoven", ((RegionalWarehouseDetailViewModel)s.Top<RegionalWarehouseDetailPage>(2).BindingContext).RegionalWarehouse.Name);

            s.SelectTab(0);
            var detail = OpenArticle(s, "100200");
            // The stock button switches to the counters tab and pushes a per-counter stock list
            // for this article.
            s.Click(detail, "Voorraad per servicebalie");
            var stock = s.Top<RegionalWarehousesPage>(2);
            Assert.Same(s.Tab(2), s.Master.CurrentPage);
            var stockList = AppSession.Find<CommandList>(stock);
            s.Wait(() => stockList.ItemsSource != null, "the stock");
            // Stock values follow the list order, from 40 at the central counter down to 0 at the
            // last.
            Assert.Equal(new[] { 40, 3, 1, 0 }, stockList.ItemsSource.Cast<RegionalWarehouse>().Select(c => c.Stock));
            Assert.Equal("Voorraad per balie", stock.Title);

            // Tapping the native tab of the already selected counters tab pops it back to its own
            // root list, which carries no article number.
            var renderer = (Android.Views.ViewGroup)Xamarin.Forms.Platform.Android.Platform.GetRenderer(s.Master);
            s.Do(() => ((Google.Android.Material.Tabs.TabLayout)renderer.GetChildAt(0)).GetTabAt(2).Select());
            s.Wait(() => s.Tab(2).Navigation.NavigationStack.Count == 1, "the tab's own list");
            Assert.Null(((RegionalWarehousesViewModel)s.Tab(2).CurrentPage.BindingContext).ArticleNumber);
        }

        [Fact]
        public void CounterDetailShowsTheNumberForTodayAndOpensTheRouteInTheMapsApp()
        {
            using var s = LoggedIn();
            s.SelectTab(2);
            var list = AppSession.Find<CommandList>(s.Top<RegionalWarehousesPage>(2));
            s.Wait(() => list.ItemsSource != null, "the counters");
            s.Tap(list, list.ItemsSource.Cast<RegionalWarehouse>().Single(c => c.Code == "EHV"));
            var page = s.Top<RegionalWarehouseDetailPage>(2);
            // Which phone button is shown depends on the weekday. The expectation is computed from
            // today, so the test holds on any day.
            var weekday = System.DateTime.Now.DayOfWeek != System.DayOfWeek.Saturday && System.DateTime.Now.DayOfWeek != System.DayOfWeek.Sunday;
            Assert.Equal(weekday, AppSession.Find<Button>(page, b => b.Text == "Bel 040-3334445").IsVisible);
            Assert.Equal(!weekday, AppSession.Find<Button>(page, b => b.Text == "Bel weekendservice 040-5554443").IsVisible);

            s.Click(page, "Route");
            // The route opens a maps navigation URI with a URL-encoded address and driving mode.
            Assert.Contains("[device] open google.navigation:q=Hurksestraat%202%2C%205652%20AJ%20Eindhoven%2C%20Netherlands&mode=d", s.Output);
            // The e-mail click throws because the test host has no platform implementation. The
            // analytics event is still logged before the throw.
            var email = Assert.ThrowsAny<System.Exception>(() => s.Click(page, "E-mail eindhoven@lanvetro.example"));
            Assert.IsType<Xamarin.Essentials.NotImplementedInReferenceAssemblyException>(email);
            Assert.Contains("[analytics] Warehouse {TapAction=Email, WarehouseName=Balie Eindhoven}", s.Output);
        }

        [Fact]
        public void AccountShowsTheLoginNoticesOnceAndLogsOff()
        {
            using var s = LoggedIn();
            s.SelectTab(3);
            var page = s.Top<SettingsPage>(3);
            var vm = (SettingsPageViewModel)page.BindingContext;
            // Opening the account tab raises the login notice alert, which is answered here.
            s.Answer("Melding", true);
            Assert.Contains("[screen] alert \"Melding\": Nieuwe versie", s.Output);
            // Both banners show on the first view.
            Assert.Equal(new[] { "Storing webshop", "Feestdagen" }, vm.Banners.Select(b => b.Title));
            // The tab title counts the banners.
            Assert.Equal("Account (2)", s.Tab(3).Title);
            Assert.Equal("Debiteurennummer: 123456", AppSession.Find<Label>(page, l => l.Text?.StartsWith("Debiteurennummer") == true).Text);

            // The feedback click also throws in the test host, but only after logging its
            // analytics event.
            Assert.Throws<Xamarin.Essentials.NotImplementedInReferenceAssemblyException>(() => s.Click(page, "Feedback"));
            Assert.Contains("[analytics] LogInfo {TapFeedback=Feedback button}", s.Output);

            s.SelectTab(0);
            // After leaving the tab once, the second banner is gone, so each notice of that kind
            // is shown only once.
            Assert.Equal(new[] { "Storing webshop" }, vm.Banners.Select(b => b.Title));
            s.SelectTab(3);
            // Logging off clears the stored credentials and shows the login component inside the
            // account page, with no notice alert pending.
            s.Click(page, "Uitloggen");
            Assert.False(DependencyService.Get<ICredentialStore>().HasCredentials());
            Assert.True(AppSession.IsShown(AppSession.Find<LanveTro.App.View.LoginComponent>(page)));
            Assert.Null(s.OpenAlert("Melding"));
        }

        [Fact]
        public void NoConnectionPopupShowsWhenTheConnectionDropsAndClosesWhenItReturns()
        {
            using var s = LoggedIn();
            // The cast to the connectivity plugin's implementation lets the test raise
            // connectivity changes directly.
            var connectivity = (Plugin.Connectivity.ConnectivityImplementation)Plugin.Connectivity.CrossConnectivity.Current;
            s.Do(() => connectivity.OnConnectivityChanged(false));
            var popup = s.Popup<NoConnectionPage>();
            // Back is ignored while offline, so the no-connection popup remains the only popup.
            s.Do(() => s.Activity.OnBackPressed());
            Assert.Same(popup, Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Single());

            s.Do(() => connectivity.OnConnectivityChanged(true));
            // When the connection returns, the popup closes on its own.
            s.Wait(() => !Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any(), "the popup to close");
        }

        [Fact]
        public void ScreenAndActionEventsReachFirebaseAnalytics()
        {
            using var s = new AppSession();
            // One cart line is seeded so that removing it below produces a purchase event.
            AppSession.AddToServerCart("100230", 1);
            s.LogIn(Application.Current.MainPage, "123456", "1", "welkom01");
            s.Wait(() => Application.Current.MainPage is MasterPage);
            OpenBrand(s, "Boreal");
            s.SelectTab(1);
            var vm = (ShoppingCartPageViewModel)s.Top<ShoppingCartPage>(1).BindingContext;
            s.Wait(() => vm.ShoppingCartItems?.Count == 1, "the cart");
            s.Do(() => vm.ShoppingCartItems[0].RemoveCommand.Execute(null));
            s.Wait(() => vm.ShoppingCartItems.Count == 0, "the removal");

            // Each action is sent to analytics with its parameters, and the test checks them in
            // the session log.
            Assert.Contains("[analytics] Login {}", s.Output);
            Assert.Contains("[analytics] LogInfo {TapLogIn=Logged in}", s.Output);
            Assert.Contains("[analytics] Apparaatoverzicht {BrandName=Boreal}", s.Output);
            Assert.Contains("[analytics] Purchase {RemoveFromCart=Winkelwagen, ProductAction=ACTION_REMOVE, Articles=100230}", s.Output);
        }

        [Fact]
        public void AndroidHeadReadsItsManifestToastsGivesBackPressesToPopupsAndRenders()
        {
            using var s = LoggedIn();
            var config = DependencyService.Get<LanveTro.App.Helpers.IConfig>();
            // The version comes from the Android manifest.
            Assert.Equal("1.0.0", config.Version);
            Assert.False(s.Run(() => config.HasFlashLight()));
            // The back-button toast request shows the exit hint as a toast.
            s.Run(() => config.NativeRequest("ToastBackButton"));
            Assert.Contains("[toast] Klik 2 keer om de applicatie af te sluiten", s.Output);

            var brand = OpenBrand(s, "Atlanta");
            // The picker's native EditText background is a layer drawable. Its second layer is a
            // 30-pixel-wide bitmap aligned right.
            var picker = (Xamarin.Forms.Platform.Android.ViewRenderer<Picker, Android.Widget.EditText>)Xamarin.Forms.Platform.Android.Platform.GetRenderer(AppSession.Find<Picker>(brand));
            var background = (Android.Graphics.Drawables.LayerDrawable)picker.Control.Background;
            Assert.Equal((30, Android.Views.GravityFlags.Right), (((Android.Graphics.Drawables.BitmapDrawable)background.GetDrawable(1)).Bitmap.Width, ((Android.Graphics.Drawables.BitmapDrawable)background.GetDrawable(1)).Gravity));
            // The renderer registered for ImageCell is created directly to check its left padding
            // of 50 on the first child view.
            var imageCell = (Xamarin.Forms.Platform.Android.CellRenderer)System.Activator.CreateInstance(Xamarin.Forms.Internals.Registrar.Registered.GetHandlerType(typeof(ImageCell)));
            Assert.Equal(50, ((Android.Views.ViewGroup)imageCell.GetCell(new ImageCell(), null, null, s.Activity)).GetChildAt(0).PaddingLeft);

            s.Do(() => s.Top<BrandPage>(0).ToolbarItems.Single(t => t.Text == "Zoeken").Command.Execute(null));
            s.Popup<SearchPage>();
            // With a popup open, back closes only the popup. The next back pops the brand page.
            s.Do(() => s.Activity.OnBackPressed());
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);
            Assert.IsType<BrandPage>(s.Tab(0).CurrentPage);
            s.Do(() => s.Activity.OnBackPressed());
            s.Top<BrandsPage>(0);

            var explodedView = OpenExplodedView(s);
            var web = (Xamarin.Forms.Platform.Android.ViewRenderer<WebView, Android.Webkit.WebView>)Xamarin.Forms.Platform.Android.Platform.GetRenderer(explodedView.FindByName<WebView>("MyWebView"));
            // The exploded-view web view has zoom support and built-in zoom controls enabled.
            Assert.True(web.Control.Settings.SupportsZoom && web.Control.Settings.BuiltInZoomControls);
        }

        /// <summary>
        /// The defaults are the credentials the other tests use. The wait also requires
        /// IsPlatformEnabled, so the master page is attached to the platform before tests reach its
        /// renderers.
        /// </summary>
        internal static AppSession LoggedIn(string debtorNumber = "123456", string indexNumber = "1", string password = "welkom01")
        {
            var s = new AppSession();
            s.LogIn(Application.Current.MainPage, debtorNumber, indexNumber, password);
            s.Wait(() => Application.Current.MainPage is MasterPage && Application.Current.MainPage.IsPlatformEnabled);
            return s;
        }

        internal static BrandPage OpenBrand(AppSession s, string name)
        {
            // Expects the first tab to be showing its brands list.
            var list = AppSession.Find<CommandList>(s.Top<BrandsPage>(0));
            s.Wait(() => list.ItemsSource != null);
            s.Tap(list, list.ItemsSource.Cast<Brand>().Single(b => b.Name == name));
            return s.Top<BrandPage>(0);
        }

        internal static ArticlesPage OpenDevice(AppSession s, string brand, string device)
        {
            var list = AppSession.Find<CommandList>(OpenBrand(s, brand));
            // Waits for any device so that Single below does not run on an empty list.
            s.Wait(() => list.ItemsSource?.Cast<Device>().Any() == true);
            s.Tap(list, list.ItemsSource.Cast<Device>().Single(d => d.Name == device));
            var page = s.Top<ArticlesPage>(0);
            // The page counts as ready once all three article groups exist.
            s.Wait(() => ((ArticlesPageViewModel)page.BindingContext).ListItems.Count == 3, "the article groups");
            return page;
        }

        internal static ArticleDetailPage OpenArticle(AppSession s, string articleNumber)
        {
            var articles = OpenDevice(s, "Atlanta", "OV600");
            var groups = ((ArticlesPageViewModel)articles.BindingContext).ListItems;
            // Looks only in the alphabetical group, so a non-assortment article there opens a
            // different popup type and fails the cast.
            s.Tap(AppSession.Find<CommandList>(articles), groups[2].Cast<ArticleViewModel>().Single(a => a.Article.ArticleNumber == articleNumber));
            var detail = s.Popup<ArticleDetailPage>();
            // Waiting on the FullArticle task ensures prices and stock are loaded before the
            // caller asserts.
            s.Wait(() => ((ArticleDetailPageViewModel)detail.BindingContext).FullArticle.IsCompleted, "the full article");
            s.Settle();
            return detail;
        }

        internal static OrderDetailPage OpenOrderPage(AppSession s)
        {
            // Logs in after the caller has seeded the server cart, so the cart has lines when the
            // next button is clicked.
            s.LogIn(Application.Current.MainPage, "123456", "1", "welkom01");
            s.Wait(() => Application.Current.MainPage is MasterPage);
            s.SelectTab(1);
            var cart = s.Top<ShoppingCartPage>(1);
            s.Wait(() => ((ShoppingCartPageViewModel)cart.BindingContext).ShoppingCartItems?.Count > 0, "the cart");
            s.Click(cart, "Volgende");
            var order = s.Top<OrderDetailPage>(1);
            var vm = (OrderDetailPageViewModel)order.BindingContext;
            // The address list and the dates both load asynchronously, so the wait covers both.
            s.Wait(() => vm.SelectedAddress != null && vm.Dates != null, "the addresses and dates");
            return order;
        }

        internal static ExplodedViewPopupPage OpenExplodedView(AppSession s)
        {
            var articles = OpenDevice(s, "Atlanta", "OV600");
            // The first parts entry leads to a parts page whose exploded-view button is visible,
            // as the parts-page test asserts.
            s.Tap(AppSession.Find<CommandList>(articles), ((ArticlesPageViewModel)articles.BindingContext).ListItems[0][0]);
            var parts = s.Top<PartsPage>(0);
            s.Do(() => AppSession.Find<Button>(parts, b => b.Text == "Exploded view").SendClicked());
            return s.Popup<ExplodedViewPopupPage>();
        }
    }
}
