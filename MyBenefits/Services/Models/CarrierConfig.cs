/*
 * Data shapes for the carrier configuration exchange: CarrierConfig is the request body that
 * WebService.CarrierConfig serializes and posts, CarrierConfigGet is the model inside the reply,
 * and OTCCarrier is parsed from that model's otcContentConfig string. Several reply fields carry
 * JSON as plain strings, so reaching OTCCarrier takes a second deserialize step. No naming
 * attributes are set, so each lower camel case property serializes under a key of the same
 * spelling.
 */
using System;

namespace MyBenefits.Services.Models
{
    public class CarrierConfig
    {
        public int key { get; set; }
        /// <summary>
        /// An unset date stays at default(DateTime), the year 1 date, and is posted as that value.
        /// </summary>
        public DateTime memberDOB { get; set; }
        /// <summary>
        /// Every string property here defaults to the literal text "string", so a bare new
        /// CarrierConfig(), as GetRedirectURL posts, sends that text for each field it does not
        /// set.
        /// </summary>
        public string memberFirstName { get; set; } = "string";
        public string memberLastName { get; set; } = "string";
        public string nhMemberId { get; set; } = "string";
        public string cardNumber { get; set; } = "string";
        public string serialNumber { get; set; } = "string";
        public string insuranceNumber { get; set; } = "string";
        public string userName { get; set; } = "string";
        public string loginUserName { get; set; } = "string";
        public string loginPassword { get; set; } = "string";
        public string programCode { get; set; } = "string";
        public string cvv { get; set; } = "string";
        public string expirationMonth { get; set; } = "string";
        public string expirationYear { get; set; } = "string";
        public string ipAddress { get; set; } = "string";
        public string healthPlanCode { get; set; } = "string";
        public string groupNo { get; set; } = "string";
        public string subDomain { get; set; } = "string";
        public int carrierId { get; set; }
        public int planId { get; set; }
        public string benefitSource { get; set; } = "string";
        public string ssn { get; set; } = "string";
        /// <summary>
        /// Defaults to true, so an unset instance posts agent access as enabled.
        /// </summary>
        public bool isAgentAccess { get; set; } = true;

    }
    public class CarrierConfigGet
    {
        public string status { get; set; }
        public string statusMessage { get; set; }
        /// <summary>
        /// Typed as object so the reply may put any JSON shape here without a fixed type.
        /// </summary>
        public object loginEnvelop { get; set; }
        public string carrierConfig { get; set; }
        /// <summary>
        /// JSON text that WebService.CarrierConfig deserializes into OTCCarrier; a null here makes
        /// that second deserialize throw, and that method then returns an empty OTCCarrier.
        /// </summary>
        public string otcContentConfig { get; set; }
        public string otcLoginConfig { get; set; }
        public string otcAppConfig { get; set; }
        public object otcRewardsConfig { get; set; }
        public string insuranceInfo { get; set; }
        public object memberPortalConfig { get; set; }
        public object memberPortalLoginConfig { get; set; }
        public string benefitValueSources { get; set; }
        public object mealContent { get; set; }
    }

    public class OTCCarrier
    {
        /// <summary>
        /// GetRedirectURL stores this in Preferences under Constants.PhoneNumber when it is not
        /// empty.
        /// </summary>
        public string phone { get; set; }
        public string hoursOfOperation { get; set; }

        public string agentTemplateTitle { get; set; }
    }
    

}
