using System;
using System.Threading.Tasks;
using MyBenefits.Views;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyBenefits
{
    public partial class SplashView : ContentPage
    {
        /// <summary>
        /// Guard flag set by the first MovePage call, so the timer and the connectivity handler
        /// cannot both navigate. OnAppearing clears it, and so does a failure in the inner flow.
        /// </summary>
        bool moved;

        public SplashView()
        {
            InitializeComponent();

            // The handler is added once per page instance, here in the constructor. When the
            // network switches to Internet access it starts MovePage, and the moved flag keeps
            // that to a single run.
            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // The build number goes first on iOS and last elsewhere. With version "2.1" and build
            // "34", iOS shows "V 34.2.1" and other platforms show "V 2.1.34".
            string currentVer = VersionTracking.CurrentVersion;
            if (Device.RuntimePlatform == Device.iOS)
            {
                currentVer = VersionTracking.CurrentBuild + "." + currentVer;
            }
            else
            {
                currentVer = currentVer + "." + VersionTracking.CurrentBuild;
            }
            // The environment name is appended in parentheses unless it contains "prod" in any
            // letter case. For example, "Staging" gives "V 2.1.34 (Staging)".
            versionText.Text = "V " + currentVer + (!Utilities.Constants.Environment.ToLower().Contains("prod") ? " (" + Utilities.Constants.Environment + ")" : "");
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access triggers navigation. States such as Local or
            // ConstrainedInternet are ignored.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                MovePage();
            }
        }

        /// <summary>
        /// Runs once each time the page appears, from the timer or from a connectivity change,
        /// whichever comes first.
        /// </summary>
        async void MovePage()
        {
            if (moved)
                return;
            moved = true;
            try
            {
                // The database read runs on the calling thread, and the navigation work is then
                // posted to the main thread. The outer catch only sees failures from this read and
                // the posting; errors inside the lambda reach the inner catch.
                var deviceData = App.Database.GetMemberData();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // A stored member with a domain marks a device that was set up before.
                        // Without one, the user goes to GlobalLogin.
                        if (deviceData != null && !string.IsNullOrEmpty(deviceData.deviceDomain))
                        {
                            // When this preference is set, the global base URL and site suffix are
                            // overwritten before any web call. Every later service call and the
                            // URL built below then use these values.
                            if (Xamarin.Essentials.Preferences.Get(Utilities.Constants.IsCaltara, false))
                            {
                                Utilities.Constants.baseUrl = "https://portal-api.example/api/";
                                Utilities.Constants.URLToLoadSuffix = "member-portal.example/";
                            }
                            // Awaited, so a failed call below ends in the catch and not in a crash.
                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                // Until the security-checked preference is set, SecurityPage is
                                // shown instead of the portal.
                                if (Xamarin.Essentials.Preferences.Get(Utilities.Constants.IsSecurityChecked, false))
                                {
                                    string url = "";
                                    bool authenticated = false;
                                    // With security off, authenticated stays false, so the device
                                    // is always re-registered and the redirect URL is fetched.
                                    if (Xamarin.Essentials.Preferences.Get(Utilities.Constants.IsSecurityEnabled, false))
                                    {
                                        authenticated = await TryAuth();
                                    }

                                    // Clears the database, blanks the JIT token, stores the member
                                    // again and registers it with the web service. It then asks
                                    // for a redirect URL for the stored member id, and an empty
                                    // answer ends at GlobalLogin.
                                    if (!authenticated)
                                    {
                                        App.Database.DeleteData();
                                        deviceData.deviceJITToken = "";
                                        App.Database.AddMember(deviceData);
                                        await App.WebService.DeviceRegisterAdd(deviceData);
                                        url = await App.WebService.GetRedirectURL(Xamarin.Essentials.Preferences.Get(Utilities.Constants.MemberId, ""),false);
                                        if (string.IsNullOrEmpty(url))
                                        {
                                            await Navigation.PushAsync(new GlobalLogin(false));
                                            return;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(url))
                                    {
                                        url = "https://" + deviceData.deviceDomain + "." + Utilities.Constants.URLToLoadSuffix;
                                    }
                                    await Navigation.PushAsync(new WebViewUrl(url));
                                }
                                else
                                {
                                    await Navigation.PushAsync(new SecurityPage());
                                }
                            });
                        }
                        else
                        {
                            await Navigation.PushAsync(new GlobalLogin(false));
                        }
                    }
                    // A regained connection tries again.
                    catch { moved = false; }
                });
            }
            catch (Exception)
            {
                await Navigation.PushAsync(new GlobalLogin(false));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Cleared so that each appearance of the page may navigate once more.
            moved = false;
            int i = 0;
            // The first tick, one second in, raises i to 1. The second tick, about two seconds
            // after appearing, calls MovePage and returns false to stop the timer.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (i == 1)
                {
                    MovePage();
                    return false;
                }
                else
                {
                    i++;
                }
                return true;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the handler that the constructor added.
            Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        async Task<bool> TryAuth()
        {
            try
            {
                // Passing true counts device credentials such as a passcode, not only biometrics.
                // If nothing is available, an alert is shown and false is returned.
                var available = await CrossFingerprint.Current.IsAvailableAsync(true);
                if (!available)
                {
                    Utilities.Constants.Alert("Security", "No Security enabled to the device. Please enable security in the settings app for mobile to proceed further.", "Ok");
                    return false;
                }
                var config = new AuthenticationRequestConfiguration("Authentication", " ");
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS, passcode fallback is allowed from the first attempt.
                    config.AllowAlternativeAuthentication = true;
                }
                var authResult = await CrossFingerprint.Current.AuthenticateAsync(config).ConfigureAwait(true);
                if (authResult.Authenticated)
                {
                    return true;
                }
                else
                {
                    // The second attempt enables alternative authentication on Android. On iOS it
                    // repeats the same configuration.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        config.AllowAlternativeAuthentication = true;
                    }
                    var result = await CrossFingerprint.Current.AuthenticateAsync(config).ConfigureAwait(true);
                    if (result.Authenticated)
                    {
                        return true;
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert("Error", "Authentication failed, redirecting...", "OK");
                        return false;
                    }
                }
            }
            catch (Exception e1)
            {
                // Any exception from the plugin shows its full text and counts as not
                // authenticated, so the caller goes on to re-register the device.
                Utilities.Constants.Alert("Error", e1.ToString(), "Ok");
                return false;
            }
        }
    }
}
