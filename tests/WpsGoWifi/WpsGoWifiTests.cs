/*
 * Exercises the app's helpers on a Unix host: logging, packet building, text and QR helpers,
 * starting the assistant and the mail opener, adb parsing and forwarding, activation checks,
 * update discovery and language tables. External programs are replaced by executable shell
 * scripts, placed where the app looks or put first on PATH. Each script writes its arguments to a
 * temporary file and renames it, so a polling test never reads a half-written file. UI culture,
 * the serial and PATH are set for the whole process and stay set for later tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WpsGoWifi;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;
using Xunit;
using Res = WpsGoWifi.Properties.Resources;

namespace Tests.WpsGoWifi
{
    public class WpsGoWifiTests
    {
        /// <summary>
        /// A log file's name is the log name plus today's date as yyyyMMdd, then .log, or the
        /// name's own extension if it has one.
        /// </summary>
        private static string TodayLog(string name, string ext = ".log") =>
            Path.Combine(Logger.GetLogPath(), name + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ext);

        /// <summary>A shell script under the given name in a fresh folder put first on PATH.</summary>
        private static string ScriptOnPath(string name, string script)
        {
            string bin = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string file = Path.Combine(bin, name);
            // The shebang lets the file run directly, and the execute bit set below is also
            // needed, or starting it fails.
            File.WriteAllText(file, "#!/bin/sh\n" + script + "\n");
            File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // Prepending puts this folder ahead of any real program of the same name for the rest
            // of the process.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            return file;
        }

        [Fact]
        public void Logger_WritesUpToDefaultLevel_IntoOneFilePerNameAndDay()
        {
            // No registry here: the level falls back to 2.
            Assert.Equal(LOG_LEVEL.LL_SUB_FUNC, Logger.GetLogLevel());
            Logger.WriteLog("LevelTest", LOG_LEVEL.LL_SUB_FUNC, "kept-line");
            // LL_NORMAL_LOG lies past the default level, so this line is not written.
            Logger.WriteLog("LevelTest", LOG_LEVEL.LL_NORMAL_LOG, "dropped-line");
            // The name's own .txt extension is kept, and the date goes in before it instead of a
            // .log being added.
            Logger.WriteLog("LevelTest.txt", LOG_LEVEL.LL_SERIOUS_ERROR, "own-extension");

            string text = File.ReadAllText(TodayLog("LevelTest"));
            Assert.Contains("kept-line", text);
            Assert.DoesNotContain("dropped-line", text);
            Assert.Contains("own-extension", File.ReadAllText(TodayLog("LevelTest", ".txt")));
        }

        [Fact]
        public void Packet_UsbBodyLeavesNullsOut_HeartbeatHasNoBody()
        {
            Packet p = Packet.CreateDirectionPacket(null, "pen1", true);
            p.ToUsbPacket();
            string content = ((UsbBody)p.body).content;
            // The null first argument yields no field: only msgType, toUid and text appear, with
            // direction true and timeType 0.
            Assert.Equal("{\"msgType\":4,\"toUid\":\"pen1\",\"text\":{\"direction\":true,\"timeType\":0}}", content);

            Packet heartbeat = Packet.CreateHeartbeatPacket();
            Assert.Equal(Command.Heatbeat, heartbeat.cmd);
            // A heartbeat is a command with a null body.
            Assert.Null(heartbeat.body);
        }

        [Fact]
        public void Utility_HashSpacingAndQrUrl()
        {
            // A single space gives null, not a digest.
            Assert.Null(Utility.GetHashString(" "));
            // Other text gives a 32-digit uppercase hex digest.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Utility.GetHashString("abc"));

            // A space is added after a word or a sentence end, but not after a lone punctuation
            // mark or Chinese text.
            Assert.Equal("hello ", Utility.AppendLatinWhitespace("hello"));
            Assert.Equal("end. ", Utility.AppendLatinWhitespace("end."));
            Assert.Equal(".", Utility.AppendLatinWhitespace("."));
            Assert.Equal("你好", Utility.AppendLatinWhitespace("你好"));

            GlobalEvent.UsbSerial = "9912345678";
            // The QR link takes device_id from GlobalEvent.UsbSerial, set just above.
            Assert.Equal("aivw://?device_id=9912345678&ver=3&platform=Win", Utility.GenerateQrcodeUrl());
        }

        [Fact]
        public void AiAssistant_StartsWithLanguageAndSerial()
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "AI_Assistant", "AIAssistant.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            // Removing an old arguments file keeps the poll below from finding one left by an
            // earlier run.
            File.Delete(exe + ".args");
            // The script sits where LaunchAiAssistant looks and records its arguments by writing
            // .tmp, then renaming it.
            File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" > \"$0.args.tmp\" && mv \"$0.args.tmp\" \"$0.args\"\n");
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            GlobalEvent.UsbSerial = "9912345678";
            Assert.True(Utility.LaunchAiAssistant());

            for (int i = 0; i < 50 && !File.Exists(exe + ".args"); i++)
                Thread.Sleep(100);
            // The ja-JP UI culture gives -lang_ja, and the serial set above follows -connid_.
            Assert.Equal("-lang_ja -mutex_AiVoiceWriter -pid_AiVoiceWriter -caption_" + Res.TitleMessage + " -connid_9912345678",
                File.ReadAllText(exe + ".args").Trim());
        }

        [Fact]
        public void SupportMail_OpensMailtoWithSystemInfoAndLastLogLines()
        {
            // The shell opens a mailto link through xdg-open here: a script stands in for it.
            string opener = ScriptOnPath("xdg-open", "echo \"$1\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.url\"");
            Logger.WriteLog("QrCodeConnect", LOG_LEVEL.LL_SERIOUS_ERROR, "qr-line");

            // The call returns an empty string, and the link reaches the opener asynchronously, so
            // the test polls for it.
            Assert.Equal(string.Empty, MailToUtility.SendSupportMail(true));

            for (int i = 0; i < 50 && !File.Exists(opener + ".url"); i++)
                Thread.Sleep(100);
            string url = File.ReadAllText(opener + ".url").Trim();
            Assert.StartsWith("mailto:support@vendor.example?subject=" + Uri.EscapeDataString(Res.TitleMessage), url);
            // The body follows &body=, six characters, and is percent-encoded, so it is decoded
            // before the checks.
            string body = Uri.UnescapeDataString(url.Substring(url.IndexOf("&body=") + 6));
            Assert.Contains("Version: " + SystemInfo.GetVersionInfo(), body);
            Assert.Contains("QR Connection:", body);
            // The line logged under QrCodeConnect just above appears in the body.
            Assert.Contains("qr-line", body);
        }

        [Fact]
        public void Adb_ParsesThePenAndDropsItsRegion_ForwardFailsOnAdbError()
        {
            // adb's header line and daemon notice give null, not a device.
            Assert.Null(AdbDevice.Parse("List of devices attached"));
            Assert.Null(AdbDevice.Parse("* daemon started successfully"));

            AdbDevice pen = AdbDevice.Parse("366361234567890123\tdevice product:p model:MSE100 device:d usb:1-1");
            Assert.Equal(AdbState.device, pen.State);
            Assert.Equal("MSE100", pen.Model);
            Assert.True(pen.IsWpsUsb());
            // Dropping the five leading digits of the 18-digit serial leaves the 13-digit id
            // 1234567890123.
            Assert.Equal("1234567890123", pen.GetPenIdWithoutRegion());

            // An unknown state word is not "device", so no model is read.
            AdbDevice offline = AdbDevice.Parse("366361234567890123 offline model:MSE100");
            Assert.NotEqual(AdbState.device, offline.State);
            Assert.False(offline.IsWpsUsb());
            // A 15-digit serial with the same model still fails IsWpsUsb, so the check looks at
            // more than the model.
            Assert.False(AdbDevice.Parse("123456789012345 device model:MSE100").IsWpsUsb());

            // adb is looked up through PATH here; a failed forward prints only to standard error.
            ScriptOnPath("platform-tools\\adb.exe", "case \"$*\" in *tcp:9990*) echo 'adb: error: cannot bind listener' >&2; exit 1;; esac");
            // The script fails with an error on standard error only when its arguments mention
            // tcp:9990, so 9991 succeeds and 9990 fails.
            Assert.True(AdbClient.ForwardPort("366361234567890123", 9991));
            Assert.False(AdbClient.ForwardPort("366361234567890123", 9990));
        }

        [Fact]
        public async Task Activation_FormIsCheckedLocally_LicenceServerRefuses()
        {
            var local = new LocalActivationValidator();
            Assert.Equal(Res.ActivationErrEmpty, (await local.ValidateAsync("")).ErrorMessage);
            // Lowercase letters are refused, and the same code in uppercase passes.
            Assert.Equal(Res.ActivationErrInvalidCode, (await local.ValidateAsync("abcd1234abcd1234")).ErrorMessage);
            Assert.True((await local.ValidateAsync("ABCD1234ABCD1234")).IsValid);

            // The remote validator refuses a code the local form check accepted and reports it as
            // invalid.
            ActivationResult server = await new PpAivwRegActivationValidator().ValidateAsync("ABCD1234ABCD1234");
            Assert.False(server.IsValid);
            Assert.Equal(Res.ActivationErrInvalidCode, server.ErrorMessage);

            Assert.Equal(Res.ActivationErrCodeExpired, PpAivwRegActivationValidator.MapErrorMessage(PPAIVWReg.Reg.ActiveRtn.ActiveRtn_LICENSE_EXPIRED));
            Assert.Equal(Res.ActivationErrCodeUsed, PpAivwRegActivationValidator.MapErrorMessage(PPAIVWReg.Reg.ActiveRtn.ActiveRtn_LICENSE_ACTIVED));
            // A return value the map does not list gets the network error message.
            Assert.Equal(Res.ActivationErrNetwork, PpAivwRegActivationValidator.MapErrorMessage((PPAIVWReg.Reg.ActiveRtn)(-1)));
        }

        [Fact]
        public void UpdateCheck_DownloadedUpdate_ReachesCallbackInUiLanguageOrEnglish()
        {
            // 1031 and 1033 are the Windows LCIDs for German and English. The note for the UI
            // culture's LCID is chosen, and French, which has no entry, gets the 1033 note.
            Assert.Equal(("v1.2.3", "German note"), RunUpdate("de-DE", "1033=English note", "1031=German note"));
            Assert.Equal(("v1.2.3", "English note"), RunUpdate("fr-FR", "1031=German note", "1033=English note"));
        }

        private static (string, string) RunUpdate(string uiCulture, params string[] messages)
        {
            // Each run gets its own folder holding an empty Setup.exe and an update.ini.
            string dir = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "PPUpdate"));
            File.WriteAllText(Path.Combine(dir, "PPUpdate", "Setup.exe"), "");
            // Version=123 reaches the callback as v1.2.3, one digit per part.
            File.WriteAllLines(Path.Combine(dir, "PPUpdate", "update.ini"),
                new[] { "[Update]", "Version=123", "File=Setup.exe", "[Message]" }.Concat(messages));

            CultureInfo.CurrentUICulture = new CultureInfo(uiCulture);
            (string, string) result = default;
            using var done = new ManualResetEventSlim();
            // The callback may run on another thread, so its values pass out through a captured
            // tuple and an event, with a five-second limit.
            new SollanoUpdate().RunUpdate(AppContext.BaseDirectory, dir, (note, setup, version) =>
            {
                Assert.Equal(Path.Combine(dir, "PPUpdate", "Setup.exe"), setup);
                result = (version, note);
                done.Set();
            });
            Assert.True(done.Wait(5000));
            return result;
        }

        [Fact]
        public void Languages_NamesBothCodeForms_RtlAndPenOcrIds()
        {
            Assert.Equal("Chinese (Traditional)", Languages.LanguageCodeToString("zh-TW"));
            Assert.Equal("Chinese (Traditional)", Languages.LanguageCodeToString("zh_tw"));
            // An unknown code comes back unchanged.
            Assert.Equal("xx", Languages.LanguageCodeToString("xx"));

            Assert.True(Languages.IsRTL("ar"));
            Assert.True(Languages.IsRTL("he"));
            Assert.False(Languages.IsRTL("en"));

            // The result is a code and a region. The bool picks the service form zh_tw over zh-TW,
            // and id 0 maps to nulls.
            Assert.Equal(("en", ""), Languages.OcrIdToLanguageCodeWpsGo("1", false));
            Assert.Equal(("zh-TW", "TW"), Languages.OcrIdToLanguageCodeWpsGo("20", false));
            Assert.Equal(("zh_tw", "TW"), Languages.OcrIdToLanguageCodeWpsGo("20", true));
            Assert.Equal((null, null), Languages.OcrIdToLanguageCodeWpsGo("0", false));
        }
    }
}
