using Android.Provider;
using MyBenefits.DependencyService;
using Xamarin.Forms;

[assembly: Dependency(typeof(MyBenefits.Droid.DeviceService))]
namespace MyBenefits.Droid
{
    /// <summary>
    /// Supplies the device's Android ID as its identifier.
    /// </summary>
    public class DeviceService : IDevice
    {
        public string GetIdentifier()
        {
            return Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
