/*
 * Shows and hides the bank UI. ShowAtmAnim opens the bank panel through UIPrimeController, but
 * only when that singleton reports an instance. Hide reselects the game type held by
 * GameTypeIndicator, unloads the AtmLoader, adjusts the API transaction key in test mode and
 * deactivates the bank UI object. ShowInput and ToggleInput only set or flip a stored flag.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Bank
{
    internal class AtmManager : Singleton<AtmManager>
    {
        /// <summary>
        /// Looked up through BankUIManager on every access rather than stored, so it is null
        /// whenever no BankUIManager instance exists.
        /// </summary>
        [SerializeField] private GameObject ui => Singleton<BankUIManager>.I?.gameObject;

        [SerializeField] private Transform normalCameraPlace;
        [SerializeField] private Transform pinCameraPlace;

        private bool _currentInput;
        public bool uiActive => ui != null && ui.activeSelf;

        public void ShowAtmAnim()
        {
            if (Singleton<UIPrimeController>.CheckInstance(true))
            {
                Singleton<UIPrimeController>.I.GoBankPanel();
            }
        }

        public void Hide()
        {
            if (Singleton<GameTypeIndicator>.I)
            {
                // Runs only when a GameTypeIndicator exists; its numeric id is cast to GameType.
                GameSelectionItem.SelectGameAll((GameType)Singleton<GameTypeIndicator>.I.gameTypeId);
            }

            AtmLoader.I.Unload();
            if (Utils.DevConfig.IsTestMode)
            {
                Api.ApiHelper.TransactionKey = "YOUR_TEST_TRANSACTION_KEY";
            }

            if (ui != null)
            {
                ui.SetActive(false);
            }
        }

        public void SetLoader(bool flag)
        {
            BankUIManager.SetLoader(flag);
        }

        public void ShowInput(bool flag)
        {
            _currentInput = flag;
        }

        public void ToggleInput()
        {
            ShowInput(!_currentInput);
        }
    }
}
