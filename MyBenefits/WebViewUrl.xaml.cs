/*
 * Hosts a web portal in two WebViews and decides, for each page the portal tries to open, whether
 * to let it load or to switch to a native screen or popup. The constructor first attaches device
 * headers and may replace the start address with a silent-login URL when a stored token exists.
 * URLs reach Navigating and Navigated either from webView2's events or, on non-Android platforms,
 * from App messages. Navigating intercepts UPC, scanner and logout links and animates the progress
 * bar. Navigated refreshes device details into the local database and finishes the progress bar,
 * and it shows at most one update or info popup for the page's lifetime through the shared popOpen
 * flag.
 */
using Lottie.Forms;
using MyBenefits.Services.Models;
using MyBenefits.Utilities;
using MyBenefits.Views;
using Newtonsoft.Json.Linq;
using Plugin.Fingerprint;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace MyBenefits
{
    public partial class WebViewUrl : ContentPage
    {
        IPopupNavigation _popup = PopupNavigation.Instance;
        /// <summary>
        /// Starts as the constructor argument; AddHeaders may overwrite it before it is assigned to
        /// webView.Source.
        /// </summary>
        String sourceURL = "";
        /// <summary>
        /// Once true, Navigated shows no further version or info popup; nothing on this page sets
        /// it back to false.
        /// </summary>
        bool popOpen = false;
        /// <summary>
        /// Member record from the local database; Navigating reads its deviceJITToken, and
        /// Navigated re-reads it after each refresh.
        /// </summary>
        DeviceData deviceData = new DeviceData();
        bool isNative = false;
        /// <summary>
        /// Makes the logout branch in Navigating push GlobalLogin only once; later matching URLs
        /// return early.
        /// </summary>
        bool logOutNavigated = false;
        /// <summary>
        /// Android only: keeps the progress bar visible while silent-login pages load, until a URL
        /// without that marker completes.
        /// </summary>
        bool isSilentLogin = false;
        public WebViewUrl(string redirectUrl = "")
        {
            SubscribeMessages();
            InitializeComponent();
            sourceURL = redirectUrl;
            AddHeaders();
            webView.Source = sourceURL;
            webView2.Navigating += webView_Navigating;
            webView2.Navigated += webView_Navigated;
        }
        private void SubscribeMessages()
        {
            // Android ignores these messages; elsewhere isComplete false goes to Navigating (not
            // awaited, it is async void) and true goes to Navigated.
            MessagingCenter.Subscribe<App, UrlReDirect>(this, Constants.interAppCommunioForNavigation, async (sender, arg) => {
                if (Device.RuntimePlatform != Device.Android)
                {
                    if (!arg.isComplete)
                        Navigating(arg.url);
                    else
                        await Navigated(arg.url);
                }
            });
        }

        /// <summary>
        /// The checks run in order and several return early, so a URL matching an earlier rule
        /// never reaches later ones; any exception ends in a generic alert.
        /// </summary>
        async void Navigating(string url)
        {
            try
            {
                // On iOS, URLs containing this substring open in a separate TestWebView page and
                // skip the progress bar and all later checks.
                if (url.Contains("members.drarito") && Device.RuntimePlatform == Device.iOS)
                {
                    await Navigation.PushAsync(new TestWebView(url));
                    return;
                }
                if (url.ToLower().Contains("mobileusersilentlogin"))
                {
                    auth.IsVisible = true;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        webView2.IsVisible = true;
                    }
                }                    
                isNative = false;
                progressBar.IsVisible = true;
                progressBar.Progress = 0.1;
                // Every 20 ms the bar gains 0.002 starting from 0.1, so it stops after it passes
                // 0.7, about 300 ticks or roughly 6 seconds; Navigated then jumps it to 1.
                Device.StartTimer(TimeSpan.FromMilliseconds(20), () => {
                    progressBar.Progress = progressBar.Progress + 0.002;
                    if (progressBar.Progress > 0.7)
                    {
                        return false;
                    }
                    return true;
                });
                // Matching is a case-insensitive substring test, and "upc" is checked first, so a
                // URL containing both words opens the UPC search. Android steps webView back a
                // page, while iOS cancels the load in webView_Navigating.
                if (url.ToLower().Contains("upc"))
                {
                    if(Device.RuntimePlatform == Device.Android)
                    {
                        webView.GoBack();
                    }
                    progressBar.IsVisible = false;
                    isNative = true;
                    await OpenNativeSearch(false);
                    return;
                }
                else if (url.ToLower().Contains("scanner"))
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        webView.GoBack();
                    }
                    progressBar.IsVisible = false;
                    isNative = true;
                    await OpenNativeSearch(true);
                    return;
                }
                else if (!url.ToLower().Contains("mobileusersilentlogin") && !string.IsNullOrEmpty(deviceData.deviceJITToken))
                {
                    if (url.ToLower().Contains("logout") || (Device.RuntimePlatform == Device.Android && url.ToLower().Contains("login")))
                    {
                        if (logOutNavigated)
                        {
                            return;
                        }
                        logOutNavigated = true;
                        progressBar.IsVisible = false;
                        isNative = true;
                        await Navigation.PushAsync(new GlobalLogin(false));
                        return;
                    }
                }
                // Reached when the branch above did not return; it does not set logOutNavigated,
                // so it can push GlobalLogin repeatedly.
                if (url.ToLower().Contains("logingoback"))
                {
                    await Navigation.PushAsync(new GlobalLogin(false));
                }
            }
            catch (Exception)
            {
                Constants.Alert("Error", "There was an error while launching please re-launch the app", "OK");
            }
        }
        /// <summary>
        /// scanner=true checks Constants.Scanner, false checks Constants.UPC. When enabled, it
        /// shows RetailCheckPopUp if Constants.openWallMart and the stored isFIS preference are
        /// both true; otherwise it pushes the native page onto the app's main navigation. When
        /// disabled, it shows the UPC info popup and sets popOpen.
        /// </summary>
        async Task OpenNativeSearch(bool scanner)
        {
            if (scanner)
            {
                if (Constants.Scanner)
                {
                    if (Constants.openWallMart && Preferences.Get(Constants.isFIS, false))
                    {
                        await _popup.PushAsync(new RetailCheckPopUp(true));
                    }
                    else
                    {
                         await Application.Current.MainPage.Navigation.PushAsync(new ScannerView());
                    }
                }
                else
                {
                    popOpen = true;
                    await _popup.PushAsync(new InAppUpdateViewPopUp(Constants.UPCHeader, Constants.UPCContent));
                }
            }
            else
            {
                if (Constants.UPC)
                {
                    if (Constants.openWallMart && Preferences.Get(Constants.isFIS, false))
                    {
                        await _popup.PushAsync(new RetailCheckPopUp(false));
                    }
                    else
                    {
                         await Application.Current.MainPage.Navigation.PushAsync(new UPCPage());
                    }
                }
                else
                {
                    popOpen = true;
                    await _popup.PushAsync(new InAppUpdateViewPopUp(Constants.UPCHeader, Constants.UPCContent));
                }
            }
        }
        /// <summary>
        /// about:blank is ignored. On iOS, UPC and scanner loads are cancelled so the web page does
        /// not open while the native screen does; even cancelled URLs are still passed to
        /// Navigating.
        /// </summary>
        void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Equals("about:blank"))
                return;
            if ((e.Url.ToLower().Contains("upc") || e.Url.ToLower().Contains("scanner")) && Device.RuntimePlatform == Device.iOS)
            {
                e.Cancel = true;
            }
            Navigating(e.Url);
        }

        async Task Navigated(string url)
        {
            try
            {
                // A completed silent-login page on iOS sends the user to GlobalLogin with an
                // alert, but execution continues with the device refresh.
                if (url.ToLower().Contains("mobileusersilentlogin") && Device.RuntimePlatform == Device.iOS)
                {
                    await Navigation.PushAsync(new GlobalLogin(false));
                    Constants.Alert("Authentication error", "Please re-Login.", "OK");
                }
                // A missing stored device ID is sent as "". Both a null response and a server
                // message raise an alert, but only a null response stops here.
                DeviceData response = await App.WebService.GetDeviceDetailsByDeviceId(Preferences.Get(Constants.DeviceID, ""));
                if (response == null || !string.IsNullOrEmpty(response.message))
                {
                    Constants.Alert("Server Error", response == null || String.IsNullOrEmpty(response.message)?"Something went wrong please try again later.": response.message, "Ok");
                }
                if (response == null)
                {
                    return;
                }
                // The model and OS are stamped onto the record before AddMember stores it.
                response.modelType = DeviceInfo.Model;
                response.os = DeviceInfo.Platform.ToString();
                App.Database.AddMember(response);
                // Carrier lookup failures are swallowed so a missing phone number never aborts the
                // rest of the refresh.
                try
                {
                    if (response != null && !string.IsNullOrEmpty(response.deviceDomain))
                    {
                        OTCCarrier otcCarrier = await App.WebService.CarrierConfig(new CarrierConfig(), response.deviceDomain);
                        if (otcCarrier != null && !string.IsNullOrEmpty(otcCarrier.phone))
                        {
                            Preferences.Set(Constants.PhoneNumber, otcCarrier.phone);
                        }

                    }
                }
                catch { }
                // Re-read so later Navigating calls see the latest token.
                deviceData = App.Database.GetMemberData();
                // Runs once on iOS, because webView2.Source is then no longer null. It loads the
                // URL into webView2, hides the auth overlay, and injects a viewport meta tag that
                // disables zooming.
                if (!string.IsNullOrEmpty(response.deviceDomain) && !string.IsNullOrEmpty(response.deviceJITToken) && webView2.Source == null && Device.iOS == Device.RuntimePlatform)
                {
                    webView2.Source = url;
                    webView2.IsVisible = true;
                    auth.IsVisible = false;
                    string injectedJavaScript = "var meta = document.createElement('meta');" +
                        "meta.name = 'viewport';" +
                        "meta.content = 'width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no';" +
                        "var head = document.getElementsByTagName('head')[0];" +
                        "head.appendChild(meta);";
                    await webView2.EvaluateJavaScriptAsync(injectedJavaScript);
                }
                if (Device.RuntimePlatform == Device.Android)
                {
                    auth.IsVisible = false;
                }
                if (!string.IsNullOrEmpty(response.deviceDomain))
                {
                    Constants.RemoveAllExceptWebView();
                }
                // Waits half a second before the progress bar and popups are updated.
                await Task.Delay(500);
                
                // On Android, completing ".../MobileUserSilentLogin" sets the flag, and the check
                // at 249 then leaves the bar shown; the next URL without the marker clears the
                // flag and hides the bar.
                if(url.ToLower().Contains("mobileusersilentlogin") && Device.RuntimePlatform == Device.Android)
                {
                    isSilentLogin = true;
                }
                if (isSilentLogin && !url.ToLower().Contains("mobileusersilentlogin"))
                {
                    isSilentLogin = false;
                    progressBar.Progress = 1;
                    progressBar.IsVisible = false;
                }
                if (Device.RuntimePlatform == Device.iOS || !isSilentLogin)
                {
                    progressBar.Progress = 1;
                    progressBar.IsVisible = false;
                }

                // The version popup takes priority over the info popup, and at most one of them
                // ever appears because popOpen is never cleared.
                if (Constants.ShowVersionPop && !popOpen)
                {
                    popOpen = true;
                    await _popup.PushAsync(new InAppUpdateViewPopUp("", ""));
                }
                else if (!string.IsNullOrEmpty(Constants.infoPopUpHeader) && !popOpen)
                {
                    popOpen = true;
                    await _popup.PushAsync(new InAppUpdateViewPopUp(Constants.infoPopUpHeader, Constants.infoPopUpContent));
                }
            }
            catch (Exception e)
            {
                // Unlike Navigating, this alert shows the full exception text.
                Constants.Alert("Error", e.ToString(), "Ok");
            }
        }
        async void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await Navigated(e.Url);
        }

        /// <summary>
        /// Hides any leftover progress bar and pushes InternetCheck only when no modal is already
        /// open. The message subscription is dropped and renewed so that repeated appearances keep
        /// a single handler.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            progressBar.IsVisible = false;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Navigation.ModalStack.Count == 0)
                {
                    await Navigation.PushModalAsync(new InternetCheck());
                }
            }
            // Unsubscribing first keeps a single connectivity handler however often the page appears.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            MessagingCenter.Unsubscribe<App, UrlReDirect>(this, Constants.interAppCommunioForNavigation);
            SubscribeMessages();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// When internet access returns, both views reload their current pages.
        /// </summary>
        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                webView.Reload();
                webView2.Reload();
            }
        }
        /// <summary>
        /// A null member record sends the user to GlobalLogin (the push is not awaited) and leaves
        /// the headers unset and sourceURL unchanged. DeviceId is always sent; the token and
        /// subdomain headers and the silent-login URL are added only when a token exists.
        /// </summary>
        private void AddHeaders()
        {
            deviceData = App.Database.GetMemberData();
            if(deviceData==null)
            {
                Navigation.PushAsync(new GlobalLogin(false));
                return;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("DeviceId", Preferences.Get(Constants.DeviceID, ""));
            if (!string.IsNullOrEmpty(deviceData.deviceJITToken))
            {
                headers.Add("MJITToken", deviceData.deviceJITToken);
                headers.Add("SubDomain", deviceData.deviceDomain);
                // Domains containing this substring load the suffix host directly, without the
                // subdomain prefix.
                if (deviceData.deviceDomain.ToLower().Contains("pridetro"))
                {
                    sourceURL = "https://" + Constants.URLToLoadSuffix + "MobileUserSilentLogin";
                }
                else
                {
                    sourceURL = "https://" + deviceData.deviceDomain + "." + Constants.URLToLoadSuffix + "MobileUserSilentLogin";
                }
            }
            webView.CustomHeaderValue = headers;
        }
        /// <summary>
        /// On Android, Back moves webView back a page and reports the press as handled; other
        /// platforms use the default behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                webView.GoBack();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
