/*
 * Tests the JSON the installer builds for its error-log and uninstall reports. Each result is
 * parsed with System.Text.Json to check that it is valid JSON and carries the expected fields.
 */
using System.Text.Json;
using Installer;
using Installer.Communication;

namespace LantaNix.Tests.Installer;

public class QueryTests
{
    [Fact]
    public void ErrorLogJsonIsValidAndHoldsTheLog()
    {
        // The log holds quotes, backslashes, a tab and both line-break styles, and the e-mail
        // holds a quote. These values parse back unchanged only if ToJson escapes them.
        string log = "copy from: \"C:\\Temp\\LantaNix.dll\"\r\n\texception: denied\n";
        var query = new ErrorLogQuery { LogContents = log, EMail = "a\"b@example.com", PlugInVersion = "2025.1.15.01" };

        var json = JsonDocument.Parse(query.ToJson()).RootElement;

        Assert.Equal(log, json.GetProperty("logContents").GetString());
        Assert.Equal("a\"b@example.com", json.GetProperty("email").GetString());
        Assert.Equal("2025.1.15.01", json.GetProperty("pluginVersion").GetString());
        // The command name is fixed for installer reports, and the OS info and creation time come
        // from the query itself rather than from the test.
        Assert.Equal("Installation", json.GetProperty("commandName").GetString());
        Assert.NotEmpty(json.GetProperty("opSystemInfo").GetString()!);
        Assert.True(json.GetProperty("timeCreated").TryGetDateTime(out _));
    }

    [Fact]
    public void UninstallJsonTakesTheEMailFromEitherSettingsFormat()
    {
        var installerFormat = new AppSettingsDefinition { EMailAddress = "anna@example.com" }.JSONSerializeToString();
        var addInFormat = "{\r\n  \"EMailAddress\": \"anna@example.com\",\r\n  \"AppLanguage\": \"English\"\r\n}";
        string path = Path.GetTempFileName();
        try
        {
            // The same temporary file is written once in each settings format, the installer's own
            // serialisation and the add-in's indented one, and the e-mail must be found in both.
            foreach (var settings in new[] { installerFormat, addInFormat })
            {
                File.WriteAllText(path, settings);
                var json = JsonDocument.Parse(UninstallQuery.GetUninstallQuery(path).ToJson()).RootElement;

                Assert.Equal("anna@example.com", json.GetProperty("email").GetString());
                Assert.True(json.GetProperty("uninstallDateTime").TryGetDateTime(out _));
            }
        }
        finally
        {
            File.Delete(path);
        }

        // Once the file is deleted, the query has no settings to read and reports the e-mail as
        // unknown.
        Assert.Equal("unknown", JsonDocument.Parse(UninstallQuery.GetUninstallQuery(path).ToJson()).RootElement.GetProperty("email").GetString());
    }
}
