namespace TranslationChat
{
    /// <summary>
    /// A message the room page posts as an object; read with System.Text.Json, so the names are
    /// the page's. For chatDownload, data is the JSON text of an ExportedChatDataResult.
    /// </summary>
    internal class WebviewMessage
    {
        public string type { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// The member names are the page's type strings.
    /// </summary>
    internal enum WebviewMessageType
    {
        closeChatroom,
        startDownloading,
        chatDownload,
    }

    internal enum ExportedChatDataType
    {
        summary,
        checklist,
        chatHistory,
    }
}

namespace LLMTasksHelper
{
    /// <summary>
    /// Results of the room's language-model tasks as the page hands them over.
    /// </summary>
    internal static class TaskModel
    {
        /// <summary>
        /// Read with System.Text.Json: public properties with the page's names. *_rel is the text
        /// of a file, *_fileName its optional name, lang_id goes into generated names.
        /// </summary>
        internal class ExportedChatDataResult
        {
            public string summary_rel { get; set; }
            public string summary_fileName { get; set; }
            public string checklist_rel { get; set; }
            public string checklist_fileName { get; set; }
            public string chatHistory_rel { get; set; }
            public string chatHistory_fileName { get; set; }
            public string lang_id { get; set; }
        }
    }
}

namespace LLMTasksHelper.Translate
{
}
