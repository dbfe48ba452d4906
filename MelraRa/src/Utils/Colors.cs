/*
 * Named opaque colours, grouped by hue family, exposed as static readonly UnityEngine.Color fields
 * that are built from 0–255 Color32 byte components. Each Color32 is converted implicitly to a
 * float Color by dividing every channel by 255: LightPink (255, 182, 193) becomes about (1, 0.714,
 * 0.757, 1). The fields are set once by the type initializer, on first access to Colors. Every
 * entry has alpha 255 except Transparent, which is white with alpha 0, so fading toward it keeps
 * the white channels and changes only alpha, unlike Unity's Color.clear, which is black with alpha
 * 0. Some names have the same value and are kept as aliases.
 */
namespace Utils
{
    using UnityEngine;

    // See http://www.w3schools.com/html/html_colornames.asp for information about color names
    public static class Colors
    {
        // Pink colors.
        public static readonly Color LightPink = new Color32(255, 182, 193, 255);

        /// <summary>
        /// The byte casts do nothing here because the literals already fit Color32's byte
        /// parameters, and the value is the same with or without them. Because Color is a struct
        /// and these fields are readonly, a caller cannot change a shared entry: writing
        /// Colors.Pink.r does not compile, and any copy taken into a local variable can be changed
        /// without touching the table.
        /// </summary>
        public static readonly Color Pink = new Color32((byte) 255, (byte) 192, (byte) 203, (byte) 255);
        public static readonly Color Crimson = new Color32((byte) 220, (byte) 20, (byte) 60, (byte) 255);
        public static readonly Color LavenderBlush = new Color32((byte) 255, (byte) 240, (byte) 245, (byte) 255);
        public static readonly Color PaleVioletRed = new Color32((byte) 219, (byte) 112, (byte) 147, (byte) 255);
        public static readonly Color HotPink = new Color32((byte) 255, (byte) 105, (byte) 180, (byte) 255);
        public static readonly Color DeepPink = new Color32((byte) 255, (byte) 20, (byte) 147, (byte) 255);
        public static readonly Color MediumVioletRed = new Color32((byte) 199, (byte) 21, (byte) 133, (byte) 255);

        // Red colors.
        public static readonly Color LightSalmon = new Color32((byte) 255, (byte) 160, (byte) 122, (byte) 255);

        public static readonly Color Salmon = new Color32((byte) 250, (byte) 128, (byte) 114, (byte) 255);
        public static readonly Color DarkSalmon = new Color32((byte) 233, (byte) 150, (byte) 122, (byte) 255);
        public static readonly Color LightCoral = new Color32((byte) 240, (byte) 128, (byte) 128, (byte) 255);
        public static readonly Color IndianRed = new Color32((byte) 205, (byte) 92, (byte) 92, (byte) 255);
        /// <summary>
        /// Identical to Unity's Color.red, (1, 0, 0, 1) after conversion.
        /// </summary>
        public static readonly Color Red = new Color32((byte) 255, (byte) 0, (byte) 0, (byte) 255);
        public static readonly Color Firebrick = new Color32((byte) 178, (byte) 34, (byte) 34, (byte) 255);
        public static readonly Color DarkRed = new Color32((byte) 139, (byte) 0, (byte) 0, (byte) 255);

        // Orange colors.
        public static readonly Color OrangeRed = new Color32((byte) 255, (byte) 69, (byte) 0, (byte) 255);

        public static readonly Color Tomato = new Color32((byte) 255, (byte) 99, (byte) 71, (byte) 255);
        public static readonly Color Coral = new Color32((byte) 255, (byte) 127, (byte) 80, (byte) 255);
        public static readonly Color DarkOrange = new Color32((byte) 255, (byte) 140, (byte) 0, (byte) 255);
        /// <summary>
        /// Orange is (1, about 0.647, 0, 1) after the divide by 255.
        /// </summary>
        public static readonly Color Orange = new Color32((byte) 255, (byte) 165, (byte) 0, (byte) 255);

        // Yellow colors.
        public static readonly Color Yellow = new Color32((byte) 255, (byte) 255, (byte) 0, (byte) 255);

