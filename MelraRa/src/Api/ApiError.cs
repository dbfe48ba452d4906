/*
 * Serializable error payload whose single error field starts as an empty string rather than null.
 */
using System;

namespace Api
{
    [Serializable]
    public class ApiError
    {
        public string error = string.Empty;
    }
}
