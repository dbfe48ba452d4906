/*
 * Holds one parsed Newtonsoft JSON token in a public field.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Api.Types
{
    public class ApiJson
    {
        public JToken json;
    }
}
