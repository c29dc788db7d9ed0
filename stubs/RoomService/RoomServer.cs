// Stands in for the room service of 003 (TChatApi's endpoints): an HTTP server on loopback that
// keeps rooms in memory, checks, creates, continues, reads and deletes them as MainWindow's
// comments describe, and serves a plain room page that speaks the window's WebView2 messages.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RoomService
{
    public sealed class RoomServer : IAsyncDisposable
    {
        /// <summary>
        /// The numbers of TChatRequest.createTChatAction as the program sends them.
        /// </summary>
        private enum CreateAction { None, New, Continue }

        private sealed class Room
        {
            public string Id;
            public string Token;
            public string UserId;
            /// <summary>What the requests made of the room; the delete answer hands it back.</summary>
            public JObject Record;
        }

        private readonly List<Room> rooms = new List<Room>();
        private readonly WebApplication app;

        private RoomServer(WebApplication app)
        {
            this.app = app;
            app.MapPost("/voice-writer/api/tchat", Create);
            app.MapGet("/voice-writer/api/tchat/{id}", (string id) => Find(id) is Room room ? Answer(200, "", room.Record) : Answer(404, "No such room.", null));
            app.MapDelete("/voice-writer/api/tchat/{id}", Delete);
            app.MapGet("/room/{id}", Page);
        }

        /// <summary>
        /// The address for the ServiceAddress setting, e.g. "http://127.0.0.1:8766".
        /// </summary>
        public string Address => app.Urls.First();

        /// <summary>
        /// Listens on loopback at the port given, or at a free one for port 0.
        /// </summary>
        public static async Task<RoomServer> Start(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var server = new RoomServer(builder.Build());
            await server.app.StartAsync();
            return server;
        }

        public ValueTask DisposeAsync() => app.DisposeAsync();

        /// <summary>
        /// The user is the USER_ID claim of the program's token (unsigned, so nothing is checked).
        /// None: 403 while the user has a room open, else 202. New: a new room. Continue: the
        /// user's open room, or 404.
        /// </summary>
        private async Task<IResult> Create(HttpRequest request)
        {
            string user;
            try
            {
                user = new JwtSecurityTokenHandler().ReadJwtToken(BearerOf(request)).Claims.FirstOrDefault(c => c.Type == "USER_ID")?.Value;
            }
            catch (Exception)
            {
                user = null;
            }
            if (string.IsNullOrEmpty(user))
                return Answer(401, "Invalid token.", null);

            var body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            lock (rooms)
            {
                Room open = rooms.LastOrDefault(r => r.UserId == user);
                switch ((CreateAction)(int)body["createTChatAction"])
                {
                    case CreateAction.None:
                        return open != null ? Answer(403, "A room is still open.", null) : Answer(202, "A room may be created.", null);
                    case CreateAction.New:
                        open = new Room { Id = Guid.NewGuid().ToString("N"), Token = Guid.NewGuid().ToString("N"), UserId = user };
                        open.Record = new JObject
                        {
                            ["id"] = open.Id,
                            ["hostDisplayName"] = body["hostDisplayName"],
                            ["hostLanguage"] = body["hostLanguage"],
                            ["supportedLanguages"] = body["supportedLanguages"],
                            ["userLimit"] = body["userLimit"],
                            ["createdAt"] = DateTime.UtcNow.ToString("o"),
                        };
                        rooms.Add(open);
                        return Answer(200, "Room created.", new JObject { ["id"] = open.Id, ["token"] = open.Token });
                    case CreateAction.Continue:
                        return open != null ? Answer(200, "Room continued.", new JObject { ["id"] = open.Id, ["token"] = open.Token }) : Answer(404, "No room to continue.", null);
                    default:
                        return Answer(400, "Unknown action.", null);
                }
            }
        }

        /// <summary>
        /// Only the room's own token deletes it; the answer's data is the room's record.
        /// </summary>
        private IResult Delete(string id, HttpRequest request)
        {
            lock (rooms)
            {
                Room room = Find(id);
                if (room == null)
                    return Answer(404, "No such room.", null);
                if (BearerOf(request) != room.Token)
                    return Answer(401, "Invalid token.", null);
                rooms.Remove(room);
                room.Record["deletedAt"] = DateTime.UtcNow.ToString("o");
                return Answer(200, "Room deleted.", room.Record);
            }
        }

        /// <summary>
        /// The room page; a token other than the room's opens it as a guest.
        /// </summary>
        private IResult Page(string id, string? token)
        {
            Room room = Find(id);
            if (room == null)
                return Results.NotFound();
            var state = new JObject { ["guest"] = token != room.Token, ["record"] = room.Record };
            return Results.Content(RoomPage.Html.Replace("/*ROOM*/null", JsonConvert.SerializeObject(state, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml })), "text/html");
        }

        private Room Find(string id)
        {
            lock (rooms)
                return rooms.FirstOrDefault(r => r.Id == id);
        }

        private static string BearerOf(HttpRequest request)
        {
            string authorization = request.Headers.Authorization;
            return authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
        }

        /// <summary>
        /// The service's JSON answer; the HTTP status is the same as the JSON status.
        /// </summary>
        private static IResult Answer(int status, string message, JObject data)
        {
            string json = new JObject { ["status"] = status, ["message"] = message, ["data"] = data }.ToString(Formatting.None);
            return Results.Content(json, "application/json", null, status);
        }
    }
}
