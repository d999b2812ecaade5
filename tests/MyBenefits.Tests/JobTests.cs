/*
 * End-to-end checks of the app's user-facing jobs, driven through TestPhone. Each test starts
 * MainActivity on a simulated phone, sends text commands ("tap", "type", "answer", "open", "net
 * on/off", "back", "scan", "wait"), then waits for text on the screen or in the phone's output.
 * Restart quits the app and relaunches it on the same data folder, so a linked device or stored
 * member survives. On that relaunch, Launch skips the camera and flashlight prompts because they
 * were already answered. OutOfReach changes the process-wide HttpClient.DefaultProxy only while a
 * start runs. Tests run one at a time, per the assembly attribute in TestPhone.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MyBenefits.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, each through MainActivity on the phone, against MemberApi.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Uses TestPhone.Start rather than Launch, so the test itself sees the version text and
        /// answers both permission prompts.
        /// </summary>
        [Fact]
        public void Launch_ShowsVersionAsksPermissionsThenGlobalLogin()
        {
            // Launch would answer the prompts before the version could be checked; Start answers
            // nothing.
            using var phone = TestPhone.Start();
            phone.Wait("V 1.4.12");
            // The camera prompt comes first and the flashlight prompt second; waiting in that
            // order fails if they are swapped.
            phone.Wait("Allow the app to take pictures").Do("answer Allow").Wait("Allow the app to use the flashlight").Do("answer Allow");
            phone.Wait("=== GlobalLogin").Wait("input [memberId]");
        }

        [Fact]
        public void Banner_ReplacesMainPageWithItsAddress()
        {
            // Start passes "Banner" into Constants.Environment before the app loads; in that
            // environment the main page is replaced by a TestWebView showing the banner address.
            using var phone = TestPhone.Start("Banner");
            phone.Wait("=== TestWebView").Wait("https://news.memberportal.example/banner");
        }

        [Fact]
        public void SplashRouting_LinkedDeviceGoesToSecurityPageThenPromptsWhenEnabled()
        {
            // Not a using declaration, because each Restart disposes the old phone and returns a
            // new one; the last one is disposed by hand.
            var phone = TestPhone.Launch().SignIn("NB1001");
            // After sign-in the device is linked, so a restart on the same data folder opens
            // SecurityPage instead of GlobalLogin.
            phone = phone.Restart("=== SecurityPage");
            phone.Do("tap btn_auth").Wait("Requesting your Biometrics").Do("answer Touch sensor").Wait("alphaplan member portal, signed in");
            // A network change during the splash routes once: one prompt, then the portal.
            phone = phone.Restart("=== SplashView");
            // The network drop and return during the splash must lead to exactly one biometric
            // prompt, then the silent-login address, then the signed-in portal.
            phone.Do("net off", "net on").Wait("\"Authentication\"").Do("answer Touch sensor").Wait("https://alphaplan.memberportal.example/MobileUserSilentLogin").Wait("signed in");
            // Gives the phone time to show a second prompt, if one were coming, before the screen
            // is checked for it.
            phone.Do("wait 2");
            Assert.DoesNotContain("\"Authentication\"", phone.Screen);
            phone.Dispose();
        }

        [Fact]
        public void SignIn_KnownMemberOpensPortal_UnknownShowsNotFound()
        {
            using var phone = TestPhone.Launch();
            // An unknown ID raises the not-found alert; its "Ok" returns to GlobalLogin.
            phone.Do("type memberId NOBODY", "tap login_icon").Wait("Memeber Id not Found");
            phone.Do("tap Ok").Wait("=== GlobalLogin");
            // SignIn only waits for "member portal"; the extra wait pins the redirect address of
            // the first service.
            phone.SignIn("NB1001").Wait("https://alphaplan.memberportal.example/?redirect=");
        }

        [Fact]
        public void OtherLogin_OpensOtherLoginAddress()
        {
            using var phone = TestPhone.Launch();
            phone.Do("tap Try using other login options").Wait("https://otcnetwork.memberportal.example/otherlogin");
        }

        [Fact]
        public void RegisterPop_ContinueOpensPortal_CloseAndInfo()
        {
            using var phone = TestPhone.Launch();
            phone.Do("tap Register").Wait("popup RegisterPop").Do("tap inf_icon").Wait("image info_member_id");
            // Two outside taps close the info image but leave RegisterPop open; only "close"
            // dismisses it.
            phone.Do("tap outside", "tap outside").Wait("popup RegisterPop");
            phone.Do("tap close").Wait("=== GlobalLogin");
            Assert.DoesNotContain("popup", phone.Screen);
            // Continue inside the popup signs in with the typed ID and removes the popup together
            // with the portal's opening.
            phone.Do("tap Register", "type memberId NB1001", "tap Continue").Wait("alphaplan member portal /login");
            Assert.DoesNotContain("popup", phone.Screen);
        }

        [Fact]
        public void HelpLineAndMemberIdInfo()
        {
            using var phone = TestPhone.Launch();
            // Said reads only output since the last command, because Do clears the output before
            // each command.
            phone.Do("tap Need help?").Said("[opens tel:+1111-222-3333]");
            phone.Do("tap unHide1").Wait("popup InfoPop").Do("tap outside");
            Assert.DoesNotContain("popup", phone.Screen);
        }

        [Fact]
        public void UpdatePopUp_UpdateOpensStore()
        {
            // The "Update" environment makes the version check report a newer release, so the
            // launch waits for the update popup instead of GlobalLogin.
            using var phone = TestPhone.Launch("Update", waitFor: "Update Available");
            // The expected text has no closing bracket; Said uses Contains, so only the start of
            // the output line is matched.
            phone.Do("tap Update").Said("[browser opens https://play.google.com/store/apps/details?id=com.example.mybenefits");
            Assert.DoesNotContain("popup", phone.Screen);
        }

        [Fact]
        public void InfoPopUp_ShowsHeaderAndCloses()
        {
            using var phone = TestPhone.Launch("Info", waitFor: "Scheduled maintenance");
            phone.Wait("The portal is closed on Sunday").Do("tap OK");
            Assert.DoesNotContain("popup", phone.Screen);
        }

        [Fact]
        public void SecurityChoice_SkipAndFailedPromptReRegister()
        {
            // Sign in, then restart to reach the security choice on a linked device.
            var phone = TestPhone.Launch().SignIn("NB1001").Restart("=== SecurityPage");
            phone.Do("tap Skip Security").Wait("alphaplan member portal /login");
            // After Skip Security, the next start goes straight to WebViewUrl.
            phone = phone.Restart("=== WebViewUrl");
            // With the servers out of reach, the splash waits without a crash.
            phone = OutOfReach(() => phone.Restart("=== SplashView"));
            // With a data folder given, Launch sends no commands, so Output still holds everything
            // the app said since it started. The sleep lets any late failure reach it.
            Thread.Sleep(3000);
            Assert.DoesNotContain("[app error]", phone.Output);
            phone.Dispose();
            // A member of the second service, with the sensor off, gets the "No Security enabled"
            // alert and then that service's login page.
            phone = TestPhone.Launch().SignIn("CT2002").Restart("=== SecurityPage");
            phone.Do("sensor off", "tap btn_auth").Wait("No Security enabled").Do("answer Ok").Wait("betaplan member portal /login");
            phone.Dispose();
            // Skip with the servers out of reach leads to login.
            phone = TestPhone.Launch().SignIn("NB1001");
            // The same Skip with no server answering lands on GlobalLogin instead of the portal.
            phone = OutOfReach(() => phone.Restart("=== SecurityPage"));
            phone.Do("tap Skip Security").Wait("=== GlobalLogin");
            phone.Dispose();
        }

        /// <summary>
        /// Starts the app with its web requests sent to a closed port, so no server answers it.
        /// </summary>
        static TestPhone OutOfReach(Func<TestPhone> start)
        {
            // Keeps the current default proxy so it can be put back.
            var proxy = HttpClient.DefaultProxy;
            // Port 9 on the loopback address; connections through this proxy fail.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                return start();
            }
            finally
            {
                // Restored in finally so a failing start cannot leave the process-wide proxy
                // pointing at the closed port for later tests.
                HttpClient.DefaultProxy = proxy;
            }
        }

        [Fact]
        public void Portal_LinksOpenNativePagesAndLogout()
        {
            using var phone = TestPhone.Launch().SignIn("NB1001");
            // "open" stands for the portal navigating to an address; the /upc and /scanner paths
            // are caught and open native pages.
            phone.Do("open https://alphaplan.memberportal.example/upc").Wait("=== UPCPage").Do("back").Wait("=== WebViewUrl");
            phone.Do("open https://alphaplan.memberportal.example/scanner").Wait("=== ScannerView").Do("back").Wait("=== WebViewUrl");
            // Dropping the network swaps in InternetCheck; bringing it back reloads the web view.
            phone.Do("net off").Wait("=== InternetCheck").Do("net on").Said("[web view reloads").Wait("=== WebViewUrl");
            Thread.Sleep(500);
            // Output was cleared at "net on", so exactly one reload line means the web view
            // reloaded once after the network returned.
            Assert.Single(Regex.Matches(phone.Output, "web view reloads"));
            phone.Do("open https://alphaplan.memberportal.example/logout").Wait("=== GlobalLogin");
        }

        [Fact]
        public void UpcSearch_ValidatesThenOpensProduct()
        {
            using var phone = TestPhone.Launch().SignIn("NB1001");
            phone.Do("open https://alphaplan.memberportal.example/upc").Wait("=== UPCPage");
            // An empty field gets the "enter the UPC" alert. Each alert's button label is answered
            // exactly as shown ("Ok" or "OK").
            phone.Do("tap Search").Wait("Please enter the UPC code").Do("answer Ok");
            // A non-digit ("12a4") and, on the next line, 17 digits both give the 16-digit alert.
            phone.Do("type upc 12a4", "tap Search").Wait("Only a maximum of 16 digits").Do("answer OK");
            phone.Do("type upc 12345678901234567", "tap Search").Wait("Only a maximum of 16 digits").Do("answer OK");
            // A single digit is refused with its own alert; the 12-digit code then opens the
            // product.
            phone.Do("type upc 5", "tap Search").Wait("UPC is more than 1 character").Do("answer OK");
            phone.Do("type upc 036000291452", "tap Search").Wait("=== ProductView").Wait("Vitamin D3");
            phone.Do("back").Wait("=== WebViewUrl");
        }

        [Fact]
        public void Scanner_ScanTorchHelpAndUpc()
        {
            using var phone = TestPhone.Launch().SignIn("NB1001");
            // The portal's page for the link still loads behind the scanner; once it has, the
            // pages under the scanner are trimmed to the portal.
            phone.Do("open https://alphaplan.memberportal.example/scanner").Wait("camera [scanView] scanning").Do("wait 1");
            // "scanning\n" only matches once the camera line ends right after "scanning", that is,
            // once the torch text is gone.
            phone.Do("tap flashBtn").Wait("torch on").Do("tap flashBtn").Wait("scanning\n");
            phone.Do("tap help").Wait("=== FAQ").Do("back").Wait("=== ScannerView");
            phone.Do("tap Enter UPC Code").Wait("=== UPCPage").Do("back").Wait("=== ScannerView");
            // "scan" hands a code to the scanner view; a decode vibrates and opens ProductView
            // with its Scan Again button.
            phone.Do("scan 036000291452").Said("[vibrates]").Wait("=== ProductView").Wait("button [reEnter] Scan Again");
        }

        [Fact]
        public void Scanner_WithoutCameraPermissionLeavesWithAlert()
        {
            // The camera prompt is answered "Deny", so opening the scanner shows the permission
            // alert and "Ok" returns to the portal.
            using var phone = TestPhone.Launch(camera: "Deny").SignIn("NB1001");
            phone.Do("open https://alphaplan.memberportal.example/scanner").Wait("Permssion not granted");
            phone.Do("tap Ok").Wait("=== WebViewUrl");
        }

        [Fact]
        public void Product_ShowsEligibilityAndWallets_ButtonReEntersUpc()
        {
            using var phone = TestPhone.Launch().SignIn("NB1001");
            phone.Do("open https://alphaplan.memberportal.example/upc", "type upc 036000291452", "tap Search").Wait("=== ProductView");
            var screen = phone.Screen;
            Assert.Contains("Product is eligible for purchase.", screen);
            Assert.Contains("text Vitamins", screen);
            Assert.Contains("text Supplements", screen);
            // The screen dump puts a wallet's balance on the next line, indented two spaces under
            // its name.
            Assert.Contains("text Grocery\n  text $25.50", screen);
            phone.Do("tap Re-enter UPC").Wait("=== UPCPage");
        }

        [Fact]
        public void Product_NotEligibleForAnotherPlan()
        {
            using var phone = TestPhone.Launch().SignIn("CT2002");
            // The second service's member uses its own portal domain; a not-eligible product shows
            // no wallet section.
            phone.Do("open https://betaplan.benefits-portal.example/upc", "type upc 012345678905", "tap Search").Wait("Product is not eligible for purchase.");
            Assert.DoesNotContain("Wallet Type with Balance", phone.Screen);
        }

        [Fact]
        public void ProductNotFound_OffersScanAndUpc()
        {
            using var phone = TestPhone.Launch().SignIn("NB1001");
            phone.Do("open https://alphaplan.memberportal.example/upc", "type upc 99999999", "tap Search").Wait("We could not find the product.");
            // Scan Again opens the scanner over the not-found page, so back returns to
            // ProductNotFound.
            phone.Do("tap Scan Again").Wait("=== ScannerView").Do("back").Wait("=== ProductNotFound");
            phone.Do("tap Enter UPC Code").Wait("=== UPCPage");
        }

        [Fact]
        public void RetailerChoice_EnablesContinueAndIsSentWithLookups()
        {
            // Signs in by hand and waits for the address, instead of SignIn's "member portal"
            // text.
            using var phone = TestPhone.Launch().Do("type memberId FIS3003", "tap login_icon").Wait("https://gammaplan.memberportal.example/");
            // This member's scanner link first asks for a retailer, with Continue disabled until
            // one is picked.
            phone.Do("open https://gammaplan.memberportal.example/scanner").Wait("popup RetailCheckPopUp").Wait("Continue (disabled)");
            phone.Do("tap close").Do("open https://gammaplan.memberportal.example/upc").Wait("popup RetailCheckPopUp");
            phone.Do("tap Walmart", "tap Continue").Wait("=== UPCPage");
            // The chosen retailer shows on the product page, proving it was sent with the lookup.
            phone.Do("type upc 072035000218", "tap Search").Wait("text Walmart");
        }

        [Fact]
        public void NoInternet_ShowsPageUntilNetworkReturns()
        {
            using var phone = TestPhone.Launch();
            // Try Again while still offline keeps InternetCheck on screen; only "net on" leaves
            // it.
            phone.Do("net off").Wait("No Internet Connection").Do("tap Try Again", "wait 1").Wait("=== InternetCheck");
            phone.Do("net on").Wait("=== GlobalLogin");
        }

        [Fact]
        public void AlertPage_BackAsksToExitAndButtonCloses()
        {
            using var phone = TestPhone.Launch();
            // Tapping login with an empty ID opens AlertPage.
            phone.Do("tap login_icon").Wait("=== AlertPage").Wait("button [button_close] Ok");
            // Back on AlertPage asks to exit the app; "No" keeps it open.
            phone.Do("back").Wait("Do you want to exit the application?").Do("answer No");
            phone.Do("tap Ok").Wait("=== GlobalLogin");
        }

        [Fact]
        public void WebViewLogin_LinksOpenRetailerPopUpAndLogin()
        {
            // Show builds WebViewLogin with the address as its constructor argument and pushes it
            // on the app's navigation.
            using var phone = TestPhone.Launch().Show("MyBenefits.Views.WebViewLogin", "https://alphaplan.memberportal.example/").Wait("=== WebViewLogin");
            phone.Do("open https://alphaplan.memberportal.example/upc").Wait("=== UPCPage").Wait("popup RetailCheckPopUp").Do("tap close");
            phone.Do("back").Wait("=== WebViewLogin").Do("open https://alphaplan.memberportal.example/scanner").Wait("popup RetailCheckPopUp").Do("tap close");
            phone.Do("open https://alphaplan.memberportal.example/logout").Wait("=== GlobalLogin");
            // The retailer's Continue opens a second UPC search; the product leaves no page under it.
            phone.Show("MyBenefits.Views.WebViewLogin", "https://alphaplan.memberportal.example/").Wait("=== WebViewLogin");
            phone.Do("open https://alphaplan.memberportal.example/upc").Wait("popup RetailCheckPopUp").Do("tap others", "tap Continue");
            // Back from this product closes the app, because the product leaves no page under it.
            phone.Do("type upc 036000291452", "tap Search").Wait("=== Product").Do("back").Said("[the app closes]");
        }

        [Fact]
        public void MainPage_ShowsComingSoon()
        {
            using var phone = TestPhone.Launch().Show("MyBenefits.MainPage").Wait("=== MainPage");
            phone.Wait("Coming Soon!");
        }

        [Fact]
        public void SsnMode_ShowsFieldsPicksDateAndGoesBack()
        {
            // The true argument opens GlobalLogin in its SSN mode.
            using var phone = TestPhone.Launch().Show("MyBenefits.GlobalLogin", true).Wait("Last 4 digits of SSN");
            phone.Wait("text Last Name").Do("tap dobBox").Wait("Pick a date").Do("answer 03-07-1980").Wait("\"03-07-1980\"");
            // back_btn returns to member-ID mode with the field emptied and no SSN fields left.
            phone.Do("tap back_btn").Wait("input [memberId] \"\"");
            Assert.DoesNotContain("SSN", phone.Screen);
        }
    }
}
