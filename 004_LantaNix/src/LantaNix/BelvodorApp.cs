using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using LantaNix.Statistics;
using LantaNix.PipeData.Logic;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.Hangers.Logic;
using LantaNix.Utilities;
using Autodesk.Revit.UI;
using LantaNix.ErrorManagement;
using Path = System.IO.Path;
using LantaNix.Communication;
using LantaNix.Ribbon;
using LantaNix.Utilities.GUI;
using LantaNix.App;

namespace LantaNix
{
    /// <summary>
    /// The Revit plugin, which is an ExternalApplication. There is one per addin assembly, 1 in all lantanix.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class BelvodorApp : IExternalApplication
    {
        //Used for versioning the install files, and the ribbon
        public const string AssemblyYear = "2025";
        /// <summary>
        /// Joined with the other parts into PlugInVersion, e.g. "2025.1.15.01".
        /// </summary>
        public const string AssemblyMinorVersion = "1";

        //Assembly Version whenever Belvodor adds a new functionality - the numbers from github Version
        public const string AssemblyBuildVersion = "15"; //add +1 each new functionality. In this year it is 15

        //Assembly Revision - hot fix for the issues
        public const string AssemblyRevisionVersion = "01"; //add +1 for each hotfix build + 

        //Folder with all the files installed
        public static string AddInFilesDirectory => Path.GetDirectoryName(ExecutingAssemblyPath);

        //Folder with app data - logs and settings
        public static string AddInLocalFilesDirectory
        {
            // Installs under ProgramData are redirected to the per-user roaming folder for logs
            // and settings; otherwise the install folder itself is used.
            get
            {
                var commonDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (AddInFilesDirectory.Contains(commonDataDir))
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Belvodor", "Revit", AssemblyYear, "LantaNix");
                }
                return AddInFilesDirectory;
            }
        }

        //Path to the file with shared parameters
        public static string ExtDefFilePath => Path.Combine(AddInFilesDirectory, "shared_parameters.txt");

        //Version of the plugin for comparison purposes and ribbon
        public static string PlugInVersion => $"{AssemblyYear}.{AssemblyMinorVersion}.{AssemblyBuildVersion}.{AssemblyRevisionVersion}";

        //Path to the executing dll
        public static string ExecutingAssemblyPath => System.Reflection.Assembly.GetExecutingAssembly().Location;


        //Property - reference to the app
        public static ControlledApplication AppReference { get; private set; }

        //Property - reference to the UI app
        public static UIControlledApplication UiAppReference { get; private set; }


        private Context CurrentContext
        {
            get => Context.Current;
            set => Context.Current = value;
        }

        /// <summary>
        /// The entry point for the applications. This is guaranteed by Revit to run once on Startup, before any command executes.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnStartup(UIControlledApplication application)
        {
            // The references are stored before anything else so later start-up steps can reach the
            // application objects.
            AppReference = application.ControlledApplication;
            UiAppReference = application;
            // Runs before the settings are read so a local settings.json is already in place.
            CreateLocalFilesDir();

            //Statistics - general template
            CurrentContext = Context.SetCurrentContextLite("AppLoading");

            try
            {
                if (!AddInFolderExist())
                {
                    return Result.Failed;
                }

                //Statistics - general template
                PipeDataUpdater.RegisterPipeDataUpdater(application.ActiveAddInId);
                HangerUpdater.RegisterHangersDataUpdater(application.ActiveAddInId);
                // The hanger updater is registered but left disabled at start-up.
                HangerUpdater.DisableUpdater();

                //Check if settings are valid
                var belvodorGroupSettings = AppSettings.GetSettingsDefinition();
                // The region from these settings picks which ribbon is built below.
                AppSettings.ApplySettingsDefinition(belvodorGroupSettings);

                //Wait to return to Revit
                Task.Run(() => OnStartupTasks()).Wait();

                // The ribbon is built only after the account check has finished, so it reflects
                // the account state.
                Ribbon.Ribbon ribbon = new Ribbon.Ribbon(application);

                if (belvodorGroupSettings.BelvodorGroupLocation == BelvodorGroupLocation.Latam)
                {
                    ribbon.CreateLatam();
                }
                else
                {
                    ribbon.CreateEmea();
                }

                //Statistics - general template
                CurrentContext.FinalizeCurrentContext();

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                GuiUtils.ShowWarningDialog(Translations.CommonDict.LantaNix, Translations.CommonDict.RevitWasNotAbleToLoadLantaNixPleaseReInstall);
                ErrorHandler.HandleError(ex);
                // Returns Cancelled and not Failed after showing its own warning dialog.
                return Result.Cancelled;
            }
        }

