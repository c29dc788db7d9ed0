/*
 * Builds an export file name from the current local time as yyyyMMddHHmmss, a label chosen by the
 * data type, and the language. For example, summary with "en" gives a name ending in
 * "-MeetingMinutes-en.txt"; any other type gives an empty string.
 */
using System;

namespace TranslationChat
{
    internal class ExportedChatData
    {
        public static string GetExportedFileName(ExportedChatDataType type, string lang)
        {
            switch (type)
            {
                case ExportedChatDataType.summary:
                    return $"{DateTime.Now:yyyyMMddHHmmss}-MeetingMinutes-{lang}.txt";
                case ExportedChatDataType.checklist:
                    return $"{DateTime.Now:yyyyMMddHHmmss}-ToDoList-{lang}.txt";
                case ExportedChatDataType.chatHistory:
                    return $"{DateTime.Now:yyyyMMddHHmmss}-ChatHistory-{lang}.txt";
                default:
                    return "";
            }
        }

    }
}
