/*
 * Shows the user's saved Wi-Fi networks in a Lean GUI window and lets them either continue or wipe
 * the list first. Both paths end in SendRecordWiFiData on the setup helper of the current setup
 * held by FinishPage.
 */
using Lean.Gui;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Utils;

using MelraRa.UI;
using MelraRa.WebSocketHelper.Types;
using Cysharp.Threading.Tasks;

namespace MelraRa.UI {
    public class AlreadyNetworkSavedPopup : MonoBehaviour {
        [SerializeField] LeanWindow window;
        [SerializeField] EAListItem networkItemPrefab;
        [SerializeField] Transform content;

        /// <summary>
        /// Old items are destroyed first, so repeated calls replace the list rather than append to
        /// it. An empty sequence still opens the window, with no rows.
        /// </summary>
        public void Show(IEnumerable<ReadSSID> savedNetworks) {
            content.DestroyAllChildren();
            foreach (ReadSSID savedNetwork in savedNetworks) {
                var item = Instantiate(networkItemPrefab, content);
                item.Init();
                item.UpdateView(savedNetwork);
            }
            window.On = true;
        }

        public void Process() {
            SetupPages.I.GetPage<FinishPage>().currentSetup.GetCurrentSetupHelper().SendRecordWiFiData();
            window.On = false;
        }

        /// <summary>
        /// The window closes at once while deletion runs in the background.
        /// </summary>
        public void DeleteAll() {
            DeleteAllAsync().Forget();
            window.On = false;
        }

        public async UniTask DeleteAllAsync() {
            ESSetupHelper helper = SetupPages.I.GetPage<FinishPage>().currentSetup.GetCurrentSetupHelper();
            // The token is tied to this component's destruction. Destroying it cancels the delete,
            // and the record call below is then skipped.
            await helper.GetCurrentTorleLix().DeleteAllSavedNetworksAsync(this.GetCancellationTokenOnDestroy());
            helper.SendRecordWiFiData();
        }

        internal void Hide() {
            window.On = false;
        }
    }
}
