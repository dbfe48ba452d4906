/*
 * Renders text as a barcode, QR by default, into a new Texture2D. ZXing's BarcodeWriter produces a
 * Color32 pixel array at the requested size, which is copied into the texture and uploaded.
 */
using TMPro;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

public class QrCodeGenerate : MonoBehaviour
{
    private static Color32[] Encode(string textForEncoding, int width, int height, BarcodeFormat format = BarcodeFormat.QR_CODE,
        int margin = 2)
    {
        var writer = new BarcodeWriter
        {
            Format = format,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width
            }
        };
        writer.Options.Margin = margin;
        return writer.Write(textForEncoding);
    }

    public Texture2D GenerateQrCode(string text, int width = 256, int height = 256,
        BarcodeFormat format = BarcodeFormat.QR_CODE, int margin = 2)
    {
        var texture = new Texture2D(width, height);
        // Encoding at the texture's own size keeps the pixel count matched for SetPixels32;
        // 256×256 gives 65,536 pixels.
        var encoded = Encode(text, texture.width, texture.height, format, margin);
        texture.SetPixels32(encoded);
        // Uploads the pixels without generating mipmaps and makes the texture non-readable,
        // dropping its CPU-side copy.
        texture.Apply(false, true);

        return texture;
    }
}
