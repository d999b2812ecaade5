/*
 * Device registration record sent to and returned by the device endpoints, and stored through
 * App.Database after a successful registration.
 */
using Newtonsoft.Json;
using System;

namespace MyBenefits.Services.Models
{
    public class DeviceData
    {
        public string deviceId { get; set; }
        public string deviceClientName { get; set; }
        public int deviceClientId { get; set; }
        public string deviceDomain { get; set; }
        public string deviceLogoURL { get; set; }
        public string deviceJITToken { get; set; }
        public DateTime deviceJITTokenExpiry { get; set; }
        public string deviceMUserToken { get; set; }
        public string os { get; set; }
        public string modelType { get; set; }

        /// <summary>
        /// Both ignored fields stay on the client: message carries error text, and StopApp is set
        /// when the server message contains "false".
        /// </summary>
        [JsonIgnore]
        public string message { get; set; }
        [JsonIgnore]
        public bool StopApp { get; set; } = false;

    }
}
