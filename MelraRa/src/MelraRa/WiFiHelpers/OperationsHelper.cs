/*
 * Starts coroutines through ApiHelper and keeps them keyed by operation name, so subclasses can
 * supply the actual wait logic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Api;
using UnityEngine;

namespace MelraRa.WiFiHelpers
{
    public class OperationsHelper
    {
        private Dictionary<string, Coroutine> coroutines = new Dictionary<string, Coroutine>();

        /// <summary>
        /// Starting a second operation under the same name overwrites the stored entry without
        /// stopping the earlier coroutine.
        /// </summary>
        public virtual void WaitSuccess(string opertionName, Func<bool> checkAction)
        {
            coroutines[opertionName] = ApiHelper.StartCoroutine(WaitAction(checkAction));
        }

        /// <summary>
        /// The base version ends at once; subclasses override it to wait until checkAction reports
        /// success.
        /// </summary>
        public virtual IEnumerator WaitAction(Func<bool> checkAction)
        {
            yield break;
        }
    }
}
