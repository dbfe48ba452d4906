/*
 * Sets the sprite of one background Image by array index, by sprite, or by name with a fallback to
 * the default sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class BackgroundChanger : Singleton<BackgroundChanger>
{
    public Image bgImage;
    public Sprite[] images;
    public Sprite defaultImage;

    public void ChangeBackground(int index)
    {
        // Out-of-range indices are ignored, so the current sprite stays.
        if (index >= 0 && index < images.Length)
            bgImage.sprite = images[index];
    }

    internal void ChangeBackground(Sprite sprite)
    {
        bgImage.sprite = sprite;
    }

    internal void ChangeBackground(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            // The first sprite with that name wins; no match shows defaultImage.
            Sprite result = images.FirstOrDefault(x => x.name == name);

            if (result != null)
                ChangeBackground(result);
            else
                ChangeBackground(defaultImage);
        }
        else
            ChangeBackground(defaultImage);
    }
}
