/*
 * Device stand-in for the Xamarin.Essentials members the app calls. The phone stand-in (stubs/PhoneHost)
 * switches the network and points the storage folder; secure storage is a JSON file in that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => access;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // Called by the phone stand-in when the app's process starts: no one listens yet.
        public static void Reset(NetworkAccess value)
        {
            ConnectivityChanged = null;
            access = value;
        }

        // Called by the phone stand-in when its network is switched on or off.
        public static void SetNetworkAccess(NetworkAccess value)
        {
            if (access == value)
                return;
            access = value;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
        }
    }

    public static class SecureStorage
    {
        // The folder the phone keeps its storage in; set by the phone stand-in.
        public static string Folder { get; set; } = ".phone";

        static string FilePath => Path.Combine(Folder, "securestorage.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
            : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (typeof(SecureStorage))
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (typeof(SecureStorage))
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Folder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
            return Task.CompletedTask;
        }
    }

    public static class Preferences
    {
        static string FilePath => Path.Combine(SecureStorage.Folder, "preferences.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
            : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue)
        {
            lock (typeof(Preferences))
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (typeof(Preferences))
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(SecureStorage.Folder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }
    }

    public static class Launcher
    {
        // The phone stand-in shows what the app asked it to open.
        public static event Action<Uri> Opened;

        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null);

        public static Task OpenAsync(Uri uri)
        {
            Opened?.Invoke(uri);
            return Task.CompletedTask;
        }
    }

    public static class DeviceInfo
    {
        public static string Model => "PhoneHost";
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double density) { Density = density; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(2.0);
    }
}
