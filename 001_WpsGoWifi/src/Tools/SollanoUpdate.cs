/*
 * Runs the background auto-update check through Sollano.Update.Class_PPLiveUpdate. RunUpdate
 * stores the paths and a callback, then calls Update. Update stops early unless AutoUpdate is on
 * and NextUpdateTime has passed; otherwise it configures a new updater and starts it under a
 * product-and-version mutex key. Results arrive later in m_Update_ProcessReturnEvent. "No update"
 * and "server busy" move the next check one or two days ahead. A finished download picks the
 * localized release note and passes it to the callback. "Can't connect" schedules a timed retry
 * that calls RunUpdate again. Abort stops a pending retry and the updater.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Timers;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Tools
{
    class SollanoUpdate
    {
        string m_ExecutablePath = null;
        string m_UpdateFilePath = null;
        /// <summary>
        /// Language code used to find the English release note when none matches the UI language.
        /// </summary>
        const int WCUI_CHARSET_ENG = 1033;
        const string PRODUCT_CODE = "AIVWIN";
        const int MAX_RETRY_COUNT = 5;
        /// <summary>
        /// Static, so the retry limit is counted across every instance for the life of the process.
        /// Nothing in this class resets it.
        /// </summary>
        static int m_RetryCount = 0;
        System.Timers.Timer m_RetryTimer = null;
        Sollano.Update.Class_PPLiveUpdate m_Update = null;
        string m_mutexKey;
        UpdateReturnDelegate m_UpdateReturn = null;

        public void RunUpdate(string executablePath, string updateFilePath, UpdateReturnDelegate updateReturn)
        {
            m_ExecutablePath = executablePath;
            m_UpdateFilePath = updateFilePath;
            m_UpdateReturn = updateReturn;
            Update();
        }

        // 更新功能相關的 function call 流程為:
        // Update() -> m_Update_ProcessReturnEvent() -> OnRetryTimedEvent() -> Update()
        // Update():
        // 來自 RunUpdate()
        // 或 OnRetryTimedEvent() 當判斷更新程式尚未釋放會重置再 update 一次
        private void Update()
        {
            // Both gates also apply to timer-driven retries. For example, if NextUpdateTime is
            // later than now, comparison is negative and nothing starts.
            if (!Settings.Default.AutoUpdate)
                return;

            int comparison = DateTime.Compare(DateTime.Now, Settings.Default.NextUpdateTime);
            if (comparison < 0)
                return;
            
            WriteLog("Update...", LOG_LEVEL.LL_TRACE_LOG);
            
            // A new updater is created on every run, and the result handler is attached to that
            // new instance. The earlier m_Update reference is replaced, and Abort stops only the
            // latest one.
            m_Update = new Sollano.Update.Class_PPLiveUpdate();
            
            if (null != m_Update)
            {
                // The executable path is concatenated directly, so it must already end with a path
                // separator for the AutoUpdate folder to resolve under it.
                string ConsolePPUpdateExe = m_ExecutablePath + "AutoUpdate\\ConsolePPUpdate.exe";
                WriteLog("m_ConsolePPUpdateExe = " + ConsolePPUpdateExe, LOG_LEVEL.LL_TRACE_LOG);
                
                m_Update.m_ID = PRODUCT_CODE;    // 產品型號代碼為必填欄位
                WriteLog("m_ID = " + m_Update.m_ID, LOG_LEVEL.LL_TRACE_LOG);
                
                m_Update.m_Version = SystemInfo.GetUpdateVersionInfo();  //產品版本號碼 為必填欄位
                WriteLog("m_Version = " + m_Update.m_Version, LOG_LEVEL.LL_TRACE_LOG);
               
                m_Update.m_ConsolePPUpdateExe = ConsolePPUpdateExe; // ConsolePPUpdate.exe 位置
                m_Update.m_FilePath = m_UpdateFilePath;   // 指定將更新時下載的檔案放哪裡,SDK 會自己在後面加上 PPUpdate
                WriteLog("m_FilePath = " + m_UpdateFilePath, LOG_LEVEL.LL_TRACE_LOG);
                
                // callback function when process retrun, 因為 m_Update 已無指定呼叫的 delegate 所以這個為必要的 function
                m_Update.ProcessReturnEvent += new Sollano.Update.Class_PPLiveUpdate.PPliveUpdateDelegate(m_Update_ProcessReturnEvent);
                
                // The key is the product code, an underscore and the version string, so runs of
                // the same product version share one key.
                m_mutexKey = m_Update.m_ID + "_" + m_Update.m_Version;
                WriteLog("mutexKey = " + m_mutexKey, LOG_LEVEL.LL_TRACE_LOG);
                
                try
                {
                    // A return value other than 1 is only logged. The actual outcome is reported
                    // later through ProcessReturnEvent.
                    int retval = m_Update.Start(m_mutexKey);
                    if (1 != retval)
                    {
                        WriteLog("m_Update.Start(m_mutexKey) code=" + retval.ToString(), LOG_LEVEL.LL_SERIOUS_ERROR);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Class_PPLiveUpdate start error: " + ex, LOG_LEVEL.LL_SERIOUS_ERROR);
                }
            }

            WriteLog("Update...done.", LOG_LEVEL.LL_TRACE_LOG);
        }

        private void m_Update_ProcessReturnEvent(object sender, int iRetCode)
        {
            // If auto update was switched off after the check started, the result is ignored
            // completely: no schedule change, no popup and no retry.
            if (!Settings.Default.AutoUpdate)
                return;

            // Several branches accept both the SDK constant and a raw negative literal, so either
            // form of the code is handled the same way.
            if ((Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW == iRetCode) ||
                (-1 == iRetCode))
            {
                // 因為有地方判斷 -1, 測試及原則都應該不可能發生才對
                WriteLog("DEFINE_RETCODE_ERR_UNKNOW", LOG_LEVEL.LL_SERIOUS_ERROR);
            }
            else if ((Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_ERR_MUTEX == iRetCode) ||
                     (-2 == iRetCode))
            {
                WriteLog("DEFINE_RETCODE_ERR_MUTEX", LOG_LEVEL.LL_SERIOUS_ERROR);
            }
            else if ((Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_ERR_APP_ABOUT == iRetCode) ||
                     (-5 == iRetCode))
            {
                // 因為有地方判斷 -5, 測試及原則都應該不可能發生才對
                WriteLog("DEFINE_RETCODE_ERR_APP_ABOUT", LOG_LEVEL.LL_SERIOUS_ERROR);
            }
            else if (Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_OK_NOUPDATE == iRetCode)
            {
                // 這個判斷應是正常的更新流程,就算失敗了也不能顯示給使用者看到
                WriteLog("DEFINE_RETCODE_OK_NOUPDATE", LOG_LEVEL.LL_SUB_FUNC);
                // The download folder is deleted only for the no-update result. The busy case
                // below keeps it.
                SetNextUpdateDay(); // 檢視更新完畢, 1~2 天後再更新
                DelFile();  // 刪除暫存檔
            }
            else if (Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_OK_SVRBUSY == iRetCode)
            {
                WriteLog("DEFINE_RETCODE_OK_SVRBUSY", LOG_LEVEL.LL_SUB_FUNC);
                SetNextUpdateDay(); // 檢視更新完畢, 1~2 天後再更新
            }
            else if (Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOADING == iRetCode)
            {
                WriteLog("DEFINE_RETCODE_OK_DOWNLOADING", LOG_LEVEL.LL_SUB_FUNC);
                // 例外處理應該不用防, 發生機率幾乎為 0
            }
            else if (Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOAD_OK == iRetCode)
            {
                // The download result is only acted on when a callback was given. Without one,
                // even the failure log below is skipped.
                if (null != m_UpdateReturn)
                {
                    // The sender is the updater that raised the event; it supplies the INI file
                    // describing the release and the downloaded setup file name.
                    Sollano.Update.Class_PPLiveUpdate pPLiveUpdate = (Sollano.Update.Class_PPLiveUpdate)sender;
                    string updateIniFileName = pPLiveUpdate.GetIniFileName();
                    Sollano.Update.Class_Update_Ini UpdateIniInfo = pPLiveUpdate.GetIniInfo(updateIniFileName);
                    if (null != UpdateIniInfo)
                    {
                        // Get the setup.exe file name
                        string updateFileName = pPLiveUpdate.GetUpdateFileName();
                        if (File.Exists(updateFileName))
                        {
                            if (UpdateIniInfo.m_MessageLst != null && 
                                UpdateIniInfo.m_MessageLst.datas != null)
                            {
                                int messageCount = UpdateIniInfo.m_MessageLst.datas.Count;
                                if (messageCount > 0)
                                {
                                    // initialize first
                                    string tmpMessage = UpdateIniInfo.m_MessageLst.datas[0].memo;
                                    // Note selection order: first an entry matching the UI
                                    // language (the last match wins), then an English entry, then
                                    // entry 0 if the chosen memo is empty. Example: with entries
                                    // coded 1028 and 1033 and a UI language of 1041, nothing
                                    // matches, so the English pass picks the 1033 memo.
                                    int UIlanguageCode = SystemInfo.GetUiLanguage();
                                    int iLanguageCode;
                                    bool bCheckLanguage = false;
                                    for (int cnt = 0; cnt < messageCount; cnt++)
                                    {
                                        // language_code is a string, so it is converted to int
                                        // before comparing it with GetUiLanguage.
                                        iLanguageCode = (int)new Int32Converter().ConvertFromString(UpdateIniInfo.m_MessageLst.datas[cnt].language_code);
                                        if (UIlanguageCode == iLanguageCode)
                                        {
                                            tmpMessage = UpdateIniInfo.m_MessageLst.datas[cnt].memo;
                                            bCheckLanguage = true;
                                        }
                                    }

                                    // else return English
                                    if (!bCheckLanguage)
                                    {
                                        for (int cnt = 0; cnt < messageCount; cnt++)
                                        {
                                            iLanguageCode = (int)new Int32Converter().ConvertFromString(UpdateIniInfo.m_MessageLst.datas[cnt].language_code);
                                            if (WCUI_CHARSET_ENG == iLanguageCode)
                                            {
                                                tmpMessage = UpdateIniInfo.m_MessageLst.datas[cnt].memo;
                                            }
                                        }

                                        // last resort
                                        if (0 == tmpMessage.Length)
                                            tmpMessage = UpdateIniInfo.m_MessageLst.datas[0].memo;
                                    }

                                    // get display version
                                    string version = GetVersion(UpdateIniInfo.m_Version);

                                    // pop up info to user
                                    m_UpdateReturn(tmpMessage, updateFileName, version);
                                    // Returning here skips the failure log. A null INI, a missing
                                    // setup file or an empty message list all fall through to that
                                    // log instead.
                                    return;
                                }
                            }
                        }
                    }

                    WriteLog("DEFINE_RETCODE_OK_DOWNLOAD_OK, read file fail!", LOG_LEVEL.LL_SERIOUS_ERROR);
                }
            }
            else if ((Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR == iRetCode) ||
                     (-4 == iRetCode))
            {
                WriteLog("DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR", LOG_LEVEL.LL_SERIOUS_ERROR);
                // Only the connection failure triggers a retry. The other error codes are logged
                // and leave the schedule unchanged.
                Retry();
            }
            else if (Sollano.Update.Class_PPLiveUpdate.DEFINE_RETCODE_OK_EXEKILLED == iRetCode)
            {
                // never happend
                WriteLog("DEFINE_RETCODE_OK_EXEKILLED", LOG_LEVEL.LL_SUB_FUNC);
            }
            else
            {
                WriteLog("ProcessReturnEvent unhandled code:" + iRetCode.ToString(), LOG_LEVEL.LL_SUB_FUNC);
            }
        }

        private void Retry()
        {
            // Once MAX_RETRY_COUNT retries have been used, further failures schedule the next
            // check one or two days out instead of retrying.
            if (m_RetryCount < MAX_RETRY_COUNT)
            {
                // The timer and its Elapsed handler are created once, so repeated retries do not
                // attach the handler twice.
                if(m_RetryTimer == null)
                {
                    m_RetryTimer = new System.Timers.Timer();
                    m_RetryTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnRetryTimedEvent);
                }

                Random ran = new Random();
                int rand = ran.Next(1, 11);
                // Next(1, 11) returns 1 to 10, so the delay is 60,000 to 600,000 ms. For example,
                // rand = 4 waits 240,000 ms, which is 4 minutes.
                m_RetryTimer.Interval = 60000 * rand; // 1~10 mins
                m_RetryTimer.Enabled = true;
                m_RetryTimer.Start();
                m_RetryCount++;
            }
            else
            {
                SetNextUpdateDay();
            }
        }

        private void OnRetryTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Disabling the timer first makes each Retry fire only once. System.Timers.Timer
            // raises Elapsed on a thread-pool thread, so the re-run starts off the UI thread.
            m_RetryTimer.Enabled = false;
            m_RetryTimer.Stop();
            if (!Settings.Default.AutoUpdate)
                return;
            // Re-enters the whole flow with the stored values, and Update still checks AutoUpdate
            // and NextUpdateTime.
            RunUpdate(m_ExecutablePath, m_UpdateFilePath, m_UpdateReturn);
        }

        private static void SetNextUpdateDay()
        {
            Random ran = new Random();
            // Next(1, 3) returns 1 or 2, so the next check is one or two days from now. Save
            // persists it across restarts.
            int rand = ran.Next(1, 3);
            DateTime nextUpdateTime = DateTime.Now.AddDays(rand);
            Settings.Default.NextUpdateTime = nextUpdateTime;
            Settings.Default.Save();
        }

        public void Abort()
        {
            try
            {
                if (m_RetryTimer != null)
                {
                    m_RetryTimer.Enabled = false;
                    m_RetryTimer.Stop();
                }
                // Stop is called only if an updater was ever created.
                m_Update?.Stop();
            }
            catch (Exception ex)
            {
                WriteLog("Abort() error: " + ex.Message, LOG_LEVEL.LL_SERIOUS_ERROR);
            }
        }

        private void DelFile()
        {
            try
            {
                // Removes the download folder recursively with all its contents. Errors are logged
                // so the result handler continues.
                if (Directory.Exists(m_UpdateFilePath))
                {
                    Directory.Delete(m_UpdateFilePath, true);
                }
            }
            catch (Exception ex)
            {
                WriteLog("DelFile() error: " + ex.Message, LOG_LEVEL.LL_SERIOUS_ERROR);
            }
        }

        private static string GetVersion(string rawVersion)
        { 
            string str = "v";
            for (int i = 0; i < rawVersion.Length; ++i)
            {
                str += rawVersion[i];
                if (i < rawVersion.Length - 1)
                    str += ".";
            }
            return str;
        }

        private static void WriteLog(string log, LOG_LEVEL level)
        {
            Logger.WriteLog("AutoUpdate", level, log);
        }

        /// <summary>
        /// The arguments are the release note, the setup file path and the display version, in the
        /// same order as the SollaNoUpdateDlg constructor.
        /// </summary>
        public delegate void UpdateReturnDelegate(string tmpMessage, string setupFilePath, string version);
    }
}
