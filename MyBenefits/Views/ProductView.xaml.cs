/*
 * Shows a product result bound to a ProductVM built from the response, with a button whose label
 * and target depend on whether the page was reached by scanning or by manual UPC entry. Each
 * appearance checks connectivity first, then calls Constants.RemoveAllExceptWebView.
 */
using MyBenefits.Services.Models;
using MyBenefits.Utilities;
using OTCCheck.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductView : ContentPage
    {
        private readonly bool isScanner;

        public ProductView(ProductModal response,bool isScanner=false)
        {
            InitializeComponent();
            BindingContext = new ProductVM(response,isScanner);
            this.isScanner=isScanner;
            reEnter.Text = isScanner ? "Scan Again" : "Re-enter UPC";
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if(Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                // InternetCheck is pushed only when no modal is open, so repeated appearances
                // don't stack copies.
                if(Navigation.ModalStack.Count==0)
                await Navigation.PushModalAsync(new InternetCheck());
            }

            Constants.RemoveAllExceptWebView();
        }
        void Button_Clicked(System.Object sender,System.EventArgs e)
        {
            // Follows the same isScanner flag that set the button's label, so the label always
            // matches the page opened.
            if(isScanner)
            {
              Navigation.PushAsync(new ScannerView());
            }
            else
            {
                Navigation.PushAsync(new UPCPage());
            }
        }
    }
}
