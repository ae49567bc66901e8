/*
 * Server response codes with the explicit values 0 to 6. The suffix marks success or failure.
 */
namespace LantaNix.App
{
    public enum ResponseCode
    {
        ConnectionProblem_Fail = 0,
        NewUserFirstRun_OK = 1,
        OldUser_OK = 2,     
        OldUserUidMismatch_Fail = 3,
        UnknownUser_Fail = 4,
        UserDeactivated_Fail = 5,
        TrialExpired_Fail = 6
    }
}
