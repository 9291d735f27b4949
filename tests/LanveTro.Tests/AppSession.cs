using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Android.OS;
using LanveTro.App.Droid;
using LanveTro.App.Page;
using LanveTro.App.UIElement;
using LanveTro.App.View;
using LanveTro.App.ViewModel.Partial;
using LanveTroServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanveTro.Tests
{
    /// <summary>
    /// One start of the app as stubs/AndroidHost does it, on a device whose storage is DataDirectory, against a
    /// fresh stub server. Everything the test does to the app runs on the main loop.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        static readonly TextWriter OriginalOut = Console.Out;
        readonly StringWriter _output = new StringWriter();
        readonly WebApplication _server;

        public AppSession(string dataDirectory = null)
        {
            DataDirectory = dataDirectory ?? Directory.CreateTempSubdirectory("lanvetro-device-").FullName;
            Environment.SetEnvironmentVariable("ANDROID_STANDIN_DATA", DataDirectory);
            _server = Server.Build(new[] { "--urls", "http://localhost:5080" });
            _server.StartAsync().GetAwaiter().GetResult();
            Store = _server.Services.GetRequiredService<Store>();
            Console.SetOut(TextWriter.Synchronized(_output));
            StartProcessAfresh();
            var previous = Application.Current;
            Activity = AndroidHost.Program.Launch();
            Wait(() => Application.Current != previous && Application.Current.MainPage?.IsPlatformEnabled == true);
        }

        public string DataDirectory { get; }
        public Store Store { get; }
        public MainActivity Activity { get; }
        public string Output => _output.ToString();

        /// <summary>
        /// Static state lives as long as the process; on a device each start of the app is a new process.
        /// </summary>
        static void StartProcessAfresh()
        {
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            typeof(ConnectivityImplementation).GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CrossConnectivity.Current, null);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                PopupNavigation.Instance.RemovePageAsync(popup);
        }

        /// <summary>
        /// Runs the main loop until the condition holds; fails after ten seconds.
        /// </summary>
        public void Wait(Func<bool> condition, string what = null)
        {
            Assert.True(Looper.MainLooper.RunUntil(condition, TimeSpan.FromSeconds(10)), "Timed out waiting for " + (what ?? "the app") + ". Output:\n" + Output);
        }

        /// <summary>
        /// Lets the main loop work off what is queued and what the server answers meanwhile.
        /// </summary>
        public void Settle(int milliseconds = 300)
        {
            Looper.MainLooper.RunUntil(() => false, TimeSpan.FromMilliseconds(milliseconds));
        }

        public void Do(Action action)
        {
            var done = false;
            Looper.MainLooper.Post(() =>
            {
                action();
                done = true;
            });
            Wait(() => done);
        }

        public T Run<T>(Func<Task<T>> action)
        {
            Task<T> task = null;
            Do(() => task = action());
            Wait(() => task.IsCompleted);
            return task.GetAwaiter().GetResult();
        }

        public MasterPage Master => (MasterPage)Application.Current.MainPage;

        public NavigationPage Tab(int index) => (NavigationPage)Master.Children[index];

        /// <summary>
        /// The page on top of a tab's stack, once it is of type T.
        /// </summary>
        public T Top<T>(int tab) where T : Page
        {
            Wait(() => Tab(tab).CurrentPage is T, typeof(T).Name);
            return (T)Tab(tab).CurrentPage;
        }

        public T Popup<T>() where T : PopupPage
        {
            Wait(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is T, typeof(T).Name);
            return (T)PopupNavigation.Instance.PopupStack.Last();
        }

        public void SelectTab(int index) => Do(() => Master.CurrentPage = Master.Children[index]);

        /// <summary>
        /// The open alert with this title, once it is shown.
        /// </summary>
        public AlertArguments Alert(string title)
        {
            Wait(() => OpenAlert(title) != null, "alert " + title);
            return OpenAlert(title);
        }

        public AlertArguments OpenAlert(string title) =>
            Platform.Dialogs.OfType<AlertArguments>().FirstOrDefault(a => a.Title == title && !a.Result.Task.IsCompleted);

        public void Answer(string title, bool accept) => Do(() => Alert(title).SetResult(accept));

        /// <summary>
        /// Fills in and sends the login component of the page shown.
        /// </summary>
        public void LogIn(Page page, string debtorNumber, string indexNumber, string password)
        {
            var login = (LoginComponentViewModel)Find<LoginComponent>(page).BindingContext;
            Do(() =>
            {
                login.Username = debtorNumber;
                login.IndexNumber = indexNumber;
                login.Password = password;
                login.LogIn.Execute(null);
            });
            Wait(() => !login.ShowLoading && (login.ErrorMessage != null || login.LoggedIn), "login");
        }

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            Descendants(root).OfType<T>().FirstOrDefault(e => match == null || match(e));

        /// <summary>
        /// Whether the view and every layout around it are visible.
        /// </summary>
        public static bool IsShown(Element element) => element is Page || ((VisualElement)element).IsVisible && IsShown(element.Parent);

        static IEnumerable<Element> Descendants(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Descendants));

        /// <summary>
        /// Taps an item of a list, as the list's platform view reports it.
        /// </summary>
        public void Tap(ListView list, object item) => Do(() => ((CommandList)list).OnItemTapped(list, new ItemTappedEventArgs(null, item, 0)));

        public void Click(Element root, string text) => Do(() => Find<Button>(root, b => b.Text == text && IsShown(b)).SendClicked());

        /// <summary>
        /// Focuses the entry, types the text and leaves the entry, as a user does.
        /// </summary>
        public void Type(Entry entry, string text) => Do(() =>
        {
            ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.Text = text;
            ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        /// <summary>
        /// The server, called as another device of the debtor would.
        /// </summary>
        public static HttpClient Api(string debtorNumber = "123456", int indexNumber = 1, string password = "welkom01")
        {
            var client = new HttpClient { BaseAddress = new Uri("http://localhost:5080/api/") };
            var login = client.PostAsJsonAsync("connect/", new { DebtorNumber = debtorNumber, SequenceNumber = indexNumber, Password = password, Secret = "lanvetro-app-secret-placeholder" })
                .GetAwaiter().GetResult().Content.ReadFromJsonAsync<JsonElement>().GetAwaiter().GetResult();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.GetProperty("token").GetString());
            return client;
        }

        /// <summary>
        /// The lines of the debtor's cart on the server: article number and quantity.
        /// </summary>
        public static (string, int)[] ServerCart(string debtorNumber = "123456", int indexNumber = 1, string password = "welkom01") =>
            Api(debtorNumber, indexNumber, password).GetFromJsonAsync<JsonElement>("shoppingcart/").GetAwaiter().GetResult()
                .GetProperty("shoppingCartItems").EnumerateArray()
                .Select(l => (l.GetProperty("articleNumber").GetString(), l.GetProperty("quantity").GetInt32())).ToArray();

        public static void AddToServerCart(string articleNumber, int quantity) =>
            Api().PostAsJsonAsync("shoppingcart/" + articleNumber, quantity).GetAwaiter().GetResult().EnsureSuccessStatusCode();

        public void Dispose()
        {
            Console.SetOut(OriginalOut);
            _server.StopAsync().GetAwaiter().GetResult();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Assert.DoesNotContain("[forms] Binding", Output);
        }
    }
}
