/*
 * xUnit facts that drive the app through AppSession and the LoggedIn, OpenArticle and
 * OpenOrderPage helpers imported statically from JobTests, and check the rules behind login,
 * stored credentials, quantities, delivery dates, order references, failing orders, counters,
 * settings and cart refresh. Each fact opens its own session in a using declaration, so the
 * session is disposed when the test ends. Several facts first arrange server state through
 * AppSession's static helpers, such as AddToServerCart and Api, and then act on pages. s.Settle is
 * called before asserts that check something did not happen, such as no order being placed.
 */
using System;
using System.Linq;
using Autofac;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Page;
using LanveTro.App.Repository;
using LanveTro.App.Security;
using LanveTro.App.UIElement;
using LanveTro.App.View;
using LanveTro.App.ViewModel;
using LanveTro.App.ViewModel.Partial;
using Xamarin.Forms;
using System.Net.Http.Json;
using Xunit;
using static LanveTro.Tests.JobTests;

namespace LanveTro.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void LoginChecksItsFieldsAndShowsARejectedLogin()
        {
            // A fresh session with no stored credentials starts on the login page, and the error
            // text is read from the view model of that page's login component.
            using var s = new AppSession();
            var login = (LoginComponentViewModel)AppSession.Find<LoginComponent>(Application.Current.MainPage).BindingContext;
            // This attempt fails all three field checks at once, and the messages are joined with
            // commas in field order. The next attempt passes them but is refused by the server.
            s.LogIn(Application.Current.MainPage, "12345678", "x", "a");
            Assert.Equal("Volgnummer niet correct, Debiteurennummer niet correct, Wachtwoord niet correct", login.ErrorMessage);

            s.LogIn(Application.Current.MainPage, "123456", "1", "fout01");
            Assert.Equal("Validatie met de Bridania server is niet gelukt.", login.ErrorMessage);
            // A refused login clears the password field, stores no credentials and keeps the login
            // page as main page.
            Assert.Null(login.Password);
            Assert.False(DependencyService.Get<ICredentialStore>().HasCredentials());
            Assert.IsType<LoginPage>(Application.Current.MainPage);
        }

        [Fact]
        public void ALoginMarkedForCartMigrationTellsTheWebshopCartOnTheAccountTab()
        {
            // This debtor and password select a login whose account tab, index 3, raises the
            // cart-conversion alert with the webshop cart's number.
            using var s = LoggedIn("654321", "1", "kijken01");
            s.SelectTab(3);
            Assert.Equal("WEB-88213", s.Alert("Conversie winkelwagen").Message);
        }

        [Fact]
        public void AVersionChangeShowsTheLoginPageDespiteStoredCredentials()
        {
            string device;
            using (var first = LoggedIn())
            {
                // The stored version is overwritten inside the first session. The second session,
                // started on the same data directory, then finds a changed version and must show
                // the login page although the credentials were kept.
                DependencyService.Get<IConfig>().Settings.AddOrUpdateValue("CurrentAppVersion", "0.9.0");
                device = first.DataDirectory;
            }

            using var again = new AppSession(device);
            Assert.IsType<LoginPage>(Application.Current.MainPage);
        }

        [Fact]
        public void CredentialStoreDecryptsThePasswordOnlyUnderItsUserAndGivesTheRightsOfTheLogin()
        {
            using var s = LoggedIn("123456", "2", "balie02");
            var store = DependencyService.Get<ICredentialStore>();
            // Login 2 of this debtor may request an order but may not order and has no terms. The
            // tuple checks all three rights in one assert.
            Assert.Equal((true, false, false), (store.CanRequestOrder, store.CanOrder, store.HasTerms));
            Assert.Equal("balie02", store.Password);

            // The stored user name is rewritten directly in shared preferences. The saved password
            // then no longer decrypts under the new user, so the store reports neither a password
            // nor credentials.
            Android.App.Application.Context.GetSharedPreferences("LanveTro", Android.Content.FileCreationMode.Private).Edit().PutString("Username", "654321").Commit();
            Assert.Null(store.Password);
            Assert.False(store.HasCredentials());
        }

        [Fact]
        public void ATypedQuantityIsRoundedUpToTheOrderUnitAndHeldWithin1To9999()
        {
            using var s = LoggedIn();
            var detail = OpenArticle(s, "100220");
            var vm = (ArticleDetailPageViewModel)detail.BindingContext;
            s.Click(detail, "Toevoegen aan bestellijst");
            // The first add puts one order unit of 6 pieces in the cart.
            s.Wait(() => vm.ShoppingCartItem?.Quantity == 6, "one order unit");
            var amount = detail.FindByName<Entry>("ItemAmount");

            // 14 is not a multiple of 6, so it is rounded up to the next multiple: ceil(14 / 6) =
            // 3 units, which is 18 pieces. The cart takes it only after the alert is confirmed.
            s.Type(amount, "14");
            Assert.Equal("Besteleenheid is 6. Ingegeven aantal van 14 gewijzigd naar 18.", s.Alert("Artikel bestellen").Message);
            s.Answer("Artikel bestellen", true);
            s.Wait(() => vm.ShoppingCartItem?.Quantity == 18, "18 in the cart");
            Assert.Equal(new[] { ("100220", 18) }, AppSession.ServerCart());
            // Rounding 9998 up would give 10002, which is above 9999. The quantity therefore drops
            // to the largest multiple within the limit: 1666 × 6 = 9996.
            s.Type(amount, "9998");
            Assert.Equal("Besteleenheid is 6. Ingegeven aantal van 9998 gewijzigd naar 9996.", s.Alert("Artikel bestellen").Message);
            s.Answer("Artikel bestellen", true);
            s.Wait(() => vm.ShoppingCartItem?.Quantity == 9996, "9996 in the cart");

            // Zero lies outside 1 to 9999 and is refused outright, so the server cart keeps 9996.
            s.Type(amount, "0");
            Assert.Equal("De bestelhoeveelheid moet een waarde hebben van minimaal 1 en maximaal 9999.", s.Alert("Artikel bestellen").Message);
            s.Settle();
            Assert.Equal(new[] { ("100220", 9996) }, AppSession.ServerCart());
        }

        [Fact]
        public void AQuantityTypedInTheOriginalOpenedFromItsRevisionReachesOnlyThatPopup()
        {
            using var s = LoggedIn();
            // The first page, its revision popup and the original reopened from that popup all
            // concern article 100300. The wait for three popups marks the point where the reopened
            // original has been pushed.
            var first = OpenArticle(s, "100300");
            s.Click(first, "Toevoegen aan bestellijst");
            s.Wait(() => ((ArticleDetailPageViewModel)first.BindingContext).ShoppingCartItem?.Quantity == 1, "the line");
            s.Click(first, "Revisie-artikel");
            var revision = s.Popup<ArticleDetailPage>();
            s.Wait(() => ((ArticleDetailPageViewModel)revision.BindingContext).FullArticle.IsCompleted, "the revision");
            s.Click(revision, "Origineel artikel");
            s.Wait(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 3, "the original");
            var original = s.Popup<ArticleDetailPage>();
            s.Wait(() => ((ArticleDetailPageViewModel)original.BindingContext).ShoppingCartItem != null, "the original's line");
            s.Settle();
            var amount = original.FindByName<Entry>("ItemAmount");

            // Typing into the reopened original's entry leaves exactly one server line, of 3
            // pieces.
            s.Type(amount, "3");
            s.Wait(() => AppSession.ServerCart().SequenceEqual(new[] { ("100300", 3) }), "3 in the cart");
            s.Settle();
            Assert.Equal(new[] { ("100300", 3) }, AppSession.ServerCart());

            const string message = "De bestelhoeveelheid moet een waarde hebben van minimaal 1 en maximaal 9999.";
            s.Type(amount, "0");
            s.Alert("Artikel bestellen");
            s.Settle();
            // Exactly one alert with the range message may exist. The 0 typed in that popup's
            // entry is therefore handled once, and not also by the other page showing the same
            // article.
            Assert.Single(Xamarin.Forms.Platform.Android.Platform.Dialogs.OfType<Xamarin.Forms.Internals.AlertArguments>(), a => a.Message == message);
        }

        [Fact]
        public void ArticleDetailOpensAnotherDeviceTheRevisionAndTheWebsiteAndOffersALoginWhenLoggedOut()
        {
            using (var s = LoggedIn())
            {
                var detail = OpenArticle(s, "100200");
                // Choosing another device in the picker closes the popup and switches the articles
                // list on tab 0 to that device.
                s.Do(() => AppSession.Find<Picker>(detail).SelectedItem = "ATL - OV450");
                s.Wait(() => !Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any(), "the popup to close");
                Assert.Equal("OV450", ((ArticlesPageViewModel)s.Top<ArticlesPage>(0).BindingContext).Device.Name);

                s.Run(async () => { await s.Tab(0).PopToRootAsync(); return 0; });
                var original = OpenArticle(s, "100300");
                s.Click(original, "Revisie-artikel");
                var revision = (ArticleDetailPageViewModel)s.Popup<ArticleDetailPage>().BindingContext;
                Assert.Equal("100301", revision.Article.ArticleNumber);
                s.Wait(() => revision.FullArticle.IsCompleted, "the revision");
                s.Click(s.Popup<ArticleDetailPage>(), "Origineel artikel");
                s.Wait(() => ((ArticleDetailPageViewModel)s.Popup<ArticleDetailPage>().BindingContext).Article.ArticleNumber == "100300", "the original");
                // Opening the website needs the browser API, which throws in the reference
                // assembly under test. The analytics line is still in the output, so it is written
                // before the browser call.
                Assert.Throws<Xamarin.Essentials.NotImplementedInReferenceAssemblyException>(() => s.Click(original, "Bekijk op de website"));
                Assert.Contains("[analytics] Outbound {TapLink=Artikeldetail 100300, ProductAction=ACTION_CLICK, Articles=100300}", s.Output);
            }

            using var loggedOut = new AppSession();
            // Continuing without a login leads to the master page. The wait also requires that
            // page to be platform enabled before it is used.
            loggedOut.Do(() => ((LoginPageViewModel)Application.Current.MainPage.BindingContext).Continue.Execute(null));
            loggedOut.Wait(() => Application.Current.MainPage is MasterPage && Application.Current.MainPage.IsPlatformEnabled);
            var anonymous = OpenArticle(loggedOut, "100200");
            // When logged out, the add button is hidden. The login button leads to the account
            // tab, which records the brands view model to return to.
            Assert.False(AppSession.IsShown(AppSession.Find<Button>(anonymous, b => b.Text == "Toevoegen aan bestellijst")));
            loggedOut.Click(anonymous, "Inloggen om te bestellen");
            loggedOut.Wait(() => loggedOut.Master.CurrentPage == loggedOut.Tab(3), "the Account tab");
            Assert.Equal(typeof(BrandsPageViewModel), ((SettingsPageViewModel)loggedOut.Tab(3).BindingContext).RedirectViewModel);
        }

        [Fact]
        public void DeliverableDatesRunFromTheCutOffToTheEndOfNextMonthWithoutNoDeliveryDays()
        {
            using var s = new AppSession();
            AppSession.AddToServerCart("100200", 1);
            // Only the server cart is prepared, and the order page is opened without logging in
            // first.
            var dates = ((OrderDetailPageViewModel)OpenOrderPage(s).BindingContext).Dates.Select(d => d.DateTime).ToList();

            var now = DateTime.Now;
            var nextMonth = now.AddMonths(1);
            // Candidates start tomorrow when the hour is at most 17, otherwise the day after. 62
            // days always reach past the end of next month, whose end is at most 61 days away. For
            // example, at 18:05 on a Friday the first candidate is Sunday, which is dropped, so
            // Monday comes first.
            var expected = Enumerable.Range(now.Hour <= 17 ? 1 : 2, 62).Select(d => now.Date.AddDays(d))
                .Where(d => d <= new DateTime(nextMonth.Year, nextMonth.Month, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month)))
                .Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday)
                .Where(d => !new[] { "01-01", "04-27", "05-05", "12-25", "12-26" }.Contains(d.ToString("MM-dd")));
            // Whole sequences are compared, so both the order and any extra or missing day count.
            Assert.Equal(expected, dates);
        }

        [Fact]
        public void TheReferenceNeeds1To35CharactersAndTheExtraReferenceAtMost35()
        {
            using var s = new AppSession();
            AppSession.AddToServerCart("100200", 1);
            var order = OpenOrderPage(s);
            var reference = order.FindByName<Entry>("orderReferenceEntry");
            var extra = order.FindByName<Entry>("orderExtraReferenceEntry");

            // A 40-character reference is cut to 35 by the entry.
            s.Type(reference, new string('R', 40));
            Assert.Equal(35, reference.Text.Length);
            // The extra reference may be empty, so clearing it leaves its label in the default
            // colour. Clearing the required reference turns its label red.
            s.Type(extra, "x");
            s.Type(extra, "");
            Assert.Equal(Color.Default, order.FindByName<Label>("orderExtraReferenceLabel").TextColor);
            s.Type(reference, "");
            Assert.Equal(Color.Red, order.FindByName<Label>("orderReferenceLabel").TextColor);

            // With an empty reference, the order button places no order and raises no success
            // alert.
            s.Click(order, "Bestellen");
            s.Settle();
            Assert.Empty(s.Store.Orders);
            Assert.Null(s.OpenAlert("De order is besteld."));
        }

        [Fact]
        public void ARefusedReferenceKeepsTheTotalsAndACorrectedReferencePlacesTheOrder()
        {
            using var s = new AppSession();
            AppSession.AddToServerCart("100200", 6);
            var order = OpenOrderPage(s);
            var vm = (OrderDetailPageViewModel)order.BindingContext;
            var reference = order.FindByName<Entry>("orderReferenceEntry");
            // The totals are captured before the refused attempt, so the test can show that a
            // refused reference leaves them unchanged.
            var totals = (vm.TotalGross, vm.TotalCustomer);
            Assert.True(totals.TotalGross > 0);

            s.Type(reference, "x");
            s.Type(reference, "");
            s.Click(order, "Bestellen");
            s.Settle();
            Assert.Empty(s.Store.Orders);
            Assert.Equal(totals, (vm.TotalGross, vm.TotalCustomer));

            s.Type(reference, "Werkbon 42");
            s.Click(order, "Bestellen");
            // Confirming the success alert completes the order with the corrected reference and
            // the cart's 6 pieces.
            s.Answer("De order is besteld.", true);
            Assert.Equal(("Werkbon 42", 6), (s.Store.Orders.Single().OrderReference, s.Store.Orders.Single().Lines.Single().Quantity));
        }

        [Fact]
        public void ARefusedOrderShowsTheFailureAlertAndLeavesNoOrder()
        {
            using var s = new AppSession();
            AppSession.AddToServerCart("100200", 1);
            var order = OpenOrderPage(s);
            // The server cart is emptied after the order page has loaded, so the page still offers
            // an order that the server then refuses.
            AppSession.Api().DeleteAsync("shoppingcart/").GetAwaiter().GetResult();

            s.Type(order.FindByName<Entry>("orderReferenceEntry"), "Werkbon 7");
            s.Click(order, "Bestellen");
            s.Alert("Er is iets misgegaan. De order is NIET besteld.");
            Assert.Empty(s.Store.Orders);
        }

        [Fact]
        public void AnOrderPostThatFailsShowsTheFailureAlertAndLetsTheNextTapOrder()
        {
            using var s = new AppSession();
            AppSession.AddToServerCart("100200", 1);
            var order = OpenOrderPage(s);
            var vm = (OrderDetailPageViewModel)order.BindingContext;
            // A token that the server no longer knows, as after its restart: the post is answered 401.
            DependencyService.Get<ICredentialStore>().SaveToken("onbekend", DateTime.Now.AddHours(1), "Bestellen,Condities");

            s.Type(order.FindByName<Entry>("orderReferenceEntry"), "Werkbon 8");
            s.Click(order, "Bestellen");
            s.Answer("Er is iets misgegaan. De order is NIET besteld.", true);
            // IsOrdering is back to false after the failure, which is what lets the next tap place
            // an order.
            Assert.False(vm.IsOrdering);
            Assert.Empty(s.Store.Orders);
        }

        [Fact]
        public void CountersAreSortedByDistanceAfterTheCentralOneOnceThePositionIsKnown()
        {
            using var s = LoggedIn();
            var vm = (RegionalWarehousesViewModel)s.Tab(2).BindingContext;
            s.Wait(() => vm.RegionalWarehouses != null, "the counters");
            s.Do(() =>
            {
                // The position is given as an already completed task, so no location lookup is
                // needed. ArticleNumber is cleared in the same step.
                vm.CurrentPosition = new NotifyTaskCompletion<LatLng>(System.Threading.Tasks.Task.FromResult(new LatLng(51.44, 5.47)));
                vm.ArticleNumber = null;
            });
            s.Wait(() => vm.RegionalWarehouses?.All(r => r.DistanceInKilometers != null) == true, "the distances");

            // The central counter comes first regardless of its distance. The rest follow by
            // increasing distance from the given position, and the nearest of them lies within 2
            // to 5 km.
            Assert.Equal(new[] { "CM", "EHV", "AMS", "GRN" }, vm.RegionalWarehouses.Select(r => r.Code));
            Assert.True(vm.RegionalWarehouses.All(r => r.ShowDistance));
            Assert.InRange(vm.RegionalWarehouses[1].DistanceInKilometers.Value, 2, 5);
        }

        [Fact]
        public void TheCartsEmailAddressIsSentOnlyWhenItIsValid()
        {
            using var s = LoggedIn();
            s.SelectTab(3);
            var page = s.Top<SettingsPage>(3);
            var entry = page.FindByName<Entry>("emailAddressEntry");

            s.Type(entry, "geen-adres");
            // An address is checked and sent when the entry completes. An invalid one turns the
            // label red, while a valid one reaches the server cart and returns the label to the
            // default colour.
            s.Do(() => entry.SendCompleted());
            Assert.Equal(Color.Red, page.FindByName<Label>("emailAddressLabel").TextColor);
            s.Type(entry, "inkoop@jansen.example");
            s.Do(() => entry.SendCompleted());
            s.Wait(() => AppSession.Api().GetFromJsonAsync<System.Text.Json.JsonElement>("shoppingcart/").GetAwaiter().GetResult()
                .GetProperty("emailAddress").ToString() == "inkoop@jansen.example", "the address on the server");
            Assert.Equal(Color.Default, page.FindByName<Label>("emailAddressLabel").TextColor);
        }

        [Fact]
        public void TheInternalDebtorSwitchesTheApplicationModeWhichLogsOutWithAnAlert()
        {
            using var s = LoggedIn("090250", "1", "intern01");
            s.SelectTab(3);
            var page = s.Top<SettingsPage>(3);
            var vm = (SettingsPageViewModel)page.BindingContext;
            // For this internal debtor, the tap command on the account page shows the list of
            // application modes.
            s.Do(() => vm.TapCommand.Execute(null));
            var picker = AppSession.Find<ListView>(page, l => l.ItemsSource is System.Collections.Generic.IEnumerable<ApplicationMode>);
            Assert.True(picker.IsVisible);
            Assert.Equal(new[] { "Productie", "Test", "Ontwikkel" }, picker.ItemsSource.Cast<ApplicationMode>().Select(m => m.Name));

            // Choosing Test stores the new mode, clears the credentials so the user is logged out,
            // raises an alert and hides the list again.
            s.Do(() => picker.SelectedItem = picker.ItemsSource.Cast<ApplicationMode>().Single(m => m.Key == ApplicationModeKey.Test));
            Assert.StartsWith("U maakt nu verbinding met de Test omgeving", s.Alert("Test mode actief").Message);
            Assert.Equal(ApplicationModeKey.Test, DependencyService.Get<IConfig>().CurrentApplicationModeKey);
            Assert.False(DependencyService.Get<ICredentialStore>().HasCredentials());
            Assert.False(picker.IsVisible);
        }

        [Fact]
        public void CartRefreshMergesTheServersChangesIntoTheSameCart()
        {
            using var s = LoggedIn();
            s.Settle(); // the cart tab's own first load
            var repository = ConfigBase.Container.Resolve<IShoppingCartRepository>();
            var cart = repository.ShoppingCart;

            AppSession.AddToServerCart("100200", 2);
            // Refresh reports true when a line is added or removed and false when only a quantity
            // changes. In each case the cart object stays the same, and so does the line object of
            // a kept article, so anything holding them sees the change.
            Assert.True(s.Run(() => repository.Refresh()));
            var line = Assert.Single(cart.ShoppingCartItems);
            AppSession.Api().PutAsJsonAsync("shoppingcart/100200", 5).GetAwaiter().GetResult();
            Assert.False(s.Run(() => repository.Refresh()));
            Assert.Same(line, Assert.Single(cart.ShoppingCartItems));
            Assert.Equal(5, line.Quantity);
            AppSession.Api().DeleteAsync("shoppingcart/100200").GetAwaiter().GetResult();
            Assert.True(s.Run(() => repository.Refresh()));
            Assert.Empty(cart.ShoppingCartItems);
            Assert.Same(cart, repository.ShoppingCart);
        }

        [Fact]
        public void ALoggedOutCartAsksForALoginAndReturnsToTheCartAfterIt()
        {
            using var s = new AppSession();
            s.Do(() => ((LoginPageViewModel)Application.Current.MainPage.BindingContext).Continue.Execute(null));
            s.Wait(() => Application.Current.MainPage is MasterPage && Application.Current.MainPage.IsPlatformEnabled);
            s.SelectTab(1);
            var cart = s.Top<ShoppingCartPage>(1);
            // Logged out, the cart tab shows a login prompt. Logging in from the account tab
            // returns to the cart tab, hides the prompt and shows the scan button.
            Assert.True(AppSession.IsShown(AppSession.Find<Label>(cart, l => l.Text == "Log in om te bestellen.")));

            s.Click(cart, "Inloggen");
            s.Wait(() => s.Master.CurrentPage == s.Tab(3), "the Account tab");
            s.LogIn(s.Top<SettingsPage>(3), "123456", "1", "welkom01");
            s.Wait(() => s.Master.CurrentPage == s.Tab(1), "the cart tab again");
            s.Wait(() => !AppSession.IsShown(AppSession.Find<Label>(cart, l => l.Text == "Log in om te bestellen.")), "the cart without login prompt");
            Assert.True(AppSession.IsShown(AppSession.Find<Button>(cart, b => b.Text == "Barcode scannen")));
        }
    }
}
