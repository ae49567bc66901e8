/*
 * Describes the plug-in payload as static data: the files to install, the folders to create, the
 * version and the root add-in folders. A Files entry uses XXXX as a version placeholder.
 * GetResourcePath maps an entry to its embedded resource name, and GetTargetPath maps it to a disk
 * path under the version subfolder of either the machine-wide or the per-user Revit add-ins
 * folder. Files and AdditionalFolders build a new list on every access. InstallationAction is a
 * mutable static that the whole process shares.
 */
using System;
using System.Collections.Generic;

namespace Installer
{
    class InstallationData
    {
        public static String PlugInVersion { get => "2020"; }
        public static InstallationAction InstallationAction { get; set; }
        /// <summary>
        /// Entries are relative to the version folder and use backslashes. Both path mappers read
        /// them from here, so a new file must also exist as a matching embedded resource.
        /// </summary>
        public static List<string> Files
            => new List<string>() {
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


        public static String PlugInFolderName { get => @"LantaNix"; }

        /// <summary>
        /// Bare folder names with no parent path; this class does not say where they are created.
        /// </summary>
        public static List<string> AdditionalFolders
           => new List<string>() {
                 @"Logs",
                 @"Stats",
                 @"fr",
                 @"pl",
                 @"en-GB",
                 @"nl",
                 @"no",
                 @"fi",
                 @"hu",
                 @"cs",
                 @"sk",
                 @"de",
                 @"it",
                 @"lt",
                 @"sv",
                 @"tr",
                 @"x64",
                 @"x86",
            };
        public static String AllUserPlugInFolderPath
        {
            get => @"C:\ProgramData\Autodesk\Revit\Addins";
        }
        /// <summary>
        /// Built from the current user's roaming application-data folder plus the Revit add-ins
        /// subpath.
        /// </summary>
        public static String CurrentUserPlugInFolder
        {
            get => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Autodesk\Revit\Addins";
        }

        public static String ResourceRootPath
        {
            get => @"Installer.Resources.Files.";
        }

        public static String GetResourcePath(String res)
        {
            // Backslashes become dots, hyphens become underscores and XXXX becomes the version, so
            // "LantaNix\en-GB\LantaNix.resources.dll" maps to
            // "Installer.Resources.Files._2020.LantaNix.en_GB.LantaNix.resources.dll".
            res = res.Replace(@"\", ".").Replace("-", "_").Replace("XXXX", PlugInVersion);
            return $"{ResourceRootPath}_{PlugInVersion}.{res}";
        }

        public static String GetTargetPath(String res, TargetFolderType target)
        {
            // Only the placeholder is replaced here, and backslashes stay because this is a
            // file-system path. For example, "LantaNix\Belvodor_metric_XXXX.rfa" for the current
            // user becomes "...\Autodesk\Revit\Addins\2020\LantaNix\Belvodor_metric_2020.rfa".
            res = res.Replace("XXXX", PlugInVersion);
            // Any target other than AllUserFolder falls through to the per-user folder.
            if (target == TargetFolderType.AllUserFolder)
                return $@"{AllUserPlugInFolderPath}\{PlugInVersion}\{res}";
            else
                return $@"{CurrentUserPlugInFolder}\{PlugInVersion}\{res}";
        }

        public static String GetPlugInFolderPath(TargetFolderType target)
        {
            if (target == TargetFolderType.AllUserFolder)
                return $@"{AllUserPlugInFolderPath}\{PlugInVersion}\{PlugInFolderName}";
            else
                return $@"{CurrentUserPlugInFolder}\{PlugInVersion}\{PlugInFolderName}";
        }
        /// <summary>
        /// Returns the machine-wide version folder, C:\ProgramData\Autodesk\Revit\Addins\2020, and
        /// not a per-user path.
        /// </summary>
        public static String GetUserAddinsRoot()
        {
            return $@"{AllUserPlugInFolderPath}\{PlugInVersion}";
        }
    }
}
