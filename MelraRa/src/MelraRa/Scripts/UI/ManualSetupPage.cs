using MelraRa.Helpers;
using MelraRa.UI;
using MelraRa.WiFiHelpers;
using UnityEngine;

namespace MelraRa.Scripts.UI {
    internal class ManualSetupPage : Page {
        public Page previousFromButtonPage;

        public override UIPage GetPreviousPage() {
            // - without Wi-Fi setup support back goes to the default previous page
            if (!PlatformsManager.I.IsWiFiSetupSupport()) return base.GetPreviousPage();

            // - with Wi-Fi setup support back goes to the page set in previousFromButtonPage.
            return previousFromButtonPage;
        }
    }
}
