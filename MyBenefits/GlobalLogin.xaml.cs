/*
 * Runs a login page that resets stored session preferences and lets the user look up a member ID,
 * or the last four SSN digits in SSN mode, then opens the returned redirect URL in a web view. It
 * can also register the device and open a fixed alternate login URL. OnAppearing clears local
 * data, shows a modal connectivity page while offline and subscribes to connectivity changes,
 * which push or pop that modal as the network drops or returns. It also calls
 * Constants.RemoveAllPages once outside SSN mode, then shows at most one popup.
 */
using FFImageLoading.Forms;
using MyBenefits.Utilities;
using MyBenefits.Views;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyBenefits
{
    public partial class GlobalLogin : ContentPage
    {
        /// <summary>
        /// Set only by the constructor; when true, OnAppearing skips the one-time page removal.
        /// </summary>
        bool isSsn;
        /// <summary>
        /// Makes the page-removal step run at most once per page instance, since OnAppearing fires
        /// on every return to this page.
        /// </summary>
        bool pagesRemoved;
        /// <summary>
        /// Never reset here, so once either popup has been pushed, neither is shown again by this
        /// instance, and the update popup takes priority over the info popup.
        /// </summary>
        bool popOpen;

        public GlobalLogin(bool IsSsn = false)
        {
            InitializeComponent();

            // Clears stored session flags and the member ID so no state from a previous login
            // carries into this one.
            Preferences.Set(Constants.IsCaltara, false); Preferences.Set(Constants.IsSecurityChecked, false); Preferences.Set(Constants.IsSecurityEnabled, false); Preferences.Set(Constants.MemberId, ""); Preferences.Set(Constants.isWELSAVO, false);

            // Stored so Call_Clicked dials from the same text the label shows.
            Preferences.Set(Constants.PhoneNumber, "111-222-3333 (TTY: 711)");
            phoneLabel.Text = " " + Preferences.Get(Constants.PhoneNumber, "");
            if (IsSsn)
            {
                isSsn = true;
                memberId.Title = "Last 4 digits of SSN";
                back_btn.IsVisible = true;
                back_btn.Clicked += BackClicked;
                try_other.IsVisible = false;
                // try_other was just hidden, so the hide and unhide controls are hidden too. The
                // next two lines likewise derive from it, enabling and showing the date-of-birth
                // and last-name inputs.
                unHide1.IsVisible = hide1.IsVisible = hide2.IsVisible = hide3.IsVisible = try_other.IsVisible;
                dob.IsEnabled = dobText.IsEnabled = lastName.IsEnabled = dobGrid.IsEnabled = !try_other.IsVisible;
                dobGrid.IsVisible = dobText.IsVisible = lastName.IsVisible = dob.IsEnabled;
                if (try_other.IsVisible)
                    dobBox.Tapped += null;
                else
                    dobBox.Tapped += DobClicked;

            }
        }
        private void BackClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void MemberClick(object sender, EventArgs e)
        {
            // Disabled before the await so the user cannot resubmit during the lookup; both the
            // success path and the catch re-enable it.
            content.IsEnabled = false;
            try
            {
                loader.IsVisible = true;

                Preferences.Set(Constants.MemberId, memberId.Text);
                // The returned string picks the outcome. A non-empty value without the
                // not-registered message opens the web view, and that message raises a
                // registration alert. Anything else is reported as an unknown member ID.
                string redirectUri = await App.WebService.GetRedirectURL(memberId.Text, true);
                if (!string.IsNullOrEmpty(redirectUri) && !redirectUri.Contains("Mobile device was not Registered"))
                {
                    await Navigation.PushAsync(new WebViewUrl(redirectUri));
                }
                else if (redirectUri.Contains("Mobile device was not Registered"))
                {
                    Constants.Alert("Registration Error", "Mobile device was not Registered", "Ok");
                }
                else
                {
                    Constants.Alert("Memeber Id not Found", "Please try with a valid member ID", "Ok");
                }
                loader.IsVisible = false;
                content.IsEnabled = true;
            }
            catch (Exception ex)
            {
                loader.IsVisible = false;
                content.IsEnabled = true;
                Constants.Alert("Error", ex.ToString(), "Ok");
            }
        }

        private async void OtherCliked(object sender, EventArgs e)
        {
            content.IsEnabled = false;
            loader.IsVisible = true;
            try
            {
                // The alternate login URL is opened only after device registration reports
                // success.
                if (await App.WebService.RegisterDevice())
                    await Navigation.PushAsync(new WebViewUrl(Constants.otherLoginUrl));
                else
                    Constants.Alert("Registration Error", "Mobile device was not Registered", "Ok");
            }
            catch (Exception ex)
            {
                Constants.Alert("Error", ex.ToString(), "Ok");
            }
            // Runs after both the try and catch paths, so the loader is hidden and input restored
            // either way.
            loader.IsVisible = false;
            content.IsEnabled = true;
        }
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                App.Database.DeleteData();

                #region Network change monitoring and pop-ups

                // Register for connectivity changes
                if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet && Navigation.ModalStack.Count == 0)
                {
                    // The modal-stack check keeps a second InternetCheck from being stacked over
                    // an existing modal.
                    await Navigation.PushModalAsync(new InternetCheck());
                }
                // Unsubscribing first keeps a single handler however often the page appears.
                Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

                #endregion

                if (!pagesRemoved && !isSsn)
                {
                    Constants.RemoveAllPages();
                    pagesRemoved = true;
                }
                if (await Constants.CheckLatestVersion() && !popOpen)
                {
                    popOpen = true;
                    await PopupNavigation.Instance.PushAsync(new InAppUpdateViewPopUp("", ""), true);
                }
                if (!string.IsNullOrEmpty(Constants.infoPopUpHeader) && !popOpen)
                {
                    popOpen = true;
                    await PopupNavigation.Instance.PushAsync(new InAppUpdateViewPopUp(Constants.infoPopUpHeader, Constants.infoPopUpContent), true);
                }
            }
            catch (Exception e)
            {
                Constants.Alert("Exception", e.ToString(), "Ok");
            }
        }
        /// <summary>
        /// Works on the application's main page rather than this page, so the modal is handled even
        /// when another page is on top. On reconnect it pops whatever modal is on top.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
            else
            {
                if (Application.Current.MainPage.Navigation.ModalStack.Count == 0)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new InternetCheck());
                }
            }
        }

        private async void Register(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new Views.RegisterPop(), true);
        }

        private void Call_Clicked(object sender, EventArgs e)
        {
            // The stored phone text is appended after the +1 country code, without a note such as
            // " (TTY: 711)" after the number.
            Launcher.OpenAsync(new Uri("tel:+1" + Preferences.Get(Constants.PhoneNumber, "").Split(new[] { " (" }, StringSplitOptions.None)[0]));
        }

        private async void Info_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new Views.InfoPop(), true);
        }
        /// <summary>
        /// Moves focus from the text field to the date picker, so tapping the date box opens the
        /// picker instead of a keyboard.
        /// </summary>
        private void DobClicked(object sender, EventArgs e)
        {
            dobText.Unfocus();
            dob.Focus();
        }

        private void DobSelected(object sender, DateChangedEventArgs e)
        {
            // Month comes first: a picked 5 March 1990 becomes "03-05-1990".
            dobText.Text = e.NewDate.ToString("MM-dd-yyyy");
        }
    }
}
