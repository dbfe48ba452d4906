/*
 * Scene singleton that drives the abacus Wi-Fi setup UI. ShowSetup loads the setup scene
 * additively when no instance exists, then shows the start page; otherwise it shows the page at
 * once. HideSetup stops the finish page's waiting and hides the setup root. currentSsid and
 * currentPassword hold the credentials that EsSetup passes to each device helper. On Start it
 * initializes once, then, depending on serialized flags, offers to reconnect to the last MAC or
 * shows setup. IsSetupInProgress is true from ShowSetup until HideSetup.
 */
using System;
using AR.Utils;
using MelraRa.SimpleSocket;
using MelraRa.UI;
using MelraRa.WiFiHelpers;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace MelraRa
{
    public class WiFiSetup : Singleton<WiFiSetup>
    {
        public static Action hideSetupCallback;
        public        UI.UIController uiController;
        public        AudioListener          audioListener;
        public        GameObject             abacusSetup;

        [NonSerialized] public string    currentSsid;
        [NonSerialized] public string    currentPassword;
        [NonSerialized] public SetupMode mode;
        [NonSerialized] internal WiFiScanResult currentWiFi;
        internal bool isManualSetup;
        /// <summary>
        /// Anything not marked manual counts as auto setup.
        /// </summary>
        internal bool isAutoSetup => !isManualSetup;
        public static bool IsSetupInProgress { get; private set; }
        private          bool _init;

        [SerializeField] private bool needCheckWifi, needShowSetup;
        [SerializeField] [CanBeNull]
        private AlreadyNetworkSavedPopup alreadySavedPopup;

        /// <summary>
        /// 	Показать окно настроек перед таймзоной на слайде приветствия
        /// </summary>
        public bool SkipWiFi { get; internal set; }

        public static void ShowSetup(RectTransform uiParent = null, int index = 0, Action callback = null)
        {
            // Set before the scene load so it already reads true while loading.
            IsSetupInProgress = true;
            
            if (!CheckInstanceStatic())
            {
                // Runs after the scene loads; uiParent and index are applied only on this path and
                // ignored when an instance exists.
                GameHelper.AdditiveSceneLoad(
                    AppSettings.WiFiSceneName,
                    operation =>
                    {
                        if (uiParent != null)
                            Singleton<UIController>.I.SetUIParent(uiParent, index);

                        ShowStartPage();
                        UIPrimeController.I?.GoLoadingPanel(false);
                        callback?.Invoke();
                        GameHelper.ResetTextLanguage();
                    });
            }
            else
            {
                ShowStartPage();
                callback?.Invoke();
            }
        }

        public void Init()
        {
            // Start calls Init, and Init is public, so this guard keeps the setup work to a single
            // run.
            if(_init)   
                return;
            _init = true;
            
            PlatformsManager.StaticInit();
            // With a live Session, the setup root is hidden and language and audio setup are
            // skipped.
            if (Singleton<Session>.CheckInstance())
            {
                abacusSetup.SetActive(false);
                return;
            }

            Session.InitLang();
            audioListener.enabled = true;
        }

        public void HideSetup()
        {
            // Stops the finish page's waiting before the flag and root are cleared.
            SetupPages.I.GetPage<FinishPage>().StopCurrentWaiting();
            IsSetupInProgress = false;
            abacusSetup.SetActive(false);
            hideSetupCallback?.Invoke();
            SetupPages.I.SetLoading(false);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        private static void ShowStartPage()
        {
            ESManager.I.HideConnecting();
            I.abacusSetup.SetActive(true);
            SetupPages.I.ShowStartPage();
        }

        
        private void Awake()
        {
            SetInstance(this);
        }

        public override void Start()
        {
            base.Start();
            Init();

            // needCheckWifi takes precedence, and needShowSetup is then ignored.
            if(needCheckWifi)
            {
                CheckAndConnect();
                return;
            }
            
            if(needShowSetup)
                ShowSetup();
        }

        public void ShowAlreadySavedPopup(System.Collections.Generic.IEnumerable<WebSocketHelper.Types.ReadSSID> networks)
        {
            alreadySavedPopup?.Show(networks);
        }
        
        internal void HideAlreadySavedPopup()
        {
            alreadySavedPopup?.Hide();
        }

        private void OnDisable()
        {
            DebugEx.Log("OnDisable WiFiSetup: " + Environment.StackTrace);
        }

        private void CheckAndConnect()
        {
            // Offers a reconnect only when there is no Session and a last MAC is stored; declining
            // does nothing.
            if (!Singleton<Session>.CheckInstanceStatic() && !string.IsNullOrEmpty(ESConfig.LastMAC))
            {
                UIPrimeController.GoConfirmPanel(() =>
                {
                    ESManager.I.ConnectByMac(ESConfig.LastMAC);
                },() =>
                 {
                 }, Session.GetLanguageString("AbacusConnectionMsg") + "\n" + ESConfig.LastMAC);
            }
            else
            {
                // Otherwise it schedules, with a 1.0 delay, the not-setup error, whose callback
                // reopens setup.
                this.Invoke(() =>
                {
                    ESManager.I.ShowNotSetupError(null, () => { ShowSetup();});
                }, 1.0f);
            }
        }

        private void OnDestroy()
        {
            // Pairs with PlatformsManager.StaticInit in Init.
            PlatformsManager.I?.Unload();
        }

        private void OnSceneUnloaded(UnityEngine.SceneManagement.Scene current)
        {
            
        }
    }
}
