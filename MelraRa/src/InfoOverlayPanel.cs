/*
 * Runs an editor-only overlay: outside the editor Start deactivates the object, and in the editor
 * OnGUI rewrites the local scan count and progress on every GUI event.
 */
using System.Globalization;
using MelraRa;
using MelraRa.ESLocalScanner;
using TMPro;
using UnityEngine;

public class InfoOverlayPanel : Singleton<InfoOverlayPanel>
{
    public GameObject panel;
    public TextMeshProUGUI scanCount;
    
    public void Toggle(bool value)
    {
        this.panel.SetActive(value);
    }

    public override void Start()
    {
        if (!Application.isEditor)
        {
            this.gameObject.SetActive(false);
        }
    }

    void OnGUI()
    {
        // The invariant culture fixes the decimal point, giving text such as "12 (45.50%)" in any
        // locale.
        this.scanCount.text = $"{LocalScanManager.GetScanCount()} " +
                              $"({LocalScanManager.GetScanProgress().ToString("0.00", CultureInfo.InvariantCulture)}%)";
    }
}
