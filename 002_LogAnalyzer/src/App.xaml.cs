using System.Windows;

namespace LogAnalyzer
{
    /// <summary>
    /// The program's start: App.xaml's StartupUri opens ExportWccWindow, its only window.
    /// </summary>
    public partial class App : Application
    {
    }
}
