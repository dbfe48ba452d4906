using System;
using System.Text;
using Newtonsoft.Json;

namespace UtilsEx
{
    internal static class JwtTokenEx
    {
        /// <summary>
        /// Reads the claims of a JWT from its payload, the middle part; the signature is not checked.
        /// </summary>
        internal static TeacherPro.JwtToken GetJwtToken(this string token)
        {
            var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var result = JsonConvert.DeserializeObject<TeacherPro.JwtToken>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            result.raw = token;
            return result;
        }
    }
}
