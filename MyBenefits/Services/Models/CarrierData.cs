/*
 * One entry of the member subdomain lookup from GetCarrierInfo; a set message marks an error entry
 * rather than a carrier.
 */
namespace MyBenefits.Services.Models
{
    public class CarrierData
    {
        public int id { get; set; }
        public string subDomain { get; set; }

        public string insuranceNbr { get; set; }
        public string userName { get; set; }
        public bool isRegister { get; set; }
        public bool isBlocked { get; set; }
        public bool isRegisterable { get; set; }
        public string benefitValueSource { get; set; }

        public int insuranceCarrierID { get; set; }

        public string message { get; set; }
    }
}
