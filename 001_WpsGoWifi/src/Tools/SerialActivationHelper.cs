using PPAIVWReg;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Reads the saved serial from the registry and verifies activation with PPAIVWReg.
    /// Returns the serial string on success, or null when it is missing or not activated.
    /// </summary>
    public static class SerialActivationHelper
    {
        /// <summary>
        /// Returns the saved serial only when the hardware flag is clear, a non-empty serial is
        /// stored and CheckActived reports Ok. Every other path returns null.
        /// </summary>
        public static string TryGetSerialFromRegistry()
        {
            // If a board (real or virtual) was ever detected before, skip the saved serial.
            if (RegistryStore.HasUsedHardware)
            {
                Logger.WriteLog("SerialActivationHelper", LOG_LEVEL.LL_SUB_FUNC, "HasUsedHardware=true but no USB found.");
                return null;
            }

            string serial = RegistryStore.LoadSerial();
            if (string.IsNullOrEmpty(serial))
            {
                Logger.WriteLog("SerialActivationHelper", LOG_LEVEL.LL_SUB_FUNC, "No saved serial in registry.");
                return null;
            }

            // The previous override is kept so the finally block can restore it, even when the
            // check throws.
            Cursor prevCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            Reg.ActiveRtn ret;
            try
            {
                // The check runs on the thread pool, but this call still blocks until it finishes.
                // GetResult rethrows the original exception rather than an AggregateException.
                ret = Task.Run(() => Reg.CheckActived()).GetAwaiter().GetResult();
                Logger.WriteLog("SerialActivationHelper", LOG_LEVEL.LL_TRACE_LOG,
                    $"PPAIVWReg CheckActived ret={ret}");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SerialActivationHelper", LOG_LEVEL.LL_MAIN_FUNC, $"PPAIVWReg CheckActived error: {ex}");
                // Any exception counts as not activated, so the method returns null below.
                ret = Reg.ActiveRtn.Error;
            }
            finally
            {
                Mouse.OverrideCursor = prevCursor;
            }

            if (ret == Reg.ActiveRtn.Ok)
            {
                Logger.WriteLog("SerialActivationHelper", LOG_LEVEL.LL_TRACE_LOG,
                    "CheckActived OK, serial loaded from registry.");
                return serial;
            }

            Logger.WriteLog("SerialActivationHelper", LOG_LEVEL.LL_SUB_FUNC,
                $"CheckActived failed ret={ret}");
            return null;
        }

        /// <summary>
        /// Call this once when a USB device (real or virtual) is first successfully detected.
        /// While the flag is set, TryGetSerialFromRegistry returns null.
        /// </summary>
        public static void MarkHasUsedHardware()
        {
            // The flag is stored persistently and nothing here clears it.
            RegistryStore.SetHasUsedHardware(true);
        }
    }
}
