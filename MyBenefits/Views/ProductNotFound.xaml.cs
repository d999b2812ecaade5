/*
 * Page shown when a product lookup fails: each time it appears it checks connectivity, shows
 * InternetCheck modally when there is no internet access, then calls
 * Constants.RemoveAllExceptWebView, and its tap handlers let the user scan again or enter a UPC.
 */
using MyBenefits.Utilities;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductNotFound : ContentPage
    {
        public ProductNotFound()
        {
            InitializeComponent();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Pushes InternetCheck only when no modal is open, so repeated appearances don't
                // stack several copies.
                if (Navigation.ModalStack.Count == 0)
                { await Navigation.PushModalAsync(new InternetCheck()); }
            }
            // Runs whether or not the modal was pushed.
            Constants.RemoveAllExceptWebView();
        }
        void Scan_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new ScannerView());
        }
        void UPC_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new UPCPage());
        }
    }
}
