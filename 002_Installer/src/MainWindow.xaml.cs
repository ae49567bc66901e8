/*
 * Drives a step-by-step WPF setup wizard that installs or removes a Revit add-in for the current
 * user. The constructor reads a version from an embedded assembly, names a per-run log file, and
 * opens the first page. That page asks to close Revit if it is running; otherwise it is the
 * welcome page. The Welcome, Agreement, RegionSettings and Statistics handlers set
 * InstallationData.InstallationAction and move through the views with the goto methods.
 * Progress_Start then runs InstallPlugIn or UninstallPlugIn through PerformTaskAndWait. ProcessOK
 * carries the outcome to the success or failure page, and every step writes to the shared static
 * log file.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using Microsoft.Win32;
using Installer.Views;
using Installer.Communication;
using System.Reflection;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Effects;
using System.Threading;
using LantaNixAPI;

namespace Installer
{
    public partial class MainWindow : Window
    {
        private Debugger DebugWindow;
        /// <summary>
        /// Static so that the static SendLog can read the same file the instance logged to; it is
        /// set only by the constructor.
        /// </summary>
        private static string logPath;
        /// <summary>
        /// Expression-bodied, so every install, settings and copy path in this class resolves to
        /// the current-user folder; only uninstall checks and the move helpers name AllUserFolder
        /// explicitly.
        /// </summary>
        private TargetFolderType TargetFolder => TargetFolderType.CurrentUserFolder;
        private Assembly ThisAssembly { get; }
        /// <summary>
        /// Written by PerformTaskAndWait and read afterwards by AssignResultTitle and
        /// Progress_Start to pick the success or failure page.
        /// </summary>
        private bool ProcessOK { get; set; }



        /// <summary>
        /// Stays null when InitializeVersion fails; string.Format then renders it as an empty
        /// string in the header and the log query.
        /// </summary>
        public static string CurrentVersion { get; private set; }
        



        public MainWindow()
        {
            // Must be set before InitializeVersion, which reads an embedded resource from this
            // assembly.
            ThisAssembly = Assembly.GetExecutingAssembly();
            InitializeVersion();

            // InitializeComponent creates WindowHeader and all the views, so every view access
            // below has to come after it.
            InitializeComponent();
            this.Closing += MainWindow_Closing;

            // The log goes in the folder that holds the installer executable, not the working
            // directory.
            logPath = ThisAssembly.Location;
            logPath = Path.GetDirectoryName(logPath);

            // The timestamp in the file name gives each run its own log, for example
            // LantaNixInstallationLog_05-03-2021 14-07-09.txt next to the installer
            // executable.
            logPath = Path.Combine(logPath,
                string.Format("LantaNixInstallationLog_{0:dd-MM-yyyy HH-mm-ss}.txt",DateTime.Now));
            WindowHeader.Content = string.Format("Belvodor Tools for Revit, ver. {0} installer.", CurrentVersion);
            // The window is shown before the first page is chosen, so the Revit check runs with
            // the window already on screen.
            this.Show();

            // A running Revit process sends the user to the close-Revit page first; its refresh
            // handler repeats this check.
            if (IsRevitRunning())
                gotoCloseRevit();
            else
                gotoWelcome();
        }

        /// <summary>
        /// Loads the bytes of the second entry of InstallationData.Files from the manifest
        /// resources as an assembly and reads its AssemblyFileVersionAttribute. Any exception, such
        /// as a missing resource (null stream) or a missing attribute, is swallowed, and
        /// CurrentVersion keeps its previous value.
        /// </summary>
        private void InitializeVersion()
        {
            try
            {
                var s = ThisAssembly.GetManifestResourceStream(InstallationData.GetResourcePath(InstallationData.Files[1]));
                byte[] buffer = new byte[s.Length];
                s.Read(buffer, 0, buffer.Length);
                // Assembly.Load on a byte array loads the image without writing it to disk; it is
                // used here only to read its attributes.
                Assembly asm = Assembly.Load(buffer);
                var attrib = asm.GetCustomAttribute<AssemblyFileVersionAttribute>();
                CurrentVersion = attrib.Version;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Shows every page in turn, with a message box pausing between pages, ending on the
        /// failure page.
        /// </summary>
        private void TestWidoków()
        {
            MessageBox.Show("kliknij");
            gotoWelcome();
            MessageBox.Show("kliknij");
            gotoCloseRevit();
            MessageBox.Show("kliknij");
            gotoAgreement();
            MessageBox.Show("kliknij");
            gotoRegionSettings();
            MessageBox.Show("kliknij");
            gotoProgress();
            MessageBox.Show("kliknij");
            gotoSuccess();
            MessageBox.Show("kliknij");
            gotoFailure();


        }

        /// <summary>
        /// AppendAllText creates the file on the first call. The newline goes before each entry, so
        /// the file starts with an empty line and has no trailing newline.
        /// </summary>
        private void LogInformation(string line)
        {
            File.AppendAllText(logPath, Environment.NewLine + line);
        }

        /// <summary>
        /// Returns false after a warning box if Revit is missing or an all-users copy can't be
        /// removed. If folder creation or copying fails, it returns false after logging. Exceptions
        /// from SaveSettingsFile are not caught here and reach Progress_Start.
        /// </summary>
        private bool InstallPlugIn()
        {
            if (!IsRevitInstalled())
            {
                MessageBox.Show(this, "Revit app could not be found on this machine", "Installation error",
                MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // The second Files entry in the all-users folder marks an older all-users install,
            // which is removed before the current-user copy is written.
            if (IsPlugInInstalledIn(TargetFolderType.AllUserFolder))
            {
                //jeżeli nie udaje się odinstalować wersji dla wszystkich użytkowników
                //   to informuje o tym użytkownika i kończy działanie.
                if (!UninstallPlugIn(TargetFolderType.AllUserFolder))
                {
                    MessageBox.Show(this, "Previous version of LantaNix could not be fully removed, please run the installer as Administrator",
                        "Installation error",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            if (!CreateFoldersIfNecessary())
                return false;
            if (!CopyFiles())
                return false;

            // The flag is discarded, so a failed .pdb delete does not fail the install;
            // File.Delete also does not throw when the file is absent.
            bool result = true;
            TryDeleteFile(InstallationData.GetTargetPath(@"LantaNix\LantaNix.pdb", TargetFolder), ref result);
            // Runs after CopyFiles, so the settings file is written into a plug-in folder that
            // already exists.
            SaveSettingsFile();

            return true;
        }

        /// <summary>
        /// Checks Revit, then the current-user marker file, then removes the current-user copy. The
        /// first two checks show a warning box and return false.
        /// </summary>
        private bool UninstallPlugIn()
        {
            if (!IsRevitInstalled())
            {
                MessageBox.Show(this, "Revit app could not be found on this machine", "Installation error",
                MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!IsPlugInInstalledIn(TargetFolderType.CurrentUserFolder))
            {
                MessageBox.Show(this, "LantaNix for Revit plug-in was not found.", "Installation error",
                MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return UninstallPlugIn(TargetFolderType.CurrentUserFolder);
        }

        /// <summary>
        /// Always in the current-user plug-in folder because TargetFolder is fixed.
        /// </summary>
        private string GetSettingsFilePath()
        {
            return InstallationData.GetPlugInFolderPath(TargetFolder) + "\\settings.json";
        }

        /// <summary>
        /// Overwrites the file with either a merged or a fresh JSON document. It reads the
        /// statistics and region choices from the views, so it must run after the user has passed
        /// those pages.
        /// </summary>
        private void SaveSettingsFile()
        {
            var settingsFilePath = GetSettingsFilePath();
            
            // An existing file keeps its other fields, such as language and e-mail. Only the
            // statistics flag, install date and location are replaced.
            var jsonSettingsString = File.Exists(settingsFilePath) ?
                                     ModifyExistingSettingsFile(settingsFilePath) :
                                     BuildNewSettingsFile();

            File.WriteAllText(settingsFilePath, jsonSettingsString);
        }

        private string BuildNewSettingsFile()
        {
            AppSettingsDefinition newSettings = new AppSettingsDefinition();

            newSettings.AppLanguage = "English";
            newSettings.EMailAddress = "";
            // The round-trip "o" format keeps the local offset and full precision in the stored
            // date.
            newSettings.InstallationDate = DateTime.Now.ToString("o");
            newSettings.SendStatistics = statisticsView.SendStats;
            newSettings.BelvodorGroupLocation = regionSettingsView.BelvodorGroupLocation;

            return newSettings.JSONSerializeToString();
        }

        private string ModifyExistingSettingsFile(string path)
        {
            var builder = File.ReadAllText(path);

            var oldSettings = AppSettingsDefinition.JSONDesrilize(builder);
            oldSettings.SendStatistics = statisticsView.SendStats;
            oldSettings.InstallationDate = DateTime.Now.ToString("o");
            oldSettings.BelvodorGroupLocation = regionSettingsView.BelvodorGroupLocation;
            
            return oldSettings.JSONSerializeToString();
        }

        /// <summary>
        /// Wraps IsRevitInRegistry with a log line before and after the check.
        /// </summary>
        private bool IsRevitInstalled()
        {
            LogInformation("Checking if Revit " + InstallationData.PlugInVersion + " is installed");
            var isRevitInstalled = IsRevitInRegistry();
            if (isRevitInstalled)
            {
                LogInformation("Revit " + InstallationData.PlugInVersion + " found");
            }
            else
            {
                LogInformation("Revit " + InstallationData.PlugInVersion + " not found !!!");
            }
            return isRevitInstalled;
        }

        private bool IsRevitInRegistry()
        {
            // With a PlugInVersion value V, the key is SOFTWARE\Autodesk\Revit\Autodesk Revit V
            // under HKEY_LOCAL_MACHINE.
            var path = @"SOFTWARE\Autodesk\Revit\Autodesk Revit " + InstallationData.PlugInVersion;
            // OpenSubKey returns null for a missing key, which is the only not-installed signal
            // used. The using block disposes the key when it is found.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                if (key != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Deletes all files under the plug-in folder, then its child folders, then the folder
        /// itself, then the .addin manifest next to it. Failures lower the shared result flag
        /// instead of stopping. The server is notified only if every delete succeeded.
        /// Directory.GetFiles throws when the folder is missing; both callers first check the
        /// marker file, and any throw reaches Progress_Start.
        /// </summary>
        private bool UninstallPlugIn(TargetFolderType targetFolder)
        {
            bool result = true;
            var dirPath = InstallationData.GetPlugInFolderPath(targetFolder);
            // Built before the deletion loop, while the settings file at this path is still on
            // disk. The path comes from the current-user folder whichever targetFolder is being
            // removed.
            var uninstallQuery = UninstallQuery.GetUninstallQuery(GetSettingsFilePath());
            foreach (var filePath in Directory.GetFiles(dirPath, ".", SearchOption.AllDirectories))
            {
                TryDeleteFile(filePath, ref result);
            }
            // Directory.Delete without recursion removes only empty folders, so files are deleted
            // first. A child folder that still holds a folder of its own fails here and clears
            // result.
            foreach (var subDirPath in Directory.GetDirectories(dirPath))
            {
                TryDeleteDir(subDirPath, ref result);
            }
            TryDeleteDir(dirPath, ref result);

            TryDeleteFile(InstallationData.GetTargetPath( @"LantaNix.addin", targetFolder), ref result);
            if (result)
                uninstallQuery.SendUninstallInfoToServer();

            return result;
        }

        /// <summary>
        /// Any exception only clears the caller's flag, so a batch of deletes can continue and
        /// report failure once at the end.
        /// </summary>
        private void TryDeleteDir(string dirPath, ref bool result)
        {
            try
            {
                Directory.Delete(dirPath);
            }
            catch (Exception)
            {
                result = false;
            }
        }

        /// <summary>
        /// File.Delete does not throw for a file that doesn't exist, so an absent file leaves
        /// result unchanged.
        /// </summary>
        private void TryDeleteFile(string filePath, ref bool result)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
                result = false;
            }
        }

        /// <summary>
        /// Creates the user add-ins root, then the plug-in folder, then each extra subfolder.
        /// folder_path always holds the path being attempted, so the catch logs the one that
        /// failed. With an extra folder named X, the path is the plug-in folder plus \X.
        /// </summary>
        private bool CreateFoldersIfNecessary()
        {
            string folder_path = InstallationData.GetUserAddinsRoot();
            try
            {
                if (!Directory.Exists(folder_path))
                {
                    LogInformation("creating folder: " + folder_path);
                    Directory.CreateDirectory(folder_path);
                }

                folder_path = InstallationData.GetPlugInFolderPath(TargetFolder);
                if (!Directory.Exists(folder_path))
                {
                    LogInformation("creating folder: " + folder_path);
                    Directory.CreateDirectory(folder_path);
                }

                foreach (var folderName in InstallationData.AdditionalFolders)
                {
                    folder_path = InstallationData.GetPlugInFolderPath(TargetFolder) + @"\" + folderName;
                    if (!Directory.Exists(folder_path))
                    {
                        LogInformation("creating folder: " + folder_path);
                        Directory.CreateDirectory(folder_path);
                    }
                }
                
                return true;
            }
            catch (Exception e)
            {
                LogInformation("couldn't create folder  " + folder_path);
                LogInformation(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Streams each embedded resource in InstallationData.Files to its target path and stops at
        /// the first failure, leaving earlier files in place. FileMode.Create overwrites files from
        /// a previous install.
        /// </summary>
        private bool CopyFiles()
        {
            Stream file_stream = null;
            foreach (var file in InstallationData.Files)
            {
                var source_path = InstallationData.GetResourcePath(file);
                // A missing resource gives a null stream, and CopyTo then throws inside the try,
                // so it is logged as a failed copy.
                file_stream = ThisAssembly.GetManifestResourceStream(source_path);
                try
                {
                    using (FileStream dest_file_stream = new FileStream(InstallationData.GetTargetPath(file, TargetFolder),
                                                                        FileMode.Create, FileAccess.Write))
                    {
                        LogInformation("copy from: " + source_path);
                        LogInformation("to: " + InstallationData.GetTargetPath(file, TargetFolder));
                        file_stream.CopyTo(dest_file_stream);
                    }
                }
                catch (Exception e)
                {
                    LogInformation("couldn't copy from: " + source_path);
                    LogInformation("to: " + InstallationData.GetTargetPath(file, TargetFolder));
                    LogInformation("exception: " + e.Message);
                    return false;
                }
            }
            return true;
        }

        

        /// <summary>
        /// Presence of the second Files entry at the target path counts as installed; the rest of
        /// the folder is not checked.
        /// </summary>
        private bool IsPlugInInstalledIn(TargetFolderType targetFolder)
        {
            var fileName = InstallationData.Files[1];
            var path = InstallationData.GetTargetPath(fileName, targetFolder);
            return File.Exists(path);
        }

        private bool MoveAccountAndSettingsToAppDataFolder()
        {
            // The non-short-circuit & attempts both moves even when the first fails, and the
            // result is true only if both succeed.
            return MoveFileToAppDataFolder("LantaNix\\settings.json") &
                   MoveFileToAppDataFolder("LantaNix\\AccountInfo.wvn");
        }

        /// <summary>
        /// Moves a file from the all-users folder to the current-user folder. If the move throws,
        /// it copies instead and returns false, so a true result means the source is gone. An
        /// exception from the copy itself propagates.
        /// </summary>
        private bool MoveFileToAppDataFolder(string fileName)
        {
            var sourceFile = InstallationData.GetTargetPath(fileName, TargetFolderType.AllUserFolder);
            var destFile = InstallationData.GetTargetPath(fileName, TargetFolderType.CurrentUserFolder);
            try
            {
                File.Move(sourceFile, destFile);
                return true;
            }
            catch
            {
                File.Copy(sourceFile, destFile);
                return false;
            }
        }

        /// <summary>
        /// Sets the title only on the view that will be shown: success when ProcessOK is true,
        /// failure otherwise. It throws for None or an unknown action, like PerformTaskAndWait.
        /// </summary>
        private void AssignResultTitle()
        {
            switch (InstallationData.InstallationAction)
            {
                case InstallationAction.None:
                    throw new ApplicationException("No installation action is specified");
                case InstallationAction.Install:
                    if (ProcessOK)
                        successView.Title = "SUCCESS:\nBelvodor Tools add-in was successfuly installed in Revit.";
                    else
                        failureView.Title = "FAILURE:\nThere has been problems and Belvodor Tools add-in was not installed.";
                    break;
                case InstallationAction.Uninstall:
                    if (ProcessOK)
                        successView.Title = "SUCCESS:\nBelvodor Tools add-in was successfuly uninstalled.";
                    else
                        failureView.Title = "FAILURE:\nThere has been problems and Belvodor Tools add-in was not successfully uninstalled.";
                    break;
                default:
                    throw new ApplicationException("This installation action is not implemented");
            }
        }

        /// <summary>
        /// Task.Run hands off to a pool thread, but Dispatcher.Invoke marshals the work back to the
        /// UI thread. There the install code can show owned message boxes and read view values.
        /// Exceptions thrown inside the Invoke travel back through the awaited task to the caller.
        /// </summary>
        private async Task PerformTaskAndWait()
        {
            await Task.Run(() => {
                Dispatcher.Invoke((Action)(() => {
                    switch (InstallationData.InstallationAction)
                    {
                        case InstallationAction.None:
                            throw new ApplicationException("No installation action is specified");
                        case InstallationAction.Install:
                            ProcessOK = InstallPlugIn();
                            break;
                        case InstallationAction.Uninstall:
                            ProcessOK = UninstallPlugIn();
                            break;
                        default:
                            throw new ApplicationException("This installation action is not implemented");
                    }
                }));
            });

            // Runs after the await on the UI thread, where the view titles can be set.
            AssignResultTitle();
            // On success the result title stays visible on the progress step for two seconds, 2000
            // ms, before the caller switches pages.
            if (ProcessOK)
                await Task.Delay(2000);
        }
        
        /// <summary>
        /// Matches processes by name only, so any process called Revit counts, whatever its
        /// version.
        /// </summary>
        private bool IsRevitRunning()
        {
            var revitByNameCollection = System.Diagnostics.Process.GetProcessesByName("Revit");

            if (revitByNameCollection.Length > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Needs logPath from a constructed window and a log file that exists, created by a first
        /// LogInformation call. File.ReadAllText throws otherwise. It must run before the window
        /// closes, because closing deletes the log.
        /// </summary>
        internal static void SendLog(string email)
        {
            var message = File.ReadAllText(logPath);

            ErrorLogQuery query = new ErrorLogQuery()
            {
                EMail = email,
                LogContents = message,
                PlugInVersion = MainWindow.CurrentVersion
            };

            query.SendLog();
        }

        #region Handling UI events


        /// <summary>
        /// Blanks the page and forces a render so the blank is visible. It then waits one second
        /// (1000 ms) on the UI thread before checking for Revit again.
        /// </summary>
        private void CloseRevit_Refresh(object sender, EventArgs e)
        {
            gotoBlank();
            this.Refresh();
            Thread.Sleep(1000);
            if (IsRevitRunning())
                gotoCloseRevit();
            else
                gotoWelcome();
        }


        /// <summary>
        /// An install goes through the agreement, region and statistics pages before progress, so
        /// the settings values are chosen before InstallPlugIn reads them.
        /// </summary>
        private void Welcome_Install(object sender, EventArgs e)
        {
            InstallationData.InstallationAction = InstallationAction.Install;
            progressView.Title = "Copying files, please wait";
            gotoAgreement();
        }

        /// <summary>
        /// An uninstall needs a Yes in the confirmation box and then skips straight to progress.
        /// </summary>
        private void Welcome_Uninstall(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "Do you really wish to uninstall LantaNix for Revit from your machine?", "LantaNix for Revit",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                InstallationData.InstallationAction = InstallationAction.Uninstall;
                progressView.Title = "Deleting files, please wait";
                gotoProgress();
            }
        }
        private void Agreement_Next(object sender, EventArgs e)
        {
            gotoRegionSettings();
        }

        private void RegionSettings_Next(object sender, EventArgs e)
        {
            gotoStatistics();
        }

        private void Statistics_Next(object sender, EventArgs e)
        {
            gotoProgress();
        }

        /// <summary>
        /// Handles the progress view's start event. Any exception from the task, including the
        /// ApplicationException for an unset action, is logged in detail and ends on the failure
        /// page.
        /// </summary>
        private async void Progress_Start(object sender, EventArgs e)
        {
            try
            {
                LogInformation("Installation started");
                await PerformTaskAndWait();
                if (ProcessOK)
                    gotoSuccess();
                else
                    gotoFailure();
            }
            catch (Exception exc)
            {
                LogInformation("Program ended with error:");
                LogInformation("");
                LogInformation(exc.Message);
                LogInformation(exc.StackTrace);
                LogInformation(exc.TargetSite.ToString());
                LogInformation(exc.GetType().Name);
                gotoFailure();
            }

        }

        private void Success_Finish(object sender, EventArgs e)
        {
            this.mainWindow.Close();
        }
        private void Failure_Finish(object sender, EventArgs e)
        {
            this.mainWindow.Close();
        }

        #endregion

        /// <summary>
        /// Deletes this run's log when the window closes and ignores any error, so the log file
        /// exists only while the window is open.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                File.Delete(logPath);
            }
            catch
            {

            }


        }

        #region views

        /// <summary>
        /// Only the welcome page dims the background to 0.4 opacity and blurs it. The other goto
        /// methods never reset this, so the effect stays once set.
        /// </summary>
        private void gotoWelcome()
        {
            backPic.Opacity = 0.4;
            PicGrid.Effect = new BlurEffect();

            welcomeView.Visibility = Visibility.Visible;
        
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }

        

        private void gotoCloseRevit()
        {
            closeRevitView.Visibility = Visibility.Visible;

            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }

        private void gotoAgreement()
        {
            agreementView.Visibility = Visibility.Visible;

            welcomeView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }

        private void gotoRegionSettings()
        {
            regionSettingsView.Visibility = Visibility.Visible;

            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }

        private void gotoStatistics()
        {
            statisticsView.Visibility = Visibility.Visible;

            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }

        private void gotoProgress()
        {
            progressView.Visibility = Visibility.Visible;

            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }

        private void gotoSuccess()
        {
            successView.Visibility = Visibility.Visible;

            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }

        private void gotoFailure()
        {
            failureView.Visibility = Visibility.Visible;

            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Collapses every page, leaving only the background visible.
        /// </summary>
        private void gotoBlank()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
        }
        #endregion
    }

    // To jest potrzebne do okresowego odświerzania okna w trakcie zczytywania danych z instalatora
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Invoke is synchronous at Render priority, so it returns only after the dispatcher has
        /// handled pending work at that priority and above. Layout and rendering changes made
        /// before the call are therefore on screen before the caller continues.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
        }
    }



}
