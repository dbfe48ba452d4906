/*
 * Lowercases a bool's text, so true becomes "true" for request fields.
 */
namespace Api
{
    internal static class ApiUtils
    {
        public static string ToBoolString(this bool value)
        {
            return value.ToString().ToLower();
        }
    }
}
