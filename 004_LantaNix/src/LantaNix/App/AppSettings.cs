/*
 * Holds the settings live in the running add-in as static state and pushes a loaded
 * AppSettingsDefinition into it and into AppAccount. ApplySettingsDefinition first writes the
 * definition back to disk. It then copies the email and installation date into the account state,
 * switches the culture through SetLanguage, and turns the pipe data updater on or off.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using LantaNix.PipeData.Logic;

namespace LantaNix.App;

internal static class AppSettings
{
    /// <summary>
    /// Looks up strings in this assembly's embedded simpleText resources, ignoring case in resource
    /// names.
    /// </summary>
    public static ResourceManager ResMan { get; } = new("LantaNix.App.simpleText", Assembly.GetExecutingAssembly()) { IgnoreCase = true };
    public static CultureInfo CurrentCulture { get; private set; } = CultureInfo.CreateSpecificCulture("en");
    public static string CurrentLanguage { get; private set; }
    public static bool SendStatistics { get; set; }
    public static string LicenseLink { get; set; }
    public static BelvodorGroupLocation BelvodorGroupLocation { get; set; }
    public static bool FillPipeData { get; set; }

    public static bool UpdateHangersOn { get; set; }

    /// <summary>
    /// Keys are the language names that SetLanguage recognizes; values are the matching legal
    /// agreement pages.
    /// </summary>
    public static readonly Dictionary<string, string> AppLanguages = new()
    {
        {"Czech", "www.vendor.example/cs-CZ/BIM-Center/Legal-Agreement-Page"},
        {"German", "www.vendor.example/de-DE/BIM-Center/Legal-Agreement"},
        {"Norwegian", "www.vendor.example/nn-NO/BIM-Senter/Legal-Agreement-Page"},
        {"Polish", "www.vendor.example/pl-PL/BIM-Centrum/Legal-Agreement-Page"},
        {"Swedish", "www.vendor.example/sv-SE/BIM-Center/Legal-Agreement-Page"},
        {"English", "https://portal.vendor.example/terms-and-conditions"},
        {"Danish", "www.vendor.example/nn-NO/BIM-Senter/Legal-Agreement-Page"},
        {"Spanish", "www.vendor.example/sv-SE/BIM-Center/Legal-Agreement-Page"},
        {"Portuguese", "www.vendor.example/tr-TR/BIM-Merkezi/Legal-Agreement-Page"}
    };

    public static AppSettingsDefinition GetSettingsDefinition() => AppSettingsDefinition.TryGetFromFile();

    /// <summary>
    /// Saving happens first, so the definition is already on disk even if a later step throws. Any
    /// exception returns false, and values assigned before the failing step stay applied.
    /// </summary>
    public static bool ApplySettingsDefinition(AppSettingsDefinition definition)
    {
        try
        {
            definition.SaveSettings();
            AppAccount.EMailAddress = definition.EMailAddress;
            AppAccount.InstallationDate = definition.InstallationDate;
            SetLanguage(definition.AppLanguage);
            SendStatistics = definition.SendStatistics;
            FillPipeData = definition.FillPipeData;
            BelvodorGroupLocation = definition.BelvodorGroupLocation;
            UpdateHangersOn = definition.UpdateHangersOn;

            if (definition.FillPipeData)
                PipeDataUpdater.EnableUpdater(false);
            else
                PipeDataUpdater.DisableUpdater();

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }


    /// <summary>
    /// Stores the name as given even when it is unknown. Unknown or null names fall back to the
    /// neutral en culture, while English itself maps to en-GB; for example, Danish gives da-DK.
    /// </summary>
    public static void SetLanguage(string language)
    {
        CurrentLanguage = language;
        switch (language)
        {
            case "English": { CurrentCulture = CultureInfo.CreateSpecificCulture("en-GB"); break; }
            case "Polish": { CurrentCulture = CultureInfo.CreateSpecificCulture("pl"); break; }
            case "Norwegian": { CurrentCulture = CultureInfo.CreateSpecificCulture("no"); break; }
            case "German": { CurrentCulture = CultureInfo.CreateSpecificCulture("de"); break; }
            case "Czech": { CurrentCulture = CultureInfo.CreateSpecificCulture("cs"); break; }
            case "Swedish": { CurrentCulture = CultureInfo.CreateSpecificCulture("sv"); break; }
            case "Danish": { CurrentCulture = CultureInfo.CreateSpecificCulture("da-DK"); break; }
            case "Spanish": { CurrentCulture = CultureInfo.CreateSpecificCulture("es"); break; }
            case "Portuguese": { CurrentCulture = CultureInfo.CreateSpecificCulture("pt"); break; }
            default: { CurrentCulture = CultureInfo.CreateSpecificCulture("en"); break; }
        }
    }
}
