// Stand-in for Xamarin.Forms' Android platform: Forms.Init over a headless Device.PlatformServices,
// the activity that loads the app, the web view renderer and the renderer lookup.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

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
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.PhonePlatformServices();
            Device.Info = new Platform.Android.PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.PhoneResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            var context = global::Android.App.Application.Context;
            Xamarin.Essentials.Platform.Init(context.DataFolder, context.PackageName, context.VersionName, context.VersionCode);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application) => global::Android.Phone.Current.Load(application);
    }

    /// <summary>
    /// Loads a web view element's source into the phone's web view and passes its events back.
    /// </summary>
    public class WebViewRenderer : IRegisterable, IWebViewDelegate
    {
        public WebViewRenderer(Context context)
        {
        }

        public WebView Element { get; private set; }
        public global::Android.Webkit.WebView Control { get; private set; }

        internal void SetElement(WebView element)
        {
            Element = element;
            Control = new global::Android.Webkit.WebView { Client = new FormsWebViewClient(this) };
            var controller = (IWebViewController)element;
            controller.GoBackRequested += (sender, e) => Control.GoBack();
            controller.ReloadRequested += (sender, e) => Control.Reload();
            // No script runs in this stub: each evaluation gives null, whereas the Android
            // renderer runs the script in the loaded page.
            controller.EvaluateJavaScriptRequested += script => Task.FromResult<string>(null);
            element.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    Element.Source?.Load(this);
            };
            Element.Source?.Load(this);
        }

        public virtual void LoadUrl(string url) => Control.LoadUrl(url);

        /// <summary>
        /// Empty in this stub, so HTML sources show nothing; the Android renderer loads the HTML
        /// into the native web view.
        /// </summary>
        public void LoadHtml(string html, string baseUrl)
        {
        }

        class FormsWebViewClient : global::Android.Webkit.WebViewClient
        {
            readonly WebViewRenderer renderer;

            public FormsWebViewClient(WebViewRenderer renderer) => this.renderer = renderer;

            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
            {
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                ((IWebViewController)renderer.Element).SendNavigating(args);
                return args.Cancel;
            }

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url, bool failed)
            {
                var controller = (IWebViewController)renderer.Element;
                controller.CanGoBack = view.CanGoBack();
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, failed ? WebNavigationResult.Failure : WebNavigationResult.Success));
            }
        }
    }

    class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => global::Android.Phone.Current.IsInvokeRequired;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light here; on a device it follows the system's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => global::Android.Phone.Current.Post(action);
        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every view measures as zero by zero here; the Android platform measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws here, whereas Xamarin.Forms on Android gives an isolated store for the app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Platform.Show("[opens " + uri + "]");
        public void QuitApplication() => global::Android.Phone.Current.Quit();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => global::Android.Phone.Current.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes for one 1080 by 2340 screen at scale 3 (1080 / 3 = 360); a device reports
        /// its own display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(360, 780);
        public override double ScalingFactor => 3;
    }

    class PhoneResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Drives animations about 60 times a second on the main thread.
    /// </summary>
    class PhoneTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => global::Android.Phone.Current.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }
}
