/*
 * Shows a popup that takes a member ID, asks App.WebService for a redirect URL and opens it in a
 * WebViewUrl page, or alerts when none comes back. It also shows and dials the stored phone number
 * and opens an info popup. Tapping the background does not close it.
 */
using System;
using MyBenefits.Utilities;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPop
    {
        public RegisterPop()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            // The leading space separates the stored number from the label text.
            phoneText.Text = " " + Preferences.Get(Constants.PhoneNumber, "");
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            try
            {
                var _popup = PopupNavigation.Instance;

                var url = await App.WebService.GetRedirectURL(memberId.Text, true);
                if (!string.IsNullOrEmpty(url))
                {
                    await Navigation.PushAsync(new WebViewUrl(url));
                }
                else
                {
                    Constants.Alert("Memeber Id not Found", "Please try with a valid member ID", "Ok");
                }

                // Runs after both outcomes, so the popup closes even when the ID was not found;
                // the count check avoids popping an empty stack.
                if (_popup.PopupStack.Count > 0)
                {
                    await _popup.PopAsync(true);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.ToString(), "Ok");
            }
        }

        private async void CloseClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private void Call_Clicked(object sender, EventArgs e)
        {
            // Only the text before " (" is dialed, e.g. "555-0100 (Mon-Fri)" becomes
            // "tel:+1555-0100".
            Launcher.OpenAsync(new Uri("tel:+1" + Preferences.Get(Constants.PhoneNumber, "").Split(new[] { " (" }, StringSplitOptions.None)[0]));
        }

        private async void Info_Clicked(object sender, EventArgs e)
        {
            // InfoPop is stacked on top of this popup, which stays open underneath.
            await PopupNavigation.Instance.PushAsync(new InfoPop(), true);
        }
    }
}
