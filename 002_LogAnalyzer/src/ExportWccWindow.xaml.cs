/*
 * Moves a WorldCard Cloud project between machines as a zip. On load the window reads project slot
 * 1 from the ProjectList registry key. Export writes those settings as export.json into the
 * project folder and zips that folder. Import takes two steps: selecting a zip extracts it to a
 * temp folder, reads export.json and shows it beside the local project it would replace.
 * Confirming then renames the local folder with a _backup suffix, moves the extracted folder under
 * the WorldCardCloud Data folder and rewrites registry slot 1. The three model fields and
 * tempExtractDir carry state between these handlers.
 */
using LogAnalyzer.Properties;
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using MessageBox = System.Windows.MessageBox;

namespace LogAnalyzer
{
    /// <summary>
    /// Interaction logic for ExportWccWindow.xaml
    /// </summary>
    public partial class ExportWccWindow : Window
    {
        /// <summary>
        /// Local project read at load; used by export.
        /// </summary>
        private ExportModel exportModel;
        /// <summary>
        /// Settings read from the selected zip's export.json; import depends on this being set by
        /// BtnSelectZip_OnClick first.
        /// </summary>
        private ExportModel importModel;
        /// <summary>
        /// Local project that an import would overwrite; null when the registry has no project.
        /// </summary>
        private ExportModel replacedModel;
        /// <summary>
        /// Folder the selected zip was extracted into; import moves this whole folder into place.
        /// </summary>
        private string tempExtractDir;

        public ExportWccWindow()
        {
            InitializeComponent();

            // Content is an object, so += joins its string form from the XAML with " Zip".
            btnExportZip.Content += " Zip";
        }

        private void ExportWccWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The labels stay as the XAML sets them if no project is found.
            exportModel = GetProject(1);
            if (exportModel != null)
            {
                lbAccount.Content = exportModel.AccountID;
                lbProjectName.Content = exportModel.ProjectName;
                lbServer.Content = exportModel.ServerUrl;
                lbServerVer.Content = exportModel.ServerVersion;
            }
        }

