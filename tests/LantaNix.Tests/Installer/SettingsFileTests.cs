/*
 * Tests that the settings file stays readable by both the installer and the add-in, which each
 * have their own AppSettingsDefinition. One test checks what the add-in reads from a file the
 * installer wrote. The other checks that the installer rewrites a file the add-in wrote without
 * losing the add-in's fields.
 */
using System.Text.Json;
using Installer;

namespace LantaNix.Tests.Installer;

public class SettingsFileTests
{
    /// <summary>
    /// settings.json as the add-in saves it (Newtonsoft, indented, its own member order).
    /// </summary>
    const string AddInSettings = """
        {
          "EMailAddress": "anna@example.com",
          "AppLanguage": "Polish",
          "InstallationDate": "2024-05-01T10:00:00+02:00",
          "SendStatistics": false,
          "FillPipeData": false,
          "BelvodorGroupLocation": 2
        }
        """;

    [Fact]
    public void NewSettingsAreReadByTheAddIn()
    {
        var settings = new AppSettingsDefinition { InstallationDate = new DateTime(2025, 3, 7, 14, 5, 9).ToString("o"), SendStatistics = true, BelvodorGroupLocation = BelvodorGroupLocation.SouthAmeria };
        // This is the add-in's real settings file, so its shipped content is read first and
        // written back in finally.
        string path = LantaNix.App.AppSettingsDefinition.SettingsFilePath;
        string shipped = File.ReadAllText(path);
        try
        {
            File.WriteAllText(path, settings.JSONSerializeToString());
            var read = LantaNix.App.AppSettingsDefinition.TryGetFromFile();

            // Fields the installer does not set come back as an empty e-mail, English, and
            // FillPipeData on.
            Assert.Equal("", read.EMailAddress);
            Assert.Equal("English", read.AppLanguage);
            // The round-trip "o" format keeps the time down to the second.
            Assert.Equal(new DateTime(2025, 3, 7, 14, 5, 9), read.InstallationDate);
            Assert.True(read.SendStatistics);
            Assert.True(read.FillPipeData);
            // The installer's SouthAmeria value is read as the add-in's Latam.
            Assert.Equal(LantaNix.App.BelvodorGroupLocation.Latam, read.BelvodorGroupLocation);
        }
        finally
        {
            File.WriteAllText(path, shipped);
        }
    }

    [Fact]
    public void RewriteKeepsTheAddInsOwnFields()
    {
        // Uses the add-in's own format, with members the installer changes and others it only has
        // to carry through.
        var settings = AppSettingsDefinition.JSONDesrilize(AddInSettings);
        settings.SendStatistics = true;
        settings.BelvodorGroupLocation = BelvodorGroupLocation.Europe;

        var json = JsonDocument.Parse(settings.JSONSerializeToString()).RootElement;

        Assert.Equal("anna@example.com", json.GetProperty("EMailAddress").GetString());
        Assert.Equal("Polish", json.GetProperty("AppLanguage").GetString());
        Assert.False(json.GetProperty("FillPipeData").GetBoolean());
        Assert.True(json.GetProperty("SendStatistics").GetBoolean());
        // The location is written as its number, so Europe is 0.
        Assert.Equal(0, json.GetProperty("BelvodorGroupLocation").GetInt32());
    }
}
