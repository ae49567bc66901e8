/*
 * Backs a modal settings window that binds to itself, exposing a settings definition from
 * AppSettings, the language list and its tab control. The constructor sets the owner, loads that
 * definition, styles and builds the UI, fills the version and account texts, and only then sets
 * DataContext. OK and activation write the definition back through ApplySettingsDefinition, while
 * Cancel only closes. Activation asks for an e-mail, awaits an account check and then refreshes
 * the account texts and the button caption.
 */
#region Namespaces
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LantaNix.Utilities;
using LantaNix.ErrorManagement;
using LantaNix.Utilities.GUI;
using static LantaNix.Utilities.GUI.WindowHandleSearch;

#endregion

namespace LantaNix.App;

public partial class SettingsDialog : Window
{
    #region Public properties

    public AppSettingsDefinition TempSettings { get; set; }

    /// <summary>
    /// Gets all languages of this application, ordered by name
    /// </summary>
    public string[] AppLanguages
    {
        // A new sorted array is built on every read, so bindings always see the current keys of
        // AppSettings.AppLanguages.
        get
        {
            return [.. AppSettings.AppLanguages.Keys.OrderBy(x => x)];
        }
    }

    /// <summary>
    /// Exposes the XAML tab control so a caller can choose the starting tab before ShowDialog, as
    /// the PluginVersion command does with AboutTab.
    /// </summary>
    public TabControl SettingsTabbs
    {
        get { return _settingsTabbs; }
        set { _settingsTabbs = value; }
    }

    public TabItem AboutTab
    {
        get { return _aboutTab; }
        set { _aboutTab = value; }
    }
    #endregion

    /// <summary>
    /// Order matters: TempSettings must exist before InitializeComponent and DataContext, and the
    /// named text controls only exist after InitializeComponent, so the detail updates must follow
    /// it.
    /// </summary>
    public SettingsDialog()
    {
        SetWindowOwner();
        TempSettings = AppSettings.GetSettingsDefinition();
        this.SetUpBelvodorStyle();
        InitializeComponent();
        UpdateVersionAndAccountDetails();
        UpdateActivationButtonName();
        // DataContext is assigned last, so bindings resolve against TempSettings and AppLanguages
        // once they are already filled.
        DataContext = this;
    }

    private void SetWindowOwner()
    {
        MainWindowHandle.SetAsOwner(this);
    }

    private void UpdateVersionAndAccountDetails()
    {
        // The version line joins the version prefix, the upper-cased enum name of the group
        // location, a space and the plug-in version.
        txtVersion.Text = simpleText.ThisPlugInVersion + AppSettings.BelvodorGroupLocation.ToString().ToUpper() + " " + BelvodorApp.PlugInVersion;
        txtAccountDetails.Text = GetAccountDetails();
    }

    private void UpdateActivationButtonName()
    {
        // The caption changes in one direction only. Any status other than not-activated-yet shows
        // Refresh, and otherwise the XAML caption stays.
        if (AppAccount.AccountStatus != AccountCheckingResult.Inactive_NotActivatedYet)
            btnActivation.Content = simpleText.Refresh;
    }

    /// <summary>
    /// Each part ends with a line break. When there is no trial, GetTrialInfo returns an empty
    /// string, so the text ends with a blank line.
    /// </summary>
    private string GetAccountDetails()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine(simpleText.AccountDetails);
        builder.AppendLine(GetEMailAddress());
        builder.AppendLine(GetStatus());
        builder.AppendLine(GetTrialInfo());
        return builder.ToString();
    }

    private string GetEMailAddress()
    {
        return simpleText.EMail + AppAccount.EMailAddress;
    }

    private string GetStatus()
    {
        string details = string.Empty;
        // Three active results all read as Active. A check within one week reads as active but not
        // refreshed, and any value not listed falls to the unknown-problem text.
        switch (AppAccount.AccountStatus)
        {
            case AccountCheckingResult.Inactive_NotActivatedYet:
                details = simpleText.NotActivated;
                break;
            case AccountCheckingResult.Active_CheckedWithinOneDay:
                details = simpleText.Active;
                break;
            case AccountCheckingResult.Active_CheckedWithinOneWeek:
                details = simpleText.ActiveCouldNotRefresh;
                break;
            case AccountCheckingResult.Active_FirstRun:
                details = simpleText.Active;
                break;
            case AccountCheckingResult.Active_ServerResponse:
                details = simpleText.Active;
                break;
            case AccountCheckingResult.Inactive_UserUIDMismatch:
                details = simpleText.NotActiveEMailAlreadyUsedOnAnotherAccountOrRevitSubscription;
                break;
            case AccountCheckingResult.Inactive_WrongEmail:
                details = simpleText.NotActiveWrongEMail;
                break;
            case AccountCheckingResult.Inactive_NetworkError:
                details = simpleText.NotActiveConnectionProblem;
                break;
            case AccountCheckingResult.Inactive_RemotelyInactivated:
                details = simpleText.NotActive;
                break;
            case AccountCheckingResult.Inactive_TrialExpired:
                details = simpleText.NotActiveTrialExpired;
                break;
            default:
                details = simpleText.NotActiveUnknownProblem;
                break;
        }
        return simpleText.Status + details;
    }

    private string GetTrialInfo()
    {
        string trialInfo = string.Empty;
        if (AppAccount.TrialVersion)
        {
            // TimeSpan.Days truncates toward zero. For example, 2.7 days left shows 2, and 0.4
            // days past expiry still gives 0, which shows 0 days, until a full day has passed.
            TimeSpan timeTillExpiration = AppAccount.ExpirationDate - DateTime.Now;
            if (timeTillExpiration.Days >= 0)
                trialInfo = string.Format(simpleText.TrialExpiresIn0Days + timeTillExpiration.Days.ToString() + simpleText.TrialExpiresIn0Days2);
        }
        return trialInfo;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Writes the edited definition back before closing. Cancel_Click skips this step.
    /// </summary>
    private void OK_Click(object sender, RoutedEventArgs e)
    {
        AppSettings.ApplySettingsDefinition(TempSettings);
        Close();
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        string startInfo = TempSettings.LicenseLink;
        // UseShellExecute lets the system's default handler open the link.
        Process.Start(new ProcessStartInfo
        {
            FileName = startInfo,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// This is an async void event handler. The code after the await continues on the WPF UI
    /// thread, so the controls can be updated directly.
    /// </summary>
    private async void Activation_Click(object sender, RoutedEventArgs e)
    {
        string email = EMailDialog.AskForEMail(this);
        // An empty string from the e-mail dialog means nothing is applied and the texts stay
        // unchanged.
        if (email != string.Empty)
        {
            TempSettings.EMailAddress = email;
            // The new address is applied to AppSettings before the account check is awaited.
            AppSettings.ApplySettingsDefinition(TempSettings);
            await AppAccount.CheckAccountAsync(true);
            if (!AppAccount.AppIsActivated)
                AppAccount.DisplayInactivationReasonMessage();
            // The caption and the details are refreshed only after the check finishes, so they
            // show the result of that check.
            UpdateActivationButtonName();
            txtAccountDetails.Text = GetAccountDetails();
        }
    }
    private void FAQ_Click(object sender, RoutedEventArgs e)
    {
        // FAQ.pdf is expected in the add-in files directory and opens in the system's default PDF
        // handler.
        string startInfo = Path.Combine(BelvodorApp.AddInFilesDirectory, "FAQ.pdf");

        Process.Start(new ProcessStartInfo
        {
            FileName = startInfo,
            UseShellExecute = true
        });
    }
}
