using UnityEngine;

public static class PuzzleTextureEx
{
    /// <summary>
    /// Scales the picture in place, at its own height, to the proportion of a puzzle of width x
    /// height pieces, so that Jigsaw cuts it into square pieces with nothing left over.
    /// </summary>
    public static Texture2D StretchToPuzzle(this Texture2D pic, int width, int height)
    {
        TextureEx.Bilinear(pic, pic.height * width / height, pic.height);
        return pic;
    }
}
