using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestWebView : ContentPage
    {
        /// <summary>
        /// Shows the given address in a web view.
        /// </summary>
        public TestWebView(string url)
        {
            InitializeComponent();
            webView.Source = url;
        }
    }
}
