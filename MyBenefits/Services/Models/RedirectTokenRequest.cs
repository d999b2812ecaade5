/*
 * Redirect token request; Envelop holds an Envelope already serialized to a JSON string, not a
 * nested object.
 */
namespace MyBenefits.Services.Models
{
    public class RedirectTokenRequest
    {
        public string TargetSubDomain  { get;set;}
        public string CurrentSubDomain { get; set; }
        public string Envelop { get; set; }
    }

    public class Envelope
    {
        public string insuranceNbr { get; set; }
        public bool RedirectToReg { get; set; }
    }
}
