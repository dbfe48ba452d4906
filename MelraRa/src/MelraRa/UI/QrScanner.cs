/*
 * Camera QR reader panel. Enabling it attaches a logging handler to the reader when none is
 * attached, asks for camera permission, and re-initialises the reader only if permission is
 * granted; Show and Close just toggle the object.
 */
using MelraRa.UnityQrCode;
using MelraRa.WiFiHelpers;
using UnityEngine;
using Utils;

namespace MelraRa.UI
{
    [RequireComponent(typeof(QrCodeWebCamRead))]
    class QrScanner : MonoBehaviour
    {
        public QrCodeWebCamRead qrCodeWebCamRead;

        public void OnEnable()
        {
            // A handler is added only when none exists, so enabling the panel again does not add
            // more log handlers.
            if (qrCodeWebCamRead.qrCodeRead == null)
            {
                qrCodeWebCamRead.qrCodeRead += (string text) =>
                {
                    DebugEx.Log(text);
                };
            }
            CheckCamera();
        }

        void CheckCamera()
        {
            // The permission request runs on every enable, so reopening the panel asks again and
            // re-initialises the reader.
            PlatformsManager.I.RequestCameraPermissions((bool result) =>
            {
                if(result)
                {
                    qrCodeWebCamRead.ReInit();
                }
            });
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
