 /*
  * Carries one WorldCard Cloud project's account, server and folder settings between the numbered
  * ProjectList registry values and the export.json file inside a zip; ExportTime is stamped in UTC
  * at export.
  */
 using System;

namespace LogAnalyzer
{
    internal class ExportModel
    {
        public string AccountID { get; set; }
        public string AccountGUID { get; set; }
        public string ClientFirstLoginTime { get; set; }
        public string ClientLastLoginTime { get; set; }
        public string Password { get; set; }
        public string Path { get; set; }
        public string ProjectPath { get; set; }
        public string ProjectName { get; set; }
        public string ServerTime { get; set; }
        public string ServerUrl { get; set; }
        public string ServerVersion { get; set; }
        public DateTime ExportTime { get; set; }
    }
}
