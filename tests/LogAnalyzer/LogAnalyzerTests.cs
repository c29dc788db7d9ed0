/*
 * Unit tests pinning LogAnalyzer behaviour: the JSON shape of an export record, extraction of two
 * executables, and one fixed entry of the application name list. The extraction tests each use a
 * fresh temporary folder named by a new GUID.
 */
using System;
using System.IO;
using System.Text.Json;
using LogAnalyzer;
using Xunit;

namespace Tests.LogAnalyzer
{
    public class LogAnalyzerTests
    {
        [Fact]
        public void ExportJsonKeepsItsKeysAndUtcTime()
        {
            var model = new ExportModel { AccountID = "a1", ProjectName = "p", ExportTime = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            string json = JsonSerializer.Serialize(model);
            Assert.Contains("\"AccountID\":\"a1\"", json);
            // The Utc kind is what makes System.Text.Json append Z, and reading that Z back gives
            // Utc kind again.
            Assert.Contains("\"ExportTime\":\"2026-01-02T03:04:05Z\"", json);
            var back = JsonSerializer.Deserialize<ExportModel>(json);
            Assert.Equal("p", back.ProjectName);
            Assert.Equal(DateTimeKind.Utc, back.ExportTime.Kind);
        }

        [Fact]
        public void ExtractExesWritesBothPayloads()
        {
            // The folder string ends in a separator so that dir + name below forms a path inside
            // it, and comm is created beforehand for the second payload.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir + "comm");
            Assert.True(ExtractResouce.ExtractExes(dir, out string error));
            Assert.Null(error);
            Assert.True(File.Exists(dir + "TwainCallerTest.exe"));
            Assert.True(File.Exists(dir + @"comm\Listdlls.exe"));
        }

        [Fact]
        public void ExtractExesIntoMissingFolderFailsWithMessage()
        {
            // The GUID parent folder is never created, so the target is missing and the call must
            // report failure with a non-empty error.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "missing") + Path.DirectorySeparatorChar;
            Assert.False(ExtractResouce.ExtractExes(dir, out string error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void WindowTakesTheCloudV2EntryByIndex()
        {
            Assert.Equal("WorldCardTeam", AppNames.All[2].RegistryName);
        }
    }
}
