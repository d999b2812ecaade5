// Stand-in for Plugin.Fingerprint. The sensor is the phone's: the phone (stubs/Android) says
// whether one is set up and shows the prompt, which the user answers.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }
        public string Title { get; }
        public string Reason { get; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        /// <summary>
        /// The phone's hooks: whether a sensor is set up, and the prompt the user answers.
        /// </summary>
        public static Func<bool> SensorSetUp = () => false;
        public static Func<string, string, string[], Task<string>> Prompt = (title, reason, buttons) => Task.FromResult("Cancel");

        public static IFingerprint Current { get; } = new PhoneFingerprint();

        class PhoneFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(SensorSetUp());

            public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancellationToken = default)
            {
                var buttons = config.AllowAlternativeAuthentication ? new[] { "Touch sensor", "Use PIN", "Cancel" } : new[] { "Touch sensor", "Cancel" };
                var answer = await Prompt(config.Title, config.Reason, buttons);
                return new FingerprintAuthenticationResult { Authenticated = answer != "Cancel" };
            }
        }
    }
}
