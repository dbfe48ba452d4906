/*
 * Caches a logged-in teacher on the device so they can sign in again without the server.
 * SaveCurrentTeacher stores the email, a password hash and the user as JSON. UpdateTransactionKey
 * records the token and the time it was last seen online. TryLoad later rebuilds the session from
 * these values. CheckUser limits offline use to a window after the last online update and uses
 * CheckTimer to detect a device clock set backwards.
 */
using System;
using NaughtyAttributes;
using Newtonsoft.Json;
using UnityEngine;
using Utils;
using UtilsEx;


static class IndexEx
{
    internal static AuthUser user;
    static TeacherPro.JwtToken _t;

    static float _timer;

    /// <summary>
    /// Keeps a lock against the clock running backwards. If the saved "date" is not after now, it
    /// moves "date" to now and passes. Otherwise it sets "waitOnline", and every later call fails
    /// until UpdateTransactionKey deletes that flag.
    /// </summary>
    static bool CheckTimer()
    {
        if(SecurePlayerPrefs.GetBool("waitOnline", false))
            return false;

        ulong date = SecurePlayerPrefs.GetULong("date", 0);
        ulong diff = MelraRa.Utils.ESUtils.GetNowUnixTime();
        if(date <= diff)
        {
            SecurePlayerPrefs.SetString("date", MelraRa.Utils.ESUtils.GetNowUnixTime().ToString(), false);
            return true;
        }
        else
        {
            SecurePlayerPrefs.SetBool("waitOnline", true);
            return false;
        }
    }

    internal static void SaveCurrentTeacher()
    {
        SecurePlayerPrefs.SetString("lastEmail", Session.I.CurrentEmail, true);
        // TryLoad compares this value against Hash128 of pwd.GetBase64(), so a later offline login
        // succeeds only when passwordHash holds that same string.
        string pwdHash = UnityEngine.Hash128.Compute(Api.AuthApi.passwordHash).ToString();
        SecurePlayerPrefs.SetString("lastPwd", pwdHash, true);

        user = Session.I.CurrentUser;
        SecurePlayerPrefs.SetString("lastUser", JsonConvert.SerializeObject(user), true);
    }

    /// <summary>
    /// Empty or null keys are ignored. A valid key resets both "dateOnline" and "date" to now,
    /// which restarts the offline window and lifts the waitOnline lock.
    /// </summary>
    internal static void UpdateTransactionKey(string transactionKey)
    {
        if (!string.IsNullOrEmpty(transactionKey))
        {
            _t = transactionKey.GetJwtToken();
            DebugEx.Log("Update transactionKey", "", true, null);

            SecurePlayerPrefs.SetString("transactionKey", transactionKey, true);

            SecurePlayerPrefs.SetString("dateOnline", MelraRa.Utils.ESUtils.GetNowUnixTime().ToString(), true);
            SecurePlayerPrefs.SetString("date", MelraRa.Utils.ESUtils.GetNowUnixTime().ToString(), true);

            PlayerPrefEx.SetFloat("tokenLife", _t.GetTokenLife());
            PlayerPrefEx.SetString("tokenChangedDate", MelraRa.Utils.ESUtils.GetNowUnixTime().ToString());

            SecurePlayerPrefs.Delete("waitOnline");
        }
    }

    internal static void UpdateRefreshToken(string token)
    {
        if (!string.IsNullOrEmpty(token))
        {
            var rt = token.GetJwtToken();
            SecurePlayerPrefs.SetFloat("refreshTokenLife", rt.GetTokenLife());
        }
    }

    /// <summary>
    /// time is the span since the last online update. CheckTimer runs first, on every call. For
    /// example, if the last online update was 3 days ago, the result is true in normal mode when
    /// the clock check passes. In test mode the limit is 3000 seconds instead of 7 days.
    /// </summary>
    internal static bool CheckUser(out TimeSpan time)
    {
        DateTime dt = MelraRa.Utils.ESUtils.UnixTimeStampToDateTime(SecurePlayerPrefs.GetULong("dateOnline", 0));
        TimeSpan span = DateTime.UtcNow - dt;
        time = span;

        if(!DevConfig.IsTestMode)
        {
            return CheckTimer() && span.TotalDays <= 7;
        }
        else
        {
            return CheckTimer() && span.TotalSeconds <= 3000;
        }
    }

    internal static bool CheckUser() => CheckUser(out _);

    /// <summary>
    /// Succeeds only when the email equals the saved one, pwd is non-empty, the password hash
    /// matches, and the stored token's user_id equals the cached user's id.
    /// </summary>
    internal static bool TryLoad(string email, string pwd)
    {
        string lastEmail = SecurePlayerPrefs.GetString("lastEmail");
        if (!string.IsNullOrEmpty(lastEmail)&&lastEmail == email && !string.IsNullOrEmpty(pwd))
        {
            string lastPwd = SecurePlayerPrefs.GetString("lastPwd");
            string pwdIn = Hash128.Compute(pwd.GetBase64()).ToString();
            if (lastPwd == pwdIn)
            {
                string transactionKey = SecurePlayerPrefs.GetString("transactionKey");
                _t = transactionKey.GetJwtToken();
                string jsonUser = SecurePlayerPrefs.GetString("lastUser");
                AuthUser lastUser = JsonConvert.DeserializeObject<AuthUser>(jsonUser);

                if (lastUser != null && _t!=null && _t.user_id == lastUser.id)
                {
                    // When wrongPassword is set, the saved email and password hash are deleted, so
                    // later offline attempts fail until SaveCurrentTeacher runs again.
                    if (Api.AuthApi.wrongPassword)
                    {
                        SecurePlayerPrefs.Delete("lastEmail");
                        SecurePlayerPrefs.Delete("lastPwd");
                        SecurePlayerPrefs.Save();
                        return false;
                    }
                    else
                    {
                        // The same raw token goes to the transaction key, the API token and the
                        // session token.
                        Api.ApiHelper.TransactionKey = Api.ApiHelper.token = Session.I.Token = _t.raw;
                        user = lastUser;

                        return true;
                    }


                }
            }
        }
        return false;
    }

    internal static void Update()
    {
        if (!Session.CheckInstance())
            return;

        if (Session.I.IsGuest)
            return;
    }
}
