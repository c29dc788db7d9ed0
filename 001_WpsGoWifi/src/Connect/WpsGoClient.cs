/*
 * Keeps at most one relay WebSocket at a time in a shared static field, sends JSON packets over
 * it, and turns incoming answers into static events. Connect must succeed before any Request
 * method has an effect, because Send returns false without an open socket. Each connected socket
 * gets a background receive loop that rebuilds fragmented messages and hands each one to Handle.
 * Sends go through a one-slot semaphore, shared with the heartbeat timer. Close and a failing
 * receive loop both clear the socket, heartbeat and IsPenConnected, and an Interlocked swap
 * decides which of the two handles a given socket.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WpsGoWifi.Win
{
    /// <summary>
    /// Read from an answer's code field; an answer with no code counts as SUCCESS.
    /// </summary>
    public enum DeviceReturnCode
    {
        SUCCESS = 0,
        DEVICE_NOT_CONNECTED = 1,
    }

    public class FindResult : EventArgs
    {
        /// <summary>
        /// SUCCESS here also sets IsPenConnected to true.
        /// </summary>
        public DeviceReturnCode Code;
    }

    public class WpsGoDeviceInfo : EventArgs
    {
        /// <summary>
        /// Taken from scanLang inside the pen's DeviceInfo message text.
        /// </summary>
        public int ScanLang;
    }

    /// <summary>
    /// Carries no data; it is only passed to ServerDisconnected.
    /// </summary>
    public class MessageArgs : EventArgs
    {
    }

    /// <summary>
    /// Pairs this PC with the pen through the relay server over a WebSocket. Requests send the
    /// Packet commands; the relay's answers come back as events, raised on the receiving thread.
    /// An answer is a JSON object with the request's cmd, a code (DeviceReturnCode) and a body.
    /// </summary>
    internal static class WpsGoClient
    {
        /// <summary>
        /// Connect picks between the two endpoints with GlobalEvent.IsTestWebSocket.
        /// </summary>
        private const string TEST_ENDPOINT = "wss://relay-test.vendor.example/";
        private const string PRODUNTION_ENDPOINT = "wss://relay.vendor.example/";
        /// <summary>
        /// Used as both the first delay and the period, so the first heartbeat goes out 30 s after
        /// StartHeartbeat.
        /// </summary>
        private const int HEARTBEAT_SECONDS = 30;

        /// <summary>
        /// Null fields are left out of the JSON, so body fields that are not set are not sent.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };
        /// <summary>
        /// Serializes sends from callers and from the timer thread, since a ClientWebSocket allows
        /// only one send in flight at a time.
        /// </summary>
        private static readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The current socket, or null. Close and ReceiveLoop swap it atomically.
        /// </summary>
        private static ClientWebSocket socket;
        private static Timer heartbeatTimer;

        public static event EventHandler ServerConnected;
        public static event EventHandler Paired;
        public static event EventHandler<FindResult> Found;
        public static event EventHandler<WpsGoDeviceInfo> DeviceInfo;
        public static event EventHandler PenDisconnected;
        public static event EventHandler<MessageArgs> ServerDisconnected;

        public static string Uid { get; set; }
        public static string PenId { get; set; }
        public static string ServerVersion { get; private set; }
        /// <summary>
        /// False when there is no socket.
        /// </summary>
        public static bool IsConnected => socket?.State == WebSocketState.Open;
        /// <summary>
        /// Set true only by a SUCCESS GetConnectedClient answer; cleared by a failed Message
        /// answer, by Close or by a dropped connection.
        /// </summary>
        public static bool IsPenConnected { get; private set; }

        /// <summary>
        /// Opens a new socket, dropping any earlier one quietly. False when it is not open within
        /// the timeout.
        /// </summary>
        public static bool Connect(int timeoutSeconds)
        {
            // Closing silently first makes the old socket's receive loop end without raising
            // ServerDisconnected.
            Close(true);

            // The RelayAddress setting, when set, is used instead of both endpoints (e.g. a relay
            // on this machine).
            string address = string.IsNullOrEmpty(Properties.Settings.Default.RelayAddress)
                ? (GlobalEvent.IsTestWebSocket ? TEST_ENDPOINT : PRODUNTION_ENDPOINT) : Properties.Settings.Default.RelayAddress;
            // The socket is published to the field only after it connects, so Send and IsConnected
            // never see a socket that is still connecting.
            var ws = new ClientWebSocket();
            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)))
                {
                    // Running ConnectAsync inside Task.Run keeps its continuations off the
                    // caller's synchronization context, so this blocking wait on a UI thread
                    // cannot wait on itself. When the timeout cancels the token, the exception
                    // lands in the catch.
                    Task.Run(() => ws.ConnectAsync(new Uri(address), cts.Token)).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Connect() to " + address + " failed: " + ex.Message);
                // The field stays null after Close, so IsConnected remains false.
                ws.Dispose();
                return false;
            }

            socket = ws;
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connected to " + address);
            // The loop is given this socket, not the field, so that later it can tell whether it
            // is still the current one.
            Task.Run(() => ReceiveLoop(ws));
            return true;
        }

        public static Task<bool> RequestConnect()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "requesting register, uid=" + Uid);
            // Uid must already be set. The answer sets ServerVersion and raises ServerConnected.
            return Send(Packet.CreateRegisterPacket(Uid));
        }

        public static Task<bool> RequestPair()
        {
            // The Bind answer raises Paired whatever its code.
            return Send(Packet.CreateBindPacket(Uid, PenId));
        }

        public static Task<bool> RequestFind()
        {
            // The answer sets IsPenConnected and raises Found with the code.
            return Send(Packet.CreateGetClientPacket(PenId));
        }

        public static Task<bool> RequestDeviceInfo()
        {
            // The answer comes back as a Message of type DeviceInfo and raises DeviceInfo.
            return Send(Packet.CreateDeviceInfoPacket(Uid, PenId));
        }

        /// <summary>
        /// Keeps the socket alive with a heartbeat packet every 30 s until Close.
        /// </summary>
        public static void StartHeartbeat()
        {
            // Disposing any earlier timer first keeps a single heartbeat running when this is
            // called twice.
            heartbeatTimer?.Dispose();
            // Runs on a pool thread; a failed send is only logged by Send.
            heartbeatTimer = new Timer(_ => _ = Send(Packet.CreateHeartbeatPacket()), null,
                TimeSpan.FromSeconds(HEARTBEAT_SECONDS), TimeSpan.FromSeconds(HEARTBEAT_SECONDS));
        }

        /// <summary>
        /// Drops the socket and the heartbeat. Unless silent, ServerDisconnected is raised when a
        /// socket was open.
        /// </summary>
        public static void Close(bool silent)
        {
            heartbeatTimer?.Dispose();
            heartbeatTimer = null;
            IsPenConnected = false;

            // The atomic take makes ReceiveLoop's CompareExchange fail for this socket, so only
            // one of the two handles it.
            var ws = Interlocked.Exchange(ref socket, null);
            if (ws == null)
                return;

            // Abort makes the pending ReceiveAsync throw, which ends that socket's loop.
            ws.Abort();
            ws.Dispose();
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Close(" + silent + ")");
            if (!silent)
                ServerDisconnected?.Invoke(null, new MessageArgs());
        }

        private static async Task<bool> Send(Packet packet)
        {
            // A local copy means the socket cannot change partway through this call if Close runs.
            var ws = socket;
            if (ws == null || ws.State != WebSocketState.Open)
                return false;

            // Serialized before the lock is taken, so the lock covers only the send.
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(packet, settings));
            await sendLock.WaitAsync();
            try
            {
                // Sent as a single frame with endOfMessage set.
                await ws.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
                return true;
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Send " + packet.cmd + " failed: " + ex.Message);
                return false;
            }
            finally
            {
                sendLock.Release();
            }
        }

        private static async Task ReceiveLoop(ClientWebSocket ws)
        {
            // Larger messages are read in pieces and appended until EndOfMessage; for example, a
            // 10000-byte message arrives as reads of 4096, 4096 and 1808 bytes.
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    using (var ms = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            if (result.MessageType == WebSocketMessageType.Close)
                                throw new WebSocketException("closed by server");
                            ms.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);

                        // A message that is not a JSON object, or one that Handle throws on, ends
                        // up in the catch below and is treated as a lost connection.
                        Handle(JObject.Parse(Encoding.UTF8.GetString(ms.ToArray())));
                    }
                }
            }
            catch (Exception ex)
            {
                // A socket dropped by Close is no longer the current one and ends quietly.
                if (Interlocked.CompareExchange(ref socket, null, ws) != ws)
                    return;

                // Only the current socket gets here, and the field is already null. The cleanup
                // matches Close's non-silent path.
                WriteLog(LOG_LEVEL.LL_MAIN_FUNC, "Server disconnected: " + ex.Message);
                heartbeatTimer?.Dispose();
                heartbeatTimer = null;
                IsPenConnected = false;
                ws.Dispose();
                // Raised on the receive thread, so UI handlers must marshal to their dispatcher.
                ServerDisconnected?.Invoke(null, new MessageArgs());
            }
        }

        private static void Handle(JObject answer)
        {
            // Throws when the answer has no cmd, which ends the receive loop.
            var cmd = answer["cmd"].ToObject<Command>();
            var code = answer["code"]?.ToObject<DeviceReturnCode>() ?? DeviceReturnCode.SUCCESS;
            var body = answer["body"];
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Got " + cmd + " code=" + code);

            // Answers for commands not listed here, such as Heatbeat, are only logged.
            switch (cmd)
            {
                case Command.Register:
                    // Null when the body or its version field is missing.
                    ServerVersion = (string)body?["version"];
                    ServerConnected?.Invoke(null, EventArgs.Empty);
                    break;
                case Command.Bind:
                    Paired?.Invoke(null, EventArgs.Empty);
                    break;
                case Command.GetConnectedClient:
                    // For example, code 1 (DEVICE_NOT_CONNECTED) sets this to false, and Found is
                    // still raised carrying that code.
                    IsPenConnected = code == DeviceReturnCode.SUCCESS;
                    Found?.Invoke(null, new FindResult { Code = code });
                    break;
                case Command.Message:
                    // A message the relay cannot deliver to the pen comes back with a failure code.
                    if (code != DeviceReturnCode.SUCCESS)
                    {
                        IsPenConnected = false;
                        PenDisconnected?.Invoke(null, EventArgs.Empty);
                    }
                    else if (body["msgType"].ToObject<Message>() == Message.DeviceInfo)
                    {
                        // The pen puts its settings in text, e.g. "{ scanLang: 3 }".
                        var text = JObject.Parse((string)body["text"]);
                        // For example, "{ scanLang: 3 }" gives ScanLang 3.
                        DeviceInfo?.Invoke(null, new WpsGoDeviceInfo { ScanLang = (int)text["scanLang"] });
                    }
                    break;
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            // Every entry is written under the log name "Connect".
            Logger.WriteLog("Connect", level, log);
        }
    }
}
