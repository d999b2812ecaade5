/*
 * Wraps the app's HTTP calls to the backend: each method builds a URL from Constants.baseUrl or a
 * host passed in, sends it with one shared HttpClient and unwraps the RootModel<T> reply. Failures
 * surface in three ways depending on the method: a new model whose message holds the error text, a
 * null result, or a rethrown exception. GetRedirectURL ties the others together: it queries two
 * hosts for the member's carriers, may switch Constants.baseUrl and the URL suffix to the second
 * host, registers the device, starts a background carrier config lookup and then builds the portal
 * URL, with a redirect token when one is issued.
 */
using MyBenefits.Services.Models;
using MyBenefits.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MyBenefits.Services
{
    public class WebService
    {
        /// <summary>
        /// One client serves every call of this instance; no headers or base address are set on it,
        /// so each method builds a full URL.
        /// </summary>
        HttpClient client;
        public WebService()
        {

            client = new HttpClient();
        }


        /// <summary>
        /// Server-flagged errors, a missing model and a non-success status each return a
        /// ProductModal with only message set, so callers must inspect message; network and parse
        /// exceptions, including a null reply body, are rethrown.
        /// </summary>
        public async Task<ProductModal> GetProductDetailsByUPCCode(string upc, string deviceId,string retailer="others")
        {
            // The three values are inserted into the path as given, with no escaping.
            var ServiceUrl = $"{Constants.baseUrl}Mobile/GetProductDetailsByUPCCode/{upc}/{deviceId}/{retailer}";

            try
            {
                var response = await client.GetAsync(ServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<RootModel<ProductModal>>(await response.Content.ReadAsStringAsync());

                    if (result.didError)
                    {
                        return new ProductModal() { message = result.message };
                    }
                    if (result.model == null)
                    {
                        return new ProductModal() { message = $"Server Error, no data received. " };
                    }
                    // Copying the top-level message keeps server text on a successful result, e.g.
                    // reply message "ok" with a model returns that model with message "ok".
                    result.model.message = result.message;
                    return result.model;
                }
                // For example a 404 reply yields "Response: Not Found, StatusCode:  NotFound".
                return new ProductModal() { message = $"Response: {response.ReasonPhrase}, StatusCode:  {response.StatusCode.ToString()}" };
            }
            catch (Exception e)
            {
                throw e;
            }


        }


        /// <summary>
        /// Fetches version info for fixed app, environment and others values from a fixed host and
        /// returns only its others field; a bad status, server error, missing model or any
        /// exception all give null.
        /// </summary>
        public async Task<string> GetLatestAppVersion()
        {
            //  Mobile/GetLatestAppVersion/{appType:required}/{environment:required}/{others:required}
            var ServiceUrl = "https://service-test.example/api/Mobile/GetLatestAppVersion/MyBenefits/Prod/Others";
            try
            {

                var response = await client.GetAsync(ServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<RootModel<VersionModal>>(await response.Content.ReadAsStringAsync());

                    if (!result.didError)
                    {
                        var version = result.model;
                        if (version != null)
                        {
                            return version.others;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }
        /// <summary>
        /// Posts the config request with the subdomain as a query value, then parses the reply's
        /// otcContentConfig string as a second JSON document into OTCCarrier. A non-success status
        /// and any exception, including a null model or null content, return an empty OTCCarrier.
        /// The URL uses Constants.baseUrl as it stands at call time.
        /// </summary>
        public async Task<OTCCarrier> CarrierConfig(CarrierConfig data, string subDomain)
        {
            var ServiceUrl = $"{Constants.baseUrl}Login/CarrierConfig?subdomain={subDomain}";
            // The body is built before the try, so a serialization failure here is not caught by
            // this method.
            var httpContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

            try
            {

                var response = await client.PostAsync(ServiceUrl, httpContent);
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<RootModel<CarrierConfigGet>>(await response.Content.ReadAsStringAsync());
                    return JsonConvert.DeserializeObject<OTCCarrier>(result.model.otcContentConfig);
                }
                return new OTCCarrier();
            }
            catch (Exception e)
            {
                return new OTCCarrier();
            }
        }


        /// <summary>
        /// Registers the device with the server; server-flagged errors and a non-success status
        /// return a DeviceData with only message set, while exceptions are rethrown.
        /// </summary>
        public async Task<DeviceData> DeviceRegisterAdd(DeviceData data)
        {
            var ServiceUrl = $"{Constants.baseUrl}Mobile/DeviceRegister";
            var httpContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

            try
            {

                var response = await client.PostAsync(ServiceUrl, httpContent);
                if (response.IsSuccessStatusCode)
                {

                    var result = JsonConvert.DeserializeObject<RootModel<DeviceData>>(await response.Content.ReadAsStringAsync());

                    if (result.didError)
                    {
                        return new DeviceData() { message = result.message };
                    }

                    // The message is lowercased before the test, so "False" matches as well as
                    // "false"; if the reply has no model, setting StopApp throws and the exception
                    // is rethrown.
                    if (!string.IsNullOrEmpty(result.message) && result.message.ToLower().Contains("false"))
                    {
                        result.model.StopApp = true;
                    }
                    return result.model;
                }
                return new DeviceData() { message = $"Response: {response.ReasonPhrase}, StatusCode:  {response.StatusCode.ToString()}" };
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same error handling as the product lookup: a message-only DeviceData for a server error,
        /// missing model or bad status, and a rethrow for exceptions.
        /// </summary>
        public async Task<DeviceData> GetDeviceDetailsByDeviceId(string deviceId)
        {
            var ServiceUrl = $"{Constants.baseUrl}Mobile/GetDeviceDetailsByDeviceId/{deviceId}";
         
            try
            {

                var response = await client.GetAsync(ServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<RootModel<DeviceData>>(await response.Content.ReadAsStringAsync());

                    if (result.didError)
                    {
                        return new DeviceData() { message = result.message };
                    }
                    if (result.model == null)
                    {
                        return new DeviceData() { message = $"Server Error, no data received. " };
                    }
                    return result.model;
                }
                return new DeviceData() { message = $"Response: {response.ReasonPhrase}, StatusCode:  {response.StatusCode.ToString()}" };
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Looks up the member's carriers on the given host. A server error, a missing model or a
        /// bad status each return a one-entry list whose message is set, which GetRedirectURL
        /// checks through element 0; a reply with an empty model list returns an empty list.
        /// </summary>
        public async Task<List<CarrierData>> GetCarrierInfo(string memberId, string baseUrl)
        {
            var serviceUrl = $"{baseUrl}Login/GetMemberSubDomainDetails/{memberId}";
            try
            {

                var response = await client.GetAsync(serviceUrl);
                var carriers = new List<CarrierData>();
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<RootModel<List<CarrierData>>>(await response.Content.ReadAsStringAsync());

                    carriers = result.model ?? new List<CarrierData>();
                    // A server error discards any carriers in the reply and reports errorMessage
                    // rather than message.
                    if (result.didError)
                    {
                        carriers = new List<CarrierData>();
                        carriers.Add(new CarrierData() { message = result.errorMessage });
                        return carriers;
                    }

                    // Here carriers is already the empty list from the fallback above, so the
                    // error entry becomes its only item.
                    if (result.model == null)
                    {
                        carriers.Add(new CarrierData() { message = $"Server Error, no data received. " });
                    }
                    return carriers;
                }
                carriers.Add(new CarrierData() { message = $"Response: {response.ReasonPhrase}, StatusCode:  {response.StatusCode.ToString()}" });
                return carriers;
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Posts the redirect envelope and returns the token model; a bad status or any exception
        /// yields null, which GetRedirectURL treats as no token.
        /// </summary>
        public async Task<RedirectToken> InsertRedirectEnvlope(RedirectTokenRequest data, string baseUrl)
        {
            // Replace is case-sensitive and changes every occurrence, so a host without "Mobile"
            // passes through unchanged.
            baseUrl = baseUrl.Replace("Mobile", "Login");
            var ServiceUrl = $"{baseUrl}Login/InsertRedirectEnvlope";
            var httpContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

            try
            {

                var response = await client.PostAsync(ServiceUrl, httpContent);
                if (response.IsSuccessStatusCode)
                {

                    var result = JsonConvert.DeserializeObject<RootModel<RedirectToken>>(await response.Content.ReadAsStringAsync());

                    return result.model;
                }
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Resolves the portal URL to open for a member, and as side effects sets the IsCaltara and
        /// isFIS preferences and may repoint Constants.baseUrl and URLToLoadSuffix. It returns a
        /// plain subdomain URL, a redirect URL with a token, a URL from the stored device domain,
        /// an empty string on failure, or the text "Mobile device was not Registered", so callers
        /// must tell that text apart from a URL.
        /// </summary>
        public async Task<string> GetRedirectURL(string memberId, bool isRegister = true)
        {
            try
            {
                var urlConstructed = "";

                // Both hosts are always queried, one after the other; a set message on entry 0
                // marks that host's lookup as failed.
                var carrierDataNB = await GetCarrierInfo(memberId, "https://service-one.example/api/");
                var carrierDataCaltara = await GetCarrierInfo(memberId, "https://service-two.example/api/");
                var carrierData = new List<CarrierData>();

                var isCaltara = false;
                // An empty list from either host makes the index 0 access throw, and the outer
                // catch then returns an empty string.
                if (string.IsNullOrEmpty(carrierDataNB[0].message))
                {

                    carrierData = carrierDataNB;
                }

                // When both hosts succeed the second wins: it replaces carrierData and repoints
                // Constants.baseUrl and URLToLoadSuffix for later calls that read them. Nothing
                // here sets IsCaltara back to false when the second host fails.
                if (string.IsNullOrEmpty(carrierDataCaltara[0].message))
                {
                    Preferences.Set(Constants.IsCaltara, true);
                    carrierData = carrierDataCaltara;
                    isCaltara = true;
                    Constants.baseUrl = "https://service-two.example/api/";
                    Constants.URLToLoadSuffix = "benefits-portal.example/";
                }

                // A substring test: any source containing "fis" in any case counts, and a null
                // source counts as no match.
                if (carrierData.Exists(x => x.benefitValueSource?.ToLower().Contains("fis") == true))
                {
                    Preferences.Set(Constants.isFIS, true);
                }
                // Registration runs before any URL is built, so a failed registration returns the
                // error text even when carriers were found.
                if (isRegister)
                {
                    var resp = await RegisterDevice();
                    if (!resp)
                    {
                        return ("Mobile device was not Registered");
                    }
                }
                // Only the first carrier entry shapes the URL; the list is empty when neither host
                // succeeded, and the code then falls through to the stored device domain.
                if (carrierData.Count > 0 && !string.IsNullOrEmpty(carrierData[0].subDomain))
                {
                    // Not awaited, so this method may return before the phone preference is
                    // stored, and the lookup goes to whichever host Constants.baseUrl holds by
                    // then.
                    _ = Task.Run(async () =>
                    {
                        var result = await CarrierConfig(new CarrierConfig(), carrierData[0].subDomain);
                        if (result != null && !string.IsNullOrEmpty(result.phone))
                        {
                            Preferences.Set(Constants.PhoneNumber, result.phone);
                        }
                    });
                    // An exact match, unlike the substring test above: if any carrier's source
                    // equals "fis" in any case, the bare URL of the first carrier's subdomain is
                    // returned without a token.
                    if (carrierData.Find(x => x.benefitValueSource?.ToLower() == "fis") != null)
                    {
                        urlConstructed = $"https://{carrierData[0].subDomain}.{Constants.URLToLoadSuffix}";
                        return urlConstructed;
                    }
                    // RedirectToReg is true when the first carrier is not registered; the envelope
                    // travels as JSON text inside the JSON request.
                    var envelope = JsonConvert.SerializeObject(new Envelope()
                    {
                        insuranceNbr = carrierData[0].insuranceNbr,
                        RedirectToReg = !carrierData[0].isRegister
                    });

                    try
                    {
                        var data = new RedirectTokenRequest()
                        {
                            CurrentSubDomain = "otcnetwork2",
                            TargetSubDomain = carrierData[0].subDomain,
                            Envelop = envelope
                        };
                        // The token is requested from the same host whose carrier data was chosen.
                        var baseurlToBeCalled = !isCaltara ? "https://service-one.example/api/" : "https://service-two.example/api/";
                        var redirectTokenResult = await InsertRedirectEnvlope(data, baseurlToBeCalled);
                        // Without a token the plain subdomain URL of the first carrier is
                        // returned.
                        if (redirectTokenResult == null)
                        {
                            if (string.IsNullOrEmpty(urlConstructed))
                            {
                                urlConstructed = $"https://{carrierData[0].subDomain}.{Constants.URLToLoadSuffix}";
                            }
                            return urlConstructed;
                        }
                        urlConstructed = $"https://{redirectTokenResult.targetSubDomain}.{Constants.URLToLoadSuffix}?redirect={redirectTokenResult.redirectionToken}&&redirectPath=/{(((!carrierData[0].isRegister) && carrierData[0].isRegisterable) ? "register" : "login")}";
                    }
                    catch(Exception ex)
                    {
                        // Any failure in the token step returns an empty string rather than the
                        // plain subdomain URL.
                        return "";
                    }


                }

                // This is reached only when no subdomain was found. The device domain stored
                // locally is used instead, when there is one.
                if (string.IsNullOrEmpty(urlConstructed))
                {
                    // After a token URL was built this block is skipped; a null member record
                    // leaves the result empty through the ?. guard.
                    var memberData = App.Database.GetMemberData();
                    if (!string.IsNullOrEmpty(memberData?.deviceDomain))
                        urlConstructed = $"https://{memberData.deviceDomain}.{Constants.URLToLoadSuffix}";
                }

                return urlConstructed;
            }
            catch (Exception e)
            {
                // Failures of any step, such as a rethrow from GetCarrierInfo or an index into an
                // empty carrier list, end here as an empty string.
                return "";
            }
        }


        /// <summary>
        /// Returns the whole VersionModal for the given app, environment and others values; a bad
        /// status, server error, missing model or any exception gives null.
        /// </summary>
        public async Task<VersionModal> GetLatestAppVersion(string appType, string environment, string others = "others")
        {
            //  Mobile/GetLatestAppVersion/{appType:required}/{environment:required}/{others:required}

            var ServiceUrl = $"https://service-one.example/api/Mobile/GetLatestAppVersion/{appType}/{environment}/{others}";
            try
            {

                var response = await client.GetAsync(ServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<RootModel<VersionModal>>(await response.Content.ReadAsStringAsync());

                    if (!result.didError)
                    {
                        var version = result.model;
                        if (version != null)
                        {
                            return version;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Success requires no message and a non-empty deviceId in the reply. The reply, with the
        /// id and domain the server holds, is what gets stored.
        /// </summary>
        public async Task<bool> RegisterDevice()
        {
            try
            {
                var devicedata = new DeviceData();
                devicedata.modelType = DeviceInfo.Model;
                devicedata.os = DeviceInfo.Platform.ToString();
                // An unset DeviceID preference sends an empty deviceId, so success then depends on
                // the server supplying one.
                devicedata.deviceId = Preferences.Get(Constants.DeviceID, "");

                // Goes through App.WebService rather than this instance, so that instance's
                // HttpClient carries the request.
                var device = await App.WebService.DeviceRegisterAdd(devicedata);

                // StopApp is not checked, so a reply flagged with it still counts as success here.
                if (device == null || !string.IsNullOrEmpty(device.message) || string.IsNullOrEmpty(device.deviceId))
                {
                    return false;
                }
                else
                {
                    App.Database.AddMember(device);
                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions rethrown by DeviceRegisterAdd become false here.
                return false;
            }
        }
    }
}
