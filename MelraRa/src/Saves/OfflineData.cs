/*
 * Plain record holding an id, a village event, a float value and a timestamp.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Saves
{
    public class OfflineData
    {
        internal Guid guid;
        internal Api.VillageEvent @event;
        internal float floatValue;
        internal ulong timestamp;
    }
}
