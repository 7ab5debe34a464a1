// Stands in for the PC program that the app's "Send to PC" talks to. It listens on TCP
// (default 127.0.0.1, port 11000, the port of the app's SocketClient), takes one request per
// connection, saves and prints a pushed list, and replies with its title and line count.
//
// Usage: BarcodeServer [address] [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BarcodeServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            IPAddress address = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Loopback;
            int port = args.Length > 1 ? int.Parse(args[1]) : Server.DefaultPort;

            Server server = new Server();
            server.Start(address, port);
            Console.WriteLine($"Listening on {address}:{server.Port}, saving to {server.OutputFolder}. Ctrl+C stops.");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();

            server.Stop();
        }
    }

    /// <summary>
    /// One list received through CMD PUSH.
    /// </summary>
    public class ReceivedList
    {
        public string Udid { get; set; }
        public string Title { get; set; }
        public JObject Header { get; set; }
        public JArray Items { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// The server itself, usable in-process: Start, then read Received, then Stop.
    /// </summary>
    public class Server
    {
        public const int DefaultPort = 11000;

        public const string EndMarker = "<EOF>";

        private const int TimeoutMilliseconds = 5000;

        private readonly List<ReceivedList> _received = new List<ReceivedList>();

        private TcpListener _listener;

        /// <summary>
        /// Folder the received lists are written to; "received" in the current folder by default.
        /// </summary>
        public string OutputFolder { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "received");

        /// <summary>
        /// The port listened on (the chosen one when Start was given 0).
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// A copy of the lists received so far, oldest first.
        /// </summary>
        public List<ReceivedList> Received
        {
            get
            {
                lock (_received)
                {
                    return new List<ReceivedList>(_received);
                }
            }
        }

        public void Start(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        private async Task AcceptLoop()
        {
            TcpListener listener = _listener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                _ = Task.Run(() => HandleClient(client));
            }
        }

        private void HandleClient(TcpClient client)
        {
            using (client)
            {
                string reply;
                try
                {
                    client.ReceiveTimeout = TimeoutMilliseconds;
                    client.SendTimeout = TimeoutMilliseconds;
                    reply = Handle(ReadRequest(client.GetStream()));
                }
                catch (Exception ex)
                {
                    reply = "Error: " + ex.Message;
                }
                Console.WriteLine(reply);

                try
                {
                    byte[] data = Encoding.UTF8.GetBytes(reply + EndMarker);
                    client.GetStream().Write(data, 0, data.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Reply not sent: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads until the sender closes or the JSON object with its "&lt;EOF&gt;" entry is complete.
        /// </summary>
        private static string ReadRequest(NetworkStream stream)
        {
            MemoryStream received = new MemoryStream();
            byte[] buffer = new byte[8192];
            string text = string.Empty;
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                received.Write(buffer, 0, count);
                text = Encoding.UTF8.GetString(received.ToArray());
                if (text.Contains(EndMarker) && text.TrimEnd().EndsWith("}"))
                {
                    break;
                }
            }
            return text;
        }

        private string Handle(string requestText)
        {
            Dictionary<string, string> request = JsonConvert.DeserializeObject<Dictionary<string, string>>(requestText);
            string cmd;
            request.TryGetValue("CMD", out cmd);
            if (cmd != "PUSH")
            {
                return "Unknown command: " + cmd;
            }

            ReceivedList list = new ReceivedList();
            string udid;
            request.TryGetValue("UDID", out udid);
            list.Udid = udid;
            list.Header = JObject.Parse(request["HEADER"]);
            list.Items = JArray.Parse(request["ITEM"]);
            list.Title = (string)list.Header["Title"] ?? string.Empty;

            string name = list.Title.Length > 0 ? list.Title : "list";
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            Directory.CreateDirectory(OutputFolder);
            list.FilePath = Path.Combine(OutputFolder, $"{name}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.json");

            JObject file = new JObject
            {
                ["UDID"] = udid,
                ["HEADER"] = list.Header,
                ["ITEM"] = list.Items
            };
            File.WriteAllText(list.FilePath, file.ToString(Formatting.Indented));

            Console.WriteLine($"List '{list.Title}' from {udid}, saved to {list.FilePath}");
            Console.WriteLine(list.Header.ToString(Formatting.None));
            foreach (JToken item in list.Items)
            {
                Console.WriteLine("  " + item.ToString(Formatting.None));
            }

            lock (_received)
            {
                _received.Add(list);
            }

            return $"Received '{list.Title}': {list.Items.Count} lines";
        }
    }
}
