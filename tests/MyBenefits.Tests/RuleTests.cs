/*
 * Calls the app's rules directly inside the test process. The AppOnPhone fixture starts
 * MainActivity once, in a fresh data folder, and polls for GlobalLogin for up to about ten
 * seconds. That start makes App.WebService, App.Database and Preferences usable. Constants fields
 * and preferences are static and shared by every test in the class, so each test first sets what
 * it depends on; RedirectUrl resets the base address and the two service flags before each lookup.
 * Tests run one at a time, so these shared values do not interleave.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android;
using MyBenefits.Droid;
using MyBenefits.Services.Models;
using MyBenefits.Utilities;
using OTCCheck.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MyBenefits.Tests
{
    /// <summary>
    /// The app started once on a phone in the tests' own process, so the rules can be called
    /// directly; it waits on GlobalLogin while the tests run.
    /// </summary>
    public class AppOnPhone
    {
        public AppOnPhone()
        {
            // Points the app's data at a new temporary folder before it starts, so preferences and
            // the database begin empty.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("rules").FullName);
            // The phone's output is discarded; these tests read return values instead.
            var phone = Phone.Start(typeof(MainActivity), text => { });
            // Polls at most 100 times, 100 ms apart (about 10 s), and goes on without failing if
            // GlobalLogin never appears.
            for (var i = 0; i < 100 && !phone.Look().Contains("=== GlobalLogin"); i++)
                Thread.Sleep(100);
        }
    }

    /// <summary>
    /// xUnit builds one AppOnPhone before the first test of the class and shares it with all of
    /// them.
    /// </summary>
    public class RuleTests : IClassFixture<AppOnPhone>
    {
        const string DeviceId = "rule-tests-device";

        /// <summary>
        /// Resets the state that GetRedirectURL changes. A second-service member switches
        /// Constants.baseUrl and sets IsCaltara, and a FIS member sets isFIS, so without the reset
        /// one lookup would steer the next.
        /// </summary>
        static async Task<string> RedirectUrl(string memberId, string deviceId = DeviceId)
        {
            Constants.baseUrl = "https://otc-api.memberportal.example/api/";
            Constants.URLToLoadSuffix = "memberportal.example/";
            Preferences.Set(Constants.isFIS, false);
            Preferences.Set(Constants.IsCaltara, false);
            Preferences.Set(Constants.DeviceID, deviceId);
            // Tests that pass false instead go straight to App.WebService.
            return await App.WebService.GetRedirectURL(memberId, true);
        }

        /// <summary>
        /// Each environment selects a version record; "older" is whether the installed 1.4.12
        /// counts as behind it. An older, unparsable or missing record all give false.
        /// </summary>
        [Theory]
        [InlineData("Prod", false)]
        [InlineData("Major", true)]
        [InlineData("Older", false)]
        [InlineData("Update", true)]
        [InlineData("Revision", true)]
        [InlineData("Unparsable", false)]
        [InlineData("Nowhere", false)]
        public async Task CheckLatestVersion_ComparesMajorMinorRevision(string environment, bool older)
        {
            Constants.Environment = environment;
            Constants.ShowVersionPop = false;
            Assert.Equal(older, await Constants.CheckLatestVersion());
            // The installed version reads 1.4.12 in every environment.
            Assert.Equal("1.4.12", Constants.PresentVersion);
        }

        [Fact]
        public async Task CheckLatestVersion_SetsFeatureSwitchesFromRecord()
        {
            // "Off" then "Prod" shows that each call reassigns the feature switches rather than
            // only turning them on.
            Constants.Environment = "Off";
            await Constants.CheckLatestVersion();
            Assert.False(Constants.UPC || Constants.Scanner || Constants.openWallMart);
            Assert.Equal("Coming soon", Constants.UPCHeader);
            Constants.Environment = "Prod";
            await Constants.CheckLatestVersion();
            Assert.True(Constants.UPC && Constants.Scanner && Constants.openWallMart);
            Assert.Equal("https://otcnetwork.memberportal.example/otherlogin", Constants.otherLoginUrl);
        }

        [Fact]
        public async Task GetRedirectUrl_FirstServiceGivesTokenAndLoginPath()
        {
            // Expects a 32-hex-character token, then the double ampersand and the /login path.
            Assert.Matches("^https://alphaplan\\.memberportal\\.example/\\?redirect=[0-9a-f]{32}&&redirectPath=/login$", await RedirectUrl("NB1001"));
            Assert.Equal("https://otc-api.memberportal.example/api/", Constants.baseUrl);
            // A lookup stores the device ID from preferences in the database.
            Assert.Equal(DeviceId, App.Database.GetMemberData().deviceId);
        }

        [Fact]
        public async Task GetRedirectUrl_SecondServiceSwitchesBaseAddress()
        {
            Assert.StartsWith("https://betaplan.benefits-portal.example/?redirect=", await RedirectUrl("CT2002"));
            Assert.Equal("https://service-two.example/api/", Constants.baseUrl);
            Assert.True(Preferences.Get(Constants.IsCaltara, false));
        }

        [Fact]
        public async Task GetRedirectUrl_OtherBranches()
        {
            // A FIS member gets the bare portal address and sets isFIS.
            Assert.Equal("https://gammaplan.memberportal.example/", await RedirectUrl("FIS3003"));
            Assert.True(Preferences.Get(Constants.isFIS, false));
            Assert.EndsWith("&&redirectPath=/register", await RedirectUrl("NEW4004"));
            Assert.Equal("https://deltaplan.memberportal.example/", await RedirectUrl("OLD5005"));
            // An unknown member with true gives an empty string.
            Assert.Equal("", await RedirectUrl("NOBODY"));
            // With a stored domain and false, even an unknown member resolves to that domain's
            // address.
            App.Database.AddMember(new DeviceData { deviceId = DeviceId, deviceDomain = "alphaplan" });
            Assert.Equal("https://alphaplan.memberportal.example/", await App.WebService.GetRedirectURL("NOBODY", false));
            // An empty device ID gives the not-registered message instead of an address.
            Assert.Equal("Mobile device was not Registered", await RedirectUrl("NB1001", ""));
        }

        [Fact]
        public async Task GetProductDetailsByUpcCode_ErrorEnvelopeHttpFailureAndNoProduct()
        {
            Constants.baseUrl = "https://otc-api.memberportal.example/api/";
            // An unregistered device comes back as a result whose message carries the server's
            // error.
            Assert.Equal("Device not registered", (await App.WebService.GetProductDetailsByUPCCode("036000291452", "unknown-device")).message);
            Preferences.Set(Constants.DeviceID, DeviceId);
            // Registers the preferences' device ID so the next lookups get past the device check.
            await App.WebService.RegisterDevice();
            // A code with no product throws instead of returning a result.
            await Assert.ThrowsAnyAsync<Exception>(() => App.WebService.GetProductDetailsByUPCCode("99999999", DeviceId));
            Constants.baseUrl = "https://otc-api.memberportal.example/nowhere/";
            // An HTTP failure is turned into a message with the reason and status, double space
            // included.
            Assert.Equal("Response: Not Found, StatusCode:  NotFound", (await App.WebService.GetProductDetailsByUPCCode("036000291452", DeviceId)).message);
        }

        [Fact]
        public void ProductVM_EligibleAndNotEligibleTexts()
        {
            // eligible "1" gives the green texts and shows the disclaimer; "0" gives red and hides
            // it.
            var eligible = new ProductVM(new ProductModal { eligible = "1" }, false);
            Assert.Equal("Product is eligible for purchase.", eligible.ElegibleTitle);
            Assert.Equal(Color.FromHex("#0FA91C"), eligible.ElegibleTitleColor);
            Assert.Equal(Color.FromHex("#EBF3EC"), eligible.EligibiityColor);
            Assert.True(eligible.ProdFound && eligible.DisclaimerVisibility);
            var not = new ProductVM(new ProductModal { eligible = "0" }, false);
            Assert.Equal("Product is not eligible for purchase.", not.ElegibleTitle);
            Assert.Equal(Color.FromHex("#BA0C2F"), not.ElegibleTitleColor);
            Assert.Equal(Color.FromHex("#FEDDDC"), not.EligibiityColor);
            Assert.False(not.ProdFound || not.DisclaimerVisibility);
        }

        [Fact]
        public void ProductVM_SettersImagePriceAndEmptyValues()
        {
            // A "/default.png" media address becomes no_image.png, a price of 12 becomes "$12.00",
            // and an empty category becomes "N/A".
            var product = new ProductVM(new ProductModal { mediaURL = "/default.png", displayPrice = 12, title = "Tea", category = "" }, true);
            Assert.Equal("no_image.png", product.ImgSource);
            Assert.True(product.ImgVisibility);
            Assert.Equal("$12.00", product.OnlinePrice);
            Assert.Equal("N/A", product.Category);
            // An empty title is ignored, so "Tea" stays, while the price setter keeps "$4.5" as
            // given.
            product.ProdTitle = "";
            product.OnlinePrice = "$4.5";
            Assert.Equal("Tea", product.ProdTitle);
            Assert.Equal("$4.5", product.OnlinePrice);
            // An empty media address hides the image.
            Assert.False(new ProductVM(new ProductModal { mediaURL = "" }, false).ImgVisibility);
        }

        [Fact]
        public void DatabaseManager_AddReplacesDeleteEmpties()
        {
            // A separate database file, so App.Database is left untouched.
            var database = new DatabaseManager(Path.Combine(Directory.CreateTempSubdirectory("db").FullName, "directory.db3"));
            Assert.Null(database.GetMemberData());
            database.AddMember(new DeviceData { deviceId = "one" });
            database.AddMember(new DeviceData { deviceId = "two", deviceDomain = "alphaplan" });
            // A second AddMember replaces the first, so only "two" is read back.
            Assert.Equal("two", database.GetMemberData().deviceId);
            database.DeleteData();
            Assert.Null(database.GetMemberData());
        }
    }
}
