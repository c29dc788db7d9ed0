using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Settings.Save() on Linux writes under XDG_DATA_HOME: each run gets a fresh folder.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        }
    }
}
