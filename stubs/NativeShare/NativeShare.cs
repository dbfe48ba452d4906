// Stands in for NativeShare: a desktop has no share sheet, so Share logs what would be shared.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    private string title, text;
    private readonly List<string> files = new List<string>();

    public NativeShare SetTitle(string title)
    {
        this.title = title;
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public NativeShare AddFile(string filePath, string mime = null)
    {
        files.Add(filePath);
        return this;
    }

    /// <summary>
    /// Keeps only the name; NativeShare itself saves the texture to a PNG of that name.
    /// </summary>
    public NativeShare AddFile(Texture2D texture, string createdFileName = "Image.png")
    {
        files.Add(createdFileName);
        return this;
    }

    public void Share() => NativeShareNamespace.ShareSheet.Show(title, text, files);
}

namespace NativeShareNamespace
{
    internal static class ShareSheet
    {
        public static void Show(string title, string text, List<string> files) =>
            Debug.Log($"[NativeShare] {title}: {text} [{string.Join(", ", files)}]");
    }
}
