/// <summary>
/// Account status as the server sends it in Profile.status. Ok is 0 (Session.SettingsAvailable);
/// 2 to 4 are blocking statuses with their own labels and 7 is a graduate, so the named ones keep
/// clear of those, and Candidate stays below 7 so that graduates are not logged out.
/// </summary>
public enum UserState
{
    Ok = 0,
    Blocked = 1,
    NotConfirmed = 5,
    Candidate = 6,
    Deleted = 8
}
