/*
 * Writes timestamped log lines either to a console or to daily files named per caller under the
 * local application data folder, filtered by a level kept in the current user's registry. It also
 * builds command packets for the pen and runs the startup splash window. Logger reads the registry
 * level into a static cache on first use, and WriteLevel refreshes that cache. Each Packet factory
 * sets a command and a body, and ToUsbPacket wraps the body as a JSON string. The splash window's
 * Loaded handler runs the startup steps in a fixed order, stores a pre-rendered QR code image and
 * closes itself.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Security.Principal;
using System.Windows;
using System.Globalization;
using System.Windows.Media.Animation;

namespace WpsGoWifi
{
    public static class Logger
    {
        /// <summary>
        /// Relative folder, appended to the user's LocalApplicationData folder in the static
        /// constructor.
        /// </summary>
        private const string LOGPATH = @"SollaNo\Ai VoiceWriter\Log\";
        internal const string SUB_KEY_PATH = @"SOFTWARE\SollaNo\Ai VoiceWriter";

        /// <summary>
        /// Serializes appends so concurrent callers do not open the same daily file at once.
        /// </summary>
        private static readonly object m_sLockFlag;
        // 暂时储存log等级, 避免每次都读取注册表
        private static int _log_level = 0;
        /// <summary>
        /// Set by InitConsole. When true, WriteLog prints every message to the console regardless
        /// of level and writes no file.
        /// </summary>
        private static bool isWriteToConsole = false;
        private static readonly string logPath;

        static Logger()
        {
            m_sLockFlag = new object();

            try {
                logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LOGPATH);
            } catch(Exception ex) {
                Console.WriteLine(ex);
            }
        }

        public static string GetLogPath()
        {
            return logPath;
        }

        public static void WriteLog(string fileName, LOG_LEVEL level, string log)
        {
            if (isWriteToConsole) {
                // 在Console纪录log
                string dateStr = DateTime.Now.ToString("HH:mm:ss:fff", System.Globalization.CultureInfo.InvariantCulture);
                Console.WriteLine(string.Format("[{0}] ({1}) {2}", dateStr, (int)level, log));
            }
            // 检查是否需要写log
            else if (IsNeedWritelog(level)) {
                if (!Directory.Exists(logPath)) {
                    Directory.CreateDirectory(logPath);
                }

                // The name picks the file. "ADB" has no extension, so it becomes ADB followed by
                // the current yyyyMMdd and .log, giving one file per name per day. A name that has
                // an extension keeps it.
                string logFileName = Path.GetFileNameWithoutExtension(fileName);
                string logFileExtensionName = Path.GetExtension(fileName);
                if (string.IsNullOrEmpty(logFileExtensionName))
                    logFileExtensionName = ".log";
                string dateString = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                string logFullPath = Path.Combine(Logger.logPath, logFileName + dateString + logFileExtensionName);
                lock (m_sLockFlag) {
                    try {
                        // Each call opens the file, appends one line and closes it. Failures are
                        // swallowed, so a file that is locked or cannot be written loses the
                        // message without affecting the caller.
                        using (StreamWriter fs = File.AppendText(logFullPath)) {
                            DateTime now = DateTime.Now;
                            string timeString = now.ToString("yyyy/MM/dd HH:mm:ss:fff", System.Globalization.CultureInfo.InvariantCulture);
                            // File lines show the level by its enum name, while console lines show
                            // its number.
                            fs.WriteLine(string.Format("[{0}] ({1}) {2}", timeString, level, log));
                        }
                    } catch {
                    }
                }
            }
        }

        // 检查是否需要写log
        private static bool IsNeedWritelog(LOG_LEVEL iLevel)
        {
            // The first check reads the registry, and later checks use the cache. A message passes
            // when its numeric level is at most the configured one, so a higher configured number
            // lets more messages through.
            if (_log_level == 0)
                _log_level = (int)GetLogLevel();
            if ((int)iLevel > _log_level)
                return false;
            return true;
        }

        //------------------------------------------------
        // 获取当时log等级
        //------------------------------------------------
        public static LOG_LEVEL GetLogLevelNow()
        {
            // Clamps the cache into 1 to 4 before casting. Before anything has loaded, the cache
            // is 0, which reports LL_SERIOUS_ERROR rather than the registry value.
            if (_log_level > 4)
                return LOG_LEVEL.LL_TRACE_LOG;
            else if (_log_level < 1)
                return LOG_LEVEL.LL_SERIOUS_ERROR;
            else
                return (LOG_LEVEL)_log_level;
        }

        //------------------------------------------------
        // 获取log等级
        //------------------------------------------------
        public static LOG_LEVEL GetLogLevel()
        {
            int iLev = 0;
            try {
                RegistryKey pRegKey = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (pRegKey != null) {
                    object pLogLevel = pRegKey.GetValue("LogLevel");
                    if (pLogLevel != null) {
                        // Only a DWORD value is used. A missing key, a missing value, another
                        // value type or a read error all leave 0.
                        if (pRegKey.GetValueKind("LogLevel") != RegistryValueKind.DWord) {
                            iLev = 0;
                        }
                        else {
                            iLev = Convert.ToInt32(pLogLevel);
                        }
                    }
                    else {
                        iLev = 0;
                    }
                    pRegKey.Close();
                    pRegKey.Dispose();
                    pRegKey = null;
                }
            } catch  {
            }

            // 0 and any number outside 1 to 4 become 2; for example, a stored 7 gives 2. The
            // result is always in 1 to 4.
            iLev = (iLev == 0) ? 2 : iLev;
            if (iLev > 4 || iLev < 1)
                iLev = 2;
            return (LOG_LEVEL)iLev;
        }

        //------------------------------------------------
        // 设定Log等级
        //------------------------------------------------
        public static bool WriteLevel(LOG_LEVEL level = LOG_LEVEL.LL_SUB_FUNC)
        {
            // Levels outside 1 to 4 are rejected before the registry is touched. The cache is
            // updated only after a successful write, so a failed write keeps the current filter.
            int iLev = (int)level;
            if (iLev > 4 || iLev < 1)
                return false;

            try {
                // Opened writable. When the key is absent it is created instead, and any exception
                // returns false.
                RegistryKey pRegKey = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH, true);
                if (pRegKey != null) {
                    pRegKey.SetValue("LogLevel", iLev);
                    pRegKey.Close();
                    pRegKey.Dispose();
                    pRegKey = null;
                }
                else {
                    pRegKey = Registry.CurrentUser.CreateSubKey(SUB_KEY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (pRegKey != null) {
                        pRegKey.SetValue("LogLevel", iLev);
                        pRegKey.Close();
                        pRegKey.Dispose();
                        pRegKey = null;
                    }
                    else
                        return false;
                }
            } catch  {
                return false;
            }

            _log_level = iLev;
            return true;
        }


        //------------------------------------------------
        // 若log level不存在写入预设log等级
        //------------------------------------------------
        public static bool TrySetDefaultLogLevel()
        {
            // Valid only when the value exists, is a DWORD and is 1 to 4. Otherwise the default
            // LL_SUB_FUNC is written through WriteLevel, which also sets the cache.
            bool valid = false;
            try {
                RegistryKey pRegKey = Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (pRegKey != null) {
                    object pLogLevel = pRegKey.GetValue("LogLevel");
                    if (pLogLevel != null) {
                        if (pRegKey.GetValueKind("LogLevel") == RegistryValueKind.DWord) {
                            int number = Convert.ToInt32(pLogLevel);
                            if (number > 0 && number <= 4)
                                valid = true;
                        }
                    }
                    pRegKey.Close();
                    pRegKey.Dispose();
                }
            } catch  {
            }

            if (valid == true)
                return true;

            // 储存预设的loglevel到registry
            return WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
        }

        public static bool InitConsole()
        {
            // Returns true only when a new console had to be allocated. Attaching to an existing
            // console also turns on console output but returns false.
            bool isConsoleAttached = Win32.AttachConsole(-1);
            if (!isConsoleAttached) {
                isWriteToConsole = Win32.AllocConsole();
                return isWriteToConsole;
            }
            else {
                isWriteToConsole = true;
            }

            return false;
        }

        public static void FreeConsole()
        {
            // Frees the console whenever console output was turned on, including a console that
            // was attached rather than allocated.
            if (isWriteToConsole)
                Win32.FreeConsole();
        }
    }

    public class Packet
    {
        /// <summary>
        /// Null members are left out of the JSON written by ToUsbPacket, so unset body fields do
        /// not appear.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        };

        public Command cmd;
        /// <summary>
        /// No factory sets sessionId, so it stays 0 unless a caller assigns it.
        /// </summary>
        public int sessionId;

        /// <summary>
        /// Each factory picks the body type that matches its command; the heartbeat packet leaves
        /// it null.
        /// </summary>
        public IBody body;

        /// <summary>
        /// Private, so packets are built only through the factories below.
        /// </summary>
        private Packet() { }

        public static Packet CreateRegisterPacket(string uid)
        {
            return new Packet {
                cmd = Command.Register,
                body = new RegisterBody {
                    uid = uid,
                    type = 1,
                }
            };
        }

        public static Packet CreateBindPacket(string uid, string penId)
        {
            return new Packet {
                cmd = Command.Bind,
                body = new BindBody {
                    uid = uid,
                    penid = penId
                }
            };
        }

        public static Packet CreateGetClientPacket(string penId)
        {
            return new Packet {
                cmd = Command.GetConnectedClient,
                body = new GetClientBody {
                    penid = penId
                }
            };
        }

        /// <summary>
        /// 取得筆的資訊
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="penId"></param>
        /// <returns></returns>
        public static Packet CreateDeviceInfoPacket(string uid, string penId)
        {
            return new Packet {
                cmd = Command.Message,
                body = new MessageBody {
                    msgType = Message.DeviceInfo,
                    fromUid = uid,
                    toUid = penId,
                    text = ""
                }
            };
        }

        public static Packet CreateBatteryPacket(string uid, string penId)
        {
            return new Packet {
                cmd = Command.Message,
                body = new MessageBody {
                    msgType = Message.Battery,
                    fromUid = uid,
                    toUid = penId,
                    text = ""
                }
            };
        }

        public static Packet CreateScanLanguagePacket(string uid, string penId, int langId)
        {
            // Built by concatenation: langId 3 gives the text { scanLang: 3 }.
            string text = "{ scanLang: " + langId + " }";
            return new Packet {
                cmd = Command.Message,
                body = new MessageBody {
                    msgType = Message.SetLanguage,
                    fromUid = uid,
                    toUid = penId,
                    text = text
                }
            };
        }

        public static Packet CreateUiLanguagePacket(string uid, string penId, int langId)
        {
            string text = "{ uiLang: " + langId +" }";
            return new Packet {
                cmd = Command.Message,
                body = new MessageBody {
                    msgType = Message.SetUiLanguage,
                    fromUid = uid,
                    toUid = penId,
                    text = text
                }
            };
        }

        public static Packet CreateDirectionPacket(string uid, string penId, bool isRightHand)
        {
            // Here text holds a MessageText object rather than a string, unlike the language
            // packets.
            return new Packet {
                cmd = Command.Message,
                body = new MessageBody {
                    msgType = Message.SetDirection,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText { direction = isRightHand }
                }
            };
        }

        /// <summary>
        /// The enum's numeric value is sent as timeType; sleep packets below do the same with
        /// SleepTime.
        /// </summary>
        public static Packet CreateShutdownPacket(string uid, string penId, ShutdownTime time)
        {
            return new Packet {
                cmd = Command.Message,
                body = new MessageBody {
                    msgType = Message.SetAutoShutdown,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText { timeType = (int)time }
                }
            };
        }

        public static Packet CreateSleepPacket(string uid, string penId, SleepTime time)
        {
            return new Packet {
                cmd = Command.Message,
                body = new MessageBody {
                    msgType = Message.SetAutoSleep,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText { timeType = (int)time }
                }
            };
        }

        public static Packet CreateHeartbeatPacket()
        {
            return new Packet {
                cmd = Command.Heatbeat
            };
        }

        /// <summary>
        /// Replaces the body with a UsbBody whose content is the old body as JSON, and keeps the
        /// command. Call it once, after the body is final: a second call would serialize the
        /// UsbBody itself.
        /// </summary>
        public void ToUsbPacket()
        {
            this.body = new UsbBody {
                content = Newtonsoft.Json.JsonConvert.SerializeObject(body, settings)
            };
        }
    }

    /// <summary>
    /// Interaction logic for SplashScreeWin.xaml
    /// </summary>
    public partial class SplashScreeWin : Window
    {
        public SplashScreeWin()
        {
            InitializeComponent();

            // The debug label is shown only when either test flag is set.
            if (GlobalEvent.IsTestAPI || GlobalEvent.IsTestWebSocket) {
                lbDebug.Content = string.Format("Test API={0}, Test WebSocket={1}", GlobalEvent.IsTestAPI, GlobalEvent.IsTestWebSocket);
                lbDebug.Visibility = Visibility.Visible;
            }
        }

        private async void SplashScreeWin_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Progress values are fixed milestones, not measured work.
            lbStatus.Content = Properties.Resources.Splash1;
            progressBar.Value = 1;

            // Runs first, so a valid level is stored in the registry before the startup steps
            // below log anything.
            Logger.TrySetDefaultLogLevel();

            //加载版本动画显示需要的时间
            await System.Threading.Tasks.Task.Delay(50);
            progressBar.Value = 5;

            lbStatus.Content = Properties.Resources.Splash2;

            // Must run before any Properties.Settings.Default read, because it points the settings
            // provider at its file and upgrades the values used later.
            UpgradeSettings();

            progressBar.Value = 10;

            lbStatus.Content = Properties.Resources.Splash3;
            Translate.Languages.InitLanguages();

            progressBar.Value = 20;

            lbStatus.Content = Properties.Resources.Splash4;
            Translate.TTS.Init();

            progressBar.Value = 30;

            lbStatus.Content = Properties.Resources.Splash5;
            try {
                // A false result only logs. An exception also shows a message box, and startup
                // continues in both cases.
                bool success = TextSender.Init();
                if (success) {
                    string log_version = "PPSendWord version " + TextSender.GetVersion();
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_NORMAL_LOG, log_version);
                }
                else {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "PPSendWord init failed.");
                }
            } catch (Exception ex) {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "PPSendWord init failed. " + ex);
                System.Windows.MessageBox.Show(ex.Message, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            progressBar.Value = 40;
            Tools.MatomoAnalytics.Init();

            progressBar.Value = 50;

            lbStatus.Content = Properties.Resources.Splash6;
            // Rendered once here, so later code can use GlobalEvent.CachedQrCode without
            // generating the image again.
            PreGenerateQrCode();

            progressBar.Value = 80;
            await System.Threading.Tasks.Task.Delay(300);
            Tools.GeoInfoHelper.GetGeoInformation();

            progressBar.Value = 100;

            // if never show alert, show alert on first time the app used
            if (!Properties.Settings.Default.HideUnplugHint) {
                var message = new Tools.ShutDownMessageBox();
                message.Owner = this;
                message.ShowDialog();
            }

            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return false; it throws if the window was shown another way.
            DialogResult = false;
            Close();
        }

        private static void UpgradeSettings()
        {
            try {
                string path = Tools.DongleHelper.GetUsbSavePath();
                Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "GetUsbSavePath(): " + path);
                // The file name and folder must be set before ApplyProvider. If anything here
                // throws, the settings keep their default provider.
                Bluegrams.Application.PortableSettingsProvider.SettingsFileName = "settings.config";
                Bluegrams.Application.PortableSettingsProviderBase.SettingsDirectory = path;
                Bluegrams.Application.PortableSettingsProvider.ApplyProvider(Properties.Settings.Default);
            } catch (Exception ex) {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_ALARM, "Failed to apply custom setting path: " + ex);
            }

            // UpgradeRequired is cleared and saved even when Upgrade throws, so a failed upgrade
            // is not retried on the next start.
            if (Properties.Settings.Default.UpgradeRequired) {
                try {
                    Properties.Settings.Default.Upgrade();
                } catch (Exception ex) {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_ALARM, "Failed to upgrade setting: " + ex);
                }

                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            // A stored protocol version of 0 clears the remembered pen, connection and hint
            // fields, then sets the version to 1, so the reset runs only while the version is 0.
            if (Properties.Settings.Default.LastProtocalVer == 0) {
                Properties.Settings.Default.LastPenId = null;
                Properties.Settings.Default.LastConnectType = 0;
                Properties.Settings.Default.LastFwVersion = null;
                Properties.Settings.Default.LastModel = null;
                Properties.Settings.Default.HideStartupTip = false;
                Properties.Settings.Default.HideAppInstallHint = false;
                Properties.Settings.Default.LastProtocalVer = 1;
                Properties.Settings.Default.Save();
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "Clear settings because upgrade from protocal version 0.");
            }
        }

        private static void PreGenerateQrCode()
        {
            string url = Tools.Utility.GenerateQrcodeUrl();
            var qrGenerator = new QRCoder.QRCodeGenerator();
            // Error correction level M, without forcing UTF-8 encoding of the text.
            var qrCodeData = qrGenerator.CreateQrCode(url, QRCoder.QRCodeGenerator.ECCLevel.M, false);
            var qrCode = new QRCoder.PngByteQRCode(qrCodeData);
            // 8 pixels per module, black on white, with no quiet-zone border.
            byte[] qrCodeImage = qrCode.GetGraphic(8, System.Drawing.Color.Black, System.Drawing.Color.White, false);

            using (var stream = new MemoryStream(qrCodeImage)) {
                var img = new System.Windows.Media.Imaging.BitmapImage();
                img.BeginInit();
                img.StreamSource = stream;
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                // when the using block ends. Freeze makes the image read-only and usable from
                // other threads.
                img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                img.EndInit();
                img.Freeze();
                GlobalEvent.CachedQrCode = img;
            }
        }
    }
}
