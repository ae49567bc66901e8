/*
 * Tests start-up, settings and account checks against the files beside the add-in. Each test
 * instance captures the settings file text when created, and Dispose writes it back. Dispose also
 * deletes the account file and resets the static region and language. WriteSettings merges only
 * the named keys into the settings JSON, so each test can change just what it needs. The tests
 * cover ribbon and updater set-up, the context panel's visibility, the settings round trip, and
 * the account results read from the account file or from a failed server check.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.App;
using LantaNix.Hangers.Logic;
using LantaNix.PipeData.Logic;
using Newtonsoft.Json;

namespace LantaNix.Tests.Core
{
    /// <summary>
    /// Start-up, settings and account: the files beside the add-in are restored after each test.
    /// </summary>
    public class AddInFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this captures the file as it was before
        /// that test.
        /// </summary>
        private readonly string _settings = File.ReadAllText(AppSettingsDefinition.SettingsFilePath);

        public void Dispose()
        {
            File.WriteAllText(AppSettingsDefinition.SettingsFilePath, _settings);
            // File.Delete does not throw for a missing file, so this works whether or not the test
            // wrote an account file.
            File.Delete(AppAccountDefinition.AccountInfoFilePath);
            AppSettings.BelvodorGroupLocation = BelvodorGroupLocation.Emea;
            AppSettings.SetLanguage("English");
        }

        private static void WriteSettings(object changes)
        {
            // JObject.Merge overwrites matching keys and keeps all others from the file.
            var settings = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(AppSettingsDefinition.SettingsFilePath));
            settings.Merge(Newtonsoft.Json.Linq.JObject.FromObject(changes));
            File.WriteAllText(AppSettingsDefinition.SettingsFilePath, settings.ToString());
        }

        [Fact]
        public void StartBuildsTheRibbonAndRegistersTheUpdaters()
        {
            // Region value 1 is expected to be read as Latam, and "Polish" as the "pl" culture.
            WriteSettings(new { BelvodorGroupLocation = 1, AppLanguage = "Polish" });
            // Tabs is static, so it is cleared to make the ribbon lookup see only this start-up.
            UIControlledApplication.Tabs.Clear();
            // Logs left in the folder would be offered for sending.
            if (Directory.Exists(LantaNix.ErrorManagement.Log.LogsDirectory)) Directory.Delete(LantaNix.ErrorManagement.Log.LogsDirectory, true);
            var app = new BelvodorApp();
            var uiApp = new UIControlledApplication(new ControlledApplication());

            Assert.Equal(Result.Succeeded, app.OnStartup(uiApp));

            Assert.Equal(BelvodorGroupLocation.Latam, AppSettings.BelvodorGroupLocation);
            Assert.Equal("pl", AppSettings.CurrentCulture.TwoLetterISOLanguageName);
            Assert.False(AppAccount.AppIsActivated);
            var panels = UIControlledApplication.Tabs[LantaNix.Ribbon.Ribbon.TabName];
            Assert.Contains(panels, p => p == LantaNix.Ribbon.Ribbon.BelvodorContextPanel);
            Assert.Contains(panels.SelectMany(p => p.GetItems()).OfType<PushButton>(), b => b.ClassName == typeof(LantaNix.App.Settings).FullName);
            // After start-up, the pipe data updater is enabled but the hanger updater is not;
            // shutdown then unregisters the pipe data updater.
            Assert.True(UpdaterRegistry.IsUpdaterEnabled(PipeDataUpdater.UpdaterId));
            Assert.False(UpdaterRegistry.IsUpdaterEnabled(HangerUpdater.UpdaterId));

            Assert.Equal(Result.Succeeded, app.OnShutdown(uiApp));
            Assert.False(UpdaterRegistry.IsUpdaterRegistered(PipeDataUpdater.UpdaterId));
        }

        [Fact]
        public void ContextPanelShowsForSelectionsOfItsCategories()
        {
            UIControlledApplication.Tabs.Clear();
            // CreateEmea builds the ribbon without OnStartup, so BelvodorContextPanel exists for
            // the check.
            new LantaNix.Ribbon.Ribbon(new UIControlledApplication(new ControlledApplication())).CreateEmea();
            var doc = new Document();
            var uiApp = new UIApplication(new UIDocument(doc));
            var availability = new LantaNix.Ribbon.BelvodorContextPanelAvailability();
            var selected = new CategorySet();

            // IsCommandAvailable also sets the panel's Visible flag: an empty selection hides the
            // panel, and a conduit fitting category shows it.
            Assert.False(availability.IsCommandAvailable(uiApp, selected));
            Assert.False(LantaNix.Ribbon.Ribbon.BelvodorContextPanel.Visible);

            selected.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting));
            Assert.True(availability.IsCommandAvailable(uiApp, selected));
            Assert.True(LantaNix.Ribbon.Ribbon.BelvodorContextPanel.Visible);
        }

        [Fact]
        public void SettingsFileRoundTrip()
        {
            var definition = AppSettingsDefinition.TryGetFromFile();
            definition.AppLanguage = "German";
            definition.SendStatistics = true;
            definition.BelvodorGroupLocation = BelvodorGroupLocation.Apac;
            definition.SaveSettings();

            var read = AppSettingsDefinition.TryGetFromFile();
            Assert.Equal("German", read.AppLanguage);
            Assert.True(read.SendStatistics);
            Assert.Equal(BelvodorGroupLocation.Apac, read.BelvodorGroupLocation);
            // FillPipeData was not touched here and still reads true after the round trip.
            Assert.True(read.FillPipeData);
        }

        /// <summary>
        /// Without an e-mail, the result is "not activated yet" even with a future expiry. With an
        /// e-mail, a future expiry plus AppIsActivated false gives "remotely inactivated", and a
        /// past expiry gives "trial expired".
        /// </summary>
        [Theory]
        [InlineData(false, "2099-01-01", AccountCheckingResult.Inactive_NotActivatedYet)]
        [InlineData(true, "2099-01-01", AccountCheckingResult.Inactive_RemotelyInactivated)]
        [InlineData(true, "2000-01-01", AccountCheckingResult.Inactive_TrialExpired)]
        public async Task AccountResultFromTheAccountFile(bool withEmail, string expiry, AccountCheckingResult expected)
        {
            WriteSettings(new { EMailAddress = withEmail ? "anna@example.com" : "" });
            File.WriteAllText(AppAccountDefinition.AccountInfoFilePath, JsonConvert.SerializeObject(new
            {
                LastSuccessfulCheckDate = DateTime.Now,
                ExpirationDate = DateTime.Parse(expiry),
                AppIsActivated = false,
            }));

            Assert.Equal(expected, await new AppAccountDefinition().CheckAccountGetResultAsync(false));
        }

        [Fact]
        public async Task AccountCheckAgainstAFailedServerIsANetworkError()
        {
            WriteSettings(new { EMailAddress = "anna@example.com" });
            AppAccount.EMailAddress = "anna@example.com";
            // The last successful check is 30 days back, and the check is called with true; a
            // network error is the expected result.
            File.WriteAllText(AppAccountDefinition.AccountInfoFilePath, JsonConvert.SerializeObject(new { LastSuccessfulCheckDate = DateTime.Now.AddDays(-30) }));

            Assert.Equal(AccountCheckingResult.Inactive_NetworkError, await new AppAccountDefinition().CheckAccountGetResultAsync(true));
        }
    }
}
