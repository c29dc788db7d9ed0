/*
 * Wraps the chat-room service's HTTP API: create a room (POST with a bearer token), read a room
 * (GET with no auth header) and delete a room (DELETE with a token), all under
 * /voice-writer/api/tchat. The base address is fixed at construction from the ServiceAddress
 * setting or the test/production constant. One HttpClient is shared by every call and released by
 * Dispose. Exceptions from transport, status checks or JSON parsing come back as a response object
 * with status 400 and the exception message, so callers must check status rather than catch.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows;
using static TranslationChat.TChatCommon;
using WpsGoWifi.Translate;

namespace TranslationChat
{
    internal class TChatApi : IDisposable
    {
        private const string TEST_ENDPOINT = "https://ai-test.chat-service.example";
        private const string PRODUNTION_ENDPOINT = "https://ai.chat-service.example";
        /// <summary>
        /// Read once in the constructor, so changing ServiceAddress later does not affect an
        /// existing instance.
        /// </summary>
        public readonly string ENDPOINT;

        private readonly HttpClient client = new HttpClient();
        public TChatApi(bool isTest)
        {
            // The ServiceAddress setting, when set, is used instead of both endpoints (e.g. a room
            // service on this machine).
            ENDPOINT = string.IsNullOrEmpty(Properties.Settings.Default.ServiceAddress)
                ? (isTest ? TEST_ENDPOINT : PRODUNTION_ENDPOINT) : Properties.Settings.Default.ServiceAddress;
        }

        public async Task<TChatInfoResponse> CreateTChat(TChatRequest param, string token)
        {
            string url = ENDPOINT + "/voice-writer/api/tchat";
            string jsonRequest = JsonConvert.SerializeObject(param);
            var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
            // StringContent with an encoding adds a charset parameter; this replaces the header
            // with a plain "application/json".
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    request.Content = content;
                    request.Headers.Accept.Clear();
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // There is no status check here, so an error response with a JSON body is
                    // deserialized like a success, and the server's own status and message reach
                    // the caller.
                    using (var response = await client.SendAsync(request))
                    {
                        string jsonResponse = await response.Content.ReadAsStringAsync();

                        // An empty body is reported as a 404 response rather than passed to the
                        // deserializer.
                        if (string.IsNullOrEmpty(jsonResponse))
                        {
                            return new TChatInfoResponse()
                            {
                                status = (int)HttpStatusCode.NotFound,
                                message = "No data from request.",
                                data = null
                            };
                        }

                        var chatInfoResponse = JsonConvert.DeserializeObject<TChatInfoResponse>(jsonResponse);

                        return chatInfoResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new TChatInfoResponse()
                {
                    status = (int)HttpStatusCode.BadRequest,
                    message = ex.Message,
                    data = null
                };
            }
        }

        public async Task<TChatInfoResponse> GetTChat(string id)
        {
            // The id is appended without escaping. No token is sent, unlike create and delete.
            string url = ENDPOINT + "/voice-writer/api/tchat/" + id;

            try
            {
                using (var response = await client.GetAsync(url))
                {
                    // A non-2xx status throws here, and the catch turns it into a 400 response
                    // with the exception message.
                    response.EnsureSuccessStatusCode();
                    string jsonResponse = await response.Content.ReadAsStringAsync();

                    var chatInfoResponse = JsonConvert.DeserializeObject<TChatInfoResponse>(jsonResponse);

                    return chatInfoResponse;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new TChatInfoResponse()
                {
                    status = (int)HttpStatusCode.BadRequest,
                    message = ex.Message,
                    data = null
                };
            }
        }

        public async Task<TResponse> DeleteTChat(string id, string token)
        {
            string url = ENDPOINT + "/voice-writer/api/tchat/" + id;

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Delete, url))
                {
                    request.Headers.Accept.Clear();
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    using (var response = await client.SendAsync(request))
                    {
                        response.EnsureSuccessStatusCode();
                        string jsonResponse = await response.Content.ReadAsStringAsync();

                        // Parsed as the general TResponse, not the room info type.
                        var chatInfoResponse = JsonConvert.DeserializeObject<TResponse>(jsonResponse);
                        return chatInfoResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new TResponse()
                {
                    status = (int)HttpStatusCode.BadRequest,
                    message = ex.Message,
                    data = null
                };
            }
        }

        /// <summary>
        /// Lowercases and swaps hyphens for underscores, e.g. "en-US" to "en_us"; null or empty
        /// input returns null.
        /// </summary>
        public static string LocalToTChatLanguage(string locale)
        {
            if (string.IsNullOrEmpty(locale))
                return null;
            locale = locale.ToLowerInvariant();
            locale =locale.Replace('-', '_');
            return locale;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// Request body for CreateTChat. Newtonsoft serializes these public fields under their own
    /// names. ToString lists every field, with supportedLanguages joined by ";" or shown as null.
    /// </summary>
    internal class TChatRequest
    {
        public string hostDisplayName;
        public string hostLanguage;
        public string[] supportedLanguages;
        public int userLimit;
        public CreateTChatAction createTChatAction;
        public override string ToString()
        {
            if(supportedLanguages == null)
                return $"hostDisplayName={hostDisplayName}, hostLanguage={hostLanguage}, userLimit={userLimit}, supportedLanguages=null, action={createTChatAction}.";
            else
                return $"hostDisplayName={hostDisplayName}, hostLanguage={hostLanguage}, userLimit={userLimit}, supportedLanguages={string.Join(";", supportedLanguages)}, action={createTChatAction}.";
        }
    }
}
