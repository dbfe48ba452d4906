/*
 * Shows the teacher's name and an online or offline label on the menu page. The view refreshes on
 * Open, on enable, and whenever Session raises OnOnlineChanged. The handler is subscribed in Start
 * and removed in OnDestroy.
 */
using TeacherPro.Pages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeacherPro.Pages {
    public class MenuPage: Page {
        [SerializeField] private TextMeshProUGUI userNameTxt;
        [SerializeField] private TextMeshProUGUI onlineTxt;

        [SerializeField] private TextMeshProUGUI offlineTextHelper;
        [SerializeField] private Color onlineColor;
        [SerializeField] private Color offlineColor;

        public override void Open() {
            base.Open();
            UpdateView();            
        }
        private void OnEnable() {
            UpdateView();
        }
        void OnGUI()
        {
            if (Utils.DevConfig.IsDebugUI)
            {
                
            }
        }

        private void Start() {
            Session.OnOnlineChanged += OnOnlineChanged;
        }

        private void OnDestroy() {
            Session.OnOnlineChanged -= OnOnlineChanged;
        }

        void OnOnlineChanged(bool online) {
            UpdateView();
        }

        void UpdateView() {
            // The helper text appears only when the debug UI is enabled.
            offlineTextHelper.gameObject.SetActive(Utils.DevConfig.IsDebugUI);
            // A fixed fallback name is shown when UserName is null or empty.
            userNameTxt.text = !string.IsNullOrEmpty(Session.I.UserName) ? Session.I.UserName : "Учитель";
            // When Session.TestVar3 is true, both the offline text and the offline color are used.
            onlineTxt.text = Session.GetLanguageString(Session.TestVar3 ? "OfflineText":"OnlineText");
            onlineTxt.color = Session.TestVar3 ? offlineColor : onlineColor;
        }
    }
}