        /// <summary>
        /// Reads the values suffixed with the index, e.g. index 1 reads AccountID_1 and
        /// ProjectName_1. A missing value makes ToString throw, and the catch reports that like a
        /// missing key and returns null. Path_ fills both Path and ProjectPath, because no
        /// ProjectPath_ value is read.
        /// </summary>
        private static ExportModel? GetProject(int index)
        {
            // Index 2 must stay the WorldCard Cloud entry in AppNames.All.
            AppModel appModel = AppNames.All[2]; // WorldCard Cloud
            string subKeyPath = $@"SOFTWARE\Sollano\{appModel.RegistryName}\ProjectList";

            try
            {
                using var subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKeyPath);

                if (subKey == null)
                {
                    MessageBox.Show($"Cannot find WorldCard Cloud projects!");
                    return null;
                }

                string accountID = subKey.GetValue("AccountID_" + index).ToString();
                string accountGUID = subKey.GetValue("AccountGUID_" + index).ToString();
                string clientFirstLoginTime = subKey.GetValue("ClientFirstLoginTime_" + index).ToString();
                string clientLastLoginTime = subKey.GetValue("ClientLastLoginTime_" + index).ToString();
                string projectName = subKey.GetValue("ProjectName_" + index).ToString();
                string password = subKey.GetValue("Password_" + index).ToString();
                string path = subKey.GetValue("Path_" + index).ToString();
                string serverTime = subKey.GetValue("ServerTime_" + index).ToString();
                string serverUrl = subKey.GetValue("ServerUrl_" + index).ToString();
                string serverVersion = subKey.GetValue("ServerVersion_" + index).ToString();
                
                subKey.Close();
                subKey.Dispose();

                ExportModel projModel = new ExportModel()
                {
                    AccountGUID = accountGUID,
                    AccountID = accountID,
                    ClientFirstLoginTime = clientFirstLoginTime,
                    ClientLastLoginTime = clientLastLoginTime,
                    Password = password,
                    Path = path,
                    ProjectName = projectName,
                    ProjectPath = path,
                    ServerTime = serverTime,
                    ServerUrl = serverUrl,
                    ServerVersion = serverVersion,
                };

                return projModel;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Cannot find WorldCard Cloud projects!\n{ex.Message}");
                return null;
            }
        }

        private void BtnExportZip_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // If no project was loaded, exportModel is null and the catch below reports the
                // failure.
                exportModel.ExportTime = DateTime.UtcNow;

                string zipName = $@"WCC {exportModel.ProjectName}.zip";
                SaveFileDialog sfd = new()
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    FileName = zipName,
                    Filter = "Zip files (*.zip)|*.zip",
                    ValidateNames = true
                };
                // export.json goes into the project folder itself so the zip made from that folder
                // carries it next to the project files.
                string jsonString = JsonSerializer.Serialize(exportModel);
                string jsonFile = Path.Combine(exportModel.ProjectPath, "export.json");
                File.WriteAllText(jsonFile, jsonString);
                if (sfd.ShowDialog() == true)
                {
                    Cursor = Cursors.Wait;
                    // With includeBaseDirectory false, the files sit at the zip root, which is
                    // where the importer looks for export.json and default.wrp.
                    // The dialog has already asked before overwriting an existing zip.
                    File.Delete(sfd.FileName);
                    ZipFile.CreateFromDirectory(exportModel.ProjectPath, sfd.FileName, CompressionLevel.Fastest, false);
                    if (File.Exists(sfd.FileName))
                        MessageBox.Show(this, $"{Properties.Resources.MlgShowResualt_Text}\n{sfd.FileName}");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Error exporting zip file: {ex.Message}");
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Selecting a zip disables import until the zip proves usable, then shows the local
        /// project that would be replaced.
        /// </summary>
        private void BtnSelectZip_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = "Zip files (*.zip)|*.zip",
                ValidateNames = true,
                CheckFileExists = true
            };

            if (ofd.ShowDialog() == true)
            {
                btnImport.IsEnabled = false;
                // For example, this gives %LOCALAPPDATA%\Temp\WCC_Import. The folder is cleared
                // first because ExtractToDirectory throws when a file already exists, and
                // leftovers would otherwise be moved into the imported project.
                string tempPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $@"Temp");
                tempExtractDir = System.IO.Path.Combine(tempPath, "WCC_Import");

                // ⬇ 刪除並重建資料夾
                if (Directory.Exists(tempExtractDir))
                    Directory.Delete(tempExtractDir, true);
                Directory.CreateDirectory(tempExtractDir);

                try
                {
                    Cursor = Cursors.Wait;
                    ZipFile.ExtractToDirectory(ofd.FileName, tempExtractDir);

                    string jsonFile = Path.Combine(tempExtractDir, "export.json");
                    string wcc_Db_Name = Path.Combine(tempExtractDir, "default.wrp");

                    // A zip lacking export.json or default.wrp leaves import disabled and shows no
                    // message.
                    if (File.Exists(jsonFile) && File.Exists(wcc_Db_Name))
                    {
                        // read jsonString
                        string jsonString = File.ReadAllText(jsonFile);
                        importModel = JsonSerializer.Deserialize<ExportModel>(jsonString)!;

                        lbAccountImport.Content = importModel.AccountID;
                        lbProjectNameImport.Content = importModel.ProjectName;
                        lbServerImport.Content = importModel.ServerUrl;
                        lbServerVerImport.Content = importModel.ServerVersion;
                        // ExportTime was saved in UTC, so it is converted to local time for
                        // display.
                        lbExportTime.Content = importModel.ExportTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        btnImport.IsEnabled = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Error reading zip file: {ex.Message}");
                }
                finally
                {
                    Cursor = Cursors.Arrow;
                }

                //get replaced WCC project
                replacedModel = GetProject(1);
                // This runs even when reading the zip failed, so the replaced-project labels still
                // show the current local project.
                if (replacedModel != null)
                {
                    lbAccountReplaced.Content = replacedModel.AccountID;
                    lbProjectNameReplaced.Content = replacedModel.ProjectName;
                    lbServerReplaced.Content = replacedModel.ServerUrl;
                    lbServerVerReplaced.Content = replacedModel.ServerVersion;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, backs up the local project folder, moves the extracted zip folder
        /// under the Data folder and overwrites registry slot 1 with the imported settings.
        /// </summary>
        private void BtnImport_OnClick(object sender, RoutedEventArgs e)
        {
            string msg;
            if(replacedModel != null)
            {
                msg = $"Replace local project {replacedModel.ProjectName} by zip file {importModel.ProjectName}?";
            }
            else
            {
                msg = $"Import from zip file {importModel.ProjectName}?";
            }

            var result = MessageBox.Show(this, msg, Properties.Resources.Btn_Import_Text, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                if(replacedModel != null)
                {
                    // For example, ...\Data\Work becomes ...\Data\Work_backup.
                    string replacedPath = replacedModel.ProjectPath + "_backup";
                    try
                    {
                        Directory.Move(replacedModel.ProjectPath, replacedPath);
                    }
                    catch (Exception ex)
                    {
                        // A failed rename is only printed, so the import goes on; moving the new
                        // folder onto a path that still exists then throws into the catch below.
                        Console.WriteLine(ex);
                    }
                }

                try
                {
                    // get path
                    string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $@"SollaNo", $"WorldCardCloud", "Data");
                    // The project name from the zip must resolve to a folder strictly inside Data.
                    // For example, "Work" gives ...\Data\Work and passes. "..\Other" resolves to
                    // ...\WorldCardCloud\Other and fails StartsWith. An empty name resolves to
                    // Data itself and is rejected.
                    string dataRoot = Path.GetFullPath(dataPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    string projPath = Path.GetFullPath(Path.Combine(dataPath, importModel.ProjectName));
                    if (!projPath.StartsWith(dataRoot, StringComparison.OrdinalIgnoreCase) || projPath.Length <= dataRoot.Length)
                        throw new InvalidOperationException($"Invalid project name: {importModel.ProjectName}");

                    // Both paths point at the new folder, so the registry refers to where the
                    // files now live rather than the exporting machine's path.
                    importModel.ProjectPath = projPath;
                    importModel.Path = projPath;

                    // This needs projPath to be absent. Both folders are under
                    // LocalApplicationData, so the move is a rename rather than a copy.
                    Directory.Move(tempExtractDir, projPath);

                    // ⬇ 寫入 Registry
                    AppModel appModel = AppNames.All[2]; // WorldCard Cloud
                    string subKeyPath = $@"SOFTWARE\Sollano\{appModel.RegistryName}\ProjectList";
                    // The key is opened writable; if it is missing it is created, so an import
                    // works on a machine with no prior project.
                    RegistryKey? subKey = Registry.CurrentUser.OpenSubKey(subKeyPath, true);
                    if (subKey == null)
                        subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKeyPath, true);

                    // Every value goes into slot 1, the same slot GetProject reads, which replaces
                    // the local project's entry.
                    subKey.SetValue("AccountID_" + 1.ToString(), importModel.AccountID, RegistryValueKind.String);
                    subKey.SetValue("AccountGUID_" + 1.ToString(), importModel.AccountGUID, RegistryValueKind.String);
                    subKey.SetValue("ClientFirstLoginTime_" + 1.ToString(), importModel.ClientFirstLoginTime, RegistryValueKind.String);
                    subKey.SetValue("ClientLastLoginTime_" + 1.ToString(), importModel.ClientLastLoginTime, RegistryValueKind.String);
                    subKey.SetValue("ProjectName_" + 1.ToString(), importModel.ProjectName, RegistryValueKind.String);
                    subKey.SetValue("Password_" + 1.ToString(), importModel.Password, RegistryValueKind.String);
                    subKey.SetValue("Path_" + 1.ToString(), importModel.Path, RegistryValueKind.String);
                    subKey.SetValue("ProjectPath_" + 1.ToString(), importModel.ProjectPath, RegistryValueKind.String);
                    subKey.SetValue("ServerTime_" + 1.ToString(), importModel.ServerTime, RegistryValueKind.String);
                    subKey.SetValue("ServerUrl_" + 1.ToString(), importModel.ServerUrl, RegistryValueKind.String);
                    subKey.SetValue("ServerVersion_" + 1.ToString(), importModel.ServerVersion, RegistryValueKind.String);
                    subKey.SetValue("KXID", @"TRUE", RegistryValueKind.String);
                    subKey.SetValue("KXP", @"TRUE", RegistryValueKind.String);

                    // Retrieve Count
                    var count = subKey.GetValue("Count")?.ToString();
                    subKey.Close();
                }
                catch (Exception ex)
                {
                    // The local project goes back in place if the import did not take its folder,
                    // so it stays where the registry points.
                    if (replacedModel != null && !Directory.Exists(replacedModel.ProjectPath) && Directory.Exists(replacedModel.ProjectPath + "_backup"))
                        Directory.Move(replacedModel.ProjectPath + "_backup", replacedModel.ProjectPath);
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
