using System.Windows.Controls;
using Installer.Views;

namespace Installer
{
    /// <summary>
    /// The numeric values are explicit, so they stay fixed if members are reordered.
    /// </summary>
    public enum TargetFolderType
    {
        /// <summary>
        /// Not chosen yet.
        /// </summary>
        None = -1,

        /// <summary>
        /// All users on this PC.
        /// </summary>
        AllUserFolder = 0,

        /// <summary>
        /// Current user on this PC.
        /// </summary>
        CurrentUserFolder = 1,

        /// <summary>
        /// The system-wide folder, the same as AllUserFolder.
        /// </summary>
        SystemFolder = AllUserFolder,
    };

    public  enum BelvodorGroupLocation
    {
        Emea = 0,
        Latam,
        Apac,
        Europe = Emea,
        SouthAmeria = Latam
    };

    public enum InstallationAction
    {
        /// <summary>
        /// None is the default value of the enum, before the user has chosen install or removal.
        /// </summary>
        None,
        Install,
        Uninstall
    }
}
