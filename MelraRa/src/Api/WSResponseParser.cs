/*
 * Holds a static callback that takes a WSApiParser; its body is empty, so calling it has no
 * effect.
 */
using Newtonsoft.Json.Linq;
using MelraRa.WebSocketApi.Types;
using System.Data.SqlTypes;
using Api;
using Newtonsoft.Json;
using UnityEngine;

namespace Api
{
    public class WSResponseParser
    {
        public static void ResponseCallback(WSApiParser serverEvent)
        {
            
        }
    }
}
