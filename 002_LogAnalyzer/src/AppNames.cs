/*
 * Lists the six supported applications as a fixed, ordered table of AppModel entries. The order
 * matters: the export window takes the entry at index 2 to find the WorldCard Cloud registry key,
 * so inserting or reordering entries changes which application it reads and writes. The first
 * three entries have HasIscan set, and only the first has HasSalesforce set. An empty
 * InstallShellDirectory marks an application with no install shell folder.
 */
using System.Collections.Generic;

namespace LogAnalyzer
{
    static internal class AppNames
    {
        /// <summary>
        /// RegistryName becomes a key segment under HKCU\SOFTWARE\Sollano. For example,
        /// "WorldCardTeam" gives SOFTWARE\Sollano\WorldCardTeam\ProjectList.
        /// </summary>
        public static readonly List<AppModel> All = new()
            {
                new ()
                {
                    // LogDirectory, InstallShellDirectory and RegistryName differ within one
                    // entry, so each must be used for its own purpose. Here the log folder is
                    // WorldCard8, while the registry name is WorldCard 8 with a space.
                    DisplayName = "WorldCard v8",
                    LogDirectory = "WorldCard8",
                    InstallShellDirectory = "WorldCard",
                    RegistryName = "WorldCard 8",
                    HasIscan = true,
                    HasSalesforce = true,
                },
                new ()
                {
                    DisplayName = "WorldCard Enterprise v1.6",
                    LogDirectory = "WorldCardCloud",
                    InstallShellDirectory = "WorldcardCloudX",
                    RegistryName = "WorldCard Cloud V11",
                    HasIscan = true,
                    HasSalesforce = false,
                },
                new ()
                {
                    DisplayName = "WorldCard Cloud v2",
                    LogDirectory = "WorldCardTeam",
                    InstallShellDirectory = "WorldCard_Team",
                    RegistryName = "WorldCardTeam",
                    HasIscan = true,
                    HasSalesforce = false,
                },
                new ()
                {
                    DisplayName = "WorldPenScan Wifi v1.1",
                    LogDirectory = "WorldPenScan Wifi",
                    InstallShellDirectory = "",
                    RegistryName = "WorldPenScan Wifi",
                    HasIscan = false,
                    HasSalesforce = false,
                },
                new ()
                {
                    DisplayName = "WorldPenScan Go v1.3",
                    LogDirectory = "WorldPenScan Go",
                    InstallShellDirectory = "",
                    RegistryName = "WorldPenScan Go",
                    HasIscan = false,
                    HasSalesforce = false,
                },
                new ()
                {
                    DisplayName = "AI VoiceWriter v2.3",
                    LogDirectory = "Ai VoiceWriter",
                    InstallShellDirectory = "",
                    RegistryName = "Ai VoiceWriter",
                    HasIscan = false,
                    HasSalesforce = false,
                }
            };


    }
}
