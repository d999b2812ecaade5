using System;
using System.Diagnostics;
using MyBenefits.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MyBenefits.Views
{
    /// <summary>
    /// Alert message page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPage : ContentPage
    {
        /// <summary>
        /// Create an Alert Message to display to user
        /// </summary>
        public AlertPage(string title, string message, string cancel)
        {
            InitializeComponent();

            // Set before any text is assigned, so the flag is already true while the page exists;
            // OnDisappearing sets it back to false.
            Preferences.Set(Constants.IsModalOpen, true);
            titleTxt.Text = title;
            content.Text = message;
            // These assignments replace the placeholder Text set in the XAML, so a null argument
            // leaves that label or button empty.
            button_close.Text = cancel;
        }

        /// <summary>
        /// Handle Close Button Event
        /// </summary>
        private void CloseButton(object sender, EventArgs e) => Application.Current.MainPage.Navigation.PopModalAsync();

        /// <summary>
        /// Ask to exit the application on hardware back button pressed
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // DisplayAlert is awaited inside this callback because OnBackButtonPressed must return
            // synchronously.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("Exit App!", "Do you want to exit the application?", "Yes", "No"))
                {
                    Process.GetCurrentProcess().Kill();
                }
            });
            // Returning true consumes the back press, so the notice is never popped by the back
            // button, only by the close button.
            return true;
        }

        /// <summary>
        /// Called when page close
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Also runs when another page covers this one, so the flag may read false while this
            // notice is still on the modal stack.
            Preferences.Set(Constants.IsModalOpen, false);
        }

    }
}
