/*
 * Reply model whose subdomain and token GetRedirectURL joins into the redirect URL.
 */
namespace MyBenefits.Services.Models
{
    public class RedirectToken
    {
        public int targetCarrierId { get; set; }
        public string targetSubDomain { get; set; }
        public string redirectionToken { get; set; }
    }
}
