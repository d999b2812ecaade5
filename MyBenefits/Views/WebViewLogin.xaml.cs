/*
 * Shows a URL in a web view and redirects some navigations to native pages. When the page appears,
 * it removes the page beneath it. Each navigation start shows the progress bar and starts a 20 ms
 * timer that adds 0.002 per tick until the value passes 0.7, which takes about six seconds from
 * 0.1. The lowercased URL is then checked in order: "upc" cancels the load, shows a
 * RetailCheckPopUp and pushes UPCPage; "scanner" cancels the load and shows the popup only;
 * "logout" or "login" pushes GlobalLogin while the load continues. Finally the bar is filled and
 * hidden after half a second.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using MyBenefits.Utilities;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewLogin : ContentPage
    {
        IPopupNavigation _popup = PopupNavigation.Instance;

        public WebViewLogin(string url)
        {
            InitializeComponent();

            webView.Navigating += WebView_Navigating;
            webView.Navigated += WebView_Navigated;
            webView.Source = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Constants.RemovePreviousPage();
        }

        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            progressBar.Progress = 1;
            await Task.Delay(500);
        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            progressBar.IsVisible = true;
            progressBar.Progress = 0.1;

            Device.StartTimer(TimeSpan.FromMilliseconds(20), () =>
            {
                progressBar.IsVisible = true;
                progressBar.Progress += 0.002;
                if (progressBar.Progress > 0.7)
                {
                    return false;
                }
                else
                    return true;
            });
            // Only the first matching branch runs. For example, a URL containing both "scanner"
            // and "login" only shows the scanner popup.
            if (e.Url.ToLower().Contains("upc"))
            {
                e.Cancel = true;
                await _popup.PushAsync(new RetailCheckPopUp(false));
                await Navigation.PushAsync(new UPCPage());

            }
            else if (e.Url.ToLower().Contains("scanner"))
            {
                e.Cancel = true;
                await _popup.PushAsync(new RetailCheckPopUp(true));
            }
            else if (e.Url.ToLower().Contains("logout") || e.Url.ToLower().Contains("login"))
            {
                await Navigation.PushAsync(new GlobalLogin(false));
            }
            progressBar.Progress = 1;
            await Task.Delay(500);
            progressBar.IsVisible = false;
        }
    }
}
