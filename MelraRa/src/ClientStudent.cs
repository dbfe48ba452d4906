/*
 * Fills the student id and group fields from the current session when the component wakes. Once
 * the ES manager reports it has loaded, SendAbacusInfo is subscribed to its connection event. On
 * each connection, SendAbacusInfo packs the session's user id and the last message state of the
 * connected TorleLix into JSON and sends it through the student web socket API. SendStat
 * serializes the given stat, or statTest when none is passed, and sends it the same way.
 */
using System;
using MelraRa.WebSocketHelper.Types;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Lean.Gui;

public class ClientStudent : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField idInpF;
    [SerializeField]
    private TMP_InputField groupInpF;
    [SerializeField]
    private LeanButton connectBtn;
    [SerializeField]
    StatTPRO statTest;
    
    public Action action;

    private void Awake()
    {
        connectBtn.OnClick.AddListener(() => { Utils.DebugEx.LogError("TODO"); });
        // When Session.I is null, the whole expression is null rather than throwing.
        idInpF.text = Session.I?.CurrentUserId.ToString();
        groupInpF.text = Session.I?.CourseId.ToString();

        // The OnConnected subscription happens inside the OnLoaded handler, so SendAbacusInfo is
        // attached only after loading has been signalled.
        MelraRa.ESManager.OnLoaded += () =>
        {
            Singleton<MelraRa.ESManager>.I.OnConnected += SendAbacusInfo;
        };
    }

    void SendAbacusInfo(MelraRa.TorleLix torlelix)
    {
        // A null TorleLix sends nothing.
        if (torlelix == null)
        {
            return;
        }
        var msg = new
        {
            studentId = Session.I.CurrentUserId,
            state = torlelix.GetLastMsgState()
        };

        var stringMessage = JsonConvert.SerializeObject(msg);
        Api.StudentWSApi.SendAbacusInfo(stringMessage);
    }

    void SendStat(StatTPRO stat)
    {
        // A null stat falls back to the serialized statTest field.
        Api.StudentWSApi.SendStatInfo(JsonConvert.SerializeObject(stat ?? statTest));
    }
}
