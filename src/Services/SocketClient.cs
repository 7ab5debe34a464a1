using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using BarcodeScanner.Helpers;
using Newtonsoft.Json;

namespace BarcodeScanner.Services
{
    /// <summary>
    /// Sends one request to the PC program at Settings.ServerIP and returns its reply text.
    /// Single shared instance: the constructor is private, so callers use Instance.
    /// </summary>
    public class SocketClient
    {
        /// <summary>
        /// TCP port the PC program listens on.
        /// </summary>
        public const int Port = 11000;

        /// <summary>
        /// Marks the end of a reply.
        /// </summary>
        public const string EndMarker = "<EOF>";

        private const int TimeoutMilliseconds = 5000;

        private static readonly SocketClient _instance = new SocketClient();

        private SocketClient()
        {
        }

        public static SocketClient Instance { get => _instance; }

        /// <summary>
        /// The dictionary goes as one JSON object in UTF-8; its last entry carries "&lt;EOF&gt;".
        /// The reply is read until the PC closes the connection or sends "&lt;EOF&gt;", and is
        /// returned without the marker. Callers block on this, so every step has a short timeout,
        /// and a failure returns a message instead of throwing.
        /// </summary>
        public string Push(Dictionary<string, string> request)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(Settings.ServerIP, Port).Wait(TimeoutMilliseconds))
                    {
                        return "Send failed: no answer from " + Settings.ServerIP;
                    }

                    client.SendTimeout = TimeoutMilliseconds;
                    client.ReceiveTimeout = TimeoutMilliseconds;

                    NetworkStream stream = client.GetStream();
                    byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                    stream.Write(data, 0, data.Length);
                    client.Client.Shutdown(SocketShutdown.Send);

                    MemoryStream received = new MemoryStream();
                    byte[] buffer = new byte[4096];
                    string reply = string.Empty;
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received.Write(buffer, 0, count);
                        reply = Encoding.UTF8.GetString(received.ToArray());
                        if (reply.Contains(EndMarker))
                        {
                            break;
                        }
                    }

                    int end = reply.IndexOf(EndMarker);
                    return end >= 0 ? reply.Substring(0, end) : reply;
                }
            }
            catch (Exception ex)
            {
                Exception inner = ex is AggregateException ? ex.GetBaseException() : ex;
                return "Send failed: " + inner.Message;
            }
        }
    }
}
