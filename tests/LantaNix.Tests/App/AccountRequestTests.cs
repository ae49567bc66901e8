/*
 * Checks that a verification request serializes the account fields to JSON and sends them to the
 * verify path, and that choosing a language sets the app culture, with an unknown language name
 * falling back to English.
 */
using LantaNix.App;
using Newtonsoft.Json.Linq;

namespace LantaNix.Tests.App
{
    public class AccountRequestTests
    {
        [Fact]
        public void VerifyRequestSendsTheAccountFieldsToTheVerifyPath()
        {
            var request = VerificationRequest.Create("anna@example.com", "uid", "2025.1.15.01", new DateTime(2025, 3, 1));

            var json = JObject.Parse(request.ToJson());

            Assert.Equal("https://bim-api.example/bim/verify", request.GetResourcePath());
            Assert.Equal("anna@example.com", (string)json["email"]);
            Assert.Equal("uid", (string)json["revitkey"]);
            Assert.Equal("2025.1.15.01", (string)json["version"]);
            Assert.Equal(new DateTime(2025, 3, 1), (DateTime)json["date_installed"]);
        }

        [Theory]
        [InlineData("Danish", "da-DK")]
        [InlineData("Klingon", "en")]
        public void LanguageSetsTheCulture(string language, string culture)
        {
            // AppSettings is changed through static calls, so the test sets English again at the
            // end to keep the chosen language from carrying into later tests.
            AppSettings.SetLanguage(language);

            Assert.StartsWith(culture, AppSettings.CurrentCulture.Name);
            AppSettings.SetLanguage("English");
        }
    }
}
