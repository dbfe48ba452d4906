using System;
using Cysharp.Threading.Tasks;
using Lean.Gui;
using MelraRa;
using TeacherPro.DB;
using TMPro;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Row of one student or guest: number, name, in-class toggle, online status and the paired
    /// abacus with its battery and Wi-Fi.
    /// </summary>
    public class UIStudent : MonoBehaviour
    {
        public LeanToggle inClassToggle;

        [SerializeField] private TextMeshProUGUI numText;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI statusText;
        [SerializeField] private TextMeshProUGUI abacusText;
        [SerializeField] private LeanButton abacusBtn;
        [SerializeField] private GameObject batteryAndWiFi;
        [SerializeField] private TextMeshProUGUI batteryText;
        [SerializeField] private TextMeshProUGUI wifiText;

        public Student student { get; private set; }

        public int Id => student.UserId;

        public bool IsInClass => inClassToggle.On;

        public bool IsOnline { get; private set; }

        public bool IsTorleLixConnected => ESManager.I.GetByMac(MAC)?.IsConnected == true;

        /// <summary>
        /// Setting a MAC pairs that abacus with the student in TorleLixsDB; an empty one releases the
        /// student's abacus.
        /// </summary>
        public string MAC
        {
            get => student.Mac;
            set
            {
                student.Mac = value;
                UpdateAbacusText();
                if (string.IsNullOrEmpty(value))
                    TorleLixsDB.UnAssignStudent(student).Forget();
                else
                    TorleLixsDB.AssignToStudent(student, value).Forget();
            }
        }

        public void SetStudent(Student student, int num)
        {
            this.student = student;
            numText.text = num.ToString();
            nameText.text = student.GetName();
            inClassToggle.On = student.IsInClass;

            // A pairing saved earlier is shown again; id 0 is a guest not yet saved, which would
            // match every unpaired device.
            if (string.IsNullOrEmpty(student.Mac) && student.UserId != 0)
                student.Mac = TorleLixsDB.GetTorleLixForStudent(student)?.mac;

            UpdateAbacusText();
            CheckAndActiveBatteryAndWiFi();
        }

        public void SetEventOnButton(Action action)
        {
            abacusBtn.OnClick.AddListener(() => action());
        }

        public void SetConnectedStatus(bool online)
        {
            IsOnline = online;
            statusText.text = Session.GetLanguageString(online ? "OnlineText" : "OfflineText");
        }

        public void CheckAndActiveBatteryAndWiFi()
        {
            var torlelix = ESManager.I.GetByMac(MAC);
            if (torlelix?.IsConnected == true)
                SetBatteryAndWiFiCallback(torlelix.batteryLevel, torlelix.wifiRSSI);
            else
                SetActiveBatteryAndWiFI(false);
        }

        public void SetActiveBatteryAndWiFI(bool active)
        {
            batteryAndWiFi.SetActive(active);
        }

        public void SetBatteryAndWiFiCallback(byte batteryLevel, sbyte wifiLevel)
        {
            SetActiveBatteryAndWiFI(true);
            batteryText.text = batteryLevel.ToString();
            wifiText.text = wifiLevel.ToString();
        }

        /// <summary>
        /// State of an online pupil's own abacus, reported through the server.
        /// </summary>
        public void SetAbacusInfo(AbacusInfoResponse info)
        {
            SetBatteryAndWiFiCallback(info.msgMyState.BatteryLevel, info.msgMyState.WiFi_RSSI);
        }

        private void UpdateAbacusText()
        {
            abacusText.text = string.IsNullOrEmpty(MAC) ? string.Empty : TorleLixsDB.GetSticker(MAC);
        }
    }
}
