using System.Collections.Generic;

namespace Installer
{
    internal class InstallationData
    {
        /// <summary>
        /// This is the release year. It names the resource prefix, the version folder under Addins,
        /// and the value that replaces XXXX in file names, so all three change together.
        /// </summary>
        public static string PlugInVersion => "2021";

        public static InstallationAction InstallationAction { get; set; }

        #region Properties
        /// <summary>
        /// Files which need to be copied to the PlugIn folder
        /// </summary>
        public static List<string> Files => new List<string>()
        {
             "LantaNix.addin",
             @"LantaNix\LantaNix.dll",
             @"LantaNix\shared_parameters.txt",
             @"LantaNix\Multicategory_tag_Belvodor_XXXX.rfa",
             @"LantaNix\Belvodor_metric_XXXX.rfa",
             @"LantaNix\Belvodor_Template_XXXX.rte",
             @"LantaNix\M_View Title_XXXX.rfa",
             @"LantaNix\Belvodor_Prefab_Tag_XXXX.rfa",
             @"LantaNix\Newtonsoft.Json.dll",
            @"LantaNix\en-GB\LantaNix.resources.dll",
            @"LantaNix\Dapper.dll",
            @"LantaNix\Prism.dll",
            @"LantaNix\System.Data.SQLite.dll",
            @"LantaNix\ReplaceSettings.db3",
            @"LantaNix\ThermalExpansionData.db",
                        @"LantaNix\fr\LantaNix.resources.dll",
                                    @"LantaNix\pl\LantaNix.resources.dll",
                                    @"LantaNix\nl\LantaNix.resources.dll",
                                    @"LantaNix\no\LantaNix.resources.dll",
                                                @"LantaNix\fi\LantaNix.resources.dll",
                                                @"LantaNix\hu\LantaNix.resources.dll",
                                                            @"LantaNix\cs\LantaNix.resources.dll",
                                                            @"LantaNix\sk\LantaNix.resources.dll",
                                                                        @"LantaNix\de\LantaNix.resources.dll",
                                                                        @"LantaNix\it\LantaNix.resources.dll",
                                                                                    @"LantaNix\lt\LantaNix.resources.dll",
                                                                                                @"LantaNix\sv\LantaNix.resources.dll",
                                                                                                @"LantaNix\tr\LantaNix.resources.dll",
                                                                                                            @"LantaNix\x64\SQLite.Interop.dll",
                                                                                                                @"LantaNix\x86\SQLite.Interop.dll",
                                                                                                                     @"LantaNix\FAQ.pdf",

        };

        /// <summary>
        /// Name of the Belvodor Plugin folder
        /// </summary>
        public static string PlugInFolderName => "LantaNix";

        /// <summary>
        /// These are subfolders of the plug-in folder. They cover every culture and platform folder
        /// used by the entries in Files, plus Logs and Stats, which receive no copied files.
        /// </summary>
        public static List<string> AdditionalFolders => new List<string>()
        {
                "Logs",
                "Stats",
                "fr",
                "pl",
                 "en-GB",
                "nl",
                "no",
                "fi",
                "hu",
                "cs",
                "sk",
                "de",
                "it",
                "lt",
                "sv",
                "tr",
                "x64",
                "x86"
        };

        /// <summary>
        /// AllUsers plugin folder path
        /// </summary>
        public static string AllUserPlugInFolderPath => @"C:\ProgramData\Autodesk\Revit\Addins";

        /// <summary>
        /// Current user plug in folder path
        /// </summary>
        public static string CurrentUserPlugInFolder => System.Environment.GetFolderPath(
            System.Environment.SpecialFolder.ApplicationData) + @"\Autodesk\Revit\Addins";
        #endregion Properties

        /// <summary>
        /// Root path of the embeded resource
        /// </summary>
        public static string ResourceRootPath => $"Installer.Resources.Files.";


        /// <summary>
        /// Returns the path of the embeded resource
        /// </summary>
        /// <param name="res">File Path eg: LantaNix/MyFile.dll </param>
        /// <returns>Formated path for the embeded resourse</returns>
        public static string GetResourcePath(string res)
        {
            // Backslashes become dots and hyphens become underscores to match embedded resource
            // names, and XXXX becomes the version. For example, "LantaNix\M_View
            // Title_XXXX.rfa" becomes "Installer.Resources.Files._2021.LantaNix.M_View
            // Title_2021.rfa", and "en-GB" becomes "en_GB".
            res = res.Replace(@"\", ".").Replace("-", "_").Replace("XXXX", PlugInVersion);
            return $"{ResourceRootPath}_{PlugInVersion}.{res}";
        }

        public static string GetTargetPath(string res, TargetFolderType target)
        {
            // Only the version placeholder is replaced here. The path keeps its backslashes, so
            // the subfolders listed in Files must already exist under the target.
            res = res.Replace("XXXX", PlugInVersion);
            if (target == TargetFolderType.AllUserFolder)
            {
                // For example, "LantaNix.addin" installed for all users goes to
                // "C:\ProgramData\Autodesk\Revit\Addins\2021\LantaNix.addin", next to the
                // LantaNix folder and not inside it.
                return $"{AllUserPlugInFolderPath}\\{PlugInVersion}\\{res}";
            }
            return $"{CurrentUserPlugInFolder}\\{PlugInVersion}\\{res}";
        }

        /// <summary>
        /// This is the LantaNix folder inside the version folder for the chosen target. Files
        /// entries without a subfolder, such as the .addin manifest, sit one level above it.
        /// </summary>
        public static string GetPlugInFolderPath(TargetFolderType target)
        {
            if (target == TargetFolderType.AllUserFolder)
            {
                return $"{AllUserPlugInFolderPath}\\{PlugInVersion}\\{PlugInFolderName}";
            }
            return $"{CurrentUserPlugInFolder}\\{PlugInVersion}\\{PlugInFolderName}";
        }

        /// <summary>
        /// This is the version folder under the all-users Addins path.
        /// </summary>
        public static string GetUserAddinsRoot()
        {
            return $"{AllUserPlugInFolderPath}\\{PlugInVersion}";
        }
    }
}