        /// <summary>
        /// The account check runs only after start-up data has been sent; both run on a worker
        /// thread that OnStartup blocks on.
        /// </summary>
        private async Task OnStartupTasks()
        {
            await OnStartupDataSender.RunAsync();
            await AppAccount.CheckAccountAsync(false);
        }

        /// <summary>
        /// The entry point for the end of UI application. This is guaranteed by Revit to run once at the end, after any active commands.
        /// </summary>
        /// <param name="application"> The application passed by the Revit interface. </param>
        /// <returns> The Result of the method, either succeded or failed. </returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            //removes pipedata updater since this create timeout if Revit is closed before updates
            UpdaterRegistry.UnregisterUpdater(PipeDataUpdater.UpdaterId);

            // Modeless windows are closed at shutdown so none outlives the application.
            ModelessDialogHandler.FinalizeModelessWindow();
            return Result.Succeeded;
        }

        /// <summary>
        /// Creates the per-user folder with Logs and Stats subfolders, and copies the installed
        /// settings.json there once. An existing local copy is never overwritten.
        /// </summary>
        private void CreateLocalFilesDir()
        {
            var logger = InMemoryLog.InitializeLogFile("createLocalDir");
            logger.AppendLine("Setting up local app data folder");

            var settingsDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var mainSettingsPath = Path.Combine(settingsDir, "Autodesk", "Revit", "Addins", AssemblyYear, "LantaNix", "settings.json");
            
            try
            {

                if (!Directory.Exists(AddInLocalFilesDirectory))
                {
                    logger.AppendLine("Local app data folder doesn't exist, creating...");
                    Directory.CreateDirectory(AddInLocalFilesDirectory);

                    Directory.CreateDirectory(Path.Combine(AddInLocalFilesDirectory, "Logs"));
                    Directory.CreateDirectory(Path.Combine(AddInLocalFilesDirectory, "Stats"));
                }
                var localSettingsPath = Path.Combine(AddInLocalFilesDirectory, "settings.json");
                if (!File.Exists(localSettingsPath))
                {
                    logger.AppendLine("Local settings file doesn't exist (" + localSettingsPath + "), creating...");
                    // Fails if the installed settings file is missing; the catch below handles
                    // that.
                    File.Copy(mainSettingsPath, localSettingsPath);
                }


            }
            catch (Exception ex)
            {
                // Report the failure if the main settings allow sending statistics
                Task.Run(async () =>
                {
                    await HandleExceptionAsync(ex, mainSettingsPath, logger).ConfigureAwait(false);

                }).Wait();

            }

        }

        /// <summary>
        /// Failure reports are sent only if the installed settings allow statistics. Any error
        /// while reporting is swallowed so it cannot break start-up.
        /// </summary>
        private async Task HandleExceptionAsync(Exception ex, string mainSettingsPath, InMemoryLog logger)
        {
            try
            {
                var settingsDef = Newtonsoft.Json.JsonConvert.DeserializeObject<AppSettingsDefinition>(
                File.ReadAllText(mainSettingsPath));
                if (settingsDef.SendStatistics)
                {

                    logger.AppendExceptionDetails(ex);
                    await BelvodorRequest.GetResponseAsync(LogJson.CreateFrom(logger)).ConfigureAwait(false);

                }
            }
            catch
            {
            }

        }

        private bool AddInFolderExist()
        {
            if (!Directory.Exists(AddInFilesDirectory))
            {
                GuiUtils.ShowWarningDialog(Translations.CommonDict.LantaNix, Translations.CommonDict.RevitCouldNotLoadLantaNixPlugInPleaseReInstall);
                return false;
            }

            return true;
        }
    }
}
