// Stand-in for Xamarin.Essentials: only the members the app calls. The phone (stubs/Android) fills
// the hooks in Platform: where the data folder is, the manifest's version, the screen and the user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's side: it calls Init at start and answers through these hooks.
    /// </summary>
    public static class Platform
    {
        internal static string PreferencesFile;
        internal static string VersionName = "", VersionCode = "";
        public static Action<string> Show = text => { };
        public static Func<string, string, string[], Task<string>> Ask = (title, message, buttons) => Task.FromResult(buttons[buttons.Length - 1]);

        public static void Init(string dataFolder, string package, string versionName, string versionCode)
        {
            PreferencesFile = Path.Combine(dataFolder, package + "_preferences.json");
            Preferences.values = File.Exists(PreferencesFile) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PreferencesFile)) : new Dictionary<string, object>();
            VersionName = versionName;
            VersionCode = versionCode;
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        }

        /// <summary>
        /// The phone's network switch.
        /// </summary>
        public static void SetNetwork(bool on)
        {
            Connectivity.NetworkAccess = on ? NetworkAccess.Internet : NetworkAccess.None;
            Connectivity.Changed();
        }
    }

    public static class Preferences
    {
        internal static Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Values sit in the dictionary that Platform.Init loads from a JSON file, not in the
        /// platform's preference store that Xamarin.Essentials uses.
        /// </summary>
        public static string Get(string key, string defaultValue) => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool Get(string key, bool defaultValue) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public static void Set(string key, string value) => Save(key, value);
        public static void Set(string key, bool value) => Save(key, value);

        static void Save(string key, object value)
        {
            lock (values)
            {
                values[key] = value;
                if (Platform.PreferencesFile != null)
                    File.WriteAllText(Platform.PreferencesFile, JsonConvert.SerializeObject(values));
            }
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; internal set; } = NetworkAccess.Internet;
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void Changed() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Platform.VersionName;
        public static string CurrentBuild => Platform.VersionCode;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string Name { get; }
        }
        public class Camera : BasePermission { internal override string Name => "take pictures and record video"; }
        public class Flashlight : BasePermission { internal override string Name => "use the flashlight"; }

        static string Key<T>() => "permission." + typeof(T).Name;

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
        {
            // Status comes from the preference that RequestAsync writes, and is Unknown until
            // asked, not from the operating system as in Xamarin.Essentials.
            return Task.FromResult((PermissionStatus)Enum.Parse(typeof(PermissionStatus), Preferences.Get(Key<T>(), nameof(PermissionStatus.Unknown))));
        }

        /// <summary>
        /// The phone asks the user once; the answer is kept.
        /// </summary>
        public static async Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
        {
            var status = await CheckStatusAsync<T>();
            if (status == PermissionStatus.Granted)
                return status;
            var answer = await Platform.Ask("Permission", "Allow the app to " + new T().Name + "?", new[] { "Allow", "Deny" });
            status = answer == "Allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
            Preferences.Set(Key<T>(), status.ToString());
            return status;
        }
    }

    public struct DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => name ?? "";
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// A fixed name, where Xamarin.Essentials reports the device's model.
        /// </summary>
        public static string Model => "Phone stand-in";
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            // Opens nothing, unlike Xamarin.Essentials: it only passes a note to the Show hook.
            Platform.Show("[opens " + uri + "]");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            // Likewise only a note; launchMode is ignored.
            Platform.Show("[browser opens " + uri + "]");
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        /// <summary>
        /// Only a note, with no vibration.
        /// </summary>
        public static void Vibrate() => Platform.Show("[vibrates]");
    }
}
