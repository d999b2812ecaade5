/*
 * Contract for a platform service that returns a device identifier string.
 */
namespace MyBenefits.DependencyService
{
    public interface IDevice
    {
        string GetIdentifier();
    }
}
