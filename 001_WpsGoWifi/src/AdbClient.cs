/*
 * Runs the adb executable to list attached Android devices, pick the first one that passes the
 * model and serial checks, and forward a local TCP port to it. ListDevices and ForwardPort both go
 * through CallAdb. CallAdb starts adb hidden and returns its standard output and error as
 * non-empty lines, or null if the process cannot run. AdbDevice.Parse turns each line of `devices
 * -l` output into a device. IsWpsUsb and GetPenIdWithoutRegion then work only on the parsed serial
 * and model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WpsGoWifi
{
    static class AdbClient
    {
        private const string ADB_EXE = "platform-tools\\adb.exe";

        public static List<AdbDevice> ListDevices()
        {
            var list = new List<AdbDevice>();
            // A null result means adb could not be started; the caller then gets an empty list,
            // the same as when no device is attached.
            string[] lines = CallAdb("devices -l");

            if (lines == null) {
                return list;
            }

            foreach (var line in lines) {
                var device = AdbDevice.Parse(line);
                if (device != null) {
                    list.Add(device);
                }
            }

            return list;
        }

        /// <summary>
        /// 取得裝置清單，回傳第一個符合的裝置
        /// </summary>
        /// <returns>返回adb device</returns>
        public static AdbDevice GetWpsWifiUsbDevice()
        {
            var list = AdbClient.ListDevices();
            foreach (var device in list) {
                if (device.IsWpsUsb()) {
                    return device;
                }
            }
            return null;
        }

        public static bool ForwardPort(string serial, int port)
        {
            // 輸入指令 adb -s <serial> forward tcp:<port> tcp:10071
            // e.g. adb -s 3663635546744247 forward tcp:9990 tcp:10071
            string arg = string.Format("-s {0} forward tcp:{1} tcp:10071", serial, port);

            // 等待 Process adb 執行結束
            string[] lines = CallAdb(arg);
            // Null means adb failed to run. Any other first line counts as success only if it
            // parses to the requested port. Text that does not parse gives 0, so it fails for any
            // nonzero port.
            if (lines == null)
                return false;
            else if (lines.Length == 0 || lines[0] == "") // 無錯誤發生
                return true;
            else  // 有錯誤發生，錯誤訊息存放於 lines[0]
            {
                int portReturned;
                int.TryParse(lines[0], out portReturned);
                return portReturned == port;
            }
        }

        private static string[] CallAdb(string command)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "adb " + command);
            try {
                using var pro = new Process();

                pro.StartInfo.FileName = ADB_EXE;
                pro.StartInfo.RedirectStandardOutput = true;
                pro.StartInfo.RedirectStandardError = true;
                pro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.CreateNoWindow = true;
                pro.StartInfo.Arguments = command;

                pro.Start();

                // Standard error follows standard output, so an error that adb prints only there
                // (such as a failed forward) is returned too.
                string outStream = pro.StandardOutput.ReadToEnd() + Environment.NewLine + pro.StandardError.ReadToEnd();
                pro.WaitForExit();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, outStream);
                // Blank lines are dropped, including the separator added above when a stream is
                // empty, so callers only see lines with text.
                return outStream.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            } catch (Exception ex) {
                WriteLog(LOG_LEVEL.LL_ALARM, "CallAdb error: " + ex);
                return null;
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("ADB", level, log);
        }
    }

    class AdbDevice
    {
        public string SerialNumber;
        public AdbState State;
        public string Description;
        public string Product;
        public string Model;
        public string DeviceName;

        public bool IsWpsUsb()
        {
            // A match needs both a model and a serial. The model must start with MSE and the
            // serial with one of the two prefixes below.
            if (string.IsNullOrEmpty(Model) || string.IsNullOrEmpty(SerialNumber))
                return false;

            if (Model.StartsWith("MSE") == false)
                return false;

            if (SerialNumber.StartsWith("36636") || SerialNumber.StartsWith("36836")) {
                // 06: Taiwan, 08: HK
                return true;
            }

            return false;
        }

        /// <summary>
        /// 移除筆序號的前5碼，包含MS字樣，因為連線需要
        /// </summary>
        /// <returns></returns>
        public string GetPenIdWithoutRegion()
        {
            // Serials shorter than 15 characters give null. Otherwise the first five characters
            // are dropped, so a 16-character serial yields its last 11.
            return SerialNumber.Length < 15 ? null : SerialNumber.Substring(5);
        }

        public static AdbDevice Parse(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return null;

            // skip the title line
            if (line.StartsWith("List of devices attached"))
                return null;

            if (line.StartsWith("* daemon"))
                return null;

            // Fields are split on spaces and tabs; the empty pieces left by runs of whitespace are
            // removed below.
            string[] words = line.Split(new char[] { ' ', '\t' });

            // remove empty lines
            words = words.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
            if (words.Length < 2) {
                return null;
            }

            AdbDevice device = new AdbDevice();
            device.SerialNumber = words[0];
            // A state word that is not recognized leaves State at the enum's default value.
            // Product, model and device fields are read only when the state is device.
            Enum.TryParse(words[1], out AdbState state);
            device.State = state;

            if (state == AdbState.device) {
                for (int i = 2; i < words.Length; ++i) {
                    if (words[i].StartsWith("product:")) {
                        device.Product = words[i].Substring(8);
                    }
                    else if (words[i].StartsWith("model:")) {
                        device.Model = words[i].Substring(6);
                    }
                    else if (words[i].StartsWith("device:")) {
                        device.DeviceName = words[i].Substring(7);
                    }
                    else {
                        // Other fields are appended with no separator, so usb:1-1 followed by
                        // transport_id:2 gives the Description usb:1-1transport_id:2.
                        device.Description += words[i];
                    }
                }
            }

            return device;
        }
    }
}