        public static readonly Color LightYellow = new Color32((byte) 255, (byte) 255, (byte) 224, (byte) 255);
        public static readonly Color LemonChiffon = new Color32((byte) 255, (byte) 250, (byte) 205, (byte) 255);
        public static readonly Color LightGoldenrodYellow = new Color32((byte) 250, (byte) 250, (byte) 210, (byte) 255);
        public static readonly Color PapayaWhip = new Color32((byte) 255, (byte) 239, (byte) 213, (byte) 255);
        public static readonly Color Moccasin = new Color32((byte) 255, (byte) 228, (byte) 181, (byte) 255);
        public static readonly Color PeachPuff = new Color32((byte) 255, (byte) 218, (byte) 185, (byte) 255);
        public static readonly Color PaleGoldenrod = new Color32((byte) 238, (byte) 232, (byte) 170, (byte) 255);
        public static readonly Color Khaki = new Color32((byte) 240, (byte) 230, (byte) 140, (byte) 255);
        public static readonly Color DarkKhaki = new Color32((byte) 189, (byte) 183, (byte) 107, (byte) 255);
        /// <summary>
        /// Gold's green channel is 215/255, about 0.843. Unity's Color.yellow is (1, 0.92, 0.016),
        /// which matches neither this entry nor the pure Yellow entry of this table.
        /// </summary>
        public static readonly Color Gold = new Color32((byte) 255, (byte) 215, (byte) 0, (byte) 255);

        // Purple colors.
        public static readonly Color Lavender = new Color32((byte) 230, (byte) 230, (byte) 250, (byte) 255);

        public static readonly Color Thistle = new Color32((byte) 216, (byte) 191, (byte) 216, (byte) 255);
        public static readonly Color Plum = new Color32((byte) 221, (byte) 160, (byte) 221, (byte) 255);
        public static readonly Color Violet = new Color32((byte) 238, (byte) 130, (byte) 238, (byte) 255);
        public static readonly Color Orchid = new Color32((byte) 218, (byte) 112, (byte) 214, (byte) 255);
        public static readonly Color Fuchsia = new Color32((byte) 255, (byte) 0, (byte) 255, (byte) 255);
        /// <summary>
        /// Magenta has the same value as Fuchsia, (1, 0, 1, 1), which also equals Unity's
        /// Color.magenta; comparing the two fields gives equal.
        /// </summary>
        public static readonly Color Magenta = new Color32((byte) 255, (byte) 0, (byte) 255, (byte) 255);
        public static readonly Color MediumOrchid = new Color32((byte) 186, (byte) 85, (byte) 211, (byte) 255);
        public static readonly Color MediumPurple = new Color32((byte) 147, (byte) 112, (byte) 219, (byte) 255);
        public static readonly Color BlueViolet = new Color32((byte) 138, (byte) 43, (byte) 226, (byte) 255);
        public static readonly Color DarkViolet = new Color32((byte) 148, (byte) 0, (byte) 211, (byte) 255);
        public static readonly Color DarkOrchid = new Color32((byte) 153, (byte) 50, (byte) 204, (byte) 255);
        public static readonly Color DarkMagenta = new Color32((byte) 139, (byte) 0, (byte) 139, (byte) 255);
        /// <summary>
        /// A channel of 128 converts to 128/255, about 0.502, not 0.5, so Purple is about (0.502,
        /// 0, 0.502, 1).
        /// </summary>
        public static readonly Color Purple = new Color32((byte) 128, (byte) 0, (byte) 128, (byte) 255);
        public static readonly Color Indigo = new Color32((byte) 75, (byte) 0, (byte) 130, (byte) 255);
        public static readonly Color DarkSlateBlue = new Color32((byte) 72, (byte) 61, (byte) 139, (byte) 255);
        public static readonly Color SlateBlue = new Color32((byte) 106, (byte) 90, (byte) 205, (byte) 255);
        public static readonly Color MediumSlateBlue = new Color32((byte) 123, (byte) 104, (byte) 238, (byte) 255);

