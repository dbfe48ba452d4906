/*
 * Provides an Android debug panel. Through AndroidUtils it calls helper Java classes to bind
 * traffic to Wi-Fi or mobile, to open mobile settings and to read the network type, which Update
 * polls about once a second. CheckInternet fires a UserApi request and prints the JSON of the
 * result. A slider feeds AppSettings.correctedTime.
 */
using Api;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class AndroidTestPanel : MonoBehaviour
{
    public Text speedText;
    public GameObject testPanel;
    public GameObject debugPanel;
    public Button testPanelButton;
    public Button openSetupButton;
    public Text debugText;
    public Text commandText;
    public Text requestText;
    public Slider hwSlider;

    public void PanelToggle()
    {
        testPanel.SetActive(!testPanel.activeSelf);
    }

    public void BindNetwork(bool isWiFi)
    {
        this.commandText.text = "";

        // The callback's bool turns the returned text red when true and white otherwise.
        AndroidUtils.Call<string>("com.soroban.wifihelper.WifiHelper", "BindToWifi", isWiFi ? 
            "wifi" : "mobile",
            new CallbackStore<string>((b,s) =>
            {
                this.commandText.text = s;
                this.commandText.color = b ? Color.red : Color.white;
            })
        );
    }
    
    public void CheckInternet()
    {
        this.requestText.text = string.Empty;

        UserApi.GetDedAsset((x) =>
        {
            requestText.text = "Last request: " + (x == null ? "null" : JsonConvert.SerializeObject(x));
        });
    }

    public void OpenMobileSetting()
    {
        AndroidUtils.Call("com.soroban.wifihelper.PermissionHelper", "openMobileSettings", "");
    }

    public void OnTimeChange(float value)
    {
        // The slider value is divided by 100, so 250 becomes 2.5 and is shown as "+2.5" followed
        // by a seconds label.
        var res = value / 100;
        AppSettings.correctedTime = res;
        speedText.text = $"+{AppSettings.correctedTime} сек";
    }

    void Start()
    {
    }

    /// <summary>
    /// Starting at 1 makes the first frame's increment pass the threshold, so the view fills
    /// immediately and then refreshes every second.
    /// </summary>
    float _timer = 1;
    void Update()
    {
        _timer += Time.deltaTime;

        if (_timer > 1f)
        {
            _timer = 0;
            
            UpdateView();
        }
    }

    private void UpdateView()
    {
        var type = AndroidUtils.Call("com.soroban.wifihelper.WifiHelper", "getNetworkType", "false");
        this.debugText.text = $"NetworkType: {type}\n";
    }
}
