/*
 * Runs a step-by-step WPF installer that copies embedded plug-in files into a chosen add-ins
 * location, or removes them, and writes a settings file and a per-run log. The constructor reads
 * the version from the embedded main binary, builds the log path and picks the first view by
 * checking whether the host process is running. Click handlers move between views and collect
 * InstallationAction, TargetFolder and the choices held by the views. Progress_Start awaits
 * PerformTaskAndWait, which calls InstallPlugIn or UninstallPlugIn and sets ProcessOK, NoRevit and
 * the result title. It then shows the success or failure view, and closing the window deletes the
 * log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Installer.Communication;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Resources;
using Installer.Properties;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Media.Effects;

namespace Installer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Properties

        /// <summary>
        /// which user folder should be used
        /// </summary>
        TargetFolderType TargetFolder { get; set; }

        /// <summary>
        /// the assembly of this WPF application
        /// </summary>
        Assembly ThisAssembly { get; }

        /// <summary>
        /// have a process succeeded yes or no?
        /// </summary>
        bool ProcessOK { get; set; }

        /// <summary>
        /// assigned in in PerformTask when installer notifies that Revit was not found in the registry 
        /// </summary>
        bool NoRevit { get; set; }

        /// <summary>
        /// Current LantaNix version
        /// </summary>
        public static string CurrentVersion { get; private set; }

        /// <summary>
        /// Logfile.
        /// </summary>
        private static string logPath;
        #endregion

        #region Constuctor
       
        /// <summary>
        /// The constructor
        /// </summary>

        public MainWindow()
        {
           
            // ThisAssembly must be set first, because InitializeVersion reads the embedded
            // resource through it and logPath is derived from its Location.
            this.ThisAssembly = Assembly.GetExecutingAssembly();
            // Runs before the header text is built so that CurrentVersion is filled in; if it
            // failed, CurrentVersion is null and the header shows an empty version.
            InitializeVersion();
            // Creates the named views that every goto method and handler below uses, so no view
            // may be touched before this call.
            InitializeComponent();
            // The Closing handler deletes the log file, so SendLog only works while the window is
            // still open.
            this.Closing += MainWindow_Closing;
            // The log goes into the directory that holds the running installer assembly.
            logPath = this.ThisAssembly.Location;
            logPath = Path.GetDirectoryName(logPath);
            // Each run gets its own log file next to the installer, stamped to the second, e.g.
            // LantaNixInstallationLog_07-03-2025 14-05-09.txt; the Closing handler deletes it
            // again.
            logPath = Path.Combine(logPath, $"LantaNixInstallationLog_{DateTime.Now:dd-MM-yyyy HH-mm-ss}.txt");
            
            // Uses CurrentVersion, which InitializeVersion has already set.
            WindowHeader.Content = $"Belvodor Tools for Revit, ver. {CurrentVersion} installer.";

            // The window is shown before the first view is chosen, so the running-process check
            // below decides what the user sees first.
            this.Show();

            // Any process named "Revit" sends the user to the close-application view; from there
            // CloseRevit_Refresh repeats this same check.
            if (IsRevitRunning())
            {
                gotoCloseRevit();
            }
            else
            {
                gotoWelcome();
            }
        }

        /// <summary>
        /// Obtains the plug-in version
        /// </summary>
        private void InitializeVersion()
        {
            try
            {
            // Files[1] is the main plug-in binary, as IsPlugInInstalledIn also treats it. Its
            // embedded copy is loaded from a byte array, so its file-version attribute is read
            // without writing the file to disk. Any exception, such as a missing resource or a
            // missing attribute, is swallowed and leaves CurrentVersion null.
            Stream stream = ThisAssembly.GetManifestResourceStream(InstallationData.GetResourcePath(InstallationData.Files[1]));
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            Assembly binaryAssembly = Assembly.Load(buffer);
            AssemblyFileVersionAttribute fileVersion = binaryAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            CurrentVersion = fileVersion.Version;
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// jedna metoda że każdy view odpala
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


        #endregion

        /// <summary>
        /// Logging method.
        /// </summary>
        /// <param name="line"></param>
        private void LogInformation(string line)
        {
            // Each entry is preceded by a newline, so the file starts with an empty line.
            // AppendAllText creates the file on the first call, and the static logPath is shared
            // with SendLog.
            File.AppendAllText(logPath, Environment.NewLine + line);
        }

        #region Local Timer Methods

        /// <summary>
        /// insall the plug-in
        /// </summary>
        /// <returns></returns>
        private bool InstallPlugIn()
        {
            //check if Revit is present in the machine
            if (IsRevitInstalled() == false)
            {
                MessageBox.Show(this, "Revit app could not be found on this machine", "Installation error", MessageBoxButton.OK, MessageBoxImage.Warning);
                // NoRevit makes Progress_Start close the window after the warning instead of
                // showing the failure view.
                NoRevit = true;
                return false;
            }

            //remove previous version of plug-in
            TargetFolderType targetFolder = (TargetFolder == TargetFolderType.CurrentUserFolder ? TargetFolderType.CurrentUserFolder : TargetFolderType.SystemFolder);
            bool previousVersionUninstallationOK = true;
            // Only one location is checked. The ternary above keeps CurrentUserFolder and maps any
            // other TargetFolder value to SystemFolder; an existing copy there is removed before
            // the new files go in.
            if (IsPlugInInstalledIn(targetFolder))
            {
                // This overload also sends the uninstall info when every deletion succeeds, so an
                // upgrade in place reports an uninstall first.
                previousVersionUninstallationOK = UninstallPlugIn(targetFolder);

                if (!previousVersionUninstallationOK)
                {
                    // Any leftover file or folder that could not be deleted stops the install
                    // before new files are written.
                    MessageBox.Show(this, "Previous version of LantaNix could not be fully removed, please run the installer as Administrator",
                                    "Installation error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            //make sure that all folders exist
            bool folderResult = CreateFoldersIfNecessary();
            // CreateFoldersIfNecessary has already logged which folder failed and the exception.
            if (folderResult == false)
            {
                return false;
            }

            //copy all files
            bool copyResult = CopyFiles();
            // CopyFiles stops at the first file that fails, and files copied before it stay on
            // disk.
            if (!copyResult)
            {
                return false;
            }

            //remove *.pdb
            bool result = true;
            // The result of this deletion is collected but not checked, so a missing or locked pdb
            // does not fail the install; File.Delete also does not throw when the file is absent.
            TryDeleteFile(InstallationData.GetTargetPath("LantaNix\\LantaNix.pdb", TargetFolder), ref result);

            //modify the settings file
            SaveSettingsFile();

            // Exceptions from SaveSettingsFile are not caught here. They pass through the
            // dispatcher call and the awaited task to the catch in Progress_Start, which shows the
            // failure view.
            return true;

        }

        /// <summary>
        /// uninstalls the plugin
        /// </summary>
        /// <returns></returns>
        private bool UninstallPlugIn()
        {
            //check if Revit is present in the machine
            if (IsRevitInstalled() == false)
            {
                MessageBox.Show(this, "Revit app could not be found on this machine", "Installation error", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Progress_Start sees NoRevit and closes the window instead of showing a result
                // view.
                NoRevit = true;
                return false;
            }

            // A current-user copy is removed first, otherwise the system copy; the choice is stored
            // in TargetFolder because GetSettingsFilePath reads it.
            TargetFolderType targetFolder = (IsPlugInInstalledIn(TargetFolderType.CurrentUserFolder) ? TargetFolderType.CurrentUserFolder : TargetFolderType.SystemFolder);
            TargetFolder = targetFolder;
            // This is true only when neither location has the main binary, because the ternary
            // falls back to SystemFolder whenever the current-user copy is absent.
            if (IsPlugInInstalledIn(targetFolder) == false)
            {
                MessageBox.Show(this, "LantaNix for Revit plug-in was not found.", "Installation error", MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }

            // The overload below deletes the files and reports to the server on success.
            bool uninstallationResult = UninstallPlugIn(targetFolder);

            return uninstallationResult;

        }

        /// <summary>
        /// Path of the settings file.
        /// </summary>
        /// <returns></returns>
        private string GetSettingsFilePath()
        {
            // Depends on the TargetFolder property rather than a parameter, so callers must set
            // TargetFolder first. The file sits directly inside that location's plug-in folder, so
            // uninstalling deletes it with the rest.
            return $"{InstallationData.GetPlugInFolderPath(TargetFolder)}\\settings.json";
        }

        /// <summary>
        /// Save the settings file.
        /// </summary>
        private void SaveSettingsFile()
        {
            string filePath = GetSettingsFilePath();
            // An existing file keeps its other fields, such as AppLanguage and EMailAddress, and
            // only the statistics flag, date and location are replaced; a missing file is built
            // with defaults. The plug-in folder must already exist, which CreateFoldersIfNecessary
            // ensures earlier in InstallPlugIn.
            string jsonContents = File.Exists(filePath) ? ModifyExistingSettingsFile(filePath) : BuildNewSettingsFile();

            // WriteAllText overwrites the whole file with the re-serialized JSON.
            File.WriteAllText(filePath, jsonContents);
        }


        /// <summary>
        /// Create the settings file.
        /// </summary>
        /// <returns></returns>
        private string BuildNewSettingsFile()
        {
            AppSettingsDefinition appSettings = new AppSettingsDefinition();
            appSettings.AppLanguage = "English";
            appSettings.EMailAddress = "";
            // The "o" round-trip format writes the full local date and time with its UTC offset,
            // so the value can be parsed back without loss.
            appSettings.InstallationDate = DateTime.Now.ToString("o");
            // Both values come from view controls, so this must run on the UI thread, which
            // PerformTaskAndWait ensures by going through the dispatcher.
            appSettings.SendStatistics = statisticsView.SendStats;
            appSettings.BelvodorGroupLocation = regionSettingsView.BelvodorGroupLocation;

            return appSettings.JSONSerializeToString();
        }


        /// <summary>
        ///  Modify existing settings file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string ModifyExistingSettingsFile(string path)
        {
            string jsonContents = File.ReadAllText(path);
            // Deserializing and re-serializing the existing file keeps the properties this
            // installer does not touch.
            AppSettingsDefinition appSettings = AppSettingsDefinition.JSONDesrilize(jsonContents);

            // Overwrites the same three fields that BuildNewSettingsFile sets from the views;
            // AppLanguage and EMailAddress keep their stored values.
            appSettings.SendStatistics = statisticsView.SendStats;
            appSettings.InstallationDate = DateTime.Now.ToString("o");
            appSettings.BelvodorGroupLocation = regionSettingsView.BelvodorGroupLocation;

            return appSettings.JSONSerializeToString();
        }

        #endregion

        #region Aux Methods

        /// <summary>
        /// checks if Revit is installed on this machine
        /// </summary>
        /// <returns></returns>
        private bool IsRevitInstalled()
        {
            // Both the check and its outcome are logged, so a failed run shows in the log which
            // host version was looked for.
            LogInformation($"Checking if Revit {InstallationData.PlugInVersion} is installed");

            // Only the registry is consulted; no installation folder or executable is checked.
            bool result = IsRevitInRegistry();

            if (result)
            {
                LogInformation($"Revit {InstallationData.PlugInVersion} found");
            }
            else
            {
                LogInformation($"Revit {InstallationData.PlugInVersion} not found !!!");
            }

            return result;

        }

        /// <summary>
        /// check in registry if Revit is installed
        /// </summary>
        /// <returns></returns>
        private bool IsRevitInRegistry()
        {

            // The key name ends with InstallationData.PlugInVersion, so each plug-in build looks
            // for the one host version it matches.
            string revitRegistryPath = $"SOFTWARE\\Autodesk\\Revit\\Autodesk Revit {InstallationData.PlugInVersion}";
            bool result;

            // OpenSubKey returns null when the key is absent, and only the key's existence is
            // used; none of its values are read.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(revitRegistryPath))
            {
                if (key != null)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

            }

            return result;

        }

        #region Installation/uninstallation

        /// <summary>
        /// Removes the plug-in files and folders from the given location
        /// </summary>
        /// <param name="targetFolder"></param>
        /// <returns></returns>
        private bool UninstallPlugIn(TargetFolderType targetFolder)
        {
            bool result = true;
            string plugInFolderPath = InstallationData.GetPlugInFolderPath(targetFolder);
            // Created before any deletion, while settings.json is still inside the plug-in folder
            // that the loops below empty. The path comes from the TargetFolder property, not from
            // the targetFolder parameter, so both must point to the same location.
            UninstallQuery uninstallQuery = UninstallQuery.GetUninstallQuery(GetSettingsFilePath());

            // Files in every subdirectory are deleted first, because the directory deletions below
            // are not recursive and only succeed on empty folders.
            foreach (string filePath in Directory.GetFiles(plugInFolderPath, ".", SearchOption.AllDirectories))
            {
                TryDeleteFile(filePath, ref result);
            }

            // Only top-level subdirectories are listed. Directory.Delete is non-recursive here, so
            // a folder that still holds a subfolder or an undeleted file fails and sets result to
            // false.
            foreach (string dirPath in Directory.GetDirectories(plugInFolderPath))
            {
                TryDeleteDir(dirPath, ref result);
            }

            // The plug-in folder itself goes last, after its contents, followed by the .addin
            // manifest for the same location.
            TryDeleteDir(plugInFolderPath, ref result);
            TryDeleteFile(InstallationData.GetTargetPath("LantaNix.addin", targetFolder), ref result);

            // The server is told about the uninstall only when every file and folder deletion
            // succeeded.
            if (result)
            {
                uninstallQuery.SendUninstallInfoToServer();
            }

            return result;
        }

        /// <summary>
        /// Attempts to delete a directory, registering the operation's success or failure
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="result"></param>
        private void TryDeleteDir(string dirPath, ref bool result)
        {
            // result is only ever set to false, never back to true, so one failure across a series
            // of calls keeps it false. The exception itself is discarded.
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
        /// Attempts to delete a file, registering the operation's success or failure
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="result"></param>
        private void TryDeleteFile(string filePath, ref bool result)
        {
            // File.Delete does not throw for a file that does not exist, so a missing file counts
            // as success. Any thrown exception clears result and is discarded.
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
                result = false;
            }
        }

        #endregion Installation/uninstallation

        #region Install

        /// <summary>
        /// create folders
        /// </summary>
        /// <returns></returns>
        private bool CreateFoldersIfNecessary()
        {
            // folderPath is reassigned before each step, so the catch logs the exact folder that
            // failed. The order is the add-ins root, the plug-in folder, then every entry of
            // AdditionalFolders inside the plug-in folder.
            string folderPath = $"{InstallationData.GetUserAddinsRoot(TargetFolder)}";

            try
            {
                //prevent empty Addins folder
                if (Directory.Exists(folderPath) == false)
                {
                    LogInformation($"creating folder: {folderPath}");
                    // CreateDirectory also creates any missing parent folders; the Exists check
                    // only keeps the log free of folders that were already there.
                    Directory.CreateDirectory(folderPath);
                }

                //LantaNix folder
                folderPath = $"{InstallationData.GetPlugInFolderPath(TargetFolder)}";
                if (Directory.Exists(folderPath) == false)
                {
                    LogInformation($"creating folder: {folderPath}");
                    Directory.CreateDirectory(folderPath);
                }

                // additional folders
                foreach (string folder in InstallationData.AdditionalFolders)
                {
                    folderPath = $"{InstallationData.GetPlugInFolderPath(TargetFolder)}\\{folder}";
                    if (Directory.Exists(folderPath) == false)
                    {
                        LogInformation($"creating folder: {folderPath}");
                        Directory.CreateDirectory(folderPath);
                    }
                }

                // Reached only when every folder exists, including folders that already existed
                // before the call.
                return true;
            }
            catch (Exception ex)
            {
                LogInformation($"couldn't create folder  {folderPath}");
                LogInformation(ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// Copy files
        /// </summary>
        /// <returns></returns>
        private bool CopyFiles()
        {
            // Each entry in InstallationData.Files serves as the key for both the embedded
            // resource name and the relative target path.
            Stream sourceStream = null;
            string sourcePath;

            foreach (string file in InstallationData.Files)
            {
                sourcePath = $"{InstallationData.GetResourcePath(file)}";
                // A missing resource returns null here, which makes the CopyTo call below throw;
                // the catch logs that and returns false.
                sourceStream = ThisAssembly.GetManifestResourceStream(sourcePath);

                try
                {

                    // FileMode.Create overwrites an existing target file, so files left over from
                    // an earlier install are replaced rather than merged.
                    using (FileStream outStream = new FileStream($"{InstallationData.GetTargetPath(file, TargetFolder)}", FileMode.Create, FileAccess.Write))
                    {
                        LogInformation($"copy from: {sourcePath}");
                        LogInformation($"to: {InstallationData.GetTargetPath(file, TargetFolder)}");

                        sourceStream.CopyTo(outStream);
                    }
                }

                catch (Exception ex)
                {
                    LogInformation($"couldn't copy from: {sourcePath}");
                    LogInformation($"to: {InstallationData.GetTargetPath(file, TargetFolder)}");
                    LogInformation($"exception: {ex.Message}");

                    // Copying stops at the first failure, so entries later in Files are not
                    // attempted.
                    return false;
                }
            }

            return true;

        }

        #endregion Install

        /// <summary>
        /// is PlugIn installed in selected folder?
        /// </summary>
        /// <param name="targetFolder"></param>
        /// <returns></returns>
        private bool IsPlugInInstalledIn(TargetFolderType targetFolder)
        {
            string filePathShort = InstallationData.Files[1];                         //the main plug-in binary file      
            string filePathFull = InstallationData.GetTargetPath(filePathShort, targetFolder);

            // Only the presence of the main binary decides the result; other plug-in files and the
            // .addin manifest are not checked.
            return File.Exists(filePathFull);

        }

        /// <summary>
        /// show proper title message
        /// </summary>
        private void AssignResultTitle()
        {
            // Runs after the task completes and sets a title on only one view, success or failure,
            // matching ProcessOK. None and any unknown action throw instead.
            switch (InstallationData.InstallationAction)
            {
                case InstallationAction.None:
                    throw new ApplicationException("No installation action is specified");

                case InstallationAction.Install:
                    if (ProcessOK)
                    {
                        successView.Title = $"SUCCESS:\nBelvodor Tools add-in was successfuly installed in Revit.";
                    }
                    else
                    {
                        failureView.Title = $"FAILURE:\nThere has been problems and Belvodor Tools add-in was not installed.";
                    }
                    break;

                case InstallationAction.Uninstall:
                    if (ProcessOK)
                    {
                        successView.Title = $"SUCCESS:\nBelvodor Tools add-in was successfuly uninstalled.";
                    }
                    else
                    {
                        failureView.Title = $"FAILURE:\nThere has been problems and Belvodor Tools add-in was not successfully uninstalled.";
                    }
                    break;

                default:
                    throw new ApplicationException("This installation action is not implemented");
            }

        }

        /// <summary>
        /// Performs the selected action and waits a moment after success
        /// </summary>
        private async Task PerformTaskAndWait()
        {
            // The switch is marshalled back to the UI thread through Dispatcher.Invoke, because
            // the install and uninstall methods show owned message boxes and read view properties.
            // Exceptions thrown inside the call come back through Invoke and fault the awaited
            // task.
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                    {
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
                    });
            });

            // After the await, execution continues on the UI thread, so the view titles can be set
            // directly.
            AssignResultTitle();

            if (ProcessOK)
            {
                // The two-second pause happens only on success, keeping the progress view visible
                // briefly before Progress_Start switches views; failures switch at once.
                await Task.Delay(2000);
            }
        }

        /// <summary>
        /// Is Revit running yes or no?
        /// </summary>
        /// <returns></returns>
        private bool IsRevitRunning()
        {
            // Matches the process name without its extension and counts any running instance the
            // call can see.
            Process[] ps = Process.GetProcessesByName("Revit");

            if (ps.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Send log file
        /// </summary>
        /// <param name="email"></param>
        internal static void SendLog(string email)
        {
            // Reads the log written by LogInformation, so the file must exist: at least one entry
            // has been logged and the window has not yet closed.
            string logContent = File.ReadAllText(logPath);
            ErrorLogQuery errorLogQuery = new ErrorLogQuery()
            {
                EMail = email,
                LogContents = logContent,
                PlugInVersion = CurrentVersion
            };

            // Sends the whole log together with the e-mail address and the CurrentVersion read at
            // startup.
            errorLogQuery.SendLog();
        }

        #region Click Events CloseRevitView

        private void CloseRevit_Refresh(object sender, EventArgs e)
        {
            // Hiding every view and calling Refresh forces an empty window to be drawn before the
            // one-second Sleep blocks the UI thread, so the user sees the check happen.
            gotoBlank();
            this.Refresh();
            System.Threading.Thread.Sleep(1000);
            // The same test as the constructor, repeated until the user has closed the host
            // application.
            if (IsRevitRunning())
            {
                gotoCloseRevit();
            }
            else
            {
                gotoWelcome();
            }
        }

        #endregion

        #region Click Events WelcomeView

        private void Welcome_Install(object sender, EventArgs e)
        {
            // Installing walks through the agreement, region, destination and statistics views
            // before progress, and the action is fixed here before any of them.
            InstallationData.InstallationAction = InstallationAction.Install;
            progressView.Title = "Copying files, please wait";
            gotoAgreement();

        }

        private void Welcome_Uninstall(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "Do you really wish to uninstall LantaNix for Revit from your machine?", "LantaNix for Revit",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Uninstalling skips the wizard, so TargetFolder is never set by the user;
                // UninstallPlugIn chooses it from where the main binary is found.
                InstallationData.InstallationAction = InstallationAction.Uninstall;
                progressView.Title = "Deleting files, please wait";
                gotoProgress();
            }
        }

        #endregion

        #region Click Events AgreementView

        private void Agreement_Next(object sender, EventArgs e)
        {
            // The region choice made on this view is read later from regionSettingsView when the
            // settings file is written.
            gotoRegionSettings();

        }

        private void Agreement_Previous(object sender, EventArgs e)
        {
            gotoWelcome();

        }

        #endregion

        #region Click Events RegionSettingsView

        private void RegionSettings_Next(object sender, EventArgs e)
        {
            // Wizard order: agreement, region settings, installation destination, statistics,
            // progress.
            gotoInstalationDestination();

        }

        private void RegionSettings_Previous(object sender, EventArgs e)
        {
            gotoAgreement();

        }

        #endregion

        #region Click Events StatisticsView

        private void Statistics_Next(object sender, EventArgs e)
        {
            // The statistics choice stays on statisticsView and is read when the settings file is
            // written.
            gotoProgress();

        }

        private void Statistics_Previous(object sender, EventArgs e)
        {
            gotoInstalationDestination();

        }

        #endregion

        #region Click Events InstallationDestinationView
        private void InstalationDestinationView_Next(object sender, EventArgs e)
        {
            // This is the only place TargetFolder is set for an install. It is copied each time
            // the user leaves the view with Next, so going back and changing the choice takes
            // effect on the next Next.
            TargetFolder = instalationDestinationView.TargetFolder;
            gotoStatistics();
        }

        private void InstalationDestinationView_Previous(object sender, EventArgs e)
        {
            gotoRegionSettings();
        }
        #endregion


        #region Click Events ProgressView

        /// <summary>
        /// The handler is async void, so this try/catch is what keeps exceptions from escaping to
        /// the dispatcher; any error ends in the failure view with details in the log.
        /// </summary>
        private async void Progress_Start(object sender, EventArgs e)
        {
            try
            {
                LogInformation("Installation started");

                await PerformTaskAndWait();

                // The missing-host warning has already been shown, so the window closes without a
                // result view.
                if (NoRevit)
                {
                    mainWindow.Close();
                    return;
                }
                // ProcessOK is set inside PerformTaskAndWait, and AssignResultTitle has already
                // given the matching view its title.
                if (ProcessOK)
                {
                    gotoSuccess();
                }
                else
                {
                    gotoFailure();
                }
            }
            catch (Exception ex)
            {
                LogInformation("Program ended with error:");
                LogInformation("");
                LogInformation(ex.Message);
                LogInformation(ex.StackTrace);
                // Message, stack trace, target site and exception type are logged in that order;
                // TargetSite is dereferenced without a null check.
                LogInformation(ex.TargetSite.ToString());
                LogInformation(ex.GetType().Name);
                gotoFailure();
            }
        }

        #endregion

        #region Click Events SuccessView

        private void Success_Finish(object sender, EventArgs e)
        {
            mainWindow.Close();
        }

        #endregion

        #region Click Events FailureView

        private void Failure_Finish(object sender, EventArgs e)
        {
            mainWindow.Close();
        }

        #endregion

        #region MAIN WINDOW events

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {

            try
            {
                // The log is removed on every close, whatever the outcome; deletion errors are
                // ignored so that closing is never blocked.
                File.Delete(logPath);
            }
            catch { }

        }

        #endregion

        #region Views

        private void gotoWelcome()
        {
            // Only gotoWelcome dims and blurs the background picture; the other goto methods leave
            // it as they find it.
            backPic.Opacity = 0.4;
            PicGrid.Effect = new BlurEffect();
            // Each goto method sets all nine views and makes at most one visible, so a new view
            // must be added to every one of them.
            welcomeView.Visibility = Visibility.Visible;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoCloseRevit()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            // Shown at startup or after a refresh while the host process is still running.
            closeRevitView.Visibility = Visibility.Visible;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoAgreement()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Visible;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoRegionSettings()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Visible;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoStatistics()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Visible;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoInstalationDestination()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Visible;
        }

        private void gotoProgress()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            // Shown for both install and uninstall; its title was set by the Welcome handler that
            // chose the action.
            progressView.Visibility = Visibility.Visible;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoSuccess()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            // Its title was set by AssignResultTitle before this view is shown.
            successView.Visibility = Visibility.Visible;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoFailure()
        {
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            // Also reached from the catch in Progress_Start, where AssignResultTitle may not have
            // run, so the title can still hold its earlier value.
            failureView.Visibility = Visibility.Visible;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        private void gotoBlank()
        {
            // Hides all nine views so CloseRevit_Refresh can draw an empty window while it waits.
            welcomeView.Visibility = Visibility.Collapsed;
            agreementView.Visibility = Visibility.Collapsed;
            regionSettingsView.Visibility = Visibility.Collapsed;
            statisticsView.Visibility = Visibility.Collapsed;
            closeRevitView.Visibility = Visibility.Collapsed;
            progressView.Visibility = Visibility.Collapsed;
            successView.Visibility = Visibility.Collapsed;
            failureView.Visibility = Visibility.Collapsed;
            instalationDestinationView.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
