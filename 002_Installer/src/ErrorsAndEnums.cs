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
        /// All users on this PC.
        /// </summary>
        AllUserFolder = 0,

        /// <summary>
        /// Current user on this PC.
        /// </summary>
        CurrentUserFolder = 1,
    };

    public  enum BelvodorGroupLocation
    {
        Emea = 0,
        Latam,
        Apac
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
