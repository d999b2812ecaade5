/*
 * Shows a popup that asks the user to pick a retailer with two checkboxes and then opens either
 * the scanner page or the UPC page, chosen by the flag passed in at construction. Checking either
 * box records the retailer and turns the continue button on. Continuing closes the popup first,
 * then pushes the page and saves the retailer in preferences.
 */
using System;

using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using MyBenefits.Utilities;

namespace MyBenefits.Views
{

    public partial class RetailCheckPopUp : PopupPage
    {
        /// <summary>
        /// Set once in the constructor: true pushes ScannerView, false pushes UPCPage.
        /// </summary>
        bool scanner;
        /// <summary>
        /// Whichever checkbox handler fired last decides this value.
        /// </summary>
        string retailer = "";
        public RetailCheckPopUp(bool scanner)
        {
            InitializeComponent();
            this.scanner = scanner;

            BackgroundColor = Color.FromRgba(25, 76, 97, 0.7);
            // Shows the saved phone number, or the fallback text when none is stored.
            phoneText.Text = Preferences.Get(Constants.PhoneNumber, "111-222-3333");
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps taps outside the popup from closing it.
            return false;
        }

        void WalmartChecked(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            retailer = "Walmart";
            btnCont.BackgroundColor = Color.FromHex("F1604A");
            // The button stays enabled from the first choice on; nothing here disables it again.
            btnCont.IsEnabled = true;
        }

        void OthersChecked(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            retailer = "Others";
            btnCont.BackgroundColor = Color.FromHex("F1604A");
            btnCont.IsEnabled = true;
        }

        async void Continue_Clicked(object sender, System.EventArgs e)
        {
            // The popup is closed before either branch below runs.
            await PopupNavigation.Instance.PopAsync(true);
            if(wallmart.IsChecked || others.IsChecked)
            {
                if(scanner)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ScannerView());
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new UPCPage());
                }
                // Stored only after the new page has been pushed.
                Preferences.Set(Constants.Retailer, retailer);
            }
            else
            {
                await DisplayAlert("SelectableItemsView an option", "Please select an option", "Ok");
            }

        }

        async void CloseClicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        void Call_Clicked(System.Object sender, System.EventArgs e)
        {
            Launcher.OpenAsync(new Uri("tel:+1800-555-0100,711"));
        }
    }
}
