/*
 * Coroutine helpers for test games. WaitReady first makes sure every game reports GM_WAIT, ending
 * the games if needed. It then waits until no selected game's connection status is TestTask
 * anymore.
 */
using System.Collections;
using System.Collections.Generic;
using NativeWebSocket;
using UnityEngine;

namespace TestGame
{
    static class TestTaskHelper
    {
        internal static bool CheckAnySelectedInClass()
        {
            return MelraRa.TestGame.TestStepGameManager.GetSelectedTestGames().Exists(x => x.soroban.Status == MelraRa.WebSocketHelper.ConnectionStatus.TestTask);
        }

        /// <summary>
        /// Has to be driven as a coroutine, for example with StartCoroutine or a yield from another
        /// coroutine.
        /// </summary>
        internal static IEnumerator WaitReady()
        {
            if (!MelraRa.TestGame.TestStepGameManager.CheckFlagsAll(MelraRa.WebSocketHelper.Types.TestFlags.GM_WAIT))
            {
                MelraRa.TestGame.TestStepGameManager.EndGames();
                yield return new WaitUntil(() => MelraRa.TestGame.TestStepGameManager.CheckFlagsAll(MelraRa.WebSocketHelper.Types.TestFlags.GM_WAIT));
            }
            yield return new WaitUntil(() => !CheckAnySelectedInClass());
        }
    }
}