        // Green colors.
        public static readonly Color GreenYellow = new Color32((byte) 173, (byte) 255, (byte) 47, (byte) 255);

        public static readonly Color Chartreuse = new Color32((byte) 127, (byte) 255, (byte) 0, (byte) 255);
        public static readonly Color LawnGreen = new Color32((byte) 124, (byte) 252, (byte) 0, (byte) 255);
        /// <summary>
        /// Lime is pure green (0, 1, 0, 1), the same as Unity's Color.green.
        /// </summary>
        public static readonly Color Lime = new Color32((byte) 0, (byte) 255, (byte) 0, (byte) 255);
        public static readonly Color LimeGreen = new Color32((byte) 50, (byte) 205, (byte) 50, (byte) 255);
        public static readonly Color PaleGreen = new Color32((byte) 152, (byte) 251, (byte) 152, (byte) 255);
        public static readonly Color LightGreen = new Color32((byte) 144, (byte) 238, (byte) 144, (byte) 255);
        public static readonly Color MediumSpringGreen = new Color32((byte) 0, (byte) 250, (byte) 154, (byte) 255);
        public static readonly Color SpringGreen = new Color32((byte) 0, (byte) 255, (byte) 127, (byte) 255);
        public static readonly Color MediumSeaGreen = new Color32((byte) 60, (byte) 179, (byte) 113, (byte) 255);
        public static readonly Color SeaGreen = new Color32((byte) 46, (byte) 139, (byte) 87, (byte) 255);
        public static readonly Color ForestGreen = new Color32((byte) 34, (byte) 139, (byte) 34, (byte) 255);
        /// <summary>
        /// Green uses 128, not 255, so it is about (0, 0.502, 0, 1) and is darker than both Lime
        /// and Unity's Color.green.
        /// </summary>
        public static readonly Color Green = new Color32((byte) 0, (byte) 128, (byte) 0, (byte) 255);
        public static readonly Color DarkGreen = new Color32((byte) 0, (byte) 100, (byte) 0, (byte) 255);
        public static readonly Color YellowGreen = new Color32((byte) 154, (byte) 205, (byte) 50, (byte) 255);
        public static readonly Color OliveDrab = new Color32((byte) 107, (byte) 142, (byte) 35, (byte) 255);
        public static readonly Color Olive = new Color32((byte) 128, (byte) 128, (byte) 0, (byte) 255);
        public static readonly Color DarkOliveGreen = new Color32((byte) 85, (byte) 107, (byte) 47, (byte) 255);
        public static readonly Color MediumAquamarine = new Color32((byte) 102, (byte) 205, (byte) 170, (byte) 255);
        public static readonly Color DarkSeaGreen = new Color32((byte) 143, (byte) 188, (byte) 143, (byte) 255);
        public static readonly Color LightSeaGreen = new Color32((byte) 32, (byte) 178, (byte) 170, (byte) 255);
        public static readonly Color DarkCyan = new Color32((byte) 0, (byte) 139, (byte) 139, (byte) 255);
        /// <summary>
        /// Teal is about (0, 0.502, 0.502, 1) after conversion.
        /// </summary>
        public static readonly Color Teal = new Color32((byte) 0, (byte) 128, (byte) 128, (byte) 255);

        // Blue colors.
        public static readonly Color Aqua = new Color32((byte) 0, (byte) 255, (byte) 255, (byte) 255);

