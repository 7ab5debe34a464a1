// Stands in for Plugin.BLE's byte array extension (namespace Plugin.BLE.Abstractions.Extensions).
using System;

namespace Plugin.BLE.Abstractions.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>Dash-separated upper-case hex, e.g. "0A-FF".</summary>
        public static string ToHexString(this byte[] bytes)
        {
            return BitConverter.ToString(bytes);
        }
    }
}
