/*
 * Enumerations for the chosen installer action, the target folder scope and a regional group.
 */
namespace Installer
{
    public enum InstallationAction
    {
        None,
        Install,
        Uninstall
    }

    public enum TargetFolderType
    {
        AllUserFolder,
        CurrentUserFolder
    }

    public enum BelvodorGroupLocation
    {
        Emea, Latam, Apac
    }
}
