using System;
#pragma warning disable CS8618

#nullable enable

namespace LogAnalyzer
{
    /// <summary>
    /// CS8618 is disabled because these properties are left null until populated.
    /// </summary>
    internal class EventLogModel
    {
        public string Source { get; set; }
        public long InstanceId { get; set; }
        public string Message { get; set; }
        public DateTime TimeGenerated { get; set; }
        public string UserName { get; set; }
        public string EntryType { get; set; }
    }
}
