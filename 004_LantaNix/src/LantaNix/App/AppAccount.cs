/*
 * Decides whether the add-in's license is active by combining a locally cached JSON record with an
 * online verification request. AppAccount.CheckAccountAsync builds a fresh AppAccountDefinition.
 * That object reads the cached file, answers from it when the check is not forced and the file is
 * recent enough, and otherwise asks the server, mapping the reply to an AccountCheckingResult.
 * AppAccount then turns that result into its static AppIsActivated flag, copies the dates and
 * rewrites the cache file. The request sends AppAccount.EMailAddress and InstallationDate, which
 * the settings code fills in, so settings must be applied or the email loaded before a forced
 * check.
 */
using LantaNix.Communication;
using LantaNix.Utilities;

namespace LantaNix.App;

/// <summary>
/// Process-wide account state; all members are static and are refreshed together by
/// CheckAccountAsync.
/// </summary>
internal static class AppAccount
{
    /// <summary>
    /// Recomputed on every read from the current Windows domain and user name, so the value follows
    /// the signed-in user.
    /// </summary>
    public static string UserUid => GetUserUid();
    /// <summary>
    /// Filled from the settings file by ApplySettingsDefinition or EMailAddressProvided and sent
    /// with every verification request; a blank value makes an unreadable cache file yield
    /// Inactive_NotActivatedYet.
    /// </summary>
    public static string EMailAddress { get; set; }

    public static DateTime ExpirationDate { get; private set; }
    public static DateTime LastCheckDate { get; private set; }
    public static DateTime InstallationDate { get; internal set; }
    public static AppAccountDefinition AccountInfo { get; private set; }
    /// <summary>
    /// Reads through AccountInfo, which stays null until CheckAccountAsync has run once.
    /// </summary>
    public static string[] BonusCmds => AccountInfo.BonusCmds;

    /// <summary>
    /// True only after the last status fell into one of the four Active_ cases in
    /// FinalizeAccountChecking.
    /// </summary>
    public static bool AppIsActivated { get; private set; } = false;
    public static bool TrialVersion { get; private set; } = true;
    public static AccountCheckingResult AccountStatus { get; private set; } = AccountCheckingResult.None;

    /// <summary>
    /// Each call starts from a new AppAccountDefinition, so the stored file is the only memory
    /// carried between checks. forceOnlineCheck bypasses the offline shortcuts that would otherwise
    /// answer from that file.
    /// </summary>
    public static async Task CheckAccountAsync(bool forceOnlineCheck)
    {
        Context.Current.LogFile.AppendLine("Checking account");
        AccountInfo = new AppAccountDefinition();
        AccountStatus = await AccountInfo.CheckAccountGetResultAsync(forceOnlineCheck);
        FinalizeAccountChecking();
    }

    private static void FinalizeAccountChecking()
    {
        // Any status outside the four Active_ cases, including None and unlisted values through
        // default, leaves the add-in inactive.
        switch (AccountStatus)
        {
            case AccountCheckingResult.None:
            case AccountCheckingResult.Inactive_NotActivatedYet:
            case AccountCheckingResult.Inactive_UserUIDMismatch:
            case AccountCheckingResult.Inactive_WrongEmail:
            case AccountCheckingResult.Inactive_NetworkError:
            case AccountCheckingResult.Inactive_RemotelyInactivated:
            case AccountCheckingResult.Inactive_TrialExpired:
            default:
                AppIsActivated = false;
                break;

            case AccountCheckingResult.Active_CheckedWithinOneDay:
            case AccountCheckingResult.Active_CheckedWithinOneWeek:
            case AccountCheckingResult.Active_FirstRun:
            case AccountCheckingResult.Active_ServerResponse:
                AppIsActivated = true;
                break;
        }

        // Dates are copied and the file rewritten for inactive results too, so the saved record
        // always matches whatever this check last assigned, even when it was only re-read from
        // disk.
        if (AccountInfo != null)
        {
            ApplyAccountInfo();
            AccountInfo.SaveInfo();
        }
    }

