/*
 * Lets the user type a UPC and look up that product. When the page appears without internet
 * access, it opens the InternetCheck page as a modal. A search first checks the text, then sends
 * it with the stored device ID and retailer to the web service. It then opens ProductView with the
 * result, or ProductNotFound if anything throws.
 */
using FFImageLoading.Forms;
using Plugin.Fingerprint;
using System;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UPCPage : ContentPage
    {
        public UPCPage()
        {
            InitializeComponent();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The modal-stack check avoids opening a second InternetCheck when the page reappears
            // while one is already shown.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && Navigation.ModalStack.Count == 0)
            {
                await Navigation.PushModalAsync(new InternetCheck());
            }
        }

        async void Upc_Search(System.Object sender, System.EventArgs e)
        {
            if (String.IsNullOrEmpty(upc.Text))
            {
                await DisplayAlert("Enter UPC code", "Please enter the UPC code", "Ok");
                return;
            }
            if (upc.Text.Length < 2)
            {
                await DisplayAlert("Validate", "UPC is more than 1 character, please enter correct UPC", "OK");
                return;
            }
            // Accepts an optional minus, then a digit, then one or more digits, commas or dots.
            // For example, "12.5" matches and "7" or "12a" do not.
            var regex = new Regex(@"^-?[0-9][0-9,\.]+$");
            if (!regex.IsMatch(upc.Text) || upc.Text.Length > 16)
            {
                await DisplayAlert("Validate", "Only a maximum of 16 digits are allowed for the product's UPC", "OK");
                return;
            }
            try
            {
                loader.IsVisible = true;
                // Disabling the page blocks repeat taps while the request is pending.
                this.IsEnabled = false;
                Services.Models.ProductModal productDetails = await App.WebService.GetProductDetailsByUPCCode(upc.Text, Preferences.Get(Utilities.Constants.DeviceID, ""), Preferences.Get(Utilities.Constants.Retailer, ""));
                await Navigation.PushAsync(new ProductView(productDetails, false));
            }
            catch{
                await Navigation.PushAsync(new ProductNotFound());
            }
            finally
            {
                loader.IsVisible = false;
                this.IsEnabled = true;
            }
        }

        void upc_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            
        }
    }
}
