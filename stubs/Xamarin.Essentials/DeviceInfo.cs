// Stand-in for Xamarin.Essentials.DeviceInfo and DevicePlatform: the phone is an Android device,
// the app's main target.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        // The Android release number.
        public static Version Version => new Version(13, 0);
    }

    /// <summary>
    /// Only Android, iOS and UWP exist here; Xamarin.Essentials also has macOS, tvOS, watchOS,
    /// Tizen and Unknown, and Create for any other name.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public bool Equals(DevicePlatform other)
        {
            return name == other.name;
        }

        public override bool Equals(object obj)
        {
            return obj is DevicePlatform other && Equals(other);
        }

        public override int GetHashCode()
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public override string ToString()
        {
            return name ?? string.Empty;
        }

        public static bool operator ==(DevicePlatform left, DevicePlatform right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DevicePlatform left, DevicePlatform right)
        {
            return !left.Equals(right);
        }
    }
}