    /// <summary>
    /// Shows a warning whose text is chosen from the last AccountStatus; each inactive status has
    /// its own localized explanation.
    /// </summary>
    public static void DisplayInactivationReasonMessage()
    {
        string reasonMesaage = string.Empty;
        switch (AccountStatus)
        {
            case AccountCheckingResult.None: reasonMesaage = simpleText.UnknownProblemOccuredAndYourLantaNixLicenseCouldnTBeActivatedPleaseContactYourLocalBelvodorBIMSupportPerson; break;
            case AccountCheckingResult.Inactive_NotActivatedYet: reasonMesaage = simpleText.YourLantaNixLicenseIsNotActiveYetPleaseProvideACorrectEMailAddressAndActivateOnTheLantaNixSettingsPanel; break;
            case AccountCheckingResult.Inactive_UserUIDMismatch: reasonMesaage = simpleText.YourLantaNixLicenseWasAlreadyActivatedOnAnotherAccountOrRevitSubscriptionPleaseProvideACorrectEMailAddressAndActivateOnTheLantaNixIfYouDonTHaveAnAccountOnBelvodorBIMCenterPleaseRegisterDownloadThePlugInAndActivateOnTheLantaNixSettingsPanelIfYouStillAreUnableToActivatePleaseContactYourLocalBelvodorBIMSupportPerson; break;
            case AccountCheckingResult.Inactive_WrongEmail: reasonMesaage = simpleText.YourLantaNixLicenseIsNotActiveEMailProvidedIsNotValidPleaseProvideACorrectEMailAddressAndActivateOnTheLantaNixSettingsPanel; break;
            case AccountCheckingResult.Inactive_NetworkError: reasonMesaage = simpleText.ThereHasBeenAProblemWithNetworkConnectionAndYourLantaNixLicenseCouldnTNotBeRefreshedPleaseRefreshTheLicenseOnTheLantaNixSettingsPanel; break;
            case AccountCheckingResult.Inactive_RemotelyInactivated: reasonMesaage = simpleText.YourLantaNixLicenseIsNotActiveForFurtherHelpPleaseContactYourLocalBelvodorBIMSupportPerson; break;
            case AccountCheckingResult.Inactive_TrialExpired: reasonMesaage = simpleText.TrialPeriodOfLantaNixExpired; break;
        }
        GuiUtils.ShowWarningDialog(simpleText.LantaNixNotActive, reasonMesaage);
    }

    /// <summary>
    /// Copies only the two dates; BonusCmds is read live from AccountInfo instead of being copied.
    /// </summary>
    public static void ApplyAccountInfo()
    {
        ExpirationDate = AccountInfo.ExpirationDate;
        LastCheckDate = AccountInfo.LastSuccessfulCheckDate;
    }

    private static string GetUserUid()
    {
        string userDomain = Environment.UserDomainName;
        string userName = Environment.UserName;
        return Utils.CreateMD5(userDomain + @"\" + userName);
    }
}

/// <summary>
/// Serialized shape of the cached account record plus the logic that refreshes it; its four public
/// instance properties are what SaveInfo writes and TryAssignPropertiesFromFile reads back.
/// </summary>
[Serializable]
internal class AppAccountDefinition
{
    public static string AccountInfoFilePath => Path.Combine(BelvodorApp.AddInLocalFilesDirectory, "AccountInfo.wvn");

    public DateTime LastSuccessfulCheckDate { get; set; }
    public DateTime ExpirationDate { get; set; }
    public bool AppIsActivated { get; set; }
    public string[] BonusCmds { get; set; }

    /// <summary>
    /// Unforced order: no cache file or no saved email gives Inactive_NotActivatedYet; an
    /// unreadable file falls back to an online check; then an expired date, a stored deactivation
    /// and a check younger than one day are answered from the file alone; only otherwise is the
    /// server contacted. Example: a file confirmed three hours ago, activated and unexpired,
    /// returns Active_CheckedWithinOneDay with no network traffic. A forced check skips the
    /// existence test and the three shortcuts but still reads the file.
    /// </summary>
    public async Task<AccountCheckingResult> CheckAccountGetResultAsync(bool forceOnlineCheck)
    {
        // Because of the short-circuit a forced check never calls EMailAddressProvided, so it uses
        // whatever AppAccount.EMailAddress already holds; the unforced path reloads the email from
        // the settings file as a side effect.
        if (forceOnlineCheck || WasAppActivated())
        {
            // A missing or corrupt file makes ReadFromFile return null, which sends both forced
            // and unforced checks to GetResultWhenCantReadAppAccountFile.
            if (!TryAssignPropertiesFromFile(ReadFromFile()))
                return GetResultWhenCantReadAppAccountFile();

            if (!forceOnlineCheck && IsTrialExpired())
                return AccountCheckingResult.Inactive_TrialExpired;

            if (!forceOnlineCheck && !AppIsActivated)
                return AccountCheckingResult.Inactive_RemotelyInactivated;

            if (!forceOnlineCheck && TrialWasCheckedWithinDays(1))
                return AccountCheckingResult.Active_CheckedWithinOneDay;

            return await TryGetResultFromServerAsync(forceOnlineCheck);
        }
        else return AccountCheckingResult.Inactive_NotActivatedYet;
    }

