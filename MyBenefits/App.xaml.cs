/*
 * Sets up the application shell: the constructor shows a splash page under a white navigation bar,
 * clears the stored retailer and saves the device identifier in preferences. On start it awaits a
 * version check, may swap the main page for a banner web view, subscribes to connectivity changes
 * and requests camera and flashlight permissions that are not granted. Losing internet pushes one
 * modal page and regaining it pops that page. The web service and database are created on first
 * access and shared through static properties.
 */
using System;
using System.IO;
using MyBenefits.DependencyService;
using MyBenefits.Utilities;
using MyBenefits.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits
{
    public partial class App : Application
    {
        static MyBenefits.Services.WebService webService;
        static DatabaseManager database;
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new SplashView())
            {
                BarBackgroundColor = Color.White,
                BarTextColor = Color.Black,
            };

            // Retailer is reset to an empty string on each construction, so a value from an
            // earlier run does not carry over.
            Preferences.Set(Constants.Retailer, "");
            string identifier = Xamarin.Forms.DependencyService.Get<IDevice>().GetIdentifier();
            Preferences.Set(Constants.DeviceID, identifier);
        }

        protected async override void OnStart()
        {
            // BannerUrl is read only after this await completes, so the check below sees whatever
            // the version check left in it.
            await Constants.CheckLatestVersion();
            if (!string.IsNullOrEmpty(Constants.BannerUrl)){
                // Assigning MainPage is marshalled to the main thread because the code after the
                // await may be running on another thread.
                Device.BeginInvokeOnMainThread(()=> MainPage = new TestWebView(Constants.BannerUrl));
            }
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            var camStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            var flashStatus = await Permissions.CheckStatusAsync<Permissions.Flashlight>();

            if (camStatus == PermissionStatus.Unknown || camStatus == PermissionStatus.Denied || camStatus == PermissionStatus.Disabled)
            {
                await Permissions.RequestAsync<Permissions.Camera>();
            }

            if (flashStatus == PermissionStatus.Unknown || flashStatus == PermissionStatus.Denied || flashStatus == PermissionStatus.Disabled)
            {
                await Permissions.RequestAsync<Permissions.Flashlight>();
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public static MyBenefits.Services.WebService WebService
        {
            get
            {
                if (webService == null)
                {
                    webService = new MyBenefits.Services.WebService();
                }
                return webService;
            }
        }
        async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                if (App.Current.MainPage.Navigation.ModalStack.Count > 0)
                    await App.Current.MainPage.Navigation.PopModalAsync();
                return;
            }

            // Pushing only when no modal is open keeps repeated offline events from stacking
            // several InternetCheck pages.
            if (App.Current.MainPage.Navigation.ModalStack.Count == 0)
                await App.Current.MainPage.Navigation.PushModalAsync(new InternetCheck());
        }
        public static DatabaseManager Database
        {
            get
            {
                if (database == null)
                {
                    // The database file is always under the local application data folder with a
                    // fixed name.
                    database = new DatabaseManager(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "directory.db3"));
                }
                return database;
            }
        }
    }
}
