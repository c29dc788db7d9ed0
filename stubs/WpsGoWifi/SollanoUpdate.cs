// Stands in for Sollano.Update, the live-update SDK. There is no update server here: Start
// reports an update already downloaded into m_FilePath\PPUpdate (update.ini and the setup file
// it names) as downloaded, and otherwise that the server cannot be reached.
//
// update.ini:
//   [Update]
//   Version=123
//   File=Setup.exe
//   [Message]
//   1033=Release note shown for this LCID
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Sollano.Update
{
    public class Class_PPLiveUpdate
    {
        public const int DEFINE_RETCODE_ERR_UNKNOW = -1;
        public const int DEFINE_RETCODE_ERR_MUTEX = -2;
        public const int DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR = -4;
        public const int DEFINE_RETCODE_ERR_APP_ABOUT = -5;
        public const int DEFINE_RETCODE_OK_NOUPDATE = 1;
        public const int DEFINE_RETCODE_OK_SVRBUSY = 2;
        public const int DEFINE_RETCODE_OK_DOWNLOADING = 3;
        public const int DEFINE_RETCODE_OK_DOWNLOAD_OK = 4;
        public const int DEFINE_RETCODE_OK_EXEKILLED = 5;

        private const string INI_NAME = "update.ini";

        public string m_ID;
        public string m_Version;
        public string m_ConsolePPUpdateExe;
        public string m_FilePath;

        private volatile bool stopped;

        public delegate void PPliveUpdateDelegate(object sender, int iRetCode);

        public event PPliveUpdateDelegate ProcessReturnEvent;

        /// <summary>
        /// Returns 1 at once; the result follows through ProcessReturnEvent on a worker thread
        /// unless Stop comes first.
        /// </summary>
        public int Start(string mutexKey)
        {
            stopped = false;
            Task.Run(() =>
            {
                int code = File.Exists(GetIniFileName()) && File.Exists(GetUpdateFileName())
                    ? DEFINE_RETCODE_OK_DOWNLOAD_OK
                    : DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR;
                if (!stopped)
                    ProcessReturnEvent?.Invoke(this, code);
            });
            return 1;
        }

        public void Stop()
        {
            stopped = true;
        }

        public string GetIniFileName()
        {
            return Path.Combine(m_FilePath ?? string.Empty, "PPUpdate", INI_NAME);
        }

        /// <summary>
        /// The setup file that the ini names, beside the ini; null without one.
        /// </summary>
        public string GetUpdateFileName()
        {
            string file = GetIniInfo(GetIniFileName())?.m_File;
            return string.IsNullOrEmpty(file) ? null : Path.Combine(Path.GetDirectoryName(GetIniFileName()), file);
        }

        /// <summary>
        /// Null when the ini cannot be read.
        /// </summary>
        public Class_Update_Ini GetIniInfo(string iniFileName)
        {
            try
            {
                var ini = new Class_Update_Ini();
                string section = null;
                foreach (string raw in File.ReadAllLines(iniFileName))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (eq <= 0)
                        continue;
                    string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                    if (section == "Message")
                        ini.m_MessageLst.datas.Add(new Class_Update_Ini.MessageData { language_code = key, memo = value });
                    else if (section == "Update" && key == "Version")
                        ini.m_Version = value;
                    else if (section == "Update" && key == "File")
                        ini.m_File = value;
                }
                return ini;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class Class_Update_Ini
    {
        public string m_Version = string.Empty;
        public string m_File;
        public MessageList m_MessageLst = new MessageList();

        public class MessageList
        {
            public List<MessageData> datas = new List<MessageData>();
        }

        public class MessageData
        {
            public string memo;
            public string language_code;
        }
    }
}
