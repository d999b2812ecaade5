/*
 * Shows a popup that either asks the user to update the app or displays a caller-supplied title
 * and message, with buttons to continue, close or dial a stored phone number. An empty header puts
 * it in update mode: OnAppearing fills in default update text, and Continue opens the platform's
 * store page externally before closing. Otherwise Continue only closes the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyBenefits.Utilities;


namespace MyBenefits.Views
{
    public partial class InAppUpdateViewPopUp : PopupPage
    {
        /// <summary>
        /// An empty value here is what selects update mode in both OnAppearing and
        /// Continue_Clicked.
        /// </summary>
        private string headerText;
        private string content;

        public InAppUpdateViewPopUp(string headerText = "", string content = "")
        {
            InitializeComponent();
            this.headerText = headerText;
            this.content = content;
            // With no stored number, the label shows only the leading space.
            phoneText.Text = " " + Preferences.Get(Constants.PhoneNumber, "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (string.IsNullOrEmpty(headerText))
            {
                // In update mode the label and header are set through the main thread, while the
                // button text is set directly.
                Device.BeginInvokeOnMainThread(() =>
                {
                    labelVer.Text = "You are not using the most recent version of this application. For an improved experience, please proceed to your ";
                    // Only iOS names the App Store; every other platform is told Play Store.
                    labelVer.Text += Device.RuntimePlatform == Device.iOS ? "App" : "Play"; labelVer.Text += " Store and download the latest version.";
                    header.Text = "Update Available";
                 });
                btnCont.Text = "Update";

            }
            else
            {
                labelVer.Text = content;
                header.Text = headerText;
                btnCont.Text = "OK";
            }
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(headerText))
            {

                     if (Device.RuntimePlatform == Device.iOS)
                     {
                            await Xamarin.Essentials.Browser.OpenAsync("https://apps.apple.com/us/app/mybenefits-portal/id0000000000",
                                                       BrowserLaunchMode.External);

                     }
                     else
                     {
                            await Xamarin.Essentials.Browser.OpenAsync("https://play.google.com/store/apps/details?id=com.example.mybenefits&hl=en_IN&gl=US",
                                             BrowserLaunchMode.External);
                     }
            }
            // Runs after the store page opens in update mode, or right away in message mode.
            await PopupNavigation.Instance.PopAsync();
        }

        private async void CloseClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private void Call_Clicked(object sender, EventArgs e)
        {
            // Keeps only the text before the first " (" and adds +1, so a stored "555 0100
            // (Office)" dials "tel:+1555 0100".
            Xamarin.Essentials.Launcher.OpenAsync(new Uri("tel:+1" + Preferences.Get(Constants.PhoneNumber, "").Split(new[] { " (" }, StringSplitOptions.None)[0]));
        }
    }
}
