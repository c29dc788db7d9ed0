/*
 * Writes two executables embedded as resources into a folder, TwainCallerTest.exe at its top and
 * Listdlls.exe in its comm subfolder. It returns true on success. On any failure it returns false
 * with the exception message.
 */
using System;
using System.IO;

namespace LogAnalyzer
{
    internal static class ExtractResouce
    {
        static byte[] GetTwainCallerTestExe()
        {
            
            return Properties.Resources.TwainCallerTestApp;
        }

        static byte[] GetListDllExe()
        {

            return Properties.Resources.Listdlls;
        }

        /// <summary>
        /// folder is joined by plain concatenation, so it must end with a separator. For example,
        /// C:\Tools\ gives C:\Tools\TwainCallerTest.exe and C:\Tools\comm\Listdlls.exe. A null
        /// folder gives paths relative to the working directory.
        /// </summary>
        public static bool ExtractExes(string? folder, out string errorMessage)
        {
            string twainPath = folder + @"TwainCallerTest.exe";
            string listdllPath = folder + @"comm\Listdlls.exe";

            try
            {

                if (File.Exists(twainPath))
                    File.Delete(twainPath);
                using (FileStream fs = new(twainPath, FileMode.Create, FileAccess.Write))
                {
                    byte[] bytes = GetTwainCallerTestExe();
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }

                // The comm subfolder must already exist, or this throws; TwainCallerTest.exe has
                // been written by then and is left in place.
                using (FileStream fs = new(listdllPath, FileMode.Create, FileAccess.Write))
                {
                    byte[] bytes = GetListDllExe();
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }

                // On success errorMessage is null, so callers check the return value rather than
                // the message.
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                errorMessage = ex.Message;
                return false;
            }
        }
    }
}
