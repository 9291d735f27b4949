// Plain stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android, not served): Forms.Init,
// the activity base, the renderer base classes, and what the renderers do for pages: a page that is shown (main
// page, top of a NavigationPage, current tab, popup) gets IsPlatformEnabled and Appearing, a page that is hidden
// Disappearing. Alerts and prompts are kept open in Platform.Dialogs until answered. Shown pages, dialogs and
// opened addresses are written to the output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Tabs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        static readonly LogListener Logcat = new DelegateLogListener((category, message) => Console.WriteLine($"[forms] {category}: {message}"));

        public static void Init(Context activity, Bundle bundle)
        {
            if (!Log.Listeners.Contains(Logcat))
                Log.Listeners.Add(Logcat);
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            // The idiom is always Phone in this stub; Xamarin.Forms on Android chooses Tablet when
            // the screen's smallest width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    /// <summary>
    /// A renderer whose element is shown by one native control, made when the element is set.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected abstract TNativeView CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            // The stub makes and adds the native control itself as soon as an element is set; in
            // Xamarin.Forms a renderer creates its control in its own OnElementChanged and passes
            // it to SetNativeControl.
            if (e.NewElement != null && Control == null)
            {
                Control = CreateNativeControl();
                AddView(Control);
            }
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    /// <summary>
    /// Makes the row view of a cell, as a list's adapter asks for it.
    /// </summary>
    public class CellRenderer
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => new TextView(context);
    }

    /// <summary>
    /// The row of an ImageCell: the image first, then the text.
    /// </summary>
    public class ImageCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var layout = new LinearLayout(context);
            layout.AddView(new ImageView(context));
            layout.AddView(new TextView(context) { Text = ((ImageCell)item).Text });
            return layout;
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            Platform.Attach(this, application);
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }

    public static class Platform
    {
        static readonly object Subscriber = new object();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly HashSet<Page> Visible = new HashSet<Page>();
        static readonly ConditionalWeakTable<Page, object> Hooked = new ConditionalWeakTable<Page, object>();
        static Context _context;
        static Page _mainPage;

        /// <summary>
        /// The alerts (AlertArguments) and prompts (PromptArguments) shown; one stays open until its SetResult.
        /// </summary>
        public static List<object> Dialogs { get; } = new List<object>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void Attach(Context context, Application application)
        {
            _context = context;
            Visible.Clear();
            Dialogs.Clear();
            _mainPage = null;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[screen] alert \"{alert.Title}\": {alert.Message} [{alert.Accept}|{alert.Cancel}]");
                Dialogs.Add(alert);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, prompt) =>
            {
                Console.WriteLine($"[screen] prompt \"{prompt.Title}\": {prompt.Message}");
                Dialogs.Add(prompt);
            });
            application.NavigationProxy.Inner = new RootNavigation(application);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowMainPage(application.MainPage);
            };
            ShowMainPage(application.MainPage);
        }

        static void ShowMainPage(Page page)
        {
            Hide(_mainPage);
            _mainPage = page;
            Show(page);
        }

        internal static void Show(Page page)
        {
            if (page == null || !Visible.Add(page))
                return;
            Render(page);
            Hook(page);
            var tabs = page is TabbedPage tabbed ? " tabs: " + string.Join(", ", tabbed.Children.Select(c => c.Title)) : "";
            Console.WriteLine($"[screen] shown {page.GetType().Name} \"{page.Title}\"{tabs}");
            page.SendAppearing();
            if (page is IPageContainer<Page> container)
                Show(container.CurrentPage);
        }

        internal static void Hide(Page page)
        {
            if (page == null || !Visible.Remove(page))
                return;
            if (page is IPageContainer<Page> container)
                Hide(container.CurrentPage);
            page.SendDisappearing();
        }

        /// <summary>
        /// Enables the page and its views, with a renderer for each element that has one; child pages are
        /// rendered when they are shown.
        /// </summary>
        static void Render(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var rendererType = Registrar.Registered.GetHandlerType(visual.GetType());
                if (rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType) && GetRenderer(visual) == null)
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, _context);
                    Renderers.Add(visual, renderer);
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                if (!(child is Page))
                    Render(child);
            }
        }

        static void Hook(Page page)
        {
            if (Hooked.TryGetValue(page, out _))
                return;
            Hooked.Add(page, null);
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Update(navigation, navigation.Navigation.NavigationStack);
                navigation.Popped += (sender, e) => Update(navigation, new[] { e.Page });
                navigation.PoppedToRoot += (sender, e) => Update(navigation, ((PoppedToRootEventArgs)e).PoppedPages);
            }
            else if (page is TabbedPage tabbed)
            {
                tabbed.CurrentPageChanged += (sender, e) => Update(tabbed, tabbed.Children);
            }
        }

        static void Update(Page container, IEnumerable<Page> hidden)
        {
            if (!Visible.Contains(container))
                return;
            var current = ((IPageContainer<Page>)container).CurrentPage;
            foreach (var page in hidden.Where(p => p != current).ToList())
                Hide(page);
            Show(current);
        }
    }

    /// <summary>
    /// The navigation above the pages: as on Android, it holds the main page as its one page.
    /// </summary>
    class RootNavigation : NavigationProxy
    {
        readonly Application _application;

        public RootNavigation(Application application)
        {
            _application = application;
        }

        protected override IReadOnlyList<Page> GetNavigationStack() => new[] { _application.MainPage };
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub; Xamarin.Forms on Android fills it with the
        /// Device.Styles entries such as BodyStyle and TitleStyle, so a DynamicResource to one of
        /// them finds nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Runs Xamarin.Forms' main-thread work and timers on the main loop.
    /// </summary>
    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub; Xamarin.Forms on Android reports Dark when the system's night
        /// mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFile(Path.Combine(Context.DataDirectory, "files"));

        /// <summary>
        /// The device hands the address to the app that opens it; here it is written to the output.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[device] open " + uri.OriginalString);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var looper = Looper.MainLooper;
            timer = new Timer(_ => looper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => Looper.MainLooper.Quit();

        /// <summary>
        /// Every element measures as zero in this stub; Xamarin.Forms asks the element's native
        /// view to measure itself within the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        /// <summary>
        /// The app's private files, in a folder of the device's storage.
        /// </summary>
        class IsolatedStorageFile : IIsolatedStorageFile
        {
            readonly string _root;

            public IsolatedStorageFile(string root)
            {
                _root = root;
            }

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class LooperTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer()
            {
                var looper = Looper.MainLooper;
                // Ticks come every 16 ms from a thread-pool timer that posts to the main loop;
                // Xamarin.Forms on Android drives its ticker from the display's frames through an
                // animator.
                _timer = new Timer(_ => looper.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// Keeps a tab bar with a tab per child page; selecting a tab makes its page the current one.
    /// </summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>, TabLayout.IOnTabSelectedListener
    {
        public TabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            // The tabs are made once from the children present when the element is set; pages
            // added to or removed from Children later get no tab change in this stub, while
            // Xamarin.Forms' renderer updates its tabs when the children change.
            var tabLayout = new TabLayout(Context);
            foreach (var child in e.NewElement.Children)
                tabLayout.AddTab(tabLayout.NewTab().SetText(child.Title));
            AddView(tabLayout);
            var tabbed = e.NewElement;
            tabLayout.GetTabAt(tabbed.Children.IndexOf(tabbed.CurrentPage)).Select();
            tabLayout.AddOnTabSelectedListener(this);
            tabbed.CurrentPageChanged += (sender, args) => tabLayout.GetTabAt(tabbed.Children.IndexOf(tabbed.CurrentPage)).Select();
        }

        void TabLayout.IOnTabSelectedListener.OnTabSelected(TabLayout.Tab tab) => Element.CurrentPage = Element.Children[tab.Position];

        void TabLayout.IOnTabSelectedListener.OnTabUnselected(TabLayout.Tab tab)
        {
        }

        void TabLayout.IOnTabSelectedListener.OnTabReselected(TabLayout.Tab tab)
        {
        }
    }
}
