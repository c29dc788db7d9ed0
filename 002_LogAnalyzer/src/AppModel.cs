/*
 * Holds one supported application's folder and registry names plus two flags; ToString gives the
 * display name for list controls.
 */
namespace LogAnalyzer
{
    class AppModel
    {
        public string DisplayName;
        public string LogDirectory;
        public string InstallShellDirectory;
        public string RegistryName;
        public bool HasIscan;
        public bool HasSalesforce;
        public override string ToString() => DisplayName;
    }
}
