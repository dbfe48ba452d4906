/*
 * Empty page type that ManualSetupPage can target as its back page.
 */
using MelraRa.UI;

namespace MelraRa.Scripts.UI {
    internal class ManualSetupFromButtonPage : Page {
    }
}
