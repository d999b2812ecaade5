/*
 * Lets the user either turn on device authentication or skip it, then sends them on to the member
 * web view or to login. Enable_Security runs CheckAuth and stores its result under
 * IsSecurityEnabled, even when it is false. Both the failed-check path and Disable_Security
 * rewrite the stored member row with an empty deviceJITToken and ask the web service for a
 * redirect URL. An empty URL leads to GlobalLogin.
 */
using System;
using System.Threading.Tasks;
using MyBenefits.Services.Models;
using MyBenefits.Utilities;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SecurityPage : ContentPage
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs on every appearance, so the prompt counts as seen before the user picks either
			// button.
			Preferences.Set(Constants.IsSecurityChecked, true);
		}

		public SecurityPage()
		{
			InitializeComponent();
		}

		async void Enable_Security(object sender, EventArgs e)
		{
			var redirectUrl = "";
			var checkAuth = await CheckAuth();
			Preferences.Set(Constants.IsSecurityEnabled, checkAuth);
			if (!checkAuth)
			{
				actInd.IsVisible = true;
				// Disabling the page stops a second tap from starting another database rewrite
				// while the awaits below are pending.
				this.IsEnabled = false;
				var deviceData = App.Database.GetMemberData();
				// The row is read before deletion, so the re-added member keeps every field of the
				// in-memory copy except the cleared token.
				App.Database.DeleteData();
				deviceData.deviceJITToken = "";
				App.Database.AddMember(deviceData);
				redirectUrl = await App.WebService.GetRedirectURL(Preferences.Get(Constants.MemberId, ""), false);
				if (string.IsNullOrEmpty(redirectUrl))
				{
					await Navigation.PushAsync(new GlobalLogin(false));
					return;
				}
			}
			// After a successful check the stored domain is opened, as on the splash screen.
			if (string.IsNullOrEmpty(redirectUrl))
			{
				redirectUrl = "https://" + App.Database.GetMemberData().deviceDomain + "." + Constants.URLToLoadSuffix;
			}
			await Navigation.PushAsync(new WebViewUrl(redirectUrl));
		}

		async Task<bool> CheckAuth()
		{
			var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(true);
			if (!isAvailable)
			{
				await DisplayAlert("Security", "No Security enabled to the device. Please enable security for mobile to proceed further.", "Ok");
				return false;
			}
			var config = new AuthenticationRequestConfiguration("Authentication", "Requesting your Biometrics for Authentication");
			if (Device.RuntimePlatform == Device.iOS)
			{
				config.AllowAlternativeAuthentication = true;
			}
			var result = await CrossFingerprint.Current.AuthenticateAsync(config);
			if (result.Authenticated)
			{
				return true;
			}
			// Android's first prompt is biometric only and the retry also accepts a device
			// credential. iOS allows the passcode on both attempts.
			if (Device.RuntimePlatform == Device.Android)
			{
				config.AllowAlternativeAuthentication = true;
			}
			var fingerprintSuccess = await CrossFingerprint.Current.AuthenticateAsync(config);
			if (fingerprintSuccess.Authenticated)
			{
				return true;
			}
			else
			{
				// The alert is not awaited, so false is returned while it is still showing.
				Application.Current.MainPage.DisplayAlert("Error", "Authentication failed", "OK");
				return false;
			}
		}

		async void Disable_Security(object sender, EventArgs e)
		{
			this.IsEnabled = false;
			actInd.IsVisible = true;
			var deviceData = App.Database.GetMemberData();
			App.Database.DeleteData();
			deviceData.deviceJITToken = "";
			App.Database.AddMember(deviceData);
			// Only the skip path re-registers the device with the cleared token. When the server is
			// out of reach, the redirect below comes back empty and leads to login.
			try
			{
				// A registration failure is swallowed so the redirect lookup still runs.
				await App.WebService.DeviceRegisterAdd(deviceData);
			}
			catch { }
			var redirectUrl = await App.WebService.GetRedirectURL(Preferences.Get(Constants.MemberId, ""), false);
			if (string.IsNullOrEmpty(redirectUrl))
			{
				await Navigation.PushAsync(new GlobalLogin(false));
				return;
			}
			await Navigation.PushAsync(new WebViewUrl(redirectUrl));
		}
	}
}
