/*
 * Popup page whose content comes entirely from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyBenefits.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPop : PopupPage
    {
        public InfoPop()
        {
            // Builds the XAML-defined controls, which do not exist before this call.
            InitializeComponent();
        }
    }
}
