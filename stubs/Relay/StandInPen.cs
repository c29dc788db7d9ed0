// Stands in for the pen on the relay: it registers under its pen id and answers a device-info
// request with its scan language.
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WpsGoWifi;

namespace Relay
{
    public sealed class StandInPen : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly string penId;
        private readonly int scanLang;
        private Connection conn;

        public StandInPen(string penId, int scanLang)
        {
            this.penId = penId;
            this.scanLang = scanLang;
        }

        /// <summary>
        /// Connects and registers; returns once the relay has accepted the registration.
        /// </summary>
        public async Task Start(string relayAddress)
        {
            await socket.ConnectAsync(new Uri(relayAddress), CancellationToken.None);
            conn = new Connection(socket);
            await conn.Send(JsonConvert.SerializeObject(Packet.CreateRegisterPacket(penId)));
            await conn.Receive();
            _ = Answer();
        }

        public void Dispose()
        {
            socket.Abort();
        }

        private async Task Answer()
        {
            string text;
            try
            {
                while ((text = await conn.Receive()) != null)
                {
                    var body = JObject.Parse(text)["body"];
                    if (body?["msgType"]?.ToObject<Message>() != Message.DeviceInfo)
                        continue;

                    var reply = Packet.CreateDeviceInfoPacket(penId, (string)body["fromUid"]);
                    ((MessageBody)reply.body).text = "{ scanLang: " + scanLang + " }";
                    await conn.Send(JsonConvert.SerializeObject(reply));
                }
            }
            catch (Exception) { }
        }
    }
}
