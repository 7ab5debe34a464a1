using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BarcodeScanner.Services
{
    /// <summary>
    /// Reads the current UTC time from a network time server (SNTP over UDP port 123).
    /// </summary>
    public static class TimerServerUtcSync
    {
        private const string NtpServer = "pool.ntp.org";
        private const int NtpPort = 123;
        private const int TimeoutMilliseconds = 1500;

        /// <summary>
        /// Settings reads this in default values on every get, so each step is bounded by a short
        /// timeout. When no server answers, the device clock (DateTime.UtcNow) is returned; it
        /// never throws.
        /// </summary>
        public static DateTime GetNetworkTime()
        {
            try
            {
                Task<IPAddress[]> resolve = Dns.GetHostAddressesAsync(NtpServer);
                if (!resolve.Wait(TimeoutMilliseconds) || resolve.Result.Length == 0)
                {
                    return DateTime.UtcNow;
                }

                // Request: LI 0, version 3, mode 3 (client); the rest stays zero.
                byte[] ntpData = new byte[48];
                ntpData[0] = 0x1B;

                IPEndPoint endPoint = new IPEndPoint(resolve.Result[0], NtpPort);
                using (Socket socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.SendTimeout = TimeoutMilliseconds;
                    socket.ReceiveTimeout = TimeoutMilliseconds;
                    socket.Connect(endPoint);
                    socket.Send(ntpData);
                    if (socket.Receive(ntpData) < 48)
                    {
                        return DateTime.UtcNow;
                    }
                }

                // Transmit timestamp: bytes 40-43 seconds and 44-47 fraction since 1900-01-01,
                // both big-endian.
                ulong seconds = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | ntpData[43];
                ulong fraction = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | ntpData[47];
                if (seconds == 0)
                {
                    return DateTime.UtcNow;
                }

                ulong milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000UL;
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
            }
            catch (Exception)
            {
                return DateTime.UtcNow;
            }
        }
    }
}
