/*
 * Holds app-wide string keys, endpoint bases and mutable static flags, plus helpers that prune the
 * navigation stack of Application.Current.MainPage and a version check. CheckLatestVersion builds
 * the installed version from VersionTracking and fetches the latest version record through
 * App.WebService. It copies feature flags and popup texts from that record's embedded JSON into
 * the static fields, then compares dotted number parts to set ShowVersionPop. Those fields keep
 * their defaults until a check gets a non-null record.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using MyBenefits.Services.Models;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Essentials;
using MyBenefits.Views;

namespace MyBenefits.Utilities
{
    public static class Constants
    {
        public static string IsModalOpen = "IsModalOpen";

        public static string DeviceID = "DeviceID";

        public static string Retailer = "Retailer";

        public static string PhoneNumber = "PhoneNumber";
        public static string isFIS = "isFIS";
        public static string isWELSAVO = "isWELSAVO";
        /// <summary>
        /// Stays "0" until CheckLatestVersion replaces it with the assembled dotted version of the
        /// running app.
        /// </summary>
        public static string PresentVersion = "0";
        public static string LatestVersion = "0";

        /// <summary>
        /// Set to true by CheckLatestVersion when the server's major, minor or revision is higher,
        /// checked in that order; set to false on a lower part or on any failure.
        /// </summary>
        public static bool ShowVersionPop = false;
        public static string AppName = "MY BENEFITS";

        public static string IsCaltara = "IsCaltara";

        public static string IsSecurityChecked = "IsSecurityChecked";

        public static string IsSecurityEnabled = "IsSecurityEnabled";
        public static string MemberId = "MemberId";
        public static string BannerUrl = "";

        public static bool openWallMart = false;
        public static bool UPC = false;
        public static bool Scanner = false;
        public static string infoPopUpHeader = "";
        public static string infoPopUpContent = "";
        public static string UPCContent = "";
        public static string UPCHeader = "";

        public const string TargetSubDomain = "otcnetwork2";

        public static string Environment = "Prod";

        public const string baseUrlCALTARA = "https://plan-api.memberportal.example/api/";
        public const string URLToLoadSuffixCaltara = "memberportal.example/";
        public const string URLToLoadFirstCaltara = "https://memberportal.example/login";

        public const string baseUrlNB = "https://otc-api.memberportal.example/api/";
        public const string URLToLoadSuffixNB = "memberportal.example/";
        public const string URLToLoadFirstNB = "https://memberportal.example/login";

        /// <summary>
        /// Unlike the constant pairs above, these are plain static fields that start with the same
        /// values and can be reassigned at run time.
        /// </summary>
        public static string baseUrl = "https://otc-api.memberportal.example/api/";
        public static string URLToLoadSuffix = "memberportal.example/";
        public const string BenefitsPortal = "members.memberportal";
        /// <summary>
        /// Built during static initialization from URLToLoadSuffix, which is declared above it, so
        /// a later change to URLToLoadSuffix does not reach it. CheckLatestVersion may overwrite
        /// it.
        /// </summary>
        public static string otherLoginUrl = "https://otcnetwork." + URLToLoadSuffix + "otherlogin";

        public static string interAppCommunioForNavigation = "interAppCommunioForNavigation";

        public const string imageBase = "https://cdn.memberportal.example/otc-container/Products_List_2021_Live1-1";

        /// <summary>
        /// Fire-and-forget: the caller returns at once, and the AlertPage is pushed modally on the
        /// main thread afterwards.
        /// </summary>
        public static void Alert(string title, string message, string cancel)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new AlertPage(title, message, cancel));
            });
        }
        /// <summary>
        /// Removes the page just below the top, at index Count - 2; a stack of one page is left
        /// alone. For example, [A, B, C] becomes [A, C].
        /// </summary>
        public static void RemovePreviousPage()
        {
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 1)
            {
                Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
            }
        }
        /// <summary>
        /// Keeps removing the page below the top until only the top page is left. For example, [A,
        /// B, C] becomes [A, C] and then [C].
        /// </summary>
        public static void RemoveAllPages()
        {
            while (Application.Current.MainPage.Navigation.NavigationStack.Count > 1)
            {
                RemovePreviousPage();
            }
        }
        public static void RemoveAllExceptWebView()
        {
            // Each page is kept with its type, so pages of one type that appear twice are all
            // removed. The top page is never collected and stays on the stack.
            List<KeyValuePair<Type, Page>> pages = new List<KeyValuePair<Type, Page>>();
            Type view = typeof(WebViewUrl);
            // The loop stops before the last index, so the top page is never a candidate. Pages
            // are gathered first and removed afterwards, because removing during the loop would
            // shift the indices being read.
            for (int i = 0; i < Application.Current.MainPage.Navigation.NavigationStack.Count - 1; i++)
            {
                var page = Application.Current.MainPage.Navigation.NavigationStack[i];
                Type type = page.GetType();

                pages.Add(new KeyValuePair<Type, Page>(type, Application.Current.MainPage.Navigation.NavigationStack[i]));
            }
            foreach (var kvp in pages)
            {
                // The comparison is on the exact type, so a subclass of WebViewUrl is removed. For
                // example, [Login, WebViewUrl, Menu, Top] becomes [WebViewUrl, Top].
                if (kvp.Key != view)
                {
                    Application.Current.MainPage.Navigation.RemovePage(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Returns true when the server reports a newer version. Any parse or service exception is
        /// swallowed and yields false.
        /// </summary>
        public static async Task<bool> CheckLatestVersion()
        {
            try
            {

                // The order of parts differs by platform. With version "2.1" and build "5", iOS
                // gives "5.2.1" and other platforms give "2.1.5", so on iOS the build number is
                // compared as the major part.
                PresentVersion = VersionTracking.CurrentVersion;
                string currentBuild = VersionTracking.CurrentBuild;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    PresentVersion = currentBuild + "." + PresentVersion;
                }
                else
                {
                    PresentVersion = PresentVersion + "." + currentBuild;

                }
                // A null record returns false without touching ShowVersionPop or any other static
                // field.
                VersionModal model = await App.WebService.GetLatestAppVersion(AppName, Environment, "others");
                if (model == null)
                    return false;

                LatestVersion = model.presentVersion;
                if (!string.IsNullOrEmpty(model.others))
                {
                    // Deserialization finishes before any field is assigned, so either all fields
                    // are assigned or none are. Malformed JSON, or JSON that yields null, is
                    // swallowed here, and the version comparison still runs.
                    try
                    {

                        UpdateOthersModal updateVersion = JsonConvert.DeserializeObject<UpdateOthersModal>(model.others);
                        openWallMart = updateVersion.retailer;
                        UPC = updateVersion.UPC;
                        infoPopUpHeader = updateVersion.infoPopUpHeader;
                        infoPopUpContent = updateVersion.infoPopUpContent;
                        UPCContent = updateVersion.UPCContent;
                        UPCHeader = updateVersion.UPCHeader;
                        Scanner = updateVersion.Scanner;
                        BannerUrl = updateVersion.urlToLoad;
                        otherLoginUrl = updateVersion.TryOtherLogin;

                    }
                    catch { }
                }

                // Parts are compared numerically, left to right. For example, "2.1.5" against
                // "2.3.0" has equal majors, then minor 1 < 3, so the result is true. A non-numeric
                // part or a missing part throws and ends in the catch below.
                int Major = Convert.ToInt32(PresentVersion.Split('.')[0]);
                int LatestMajor = Convert.ToInt32(LatestVersion.Split('.')[0]);

                if (Major < LatestMajor)
                {
                    ShowVersionPop = true;
                    return true;
                }
                if (Major > LatestMajor)
                {
                    ShowVersionPop = false;
                    return false;
                }
                int Minor = Convert.ToInt32(PresentVersion.Split('.')[1]);
                int LatestMinor = Convert.ToInt32(LatestVersion.Split('.')[1]);
                if (Minor < LatestMinor)
                {
                    ShowVersionPop = true;
                    return true;
                }
                if (Minor > LatestMinor)
                {
                    ShowVersionPop = false;
                    return false;
                }
                // Only the first three parts are read; any extra parts on either side are ignored.
                int LatestRevision = Convert.ToInt32(LatestVersion.Split('.')[2]);
                int Revision = Convert.ToInt32(PresentVersion.Split('.')[2]);
                if (Revision < LatestRevision)
                {
                    ShowVersionPop = true;
                    return true;
                }

            }
            catch
            {
                ShowVersionPop = false;

            }

            return ShowVersionPop;
        }
    }
}
