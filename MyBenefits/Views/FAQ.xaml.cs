/*
 * A Xamarin.Forms page with no logic; its content comes from XAML.
 */
using Xamarin.Forms;

namespace MyBenefits.Views
{
    public partial class FAQ : ContentPage
    {
        public FAQ()
        {
            // Without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
