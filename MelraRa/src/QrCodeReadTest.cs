/*
 * Subscribes to the webcam QR reader's event on Start, then logs each decoded result as a warning
 * and shows it in a Text.
 */
using MelraRa.UnityQrCode;
using UnityEngine;
using UnityEngine.UI;

public class QrCodeReadTest : MonoBehaviour
{
    [SerializeField] private QrCodeWebCamRead qrCodeRead;
    [SerializeField] private Text resultText;

    private void Start()
    {
        qrCodeRead.qrCodeRead += (result) =>
        {
            Utils.DebugEx.LogWarning("result: " + result);
            resultText.text = result;
        };
    }
}
