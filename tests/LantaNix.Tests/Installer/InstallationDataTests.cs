/*
 * Tests how the installer maps files to install locations for the all-user, system and
 * current-user folder types. It also checks that the built installer embeds each listed file and
 * an add-in whose file version matches the plug-in version.
 */
using System.Reflection;
using Installer;

namespace LantaNix.Tests.Installer;

public class InstallationDataTests
{
    /// <summary>
    /// The machine-wide add-ins folder for Revit 2025, under which both all-user and system targets
    /// resolve.
    /// </summary>
    const string AllUsers = @"C:\ProgramData\Autodesk\Revit\Addins\2025";

    [Fact]
    public void TargetPathsFollowTheFolderType()
    {
        // The current user's add-ins root for the same release.
        string currentUser = InstallationData.CurrentUserPlugInFolder + @"\2025";

        // All-user targets keep their subfolder, and the XXXX placeholder in the file name becomes
        // 2025. System and current-user targets put the .addin manifest directly in their add-ins
        // root.
        Assert.Equal(AllUsers + @"\LantaNix\M_View Title_2025.rfa", InstallationData.GetTargetPath(@"LantaNix\M_View Title_XXXX.rfa", TargetFolderType.AllUserFolder));
        Assert.Equal(AllUsers + @"\LantaNix.addin", InstallationData.GetTargetPath("LantaNix.addin", TargetFolderType.SystemFolder));
        Assert.Equal(currentUser + @"\LantaNix.addin", InstallationData.GetTargetPath("LantaNix.addin", TargetFolderType.CurrentUserFolder));
        Assert.Equal(AllUsers + @"\LantaNix", InstallationData.GetPlugInFolderPath(TargetFolderType.SystemFolder));
        Assert.Equal(currentUser + @"\LantaNix", InstallationData.GetPlugInFolderPath(TargetFolderType.CurrentUserFolder));
        Assert.Equal(AllUsers, InstallationData.GetUserAddinsRoot(TargetFolderType.SystemFolder));
        Assert.Equal(currentUser, InstallationData.GetUserAddinsRoot(TargetFolderType.CurrentUserFolder));
    }

    [Fact]
    public void NoFolderTypeHasNoPlugInFolder()
    {
        // TargetFolderType.None maps to no folder and throws ApplicationException instead of
        // returning a path.
        Assert.Throws<ApplicationException>(() => InstallationData.GetPlugInFolderPath(TargetFolderType.None));
    }

    /// <summary>
    /// Passes only when the installer is built with the add-in's payload (EmbedPayload=true).
    /// </summary>
    [Fact]
    public void PayloadHoldsEveryListedFile()
    {
        var embedded = typeof(InstallationData).Assembly.GetManifestResourceNames();
        // Maps each listed file to its manifest resource name; any name absent from the assembly's
        // resources remains in missing.
        var missing = InstallationData.Files.Select(InstallationData.GetResourcePath).Except(embedded);

        Assert.Empty(missing);
    }

    /// <summary>
    /// The installer shows the file version of the payload's add-in (Files[1]); it is the version the add-in calls itself.
    /// </summary>
    [Fact]
    public void PayloadAddInCarriesThePlugInVersion()
    {
        using var stream = typeof(InstallationData).Assembly.GetManifestResourceStream(InstallationData.GetResourcePath(InstallationData.Files[1]));
        // Reads the whole embedded resource and loads it as an assembly from bytes so its
        // AssemblyFileVersionAttribute can be read.
        var addIn = Assembly.Load(new BinaryReader(stream).ReadBytes((int)stream.Length));

        Assert.Equal(LantaNix.BelvodorApp.PlugInVersion, addIn.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
    }
}
