/*
 * Pairs a URL with a flag marking whether it is complete.
 */
namespace MyBenefits.Utilities
{
    public class UrlReDirect
    {
        public bool isComplete { get; set; }
        public string url { get; set; }

    }
}
