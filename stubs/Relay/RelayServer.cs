// Stands in for the pen relay server that WpsGoClient talks to: a WebSocket server on loopback
// that registers clients by uid, binds a client's uid to a pen id, answers a find with whether
// that pen is connected, forwards messages between bound uids and reports its version.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WpsGoWifi;
using WpsGoWifi.Win;

namespace Relay
{
    public sealed class RelayServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string version;
        private readonly ConcurrentDictionary<string, Connection> clients = new ConcurrentDictionary<string, Connection>();
        private readonly ConcurrentDictionary<string, string> binds = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<Connection, bool> connections = new ConcurrentDictionary<Connection, bool>();

        /// <summary>
        /// Listens on loopback at the port given, or at a free one for port 0.
        /// </summary>
        public RelayServer(string version = "1.0", int port = 0)
        {
            this.version = version;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AcceptLoop();
        }

        public string Address => "ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

        /// <summary>
        /// Stops listening and drops every open socket.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            foreach (var c in connections.Keys)
                c.Socket.Abort();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Serve(tcp);
            }
        }

        private async Task Serve(TcpClient tcp)
        {
            var conn = new Connection(await Upgrade(tcp.GetStream()));
            connections[conn] = true;
            try
            {
                string text;
                while ((text = await conn.Receive()) != null)
                    await Handle(conn, text);
            }
            catch (Exception) { }
            finally
            {
                connections.TryRemove(conn, out _);
                if (conn.Uid != null)
                    clients.TryRemove(new System.Collections.Generic.KeyValuePair<string, Connection>(conn.Uid, conn));
                tcp.Dispose();
            }
        }

        private async Task Handle(Connection conn, string text)
        {
            var packet = JObject.Parse(text);
            var cmd = packet["cmd"].ToObject<Command>();
            var body = packet["body"];
            switch (cmd)
            {
                case Command.Register:
                    conn.Uid = (string)body["uid"];
                    clients[conn.Uid] = conn;
                    await Answer(conn, cmd, DeviceReturnCode.SUCCESS, new JObject { ["version"] = version });
                    break;
                case Command.Bind:
                    binds[(string)body["uid"]] = (string)body["penid"];
                    await Answer(conn, cmd, DeviceReturnCode.SUCCESS, null);
                    break;
                case Command.GetConnectedClient:
                    await Answer(conn, cmd, clients.ContainsKey((string)body["penid"]) ? DeviceReturnCode.SUCCESS : DeviceReturnCode.DEVICE_NOT_CONNECTED, null);
                    break;
                case Command.Message:
                    string from = (string)body["fromUid"], to = (string)body["toUid"];
                    bool bound = (binds.TryGetValue(from, out var pen) && pen == to) || (binds.TryGetValue(to, out var back) && back == from);
                    if (bound && clients.TryGetValue(to, out var target))
                        await target.Send(text);
                    else
                        await Answer(conn, cmd, DeviceReturnCode.DEVICE_NOT_CONNECTED, null);
                    break;
            }
        }

        private static Task Answer(Connection conn, Command cmd, DeviceReturnCode code, JObject body)
        {
            var answer = new JObject { ["cmd"] = (int)cmd, ["code"] = (int)code };
            if (body != null)
                answer["body"] = body;
            return conn.Send(answer.ToString(Formatting.None));
        }

        /// <summary>
        /// Answers the HTTP upgrade request (RFC 6455 handshake) and wraps the stream as a WebSocket.
        /// </summary>
        private static async Task<WebSocket> Upgrade(NetworkStream stream)
        {
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one, 0, 1) == 1)
                request.Append((char)one[0]);

            string key = null;
            foreach (var line in request.ToString().Split("\r\n"))
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                    key = line.Substring(18).Trim();

            // A server that follows RFC 6455 refuses an upgrade request that lacks
            // Sec-WebSocket-Key, is not a GET, or names an unsupported Sec-WebSocket-Version,
            // answering with an error such as 400. This stub checks none of these and answers 101
            // to any request, hashing whatever key it found.
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await stream.WriteAsync(response, 0, response.Length);
            return WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true });
        }
    }

    /// <summary>
    /// One WebSocket with its registered uid; sends are serialised, whole text messages received.
    /// </summary>
    internal sealed class Connection
    {
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public Connection(WebSocket socket) { Socket = socket; }

        public WebSocket Socket { get; }
        public string Uid { get; set; }

        public async Task Send(string text)
        {
            await sendLock.WaitAsync();
            try { await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
            finally { sendLock.Release(); }
        }

        /// <summary>
        /// The next text message, or null when the other side closes.
        /// </summary>
        public async Task<string> Receive()
        {
            var buffer = new byte[4096];
            using (var ms = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        return null;
                    ms.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
