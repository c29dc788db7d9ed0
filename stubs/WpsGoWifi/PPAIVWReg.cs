// Stands in for PPAIVWReg, the client of the licence server. There is no licence server here:
// every check and every activation is refused.
using System;
using System.Threading.Tasks;
using WpsGoWifi;

namespace PPAIVWReg
{
    public static class Reg
    {
        /// <summary>
        /// 0 is success; Ok and Active are two names of it.
        /// </summary>
        public enum ActiveRtn
        {
            Ok = 0,
            Active = 0,
            Error = 1,
            TrialExpirate = 2,
            ActiveRtn_LICENSE_NOT_EXIST = 4,
            ActiveRtn_LICENSE_EXPIRED = 5,
            ActiveRtn_LICENSE_ACTIVED = 6,
        }

        private const ActiveRtn Refusal = ActiveRtn.ActiveRtn_LICENSE_NOT_EXIST;

        public static ActiveRtn CheckActived()
        {
            return Refusal;
        }

        public static Task<(ActiveRtn, string)> Active(string code, string arg2, string arg3)
        {
            return Task.FromResult((Refusal, "no licence server"));
        }

        /// <summary>
        /// No activation, so no date.
        /// </summary>
        public static DateTime GetValidateDate()
        {
            return DateTime.MinValue;
        }

        public static void ClearActive()
        {
            Logger.WriteLog("PPAIVWReg", LOG_LEVEL.LL_TRACE_LOG, "ClearActive: no activation is held.");
        }
    }
}