    /// <summary>
    /// A null response stands for any failure to reach or parse the server, since
    /// GetVerificationResponseAsync turns every exception into null.
    /// </summary>
    private async Task<AccountCheckingResult> TryGetResultFromServerAsync(bool forceOnlineCheck)
    {
        var verificationResponse = await GetVerificationResponseAsync();
        if (verificationResponse != null)
        {
            return GetResultWhenNetworkOk(verificationResponse);
        }
        else return GetResultWhenNetworkError(forceOnlineCheck);
    }

    /// <summary>
    /// Order matters: the server's Valid flag and expiry date must be assigned before
    /// HandleNewVersionCheckup reads AppIsActivated and before GetResultFromServerResponse tests
    /// the expiry.
    /// </summary>
    private AccountCheckingResult GetResultWhenNetworkOk(VerificationResponse verificationResponse)
    {
        AssignPropertiesFromServerResponse(verificationResponse);
        HandleNewVersionCheckup(verificationResponse);
        return GetResultFromServerResponse(verificationResponse);
    }

    /// <summary>
    /// Offline grace period: a check last confirmed three days ago still yields
    /// Active_CheckedWithinOneWeek, while ten days ago yields Inactive_NetworkError; a forced check
    /// gets no grace.
    /// </summary>
    private AccountCheckingResult GetResultWhenNetworkError(bool forceOnlineCheck)
    {
        if (!forceOnlineCheck && TrialWasCheckedWithinDays(7))
            return AccountCheckingResult.Active_CheckedWithinOneWeek;
        else
            return AccountCheckingResult.Inactive_NetworkError;
    }

