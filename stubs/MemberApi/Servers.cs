// Stand-in for the benefits API servers and the member portal: every answer is computed from the
// request and data.json, in the RootModel envelope the app reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MemberApi
{
    class Servers
    {
        readonly JObject data;
        readonly string storeFile;
        readonly Dictionary<string, JObject> devices = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> envelopes = new Dictionary<string, JObject>();

        /// <summary>
        /// What the app sends (devices, redirect envelopes) is kept in the store file, so it lasts
        /// across restarts.
        /// </summary>
        public Servers(string dataFile, string storeFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            this.storeFile = storeFile;
            if (File.Exists(storeFile))
            {
                var store = JObject.Parse(File.ReadAllText(storeFile));
                devices = store["devices"].ToObject<Dictionary<string, JObject>>();
                envelopes = store["envelopes"].ToObject<Dictionary<string, JObject>>();
            }
        }

        void Save() => File.WriteAllText(storeFile, JsonConvert.SerializeObject(new { devices, envelopes }));

        static Response Json(object model, string error = null) => new Response
        {
            Body = JsonConvert.SerializeObject(new { message = error, didError = error != null, errorMessage = error, model = error == null ? model : null })
        };

        static string Token() => Guid.NewGuid().ToString("N");

        public Response Api(Request request)
        {
            lock (this)
            {
                var parts = request.Path.Split('/').Skip(2).ToArray();
                var route = request.Path.StartsWith("/api/") ? request.Method + " " + string.Join("/", parts.Take(2)) : "";
                string Part(int i) => parts.Length > i ? parts[i] : "";
                switch (route)
                {
                    case "GET Mobile/GetLatestAppVersion":
                        var version = data["versions"].FirstOrDefault(v => (string)v["appName"] == Part(2) && (string)v["environment"] == Part(3));
                        if (version == null)
                            return Json(null, "No version found for " + Part(2) + "/" + Part(3));
                        return Json(new { appName = version["appName"], environment = version["environment"], presentVersion = version["presentVersion"], dateOfRelease = version["dateOfRelease"], others = version["others"].ToString(Formatting.None) });
                    case "GET Login/GetMemberSubDomainDetails":
                        var carriers = data["members"][Part(2)]?[request.Host];
                        if (carriers == null)
                            return Json(null, "Member not found");
                        return Json(carriers.Select(c => new JObject(((JObject)c).Properties().Where(p => p.Name != "wallets"))));
                    case "POST Login/CarrierConfig":
                        var phone = data["phones"][Regex.Match(request.Query, "subdomain=([^&]*)").Groups[1].Value];
                        if (phone == null)
                            return Json(null, "Carrier not found");
                        return Json(new { status = "OK", otcContentConfig = JsonConvert.SerializeObject(new { phone = (string)phone }) });
                    case "POST Mobile/DeviceRegister":
                        var sent = JObject.Parse(request.Body);
                        var deviceId = (string)sent["deviceId"];
                        if (string.IsNullOrEmpty(deviceId))
                            return Json(null, "deviceId is required");
                        devices[deviceId] = sent;
                        Save();
                        return Json(sent);
                    case "GET Mobile/GetDeviceDetailsByDeviceId":
                        return devices.TryGetValue(Part(2), out var device) ? Json(device) : Json(null, "Device not found");
                    case "POST Login/InsertRedirectEnvlope":
                        var envelope = JObject.Parse(request.Body);
                        if (data["phones"][(string)envelope["TargetSubDomain"]] == null)
                            return new Response { Status = 404, Body = "{}" };
                        var token = Token();
                        envelopes[token] = envelope;
                        Save();
                        return Json(new { targetCarrierId = 1, targetSubDomain = envelope["TargetSubDomain"], redirectionToken = token });
                    case "GET Mobile/GetProductDetailsByUPCCode":
                        return Product(Part(2), Part(3), Part(4));
                }
                return new Response { Status = 404, Body = "{}" };
            }
        }

        Response Product(string upc, string deviceId, string retailer)
        {
            if (!devices.TryGetValue(deviceId, out var device))
                return Json(null, "Device not registered");
            var product = data["products"][upc];
            if (product == null)
                return new Response { Status = 204 };
            var subDomain = (string)device["deviceDomain"];
            var retailers = product["retailers"].Select(r => (string)r).ToList();
            var eligible = product["subDomains"].Any(s => (string)s == subDomain) && (retailers.Count == 0 || retailers.Contains(retailer, StringComparer.OrdinalIgnoreCase));
            var member = data["members"].Children<JProperty>().SelectMany(m => m.Value.Children<JProperty>()).SelectMany(s => s.Value)
                .FirstOrDefault(c => (string)c["insuranceNbr"] == (string)device["insuranceNbr"]);
            return Json(new
            {
                itemCode = product["itemCode"],
                nationsId = product["nationsId"],
                upc,
                eligible = eligible ? "1" : "0",
                displayPrice = product["price"],
                title = product["title"],
                mediaURL = product["image"],
                category = product["category"],
                subCategory = product["subCategory"],
                retailer = string.IsNullOrEmpty(retailer) ? string.Join(", ", retailers.DefaultIfEmpty("All Other Retailers")) : retailer,
                wallets = member?["wallets"]
            });
        }

        static Response Page(string title) => new Response { ContentType = "text/html", Body = "<html><head><title>" + title + "</title></head><body>" + title + "</body></html>" };

        public Response Portal(Request request)
        {
            lock (this)
            {
                request.Headers.TryGetValue("DeviceId", out var deviceId);
                devices.TryGetValue(deviceId ?? "", out var device);
                var redirect = Regex.Match(request.Query, "redirect=([^&]*)").Groups[1].Value;
                if (envelopes.TryGetValue(redirect, out var envelope) && device != null)
                {
                    // The portal signs the member in and links this device to the member's plan.
                    var inner = JObject.Parse((string)envelope["Envelop"]);
                    device["deviceDomain"] = envelope["TargetSubDomain"];
                    device["insuranceNbr"] = inner["insuranceNbr"];
                    device["deviceJITToken"] = Token();
                    device["deviceJITTokenExpiry"] = DateTime.UtcNow.AddDays(30);
                    Save();
                    var path = Regex.Match(request.Query, "redirectPath=([^&]*)").Groups[1].Value;
                    return Page(envelope["TargetSubDomain"] + " member portal " + Uri.UnescapeDataString(path));
                }
                if (request.Path.Equals("/MobileUserSilentLogin", StringComparison.OrdinalIgnoreCase))
                {
                    request.Headers.TryGetValue("MJITToken", out var jit);
                    if (device != null && !string.IsNullOrEmpty(jit) && jit == (string)device["deviceJITToken"])
                        return Page(device["deviceDomain"] + " member portal, signed in");
                    return new Response { Status = 302, Location = "https://" + request.Host + "/login", ContentType = "text/html" };
                }
                return Page(request.Host + request.Path);
            }
        }
    }
}
