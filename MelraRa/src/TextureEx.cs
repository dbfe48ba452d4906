/*
 * Resizes a texture in place by bilinear sampling: each new pixel maps back to a fractional spot
 * in the old grid and blends its four nearest old pixels.
 */
using UnityEngine;

public static class TextureEx
{
    /// <summary>
    /// Scales the texture in place to width x height, sampling the old pixels bilinearly.
    /// </summary>
    public static void Bilinear(Texture2D tex, int width, int height)
    {
        int oldWidth = tex.width;
        int oldHeight = tex.height;
        Color[] oldPixels = tex.GetPixels(0, 0, oldWidth, oldHeight);
        Color[] newPixels = new Color[width * height];
        // Maps the first and last new pixels onto the first and last old ones; for example, 5 wide
        // to 3 wide gives ratio 2, sampling columns 0, 2 and 4.
        float ratioX = width > 1 ? (oldWidth - 1f) / (width - 1) : 0f;
        float ratioY = height > 1 ? (oldHeight - 1f) / (height - 1) : 0f;
        for (int y = 0; y < height; y++)
        {
            float fy = y * ratioY;
            int y0 = (int)fy;
            // The clamp keeps the last row inside the grid, where its blend weight is zero anyway.
            int y1 = Mathf.Min(y0 + 1, oldHeight - 1);
            for (int x = 0; x < width; x++)
            {
                float fx = x * ratioX;
                int x0 = (int)fx;
                int x1 = Mathf.Min(x0 + 1, oldWidth - 1);
                Color bottom = Color.Lerp(oldPixels[y0 * oldWidth + x0], oldPixels[y0 * oldWidth + x1], fx - x0);
                Color top = Color.Lerp(oldPixels[y1 * oldWidth + x0], oldPixels[y1 * oldWidth + x1], fx - x0);
                newPixels[y * width + x] = Color.Lerp(bottom, top, fy - y0);
            }
        }

        // Resize leaves the pixels undefined, so the old ones were read first.
        tex.Resize(width, height);
        tex.SetPixels(0, 0, width, height, newPixels);
        tex.Apply();
    }
}
