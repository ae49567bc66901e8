/*
 * Outcomes of an account check, marked as active or inactive by their prefix. None, the first
 * member, is the default.
 */
namespace LantaNix.App
{
    public enum AccountCheckingResult
    {
        None,

        Inactive_NotActivatedYet,

        Active_CheckedWithinOneDay,
        Active_CheckedWithinOneWeek,
        Active_FirstRun,
        Active_ServerResponse,

        Inactive_UserUIDMismatch,
        Inactive_WrongEmail,
        Inactive_NetworkError,
        Inactive_RemotelyInactivated,
        Inactive_TrialExpired
    }
}
