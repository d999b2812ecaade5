/*
 * Registers an Android web view renderer for CustomHeaderWebView. It sends every address load
 * through the native control, with the element's CustomHeaderValue as extra HTTP headers.
 */
using Android.Content;
using MyBenefits.Droid;
using MyBenefits.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomHeaderWebView), typeof(CustomHeaderWebViewRenderer))]
namespace MyBenefits.Droid
{
    /// <summary>
    /// Loads each address with the element's custom headers.
    /// </summary>
    public class CustomHeaderWebViewRenderer : WebViewRenderer
    {
        public CustomHeaderWebViewRenderer(Context context) : base(context)
        {
        }

        public override void LoadUrl(string url)
        {
            Control.LoadUrl(url, ((CustomHeaderWebView)Element).CustomHeaderValue);
        }
    }
}
