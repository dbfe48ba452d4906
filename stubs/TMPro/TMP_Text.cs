// Stands in for TextMeshPro's text components, text info and the helpers the project calls; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        string _parsed;
        TMP_TextInfo _info;

        public string text { get; set; } = "";
        public float outlineWidth { get; set; }
        /// <summary>
        /// This is parsed straight from text on the first read after it changes, with no mesh
        /// update, unlike TextMeshPro, which fills it when it generates the mesh.
        /// </summary>
        public TMP_TextInfo textInfo => _info != null && _parsed == text ? _info : _info = new TMP_TextInfo(_parsed = text);
        /// <summary>
        /// This is empty here, so colours written into meshInfo reach no mesh, unlike TextMeshPro,
        /// which uploads them.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo;
        public TMP_LinkInfo[] linkInfo;
        public TMP_MeshInfo[] meshInfo;

        // The characters and <link="id"> spans of the text; other rich-text tags are dropped. Four vertices a character.
        internal TMP_TextInfo(string text)
        {
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            string id = null;
            int first = 0;
            foreach (Match m in Regex.Matches(text ?? "", "<link=\"?([^\">]*)\"?>|(</link>)|<[^>]*>|[\\s\\S]"))
            {
                if (m.Groups[1].Success)
                {
                    id = m.Groups[1].Value;
                    first = chars.Count;
                }
                else if (m.Groups[2].Success && id != null)
                {
                    links.Add(new TMP_LinkInfo { id = id, linkTextfirstCharacterIndex = first, linkTextLength = chars.Count - first });
                    id = null;
                }
                else if (m.Length == 1)
                    chars.Add(new TMP_CharacterInfo { vertexIndex = chars.Count * 4, isVisible = !char.IsWhiteSpace(m.Value[0]) });
            }
            characterInfo = chars.ToArray();
            linkInfo = links.ToArray();
            meshInfo = new[] { new TMP_MeshInfo { colors32 = new Color32[chars.Count * 4] } };
        }
    }

    public struct TMP_CharacterInfo
    {
        public int materialReferenceIndex, vertexIndex;
        public bool isVisible;
    }

    public struct TMP_LinkInfo
    {
        internal string id;
        public int linkTextfirstCharacterIndex, linkTextLength;
        public string GetLinkID() => id;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    [Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, All = 255 }

    public static class TMP_TextUtilities
    {
        // With no renderer there is no character under any point.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public static class TMPro_ExtensionMethods
    {
        public static Color32 Tint(this Color32 c1, float tint) => new Color32((byte)(c1.r * tint), (byte)(c1.g * tint), (byte)(c1.b * tint), c1.a);
    }
}