        /// <summary>
        /// Cyan has the same value as Aqua, (0, 1, 1, 1), which is also Unity's Color.cyan.
        /// </summary>
        public static readonly Color Cyan = new Color32((byte) 0, (byte) 255, (byte) 255, (byte) 255);
        public static readonly Color LightCyan = new Color32((byte) 224, (byte) 255, (byte) 255, (byte) 255);
        public static readonly Color PaleTurquoise = new Color32((byte) 175, (byte) 238, (byte) 238, (byte) 255);
        public static readonly Color Aquamarine = new Color32((byte) 127, (byte) 255, (byte) 212, (byte) 255);
        public static readonly Color Turquoise = new Color32((byte) 64, (byte) 224, (byte) 208, (byte) 255);
        public static readonly Color MediumTurquoise = new Color32((byte) 72, (byte) 209, (byte) 204, (byte) 255);
        public static readonly Color DarkTurquoise = new Color32((byte) 0, (byte) 206, (byte) 209, (byte) 255);
        public static readonly Color CadetBlue = new Color32((byte) 95, (byte) 158, (byte) 160, (byte) 255);
        public static readonly Color SteelBlue = new Color32((byte) 70, (byte) 130, (byte) 180, (byte) 255);
        public static readonly Color LightSteelBlue = new Color32((byte) 176, (byte) 196, (byte) 222, (byte) 255);
        public static readonly Color PowderBlue = new Color32((byte) 176, (byte) 224, (byte) 230, (byte) 255);
        public static readonly Color LightBlue = new Color32((byte) 173, (byte) 216, (byte) 230, (byte) 255);
        public static readonly Color SkyBlue = new Color32((byte) 135, (byte) 206, (byte) 235, (byte) 255);
        public static readonly Color LightSkyBlue = new Color32((byte) 135, (byte) 206, (byte) 250, (byte) 255);
        public static readonly Color DeepSkyBlue = new Color32((byte) 0, (byte) 191, (byte) 255, (byte) 255);
        public static readonly Color DodgerBlue = new Color32((byte) 30, (byte) 144, (byte) 255, (byte) 255);
        public static readonly Color CornflowerBlue = new Color32((byte) 100, (byte) 149, (byte) 237, (byte) 255);
        public static readonly Color RoyalBlue = new Color32((byte) 65, (byte) 105, (byte) 225, (byte) 255);
        /// <summary>
        /// Same as Unity's Color.blue, (0, 0, 1, 1).
        /// </summary>
        public static readonly Color Blue = new Color32((byte) 0, (byte) 0, (byte) 255, (byte) 255);
        public static readonly Color MediumBlue = new Color32((byte) 0, (byte) 0, (byte) 205, (byte) 255);
        public static readonly Color DarkBlue = new Color32((byte) 0, (byte) 0, (byte) 139, (byte) 255);
        public static readonly Color Navy = new Color32((byte) 0, (byte) 0, (byte) 128, (byte) 255);
        public static readonly Color MidnightBlue = new Color32((byte) 25, (byte) 25, (byte) 112, (byte) 255);

        // Brown colors.
        public static readonly Color Cornsilk = new Color32((byte) 255, (byte) 248, (byte) 220, (byte) 255);

        public static readonly Color BlanchedAlmond = new Color32((byte) 255, (byte) 235, (byte) 205, (byte) 255);
        public static readonly Color Bisque = new Color32((byte) 255, (byte) 228, (byte) 196, (byte) 255);
        public static readonly Color NavajoWhite = new Color32((byte) 255, (byte) 222, (byte) 173, (byte) 255);
        public static readonly Color Wheat = new Color32((byte) 245, (byte) 222, (byte) 179, (byte) 255);
        public static readonly Color BurlyWood = new Color32((byte) 222, (byte) 184, (byte) 135, (byte) 255);
        public static readonly Color Tan = new Color32((byte) 210, (byte) 180, (byte) 140, (byte) 255);
        public static readonly Color RosyBrown = new Color32((byte) 188, (byte) 143, (byte) 143, (byte) 255);
        public static readonly Color SandyBrown = new Color32((byte) 244, (byte) 164, (byte) 96, (byte) 255);
        public static readonly Color Goldenrod = new Color32((byte) 218, (byte) 165, (byte) 32, (byte) 255);
        public static readonly Color DarkGoldenrod = new Color32((byte) 184, (byte) 134, (byte) 11, (byte) 255);
        public static readonly Color Peru = new Color32((byte) 205, (byte) 133, (byte) 63, (byte) 255);
        public static readonly Color Chocolate = new Color32((byte) 210, (byte) 105, (byte) 30, (byte) 255);
        public static readonly Color SaddleBrown = new Color32((byte) 139, (byte) 69, (byte) 19, (byte) 255);
        public static readonly Color Sienna = new Color32((byte) 160, (byte) 82, (byte) 45, (byte) 255);
        public static readonly Color Brown = new Color32((byte) 165, (byte) 42, (byte) 42, (byte) 255);
        /// <summary>
        /// Maroon is about (0.502, 0, 0, 1), half the red of the Red entry above.
        /// </summary>
        public static readonly Color Maroon = new Color32((byte) 128, (byte) 0, (byte) 0, (byte) 255);

