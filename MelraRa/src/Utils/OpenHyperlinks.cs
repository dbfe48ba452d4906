using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils
{
    /// <summary>
    /// Makes TMP &lt;link&gt; tags clickable and tints the hovered link a darker shade.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler, IPointerExitHandler
    {
        //TMP component of the text we want to operate on
        public TMP_Text pTextMeshPro;
        /// <summary>
        /// Base color that unhovered links are reset to; the hover color is derived from it.
        /// </summary>
        private Color32 hyperlinkColor = new Color32(255, 156, 0, 255);

        //used to store the last link we changed the color of
        private int lastLink = 0;

        #region PublicMethods
        //when the text is clicked
        public void OnPointerClick(PointerEventData eventData)
        {
            //find out if we have clicked on a link
            int indexOfClickedHyperlink = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, null);

            //we have indeed got the link 
            if (indexOfClickedHyperlink != -1)
            {
                // The link ID is passed to OpenURL as is, so the ID of each link must be the full
                // URL.
                TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[indexOfClickedHyperlink];

                //pass on the captured link information
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }

        //do some things every frame
        public void Update()
        {
            //find out internally of we are hovering over a link
            int indexOfHoveredHyperlink = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, null);
            if (indexOfHoveredHyperlink != -1)
            {
                // Tints the hovered link, then resets the previous one if the pointer moved to
                // another link.
                SetLinkToColor(indexOfHoveredHyperlink, hyperlinkColor.Tint(0.75f));
                if (lastLink != indexOfHoveredHyperlink)
                    SetLinkToColor(lastLink, hyperlinkColor);
                lastLink = indexOfHoveredHyperlink;
            }
            else
            {
                // With no link under the pointer the last link is reset every frame; with no link
                // in the text this indexes linkInfo[0] and needs at least one link.
                SetLinkToColor(lastLink, hyperlinkColor);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetLinkToColor(lastLink, hyperlinkColor);
        }
        #endregion

        #region PrivateMethods

        /// <summary>
        /// Recolors the four vertices of each visible character of the link and pushes the change
        /// to the mesh.
        /// </summary>
        private List<Color32[]> SetLinkToColor(int linkIndex, Color32 color)
        {
            TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
            var oldVertexColors = new List<Color32[]>();

            //for each character in the string the link, we get its index
            for (int i = 0; i < linkInfo.linkTextLength; i++)
            {
                int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;

                //now we get its character info
                TMP_CharacterInfo charInfo = pTextMeshPro.textInfo.characterInfo[characterIndex];

                //the index of the material our character is with
                int materialIndex = charInfo.materialReferenceIndex;

                //similarly the vertex index our character is with
                int vertexIndex = charInfo.vertexIndex;

                //extract the color  information of the character
                Color32[] vertexColors = pTextMeshPro.textInfo.meshInfo[materialIndex].colors32;

                // A copy of the whole material color array is taken before each character is
                // changed, one per character.
                oldVertexColors.Add(vertexColors.ToArray());

                //we will be setting the value of four vertices that our character uses
                if (charInfo.isVisible)
                {
                    vertexColors[vertexIndex + 0] = color;
                    vertexColors[vertexIndex + 1] = color;
                    vertexColors[vertexIndex + 2] = color;
                    vertexColors[vertexIndex + 3] = color;
                }
            }

            //update the text object and colors
            pTextMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);

            return oldVertexColors;
        }
        #endregion
    }
}
