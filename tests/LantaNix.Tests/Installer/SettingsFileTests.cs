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
    public void NewSettingsHoldTheAddInFields()
    {
        var settings = new AppSettingsDefinition { InstallationDate = DateTime.Now.ToString("o"), SendStatistics = true, BelvodorGroupLocation = BelvodorGroupLocation.SouthAmeria };

        var json = JsonDocument.Parse(settings.JSONSerializeToString()).RootElement;

        Assert.Equal("", json.GetProperty("EMailAddress").GetString());
        Assert.Equal("English", json.GetProperty("AppLanguage").GetString());
        Assert.True(json.GetProperty("InstallationDate").TryGetDateTime(out _));
        Assert.True(json.GetProperty("SendStatistics").GetBoolean());
        Assert.Equal(1, json.GetProperty("BelvodorGroupLocation").GetInt32());
    }

    [Fact]
    public void RewriteKeepsTheAddInsOwnFields()
    {
        var settings = AppSettingsDefinition.JSONDesrilize(AddInSettings);
        settings.SendStatistics = true;
        settings.BelvodorGroupLocation = BelvodorGroupLocation.Europe;

        var json = JsonDocument.Parse(settings.JSONSerializeToString()).RootElement;

        Assert.Equal("anna@example.com", json.GetProperty("EMailAddress").GetString());
        Assert.Equal("Polish", json.GetProperty("AppLanguage").GetString());
        Assert.False(json.GetProperty("FillPipeData").GetBoolean());
        Assert.True(json.GetProperty("SendStatistics").GetBoolean());
        Assert.Equal(0, json.GetProperty("BelvodorGroupLocation").GetInt32());
    }
}
