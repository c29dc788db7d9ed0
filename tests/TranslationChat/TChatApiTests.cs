/*
 * Runs one host's room through its whole life against a local room server: a status check,
 * creation, a refused second check, continuation and deletion. TChatApi reads the endpoint from
 * settings when it is built. The test clears the setting straight after, so the endpoint can only
 * have come from construction.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RoomService;
using TranslationChat;
using TranslationChat.Properties;
using TranslationChat.Utils;
using Xunit;

namespace Tests.TranslationChat
{
    /// <summary>
    /// The host's room through TChatApi as MainWindow calls it, with ServiceAddress pointing at the
    /// room service stand-in on loopback.
    /// </summary>
    public class TChatApiTests
    {
        [Fact]
        public async Task HostChecksCreatesContinuesAndDeletesARoom()
        {
            // await using disposes the server even when an assertion throws.
            await using (var server = await RoomServer.Start())
            {
                Settings.Default.ServiceAddress = server.Address;
                using (var api = new TChatApi(false))
                {
                    // ENDPOINT still matches after the setting is cleared, which shows the
                    // constructor captured it once.
                    Settings.Default.ServiceAddress = null;
                    Assert.Equal(server.Address, api.ENDPOINT);
                    string token = JwtUtil.GenerateJWT(new AppInfo { USER_ID = "SERIAL-1" });
                    // A None action with an empty name and a limit of -1 only asks about the room
                    // state. It gets 202 while no room exists and 403 once one does.
                    var check = new TChatRequest { hostDisplayName = "", userLimit = -1, createTChatAction = CreateTChatAction.None };

                    Assert.Equal(202, (await api.CreateTChat(check, token)).status);
                    var created = await api.CreateTChat(new TChatRequest
                    {
                        hostDisplayName = "Amy",
                        hostLanguage = TChatApi.LocalToTChatLanguage("zh-TW"),
                        supportedLanguages = new[] { "en", "ja" },
                        userLimit = 5,
                        createTChatAction = CreateTChatAction.New
                    }, token);
                    Assert.Equal(200, created.status);
                    Assert.False(string.IsNullOrEmpty(created.data.id) || string.IsNullOrEmpty(created.data.token));

                    Assert.Equal(403, (await api.CreateTChat(check, token)).status);
                    check.createTChatAction = CreateTChatAction.Continue;
                    var continued = await api.CreateTChat(check, token);
                    // Continue hands back the id and token from the create, not a new room.
                    Assert.Equal((200, created.data.id, created.data.token), (continued.status, continued.data.id, continued.data.token));

                    // The app token is not the room's: only the room token deletes it.
                    Assert.Equal(400, (await api.DeleteTChat(created.data.id, token)).status);
                    var deleted = await api.DeleteTChat(created.data.id, created.data.token);
                    Assert.Equal(200, deleted.status);
                    // The delete answer carries the stored room record, with the host language
                    // saved in service form as zh_tw.
                    var record = (JObject)deleted.data;
                    Assert.Equal(("Amy", "zh_tw", 5), ((string)record["hostDisplayName"], (string)record["hostLanguage"], (int)record["userLimit"]));
                    // After the delete, the same id and room token get 400, so a repeated delete
                    // does not report success.
                    Assert.Equal(400, (await api.DeleteTChat(created.data.id, created.data.token)).status);
                }
            }
        }
    }
}
