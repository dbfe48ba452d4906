/*
 * Splits a raw socket message into a leading event id and a JSON payload. It builds a WsApiBase
 * from the payload in one of three ways: from an object, from an array whose first element is a
 * string, or from a bare integer. Any other input returns null.
 */
using Newtonsoft.Json.Linq;
using MelraRa.WebSocketApi;
using MelraRa.WebSocketApi.Types;
using System.Data.SqlTypes;
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Api
{
    public class WSApiParser
    {
        internal static WsApiBase GetEventType(string data)
        {
            int indStart = data.IndexOf('{');
            int indArray = data.IndexOf('[');
            
            // A bracket counts only at index above zero, so the id prefix is never empty;
            // "42{...}" gives id "42", while "{...}" alone fails the integer parse and returns
            // null.
            bool isJSON = indStart > 0 && (indStart < indArray || indArray < 0);
            bool isArray = indArray > 0 && (indArray < indStart || indStart < 0);
            
            if (isJSON)
            {
                string jsonString = data.Substring(indStart);
                string eventID = data.Substring(0, indStart);
                var _data = JsonConvert.DeserializeObject<WsApiBase>(jsonString);
                _data.SetEventId(eventID);
                return _data;
            }
            else if (isArray)
            {
                string jsonString = data.Substring(indArray);
                string eventID = data.Substring(0, indArray);

                JArray jsonArray = JArray.Parse(jsonString);
                if (jsonArray.Type == JTokenType.Array &&
                    jsonArray.Count > 0 && jsonArray[0].Type == JTokenType.String)
                {
                    // For 42["msg",{...}] the id is "42", the name is "msg" and the object is
                    // passed as a token, or null for a one-element array.
                    return new WsApiBase(eventID, jsonArray[0].ToString(), jsonArray.Count > 1 ? jsonArray[1] : null);
                }
            }
            else
            {
                // Reached when no bracket follows a prefix; "3" becomes 3, other text falls
                // through.
                if (int.TryParse(data, out int intResult))
                {
                    return new WsApiBase(intResult);
                }
            }
            
            return null;
        }
    }
}
