// Stand-in for Xamarin.Forms.Platform.Android, which needs a device: Forms.Init sets what the
// Android platform sets, the activity shows the app's MainPage, and as each page comes on screen
// the renderers exported for its elements are created and Appearing is sent. The screen is read
// as text: titles, labels, buttons and list rows made from the lists' own templates.
using System;
using System.Collections;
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
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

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
        static bool initialized;

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // Always a phone here, where Xamarin.Forms on Android picks the tablet idiom for a
            // wide enough screen; the fixed metrics give 360 by 640 units anyway.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Platform.Show(application);
            application.SendStart();
        }
    }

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

    /// <summary>
    /// No Android view stands behind this renderer, and the context argument is dropped. It only
    /// receives SetElement and OnElementChanged, unlike Xamarin.Forms' ViewRenderer, which wraps a
    /// native view that is measured, laid out and drawn.
    /// </summary>
    public class ViewRenderer : IRegisterable
    {
        public ViewRenderer(Context context)
        {
        }

        public View Element { get; private set; }

        public void SetElement(View element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<View>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<View> e)
        {
        }
    }

    /// <summary>What is on the device's screen.</summary>
    public static class Platform
    {
        static Application shown;
        static List<Page> onScreen = new List<Page>();
        static bool refreshPending;
        static readonly ConditionalWeakTable<Element, ViewRenderer> renderers = new ConditionalWeakTable<Element, ViewRenderer>();

        internal static void Show(Application application)
        {
            shown = application;
            onScreen = new List<Page>();
            application.DescendantAdded += (s, e) => ScheduleRefresh(application);
            application.DescendantRemoved += (s, e) => ScheduleRefresh(application);
            application.PropertyChanged += (s, e) => ScheduleRefresh(application);
            Refresh();
        }

        static void ScheduleRefresh(Application application)
        {
            if (refreshPending || application != shown)
                return;
            refreshPending = true;
            Looper.MainLooper.Post(_ => Refresh(), null);
        }

        static void Refresh()
        {
            refreshPending = false;
            var pages = PagesOnScreen(shown.MainPage, true).ToList();
            foreach (var page in onScreen.Except(pages))
                page.SendDisappearing();
            foreach (var page in pages)
            {
                page.IsPlatformEnabled = true;
                foreach (var view in page.Descendants().OfType<View>())
                {
                    if (renderers.TryGetValue(view, out _))
                        continue;
                    var rendererType = Registrar.Registered.GetHandlerTypeForObject(view);
                    if (rendererType == null || !typeof(ViewRenderer).IsAssignableFrom(rendererType))
                        continue;
                    var renderer = (ViewRenderer)Activator.CreateInstance(rendererType, Forms.Context);
                    renderers.Add(view, renderer);
                    renderer.SetElement(view);
                }
            }
            foreach (var page in pages.Except(onScreen))
                page.SendAppearing();
            onScreen = pages;
        }

        /// <summary>The pages on screen, containers first; the menu only while it is presented
        /// unless every page that has been made is asked for.</summary>
        static IEnumerable<Page> PagesOnScreen(Page page, bool withHiddenMenu)
        {
            if (page == null)
                return Enumerable.Empty<Page>();
            var shownPages = new List<Page> { page };
            if (page is NavigationPage navigation)
                shownPages.AddRange(PagesOnScreen(navigation.CurrentPage, withHiddenMenu));
            else if (page is MasterDetailPage masterDetail)
            {
                if (withHiddenMenu || masterDetail.IsPresented)
                    shownPages.AddRange(PagesOnScreen(masterDetail.Master, withHiddenMenu));
                shownPages.AddRange(PagesOnScreen(masterDetail.Detail, withHiddenMenu));
            }
            else if (page is MultiPage<Page> multiPage)
                shownPages.AddRange(PagesOnScreen(multiPage.CurrentPage, withHiddenMenu));
            return shownPages;
        }

        /// <summary>The page on top, where a user's taps land.</summary>
        public static Page TopPage => PagesOnScreen(shown?.MainPage, false).LastOrDefault();

        /// <summary>The screen as text; read it on the main looper.</summary>
        public static string ScreenText()
        {
            var text = new StringBuilder();
            foreach (var page in PagesOnScreen(shown?.MainPage, false).OfType<ContentPage>())
            {
                if (!string.IsNullOrEmpty(page.Title))
                    text.AppendLine("== " + page.Title + " ==");
                Write(page.Content, text, "");
            }
            var loading = (Acr.UserDialogs.UserDialogs.Instance as Acr.UserDialogs.UserDialogs)?.Loading;
            if (loading != null)
                text.AppendLine("(" + loading + "...)");
            return text.ToString();
        }

        static void Write(Element element, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        text.AppendLine(indent + label.Text);
                    break;
                case Button button:
                    text.AppendLine(indent + "[" + button.Text + "]");
                    break;
                case SearchBar searchBar:
                    text.AppendLine(indent + "[" + (string.IsNullOrEmpty(searchBar.Text) ? searchBar.Placeholder : searchBar.Text) + "]");
                    break;
                case WebView webView:
                    text.AppendLine(indent + "(web page" + (webView.Source is UrlWebViewSource url ? ": " + url.Url : "") + ")");
                    break;
                case ListView listView:
                    foreach (var row in Rows(listView))
                        text.AppendLine(indent + row);
                    break;
                default:
                    foreach (var child in ((IElementController)element)?.LogicalChildren ?? Enumerable.Empty<Element>())
                        Write(child, text, indent);
                    break;
            }
        }

        /// <summary>The list's rows, each made from the list's templates; group rows are indented
        /// under their header.</summary>
        public static IEnumerable<string> Rows(ListView listView)
        {
            foreach (var item in listView.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                if (!listView.IsGroupingEnabled)
                {
                    yield return RowText(listView.ItemTemplate, item);
                    continue;
                }
                yield return RowText(listView.GroupHeaderTemplate, item);
                foreach (var child in (IEnumerable)item)
                    yield return "  " + RowText(listView.ItemTemplate, child);
            }
        }

        static string RowText(DataTemplate template, object item)
        {
            if (template == null)
                return item?.ToString();
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, null);
            var cell = (Cell)template.CreateContent();
            cell.BindingContext = item;
            var texts = new StringBuilder();
            Write(cell is ViewCell viewCell ? viewCell.View : cell, texts, "");
            return string.Join(" | ", texts.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, where Xamarin.Forms on Android follows the system's dark theme
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(_ => action(), null);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's text sizes, in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PersonalFolderStorage();

        /// <summary>The device's browser is started with the address.</summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Browser opens " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            async void Tick()
            {
                do
                    await Task.Delay(interval);
                while (callback());
            }
            BeginInvokeOnMainThread(Tick);
        }

        public void QuitApplication() => Looper.MainLooper.Quit();

        /// <summary>Text is measured at about half its font size a character.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var label = view as Label;
            // Nothing is measured natively here. A label is estimated from its text, and any other
            // view is 40 by 40. For example, "Hello" at FontSize 14 gives 5 × 14 / 2 = 35 wide and
            // 14 × 1.5 = 21 high.
            var size = label == null ? new Size(40, 40) : new Size((label.Text ?? "").Length * label.FontSize / 2, label.FontSize * 1.5);
            return new SizeRequest(size);
        }
    }

    class LooperTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => Looper.MainLooper.Post(__ => SendSignals(16), null), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics metrics;

        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics) => this.metrics = metrics;

        public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
        public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
        public override double ScalingFactor => metrics.Density;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, so Device.Styles keys such as TitleStyle find nothing, unlike the Android
        /// provider, which fills them from the theme.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PersonalFolderStorage : IIsolatedStorageFile
    {
        static string FullPath(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(FullPath(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(FullPath(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(FullPath(path), mode, access, share));
    }
}
