/*
 * Dismisses this modal page once the device reports internet access; otherwise it pulses the title
 * and shakes the content as feedback.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InternetCheck : ContentPage
    {
        public InternetCheck()
        {
            InitializeComponent();
        }
        private async void Try_Internet(object sender, EventArgs e)
        {
            // Only full internet access passes, so local or constrained access is treated as
            // offline.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                // The animations are awaited in sequence: the title doubles and returns in 100 ms
                // each, then the content slides 100 left, 100 right and back to 0.
                await title.ScaleTo(2, 100);
                await title.ScaleTo(1, 100);
                await content.TranslateTo(-100, 0, 80);
                await content.TranslateTo(100, 0, 80);
                await content.TranslateTo(0, 0, 80);
            }
        }
    }
}
