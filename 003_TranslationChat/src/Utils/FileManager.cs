using System;
using System.IO;
using Microsoft.Win32;

namespace TranslationChat.Utils
{
    internal static class FileManager
    {
        /// <summary>
        /// Null when cancelled; error is set when the dialog failed.
        /// </summary>
        public static string OpenFolderBrowser(out string error)
        {
            error = null;
            try
            {
                OpenFolderDialog dialog = new OpenFolderDialog();
                return dialog.ShowDialog() == true ? dialog.FolderName : null;
            }
            catch (Exception ex)
            {
                error = "OpenFolderBrowser() error: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Writes content as fileName in folder, replacing an existing file. Throws on failure.
        /// </summary>
        public static void WriteFile(string content, string folder, string fileName)
        {
            File.WriteAllText(Path.Combine(folder, fileName), content);
        }
    }
}