    /// <summary>
    /// Only an activated user with a non-blank version number is offered the update. WPF windows
    /// need an STA thread with a dispatcher, so the window gets its own thread; the caller blocks
    /// only until Show has returned, then the account check continues while the window stays open.
    /// </summary>
    private void HandleNewVersionCheckup(VerificationResponse verificationResponse)
    {
        if (!string.IsNullOrWhiteSpace(verificationResponse.NewVersionNumber) && AppIsActivated)
        {
            var signalEvent = new System.Threading.ManualResetEventSlim(false);
            var thread = new System.Threading.Thread(() =>
            {
                var newVersionWindow = new NewVersionWindow(verificationResponse.NewVersionNumber, verificationResponse.ReleaseNotes);
                newVersionWindow.Show();
                signalEvent.Set();
                // Runs the dispatcher loop that keeps the thread alive and pumps the window's
                // messages after Show returns.
                System.Windows.Threading.Dispatcher.Run();
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            signalEvent.Wait();
        }
    }

    /// <summary>
    /// Used when no readable cache file exists: with a saved email the server decides directly,
    /// otherwise the user counts as not activated yet. Unlike the normal online path, this one
    /// never offers the new-version window.
    /// </summary>
    private AccountCheckingResult GetResultWhenCantReadAppAccountFile()
    {
        if (!string.IsNullOrWhiteSpace(AppAccount.EMailAddress))
        {
            var verificationResponse = GetVerificationResponseAsync().Result;
            if (verificationResponse != null)
            {
                AssignPropertiesFromServerResponse(verificationResponse);
                return GetResultFromServerResponse(verificationResponse);
            }
            else return AccountCheckingResult.Inactive_NetworkError;
        }
        else return AccountCheckingResult.Inactive_NotActivatedYet;
    }

    /// <summary>
    /// Sends the email, user UID, plug-in version and installation date; any exception, whatever
    /// its cause, is swallowed and reported as null.
    /// </summary>
    private async Task<VerificationResponse> GetVerificationResponseAsync()
    {
        var verificationRequest = VerificationRequest.Create(AppAccount.EMailAddress, AppAccount.UserUid, BelvodorApp.PlugInVersion, AppAccount.InstallationDate);
        VerificationResponse verificationResponse = null;

        try { verificationResponse = await BelvodorRequest.GetResponseAsync(verificationRequest); }
        catch (Exception) { }

        return verificationResponse;
    }

    /// <summary>
    /// Success codes are still checked against the expiry date just taken from the server, so an OK
    /// reply with a past ExpiryDate becomes Inactive_TrialExpired. Codes not listed map to None.
    /// </summary>
    private AccountCheckingResult GetResultFromServerResponse(VerificationResponse serverResponse)
    {
        switch (serverResponse.ResponseCode)
        {
            case ResponseCode.NewUserFirstRun_OK:
                if (IsTrialExpired())
                    return AccountCheckingResult.Inactive_TrialExpired;
                else
                    return AccountCheckingResult.Active_FirstRun;
            case ResponseCode.OldUser_OK:
                if (IsTrialExpired())
                    return AccountCheckingResult.Inactive_TrialExpired;
                else 
                    return AccountCheckingResult.Active_ServerResponse;
            case ResponseCode.OldUserUidMismatch_Fail:
                return AccountCheckingResult.Inactive_UserUIDMismatch;
            case ResponseCode.UnknownUser_Fail:
                return AccountCheckingResult.Inactive_WrongEmail;
            case ResponseCode.UserDeactivated_Fail:
                return AccountCheckingResult.Inactive_RemotelyInactivated;
            case ResponseCode.TrialExpired_Fail:
                return AccountCheckingResult.Inactive_TrialExpired;
            default:
                return AccountCheckingResult.None;
        }
    }

    /// <summary>
    /// True only if the cache file exists and the settings file holds a non-empty email.
    /// </summary>
    private bool WasAppActivated() => AccountInfoFileExist() && AppSettingsDefinition.EMailAddressProvided();

    /// <summary>
    /// Returns null when the file is missing, unreadable or not valid JSON for this type.
    /// </summary>
    private AppAccountDefinition ReadFromFile()
    {
        AppAccountDefinition appAccountFromFile = null;

        try { appAccountFromFile = Newtonsoft.Json.JsonConvert.DeserializeObject<AppAccountDefinition>(System.IO.File.ReadAllText(AccountInfoFilePath)); }
        catch (Exception) { }

        return appAccountFromFile;
    }

    /// <summary>
    /// Copies field by field into this instance; returns false only for a null input.
    /// </summary>
    private bool TryAssignPropertiesFromFile(AppAccountDefinition fromFile)
    {
        if (fromFile == null)
            return false;

        ExpirationDate = fromFile.ExpirationDate;
        LastSuccessfulCheckDate = fromFile.LastSuccessfulCheckDate;
        AppIsActivated = fromFile.AppIsActivated;
        BonusCmds = fromFile.BonusCmds;

        return true;
    }

    private void AssignPropertiesFromServerResponse(VerificationResponse verificationResponse)
    {
        // Stamps the local time of this successful contact, which later drives the one-day and
        // seven-day windows.
        LastSuccessfulCheckDate = DateTime.Now;
        ExpirationDate = verificationResponse.ExpiryDate;
        AppIsActivated = verificationResponse.Valid;
        BonusCmds = verificationResponse.BonusCmds;
    }

    /// <summary>
    /// Compares against the local clock with a strict greater-than, so an expiry stamped at
    /// midnight counts as expired for the whole of that day.
    /// </summary>
    private bool IsTrialExpired()
    {
        if (ExpirationDate == new DateTime(1, 1, 1)) //Missing from verificationResponse
            return false;

        return DateTime.Now > ExpirationDate;
    }

    private bool AccountInfoFileExist() => File.Exists(AccountInfoFilePath);

    /// <summary>
    /// Strict comparison against whole days: a check 30 hours ago fails the 1-day test but passes
    /// the 7-day one. A future LastSuccessfulCheckDate gives a negative span and passes.
    /// </summary>
    private bool TrialWasCheckedWithinDays(int lastDays) => (DateTime.Now - LastSuccessfulCheckDate) < new TimeSpan(lastDays, 0, 0, 0);

    /// <summary>
    /// Overwrites the whole file with this instance's public properties.
    /// </summary>
    public void SaveInfo() => File.WriteAllText(AccountInfoFilePath, Newtonsoft.Json.JsonConvert.SerializeObject(this));
}

/// <summary>
/// Serialization binder that resolves every incoming type name to AppAccountDefinition. When
/// writing, it sets the assembly name to this assembly's full name for types whose name contains
/// NeededAssembly.
/// </summary>
internal sealed class CustomizedBinder : System.Runtime.Serialization.SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName) => typeof(AppAccountDefinition);

    public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        base.BindToName(serializedType, out assemblyName, out typeName);

        if (serializedType.ToString().Contains("NeededAssembly"))
        {
            assemblyName = typeof(AppAccountDefinition).Assembly.FullName;
        }
    }
}
