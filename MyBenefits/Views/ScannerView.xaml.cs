/*
 * Runs a barcode scanning page: the scanner view's result event drives a product lookup and
 * navigation, while page lifecycle hooks check connectivity, camera permission and the torch. A
 * scan stops the scanner, briefly flashes two boxes green with a vibration, then reveals the
 * afterScan element. It queries the web service with the scanned text plus the stored device ID
 * and retailer, and opens the product page or a not-found page.
 */
using MyBenefits.Services.Models;
using MyBenefits.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerView : ContentPage
    {
        public ScannerView()
        {
            InitializeComponent();
            
            // Subscribed once in the constructor, so every scan result reaches Scan_Complete for
            // the life of the page.
            scanView.OnScanResult += Scan_Complete;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if(Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Pushes the connectivity page only when no modal is already shown, so returning
                // to this page does not stack a second copy.
                if(Navigation.ModalStack.Count == 0)
                {
                    await Navigation.PushModalAsync(new InternetCheck());
                }
            }
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            // Any status other than these three, such as Granted, leaves the page open.
            if(status == PermissionStatus.Denied || status == PermissionStatus.Disabled || status == PermissionStatus.Unknown)
            {
                if(Device.RuntimePlatform ==Device.iOS)
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new AlertPage("Permssion not granted", "Please turn on camera permission in settings app of the device and relaunch the app. Permission was not accepted previously.", "Ok"));
                    });
                    
                }
                // The alert is queued with BeginInvokeOnMainThread, so this pop of the scanner
                // page can run before the alert is pushed.
                await Application.Current.MainPage.Navigation.PopAsync();
                if (Device.RuntimePlatform == Device.Android)
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new AlertPage("Permssion not granted", "Please turn on camera permission in settings app of the device and relaunch the app. Permission was not accepted previously.", "Ok"));
                    });

                }
            }
        }

        async void Scan_Complete(Result result)
        {
            // Scanning is turned off before the queued UI work so the camera stops for the rest of
            // this handling.
            scanView.IsScanning = false;
            await Task.Run(() => Device.BeginInvokeOnMainThread(async () => {
                try
                {
                    box1.BackgroundColor = box2.BackgroundColor = Color.Green;
                    Vibration.Vibrate();
                    await Task.Delay(200);
                    box1.BackgroundColor = box2.BackgroundColor = Color.Black;

                    await Task.Delay(500);
                    afterScan.IsVisible = true;
                    try
                    {
                        // Missing preferences fall back to empty strings, so the request still
                        // goes out.
                        ProductModal product = await App.WebService.GetProductDetailsByUPCCode(result.Text, Preferences.Get(Constants.DeviceID, ""),Preferences.Get(Constants.Retailer,""));
                        await Navigation.PushAsync(new ProductView(product,true));
                    }
                    catch
                    {
                        // Any failure of the lookup or of opening ProductView lands here.
                        await Navigation.PushAsync(new ProductNotFound());
                    }
                    

                }
                catch (Exception ex)
                {
                    // Catches failures in the flash and delay steps, showing the full exception
                    // text.
                    Constants.Alert("Code Scanned Error", ex.ToString(), "Ok");
                }
            }));
        }

        private void Flash_Clicked(object sender, EventArgs e)
        {
            scanView.ToggleTorch();
            // The icon reflects the state after the toggle.
            flashBtn.IconImageSource = scanView.IsTorchOn ? "flash_off" : "flash.png";
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Help_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FAQ());
        }
        void UPC_Clicked(object sender, EventArgs args) => Navigation.PushAsync(new UPCPage());

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Turns the torch off when the page is left so the light does not stay on.
            if (scanView.IsTorchOn)
            {
                scanView.ToggleTorch();
            }
        }
    }
}