        // White colors.
        public static readonly Color White = new Color32((byte) 255, (byte) 255, (byte) 255, (byte) 255);

        /// <summary>
        /// All of these near-whites have channels from 220 to 255 and convert to values from about
        /// 0.86 to 1, so they differ only slightly from White.
        /// </summary>
        public static readonly Color Snow = new Color32((byte) 255, (byte) 250, (byte) 250, (byte) 255);
        public static readonly Color Honeydew = new Color32((byte) 240, (byte) 255, (byte) 240, (byte) 255);
        public static readonly Color MintCream = new Color32((byte) 245, (byte) 255, (byte) 250, (byte) 255);
        public static readonly Color Azure = new Color32((byte) 240, (byte) 255, (byte) 255, (byte) 255);
        public static readonly Color AliceBlue = new Color32((byte) 240, (byte) 248, (byte) 255, (byte) 255);
        public static readonly Color GhostWhite = new Color32((byte) 248, (byte) 248, (byte) 255, (byte) 255);
        public static readonly Color WhiteSmoke = new Color32((byte) 245, (byte) 245, (byte) 245, (byte) 255);
        public static readonly Color SeaShell = new Color32((byte) 255, (byte) 245, (byte) 238, (byte) 255);
        public static readonly Color Beige = new Color32((byte) 245, (byte) 245, (byte) 220, (byte) 255);
        public static readonly Color OldLace = new Color32((byte) 253, (byte) 245, (byte) 230, (byte) 255);
        public static readonly Color FloralWhite = new Color32((byte) 255, (byte) 250, (byte) 240, (byte) 255);
        public static readonly Color Ivory = new Color32((byte) 255, (byte) 255, (byte) 240, (byte) 255);
        public static readonly Color AntiqueWhite = new Color32((byte) 250, (byte) 235, (byte) 215, (byte) 255);
        public static readonly Color Linen = new Color32((byte) 250, (byte) 240, (byte) 230, (byte) 255);
        public static readonly Color MistyRose = new Color32((byte) 255, (byte) 228, (byte) 225, (byte) 255);

        // Gray and black colors.
        public static readonly Color Gainsboro = new Color32((byte) 220, (byte) 220, (byte) 220, (byte) 255);

        public static readonly Color LightGray = new Color32((byte) 211, (byte) 211, (byte) 211, (byte) 255);
        public static readonly Color Silver = new Color32((byte) 192, (byte) 192, (byte) 192, (byte) 255);
        public static readonly Color DarkGray = new Color32((byte) 169, (byte) 169, (byte) 169, (byte) 255);
        /// <summary>
        /// Gray is about (0.502, 0.502, 0.502, 1), close to but not the same as Unity's Color.gray,
        /// which is exactly 0.5 per channel.
        /// </summary>
        public static readonly Color Gray = new Color32((byte) 128, (byte) 128, (byte) 128, (byte) 255);
        public static readonly Color DimGray = new Color32((byte) 105, (byte) 105, (byte) 105, (byte) 255);
        public static readonly Color LightSlateGray = new Color32((byte) 119, (byte) 136, (byte) 153, (byte) 255);
        public static readonly Color SlateGray = new Color32((byte) 112, (byte) 128, (byte) 144, (byte) 255);
        public static readonly Color DarkSlateGray = new Color32((byte) 47, (byte) 79, (byte) 79, (byte) 255);
        /// <summary>
        /// Black is opaque (0, 0, 0, 1), the same as Unity's Color.black.
        /// </summary>
        public static readonly Color Black = new Color32((byte) 0, (byte) 0, (byte) 0, (byte) 255);

        // Extra.
        public static readonly Color Transparent = new Color32((byte) 255, (byte) 255, (byte) 255, (byte) 0);
    }
}
