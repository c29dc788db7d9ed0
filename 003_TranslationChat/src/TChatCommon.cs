namespace TranslationChat
{
    internal static class TChatCommon
    {
        /// <summary>
        /// Answer of the room service's delete call; data is the chat data, kept as the service
        /// sent it so it can be handed on to the page.
        /// </summary>
        internal class TResponse
        {
            public int status;
            public string message;
            public object data;
        }
    }

    /// <summary>
    /// Answer of the create call. The client reads the JSON status, not the HTTP status.
    /// </summary>
    internal class TChatInfoResponse
    {
        public int status;
        public string message;
        public TChatInfo data;

        internal class TChatInfo
        {
            public string id;
            /// <summary>The room token; the room page and the delete call use it.</summary>
            public string token;
        }
    }

    /// <summary>
    /// None only checks whether a new room may be made (202) or an earlier one continued (403).
    /// </summary>
    internal enum CreateTChatAction
    {
        None,
        New,
        Continue,
    }

    internal class RoomInfo
    {
        public string RoomId { get; set; }
        public string Token { get; set; }
    }
}
