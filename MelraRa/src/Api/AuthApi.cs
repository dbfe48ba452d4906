/*
 * Sends login, profile-selection and session-resume requests to the panel auth endpoints through
 * ApiHelper, each with a Basic authorization header. Login resets the shared wrongPassword flag
 * and stores the value derived from the password in passwordHash before posting, so other code in
 * the assembly can read both after the call.
 */
using System;
using System.Collections.Generic;
using Api.Types;
using UnityEngine;
using Utils;

namespace Api
{
    public static class AuthApi
    {
        internal static bool wrongPassword = false;
        internal static string passwordHash;

        public static void Login(string email, string password,
            Action<List<Profile>> callback)
        {
            // Reset at the start of every attempt; nothing in this class sets it back to true.
            wrongPassword = false;
            passwordHash = SorobanUtility.GetBase64(password);

            string app_name;
            // app_name comes from the product name: a name containing "AR" is checked first, a
            // name containing "Teacher Pro" sends an empty string, and every other product gets
            // the default value.
            if (Application.productName.Contains("AR"))
                app_name = "quavivex_ar";
            else
            {
                if (Application.productName.Contains("Teacher Pro"))
                    app_name = "";
                else
                    app_name = "quavivex";
            }

            string version = Application.version;

            ApiHelper.Post("panel/auth/login", new Dictionary<string, string>
            {
                {"email", email},
                {"passwordHash", passwordHash},
                {"version", version},
                {"app_name", app_name},
            }, callback, "multiprofile", true, RequestTarget.None,
                AutorizationHeader.Basic);
        }

        public static void ProfileSelection(int id, string transactionKey, Action<Profile> callback)
        {
            ApiHelper.Post("panel/auth/profile-selection", new Dictionary<string, string>
            {
                {"id", id.ToString()},
                {"transactionKey", transactionKey},
            }, callback, "results", true, RequestTarget.None, AutorizationHeader.Basic);
        }

        public static void Resume(string refresh_token, Action<TransactionKey> callback)
        {
            string url = "panel/auth/resume";

            ApiHelper.Post(url, new Dictionary<string, string>
            {
                {"refresh_token", refresh_token},
            }, callback, "", true, RequestTarget.User, AutorizationHeader.Basic);
        }
    }
}
