/*
 * Pins the formats the chat code shares with its room service, its web page and its token reader.
 * It does this by serializing or parsing fixed samples and comparing exact strings or fields.
 * Requests go out through Newtonsoft.Json, and page messages come in through System.Text.Json in
 * two passes. Exported file names are checked by pattern, the app token is read back with
 * JwtSecurityTokenHandler, and file writing is tried in a temp folder. The tests share no state.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TranslationChat;
using TranslationChat.Utils;
using Xunit;
using static LLMTasksHelper.TaskModel;
using static TranslationChat.TChatCommon;

namespace Tests.TranslationChat
{
    public class ContractTests
    {
        [Fact]
        public void CreateRequestGoesOutInTheServiceForm()
        {
            var request = new TChatRequest
            {
                hostDisplayName = "Amy",
                hostLanguage = TChatApi.LocalToTChatLanguage("zh-TW"),
                supportedLanguages = new[] { "zh_tw", "en" },
                userLimit = 5,
                createTChatAction = CreateTChatAction.New
            };
            // Properties come out in declaration order, and the enum goes out as its number, 1 for
            // New, not as its name. LocalToTChatLanguage turns the local zh-TW into the service
            // form zh_tw.
            Assert.Equal("{\"hostDisplayName\":\"Amy\",\"hostLanguage\":\"zh_tw\",\"supportedLanguages\":[\"zh_tw\",\"en\"],\"userLimit\":5,\"createTChatAction\":1}",
                JsonConvert.SerializeObject(request));
        }

        [Fact]
        public void ServiceAnswersAreRead()
        {
            var info = JsonConvert.DeserializeObject<TChatInfoResponse>("{\"status\":200,\"message\":\"ok\",\"data\":{\"id\":\"r9\",\"token\":\"tk\"}}");
            Assert.Equal((200, "ok", "r9", "tk"), (info.status, info.message, info.data.id, info.data.token));
            // A 403 answer with no data object still parses, with data left null, so code reading
            // data must check it first.
            Assert.Null(JsonConvert.DeserializeObject<TChatInfoResponse>("{\"status\":403,\"message\":\"continue?\"}").data);

            // The delete answer's data reaches the page as the service sent it.
            var deleted = JsonConvert.DeserializeObject<TResponse>("{\"status\":200,\"message\":\"\",\"data\":{\"messages\":[{\"a\":1}],\"x\":\"y\"}}");
            // Every field of data is kept, known or not, so putting it inside the chatData
            // envelope reproduces the service's JSON exactly.
            Assert.Equal("{\"type\":\"chatData\",\"data\":{\"messages\":[{\"a\":1}],\"x\":\"y\"}}",
                JsonConvert.SerializeObject(new { type = "chatData", data = deleted.data }));
        }

        [Fact]
        public void PageMessagesAreRead()
        {
            string inner = "{\"summary_rel\":\"S\",\"summary_fileName\":\"s.txt\",\"checklist_rel\":\"C\",\"checklist_fileName\":null,\"chatHistory_rel\":\"H\",\"chatHistory_fileName\":\"h.txt\",\"lang_id\":\"en\"}";
            // The page sends data as a JSON string nested inside the envelope, not as an object.
            // The envelope is read first, then msg.data is read as its own document.
            string posted = System.Text.Json.JsonSerializer.Serialize(new { type = "chatDownload", data = inner });
            var msg = System.Text.Json.JsonSerializer.Deserialize<WebviewMessage>(posted);
            Assert.Equal(WebviewMessageType.chatDownload.ToString(), msg.type);
            var result = System.Text.Json.JsonSerializer.Deserialize<ExportedChatDataResult>(msg.data);
            // A null file name comes through as null, not as an empty string.
            Assert.Equal(new[] { "S", "s.txt", "C", null, "H", "h.txt", "en" },
                new[] { result.summary_rel, result.summary_fileName, result.checklist_rel, result.checklist_fileName, result.chatHistory_rel, result.chatHistory_fileName, result.lang_id });
            // A message with no data field still parses and gives its type.
            Assert.Equal("closeChatroom", System.Text.Json.JsonSerializer.Deserialize<WebviewMessage>("{\"type\":\"closeChatroom\"}").type);
        }

        [Fact]
        public void ExportedFilesAreNamedByTypeTimeAndLanguage()
        {
            // The time part is 14 digits that change with the clock, so it is matched by pattern.
            // The type word and language code are fixed.
            Assert.Matches(new Regex(@"^\d{14}-MeetingMinutes-ja\.txt$"), ExportedChatData.GetExportedFileName(ExportedChatDataType.summary, "ja"));
            Assert.Matches(new Regex(@"^\d{14}-ToDoList-ja\.txt$"), ExportedChatData.GetExportedFileName(ExportedChatDataType.checklist, "ja"));
            Assert.Matches(new Regex(@"^\d{14}-ChatHistory-ja\.txt$"), ExportedChatData.GetExportedFileName(ExportedChatDataType.chatHistory, "ja"));
            // A type value outside the enum gives an empty name instead of an exception.
            Assert.Equal("", ExportedChatData.GetExportedFileName((ExportedChatDataType)99, "ja"));
        }

        [Fact]
        public void TokenCarriesTheAppValuesAndItsTimes()
        {
            string jwt = JwtUtil.GenerateJWT(new AppInfo { USER_ID = "9912345678", PLATFORM = "Windows", PRODUCT_NAME = "AiVoiceWriter", PRODUCT_VERSION = "v1.2.3" });
            var token = new JwtSecurityTokenHandler().ReadJwtToken(jwt);
            Assert.Equal("9912345678", token.Claims.Single(c => c.Type == "USER_ID").Value);
            Assert.Equal("Windows", token.Claims.Single(c => c.Type == "PLATFORM").Value);
            Assert.Equal("AiVoiceWriter", token.Claims.Single(c => c.Type == "PRODUCT_NAME").Value);
            Assert.Equal("v1.2.3", token.Claims.Single(c => c.Type == "PRODUCT_VERSION").Value);
            // The one-minute margin either way covers the test's own run time.
            Assert.InRange(token.IssuedAt, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.True(token.ValidTo > token.IssuedAt);
            // ReadJwtToken only parses, so claims and times can be read without a key. The header
            // records the algorithm as none.
            Assert.Equal("none", token.Header.Alg);
        }

        [Fact]
        public void WriteFileReplacesAFileAndThrowsWhereItCannotWrite()
        {
            // A fresh folder for each run means the first write never meets an a.txt from an
            // earlier run.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            FileManager.WriteFile("old", dir, "a.txt");
            // The second write replaces the content instead of appending, and the non-ASCII text
            // must read back unchanged.
            FileManager.WriteFile("中文 text", dir, "a.txt");
            Assert.Equal("中文 text", File.ReadAllText(Path.Combine(dir, "a.txt")));
            // Writing into a folder that does not exist throws some IOException subtype.
            Assert.ThrowsAny<IOException>(() => FileManager.WriteFile("x", Path.Combine(dir, "missing"), "a.txt"));
        }
    }
}
