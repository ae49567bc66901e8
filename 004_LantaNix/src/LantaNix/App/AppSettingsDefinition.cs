/*
 * Settings record persisted as indented JSON in settings.json in the add-in's local folder.
 * TryGetFromFile always returns an instance, falling back to defaults when the file is missing or
 * broken, and SaveSettings writes it back without reporting failures. EMailAddressProvided rereads
 * the file and copies a stored email into the account state.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;

namespace LantaNix.App;

public class AppSettingsDefinition
{
    [JsonIgnore]       public static string SettingsFilePath => Path.Combine(BelvodorApp.AddInLocalFilesDirectory, "settings.json");
    public string EMailAddress { get; set; } = string.Empty;
    private string appLanguage = "English";
    public string AppLanguage
    {
        get => appLanguage;
        set
        {
            appLanguage = value;
        }
    }

    [JsonIgnore] public string LicenseLink { get; set; } = @"https://assets.vendor.example/Terms_and_conditions.pdf";
    public DateTime InstallationDate { get; set; }
    public bool SendStatistics { get; set; }
    /// <summary>
    /// When the key is absent from the JSON, Json.NET populates true, so files without it enable
    /// pipe data.
    /// </summary>
    [DefaultValue(true)][JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)] public bool FillPipeData { get; set; } = true;
    /// <summary>
    /// Not stored in the file, so a definition loaded from disk always has this false.
    /// </summary>
    [JsonIgnore] public bool UpdateHangersOn { get; set; }
    public BelvodorGroupLocation BelvodorGroupLocation { get; set; }

    private AppSettingsDefinition()
    {

    }

    /// <summary>
    /// A parse failure shows a Revit error dialog and then continues with defaults, just like a
    /// missing file.
    /// </summary>
    public static AppSettingsDefinition TryGetFromFile()
    {
        AppSettingsDefinition definition = null;
        if (File.Exists(SettingsFilePath))
        {
            try
            {
                definition = JsonConvert.DeserializeObject<AppSettingsDefinition>(File.ReadAllText(SettingsFilePath));
            }
            catch (Exception)
            {
                new TaskDialog(simpleText.Warning)
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconError,
                    MainContent = simpleText.ThereIsAProblemWithLantaNixSettingsCloseAllRevitSessionsAndTryAgain
                }.Show();
            }
        }

        definition ??= new AppSettingsDefinition();

        return definition;
    }

    /// <summary>
    /// Errors are swallowed, so callers cannot tell whether the file was written.
    /// </summary>
    public void SaveSettings()
    {
        try
        {
            string json = JsonConvert.SerializeObject(this, Formatting.Indented);

            File.WriteAllText(SettingsFilePath, json);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Rereads the file on every call; only an exactly empty string counts as not provided.
    /// </summary>
    public static bool EMailAddressProvided()
    {
        AppSettingsDefinition appSettings = TryGetFromFile();
        bool provided = appSettings.EMailAddress != string.Empty;

        if (provided)
            AppAccount.EMailAddress = appSettings.EMailAddress;

        return provided;
    }
}
