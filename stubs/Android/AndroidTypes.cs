// Stand-in for the phone's Android: only the types and members the app's Android head calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content
{
    public class ContentResolver
    {
    }

    public class Context
    {
        public ContentResolver ContentResolver => App.Application.Context.resolver;
        readonly ContentResolver resolver = new ContentResolver();
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Content.Context
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        internal void Create(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    /// <summary>
    /// The installed app: its manifest, and its data folder (the app's local data folder).
    /// </summary>
    public class Application : Content.Context
    {
        public static Application Context { get; internal set; }

        internal string PackageName, VersionName, VersionCode;
        internal readonly string DataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create);

        internal Application(string manifestPath)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(manifestPath).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(android + "versionName");
            VersionCode = (string)manifest.Attribute(android + "versionCode");
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// android_id is made once per install and kept in the app's data folder.
            /// </summary>
            public static string GetString(Content.ContentResolver resolver, string name)
            {
                // This stub ignores the resolver and answers any name with a random 16-character
                // value kept in a file in the app's data folder. Android reads the system's secure
                // settings instead, where a name with no setting gives null.
                var file = Path.Combine(App.Application.Context.DataFolder, App.Application.Context.PackageName + "_" + name);
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(file);
            }
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Empty in this stub; Xamarin.Android updates the app's resource ID values here.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Webkit
{
    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        /// <summary>
        /// The failed flag belongs to this stub. Android's OnPageFinished takes only the view and
        /// the address, and load errors come through separate callbacks.
        /// </summary>
        public virtual void OnPageFinished(WebView view, string url, bool failed)
        {
        }
    }

    /// <summary>
    /// Each load asks the client first, fetches the address over HTTP with the headers given
    /// (following redirects as new loads), keeps a history, then tells the client.
    /// </summary>
    public class WebView
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        readonly List<string> history = new List<string>();

        public WebViewClient Client { get; set; } = new WebViewClient();
        public string Url => history.Count > 0 ? history[history.Count - 1] : null;
        public string Title { get; private set; } = "";
        public bool CanGoBack() => history.Count > 1;

        public void LoadUrl(string url) => LoadUrl(url, null);

        public async void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            if (Client.ShouldOverrideUrlLoading(this, url))
                return;
            history.Add(url);
            await Fetch(url, additionalHttpHeaders);
        }

        public async void GoBack()
        {
            if (!CanGoBack())
                return;
            history.RemoveAt(history.Count - 1);
            await Fetch(Url, null);
        }

        public async void Reload()
        {
            if (Url == null)
                return;
            Xamarin.Essentials.Platform.Show("[web view reloads " + Url + "]");
            await Fetch(Url, null);
        }

        async Task Fetch(string url, IDictionary<string, string> headers)
        {
            var failed = false;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var header in headers ?? new Dictionary<string, string>())
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                var response = await http.SendAsync(request);
                if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                {
                    history.RemoveAt(history.Count - 1);
                    LoadUrl(new Uri(new Uri(url), response.Headers.Location).ToString());
                    return;
                }
                var html = await response.Content.ReadAsStringAsync();
                var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline);
                Title = title.Success ? title.Groups[1].Value : html.Length > 80 ? html.Substring(0, 80) : html;
                failed = !response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Title = "Web page not available: " + e.GetBaseException().Message;
                failed = true;
            }
            Client.OnPageFinished(this, url, failed);
        }
    }
}
