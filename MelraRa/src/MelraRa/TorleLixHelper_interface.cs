/*
 * Declares the scan modes, the Wi-Fi setup states and the event surface for TorleLix devices.
 * Every IESEvents member is an Action whose first argument is the TorleLix that raised it, so one
 * listener can serve several devices and tell them apart. Protocol payloads arrive wrapped in
 * Msg<T>, with payload types from the WebSocketHelper Types namespace.
 */
using MelraRa.WebSocketApi;
using MelraRa.WebSocketHelper;
using System;
using UnityEngine;
using Types = MelraRa.WebSocketHelper.Types;

namespace MelraRa
{
    /// <summary>
    /// All is value zero, so an unset ScanMode field means All.
    /// </summary>
    public enum ScanMode
    {
        All,
        LastSelected
    }

    public enum SetupState
    {
        /// <summary>
        /// Value zero is the default of SetupState and is shared with Prepeare. A switch cannot
        /// list both names as case labels, and ToString on this value may return either name.
        /// </summary>
        ConnectToAbacusWiFi,
        CheckSavedWiFi,
        SendWiFiToAbacus,
        ConnectToHomeWiFi,
        Completed,
        Skip,
        CompletedAll,
        // Another name of ConnectToAbacusWiFi: the state a failed hotspot join finds, so that
        // SendData(false) retries every 2 s until IsSetupSkippable.
        Prepeare = ConnectToAbacusWiFi
    }

    /// <summary>
    /// Each member is a settable property rather than an event. Any holder can replace or clear
    /// every handler with =, or invoke it directly; attaching with += keeps the handlers already
    /// there.
    /// </summary>
    public interface IESEvents
    {
        Action<TorleLix> OnConnected { get; set; }
        Action<TorleLix, int> OnConnectingError { get; set; }
        Action<TorleLix, bool> OnConnectionChanged { get; set; }
        Action<TorleLix> OnDisconnect { get; set; }
        Action<TorleLix, int> OnDigitsChanged { get; set; }
        Action<TorleLix, Msg<Types.MyState>> OnMyState { get; set; }
        Action<TorleLix, Msg<Types.ReadSSID>> OnReadSSID { get; set; }
        Action<TorleLix, Msg<Types.SetModeAck>> OnSetModeAck { get; set; }
        Action<TorleLix, Msg<Types.EStatus>> OnStatus { get; set; }
        Action<TorleLix, Msg<Types.EStatus>> OnStatusStep { get; set; }
        Action<TorleLix, Msg<MelraRa.WebSocketHelper.TestClass1Ack>> OnTestClass1Ack { get; set; }
        Action<TorleLix, Msg<Types.TestClass1Summary>> OnGetSummary { get; set; }
        Action<TorleLix, Msg<Types.TestClass1Stats>> OnGetStat { get; set; }
        Action<TorleLix, bool> OnAssigned { get; set; }
        Action<TorleLix, bool> OnPowerOff { get; set; }
        Action<TorleLix, byte, sbyte> OnGetBatteryAndWiFi { get; set; }
        Action<TorleLix, string> OnMacConnecting { get; set; }
        Action<TorleLix, string> OnIpConnecting { get; set; }
        Action<TorleLix, TorleLixRequest> OnSend { get; set; }
        Action<TorleLix, Types.TorleLixBaseResponse> OnReceive { get; set; }
        Action<TorleLix, float> OnPingUpdated { get; set; }
        Action<TorleLix, float> OnLastReceiveUpdated { get; set; }
        Action<TorleLix, Utils.WSLogType, string> OnLogMessage { get; set; }
        Action<TorleLix, float> OnTimeSynched { get; set; }
        Action<TorleLix, Types.TestFlags> OnTestFlagChanged { get; set; }
        Action<TorleLix, TestStepState> OnTestStateChanged { get; set; }
        Action<TorleLix, UInt32> OnStart { get; set; }
        Action<TorleLix, int> OnStepChanged { get; set; }
        Action<TorleLix, int, float> OnStepCorrect { get; set; }
        Action<TorleLix, int, float> OnStepHint { get; set; }
        Action<TorleLix, int> OnButtonPressed { get; set; }
        Action<TorleLix, bool, int> OnLessonStateEnding { get; set; }
    }
}
