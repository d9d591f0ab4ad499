// Stand-in for Xamarin.Essentials as the Android app sees it: Platform, DeviceInfo, DeviceDisplay,
// AppInfo (read from the app's AndroidManifest.xml), SecureStorage (kept in a file in the device's
// data folder) and Launcher (prints the address it opens). The served package's portable build
// throws on these calls. Called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using StandIn;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.Content.Context AppContext => Android.App.Application.Context;

        public static Android.App.Activity CurrentActivity { get; private set; }

        /// <summary>
        /// Only records the activity, whereas Xamarin.Essentials also starts tracking the activity
        /// lifecycle here.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>
        /// Empty, so the results are dropped, whereas Xamarin.Essentials passes them on to complete
        /// pending permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _idiom;

        DeviceIdiom(string idiom)
        {
            _idiom = idiom;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => _idiom == other._idiom;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _idiom?.GetHashCode() ?? 0;
        public override string ToString() => _idiom;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _platform;

        DevicePlatform(string platform)
        {
            _platform = platform;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform watchOS { get; } = new DevicePlatform("watchOS");
        public static DevicePlatform tvOS { get; } = new DevicePlatform("tvOS");

        public bool Equals(DevicePlatform other) => _platform == other._platform;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _platform?.GetHashCode() ?? 0;
        public override string ToString() => _platform;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceType
    {
        Virtual = 2,
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed values on every run, where Xamarin.Essentials reads them from the device.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Name => "Stand-in phone";
        public static string Model => "stand-in";
        public static string VersionString => "13";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Only width and height, in pixels; Xamarin.Essentials also gives density, orientation and
        /// rotation.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Host.WidthPixels, Host.HeightPixels);
    }

    /// <summary>Version name and code as the app's manifest gives them.</summary>
    public static class AppInfo
    {
        static XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static string VersionString => (string)Manifest.Attribute(AndroidNs + "versionName");
        public static string BuildString => (string)Manifest.Attribute(AndroidNs + "versionCode");
    }

    /// <summary>Kept in a file in the device's data folder.</summary>
    public static class SecureStorage
    {
        static readonly object _lock = new object();
        static string FilePath => Path.Combine(Host.DataDir, "securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
            {
                return Task.FromResult(Read().TryGetValue(key, out string value) ? value : null);
            }
        }

        /// <summary>
        /// Stores the value in a plain JSON file and accepts a null value, unlike
        /// Xamarin.Essentials, which encrypts with the Android keystore and throws on null.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            lock (_lock)
            {
                Dictionary<string, string> values = Read();
                values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Host.Print($"opened: {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }
}
