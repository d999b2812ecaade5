/*
 * Product lookup result from GetProductDetailsByUPCCode, with the wallets returned alongside it.
 * On failure the service returns a ProductModal whose only set field is message; on success
 * message holds a copy of the reply's top-level message.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MyBenefits.Services.Models
{
    public class ProductModal
    {
        public string itemCode { get; set; }
        public int nationsId { get; set; }
        public string upc { get; set; }
        public string eligible { get; set; }
        public string insuranceCarrierId { get; set; }
        public string insuranceHealthPlanId { get; set; }
        public object displayPrice { get; set; }
        public string title { get; set; }
        public string categories { get; set; }
        public string mediaURL { get; set; }
        public string isCatchAll { get; set; }
        public string message { get; set; }
        public string category  { get; set; }
        public string subCategory { get; set; }
        public string retailer { get; set; }
        public List<Wallet> wallets { get; set; }


    }

    public class Wallet
    {
        public string walletName { get; set; }
        public string availablebalance { get; set; }
        public string walletCode { get; set; }
        /// <summary>
        /// Black is kept when the JSON has no colorCode key; an explicit null in the JSON replaces
        /// it with null.
        /// </summary>
        public string colorCode { get; set; } = "#000000";

    }


}
