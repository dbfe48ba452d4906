/*
 * Shows one row per abacus stored in TorleLixsDB and fills in live battery, Wi-Fi and digit values
 * from ESManager, which it keeps current through ESManager events while the panel is open.
 * UpdateView rebuilds all rows at once. It runs when the panel opens, when WiFiSetup invokes
 * hideSetupCallback and when TorleLixsDB raises TorlelixsUpdated. Row selection controls whether
 * the delete button is visible. Deleting removes the selected rows from the screen before it asks
 * the database to delete those MACs. The power-off button turns off devices through ESManager and
 * hides the battery and Wi-Fi display on every row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using MelraRa;
using NaughtyAttributes;
using TeacherPro.DB;
using Tymski;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace TeacherPro
{
    public class AbacusPanel : Panel
    {
#region Inspector
        [SerializeField] private Lean.Gui.LeanButton addAbacusBtn;
        [SerializeField] private Lean.Gui.LeanButton offAbacusBtn;
        [SerializeField] private Lean.Gui.LeanButton deleteSelectedAbacusBtn;
      
        [SerializeField] private GameObject contentPanel;
        [SerializeField] private UIAbacus prefabAbacus;
        public Transform content;

        [SerializeField] private RectTransform setupUiParent;
        [SerializeField] private int setupSiblingIndex = 0;
#endregion
        /// <summary>
        /// Row views in display order. Each rebuild replaces this list, and the number shown on a
        /// row is its index in TorleLixsDB.torlelixs plus one.
        /// </summary>
        List<UIAbacus> uiAbacuses = new List<UIAbacus>();
        private CancellationTokenSource cts;

        private void Start()
        {
            deleteSelectedAbacusBtn.gameObject.SetActive(false);
            addAbacusBtn.OnClick.AddListener(OpenWIFIWindow);
            // The ?. skips the power-off when ESManager has no instance, but the battery and Wi-Fi
            // display on the current rows is still hidden.
            offAbacusBtn.OnClick.AddListener(()=>
            {
                Singleton<ESManager>.I?.PowerOffAll();
                foreach (var uiAbacus in uiAbacuses)
                    uiAbacus.SetActiveBatteryAndWiFI(false);
            });
            deleteSelectedAbacusBtn.OnClick.AddListener(OnDeleteSelected);
            WiFiSetup.hideSetupCallback += UpdateView;
            Session.OnLanguageChange += OnLanguageChange;
        }

        private void OnLanguageChange()
        {
            GameHelper.UpdateTextLanguage(content.gameObject);
        }

        private void OpenWIFIWindow()
        {
            WiFiSetup.ShowSetup(setupUiParent, setupSiblingIndex);
        }

        public override void Open()
        {
            base.Open();
            UpdateView();
            ESManager manager = Singleton<ESManager>.I;
            manager.OnDigitsChanged += OnDigitsChanged;
            manager.OnGetBatteryAndWiFi += BatteryAndWiFiCallback;
            // Removing the handler before adding it keeps a single TorlelixsUpdated subscription
            // when Open is called more than once.
            TorleLixsDB.TorlelixsUpdated -= UpdateView;
            TorleLixsDB.TorlelixsUpdated += UpdateView;
        }

        public override void Close()
        {
            base.Close();
            // The handlers are detached only if the object is still active after base.Close has
            // run.
            if (gameObject.activeSelf)
            {
                ESManager manager = Singleton<ESManager>.I;
                manager.OnDigitsChanged -= OnDigitsChanged;
                manager.OnGetBatteryAndWiFi -= BatteryAndWiFiCallback;
                TorleLixsDB.TorlelixsUpdated -= UpdateView;
            }
        }

        [Button("Update View")]
        public void UpdateView()
        {
            contentPanel.SetActive(true);
            // All rows are rebuilt from TorleLixsDB each time, which also clears selection and
            // hides the delete button.
            DestroyChilds();
            
            List<TorleLixStore> lst = TorleLixsDB.torlelixs;
            for (int i = 0; i < lst.Count; i++)
            {
                UIAbacus uiAbacus = Instantiate(prefabAbacus, content);
                uiAbacuses.Add(uiAbacus);
                uiAbacus.UpdateView(i + 1, lst[i]);
                // Live values appear only for devices that ESManager can find by MAC. Other rows
                // show only the stored data passed to UpdateView.
                TorleLix torlelix = Singleton<ESManager>.I.GetByMac(lst[i].mac);
                if(torlelix != null)
                {
                    uiAbacus.SetBatteryAndWiFiCallback(torlelix.batteryLevel, torlelix.wifiRSSI);
                    uiAbacus.SetDigits(torlelix.digits);
                }
                
            }
        }

        void DestroyChilds()
        {
            foreach (var ui in uiAbacuses)
            {
                // Destroy takes effect at the end of the frame. The list is replaced right away,
                // so rows created later in the same call are not affected.
                Destroy(ui.gameObject); 
            }
            uiAbacuses = new List<UIAbacus>();
            UpdateSelected();
        }

        void OnDigitsChanged(TorleLix soroban, int value)
        {
            foreach (var uiAbacus in uiAbacuses)
            {
                // Rows with no MAC are skipped. Every row whose MAC equals the device's MAC is
                // updated, not only the first one.
                if(uiAbacus.GetMac() != null && uiAbacus.GetMac() == soroban.MAC)
                    uiAbacus.SetDigits(value);
            }
        }

        public void BatteryAndWiFiCallback(TorleLix torlelix, byte batteryLevel, sbyte wifiLevel)
        {   
            foreach (var uiAbacus in uiAbacuses)
            {
                if (uiAbacus.GetMac() != null && uiAbacus.GetMac() == torlelix.MAC)
                {
                    uiAbacus.SetBatteryAndWiFiCallback(batteryLevel, wifiLevel);
                }
            }
        }

        public void OnSelectAll(bool selected)
        {
            uiAbacuses.ForEach((x)=>x.IsSelected = selected);
            UpdateSelected();
        }

        internal void UpdateSelected()
        {
            DebugEx.Log("Update toggle");
            int count = uiAbacuses.Count(x => x.IsSelected);
            // The delete button is visible only while at least one row is selected.
            deleteSelectedAbacusBtn.gameObject.SetActive(count > 0);
        }

        void OnDeleteSelected()
        {
            // The selected rows are copied to a separate list so that removing them does not
            // change uiAbacuses while it is being enumerated.
            List<UIAbacus> delUiAbacuses = uiAbacuses.Where(x => x.IsSelected).ToList();
            foreach (var uiAbacus in delUiAbacuses)
            {
                uiAbacuses.Remove(uiAbacus);
                Destroy(uiAbacus.gameObject);
            }

            // The rows disappear from the screen before the database call starts. The deletion
            // runs through Forget and is not awaited.
            TorleLixsDB.DeleteTorleLixs(delUiAbacuses.ConvertAll(x => x.GetMac())).Forget();
        }
    }
}
