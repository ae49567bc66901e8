/*
 * Describes what the installer deploys and where: a fixed version, a list of relative file paths,
 * extra folder names, and the two root folders for all users and for the current user.
 * GetResourcePath turns a relative path into the name of its embedded resource, and GetTargetPath
 * turns the same path into its destination under the chosen root, so one Files entry links a
 * resource to a file on disk. The XXXX placeholder is replaced by PlugInVersion on both sides.
 * Everything is static, and the list properties build a new list on each read.
 */
using System;
using System.Collections.Generic;

namespace Installer
{
    class InstallationData
    {
        static public string PlugInVersion => "2025";
        /// <summary>
        /// Static and settable, so one value is shared by all code in the process.
        /// </summary>
        static public InstallationAction InstallationAction { get; set; }

        /// <summary>
        /// Paths are relative to the version folder: the .addin file sits directly in it and the
        /// rest under the LantaNix subfolder, whose name must stay equal to PlugInFolderName.
        /// Adding a file here also needs an embedded resource under the name GetResourcePath
        /// derives for it.
        /// </summary>
        static public List<string> Files => new List<string>()
            {
                #region "Addin File"

                    "LantaNix.addin",

                #endregion

                #region "DLL files"

                    @"LantaNix\LantaNix.dll",
                    @"LantaNix\shared_parameters.txt",

                #endregion DLL files

                #region "Component files"

                    @"LantaNix\Multicategory_tag_Belvodor_XXXX.rfa",
                    @"LantaNix\Belvodor_metric_XXXX.rfa",
                    @"LantaNix\Belvodor_Template_XXXX.rte",
                    @"LantaNix\M_View Title_XXXX.rfa",
                    @"LantaNix\Belvodor_Prefab_Tag_XXXX.rfa",

                #endregion

                #region "Install specific files"

                    @"LantaNix\Newtonsoft.Json.dll",

                #endregion

                #region "Language files"

                    @"LantaNix\en-GB\LantaNix.resources.dll",

                #endregion Language Files

                #region "SQLite files"

                    @"LantaNix\Dapper.dll",
                    @"LantaNix\Prism.dll",
                    @"LantaNix\System.Data.SQLite.dll",
                    @"LantaNix\ReplaceSettings.db3",
                    @"LantaNix\ThermalExpansionData.db",

                #endregion SQLite Resources

                #region "Language files"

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
                    @"LantaNix\x64\e_sqlite3.dll",
                    @"LantaNix\x86\e_sqlite3.dll",

                
                #endregion Language Files

                #region Documentation Files

                    @"LantaNix\FAQ.pdf",

                #endregion Documentation Files

                #region "Install specific files"

                    @"LantaNix\hangerdistancesettings.json",
                    @"LantaNix\hangersettings.json",

                       @"LantaNix\LantaNix.Utilities.GUILibrary.dll",
                       @"LantaNix\HelixToolkit.Wpf.dll",
                       @"LantaNix\pl\LantaNix.Utilities.GUILibrary.resources.dll",

                #endregion

            };

        static public string PlugInFolderName => "LantaNix";

        /// <summary>
        /// Subfolder names matching the culture and platform directories used in Files, plus Logs
        /// and Stats.
        /// </summary>
        static public List<string> AdditionalFolders => new List<string>()
            {
                "Logs",
                "Stats",
                "fr", "pl", "en-GB",
                "nl", "no", "fi",
                "hu", "cs", "sk", "de",
                "it", "lt", "sv",
                "tr",
                "x64", "x86",
            };

        static public string AllUserPlugInFolderPath => @"C:\ProgramData\Autodesk\Revit\Addins";
        /// <summary>
        /// Built from the roaming application data folder of the account running the installer, so
        /// it differs per user.
        /// </summary>
        static public string CurrentUserPlugInFolder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Autodesk\Revit\Addins";

        static public string ResourceRootPath => "Installer." + @"Resources.Files.";

        static public string GetResourcePath(string res)
        {
            // Maps a relative file path to its embedded resource name: backslashes become dots,
            // hyphens become underscores, and the placeholder becomes the version. Example:
            // @"LantaNix\en-GB\LantaNix.resources.dll" gives
            // "Installer.Resources.Files._2025.LantaNix.en_GB.LantaNix.resources.dll".
            res = res.Replace(@"\", ".").Replace("-", "_").Replace("XXXX", PlugInVersion);

            // The underscore before the version matches how embedded resource names prefix a
            // folder name that starts with a digit.
            return string.Format(@"{0}_{1}.{2}", ResourceRootPath, PlugInVersion, res);
        }

        /// <summary>
        /// Only XXXX is replaced; backslashes and hyphens stay. Any target other than
        /// AllUserFolder, including None, goes to the current user folder, so @"LantaNix\M_View
        /// Title_XXXX.rfa" becomes CurrentUserPlugInFolder\2025\LantaNix\M_View Title_2025.rfa.
        /// </summary>
        static public string GetTargetPath(string res, TargetFolderType target)
        {
            res = res.Replace("XXXX", PlugInVersion);
            if (target == TargetFolderType.AllUserFolder)
                return string.Format(@"{0}\{1}\{2}", AllUserPlugInFolderPath, PlugInVersion, res);
            else
                return string.Format(@"{0}\{1}\{2}", CurrentUserPlugInFolder, PlugInVersion, res);
        }

        /// <summary>
        /// Unlike GetTargetPath and GetUserAddinsRoot, this throws ApplicationException for None or
        /// any unlisted value instead of falling back to a default root.
        /// </summary>
        static public string GetPlugInFolderPath(TargetFolderType target)
        {
            switch (target)
            {
                case TargetFolderType.None:
                    throw new ApplicationException("target folder type not specified.");
                case TargetFolderType.AllUserFolder:
                    return string.Format(@"{0}\{1}\{2}", AllUserPlugInFolderPath, PlugInVersion, PlugInFolderName);
                case TargetFolderType.CurrentUserFolder:
                    return string.Format(
                                             @"{0}\{1}\{2}",
                                             CurrentUserPlugInFolder, PlugInVersion, PlugInFolderName);
                default:
                    throw new ApplicationException(string.Format("target folder type ({0}) not expected.", target));
            }
        }

        static public string GetUserAddinsRoot(TargetFolderType targetFolder)
        {
            // Only CurrentUserFolder selects the user's folder; None and AllUserFolder both give
            // the all-users root, for example AllUserPlugInFolderPath\2025.
            string path = targetFolder == TargetFolderType.CurrentUserFolder ? CurrentUserPlugInFolder : AllUserPlugInFolderPath;
            return string.Format(@"{0}\{1}", path, PlugInVersion);
        }
    }
}
