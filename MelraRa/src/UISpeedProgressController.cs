/*
 * Shows a speed level by making every progress leaf up to index id opaque and every leaf above it
 * transparent, keeping each leaf's RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISpeedProgressController : MonoBehaviour 
{
    public Image[] progressLeaves;
    public Image[] staticLeaves;
    
    public void UpdateSpeedometer(int id)
    {
        for (int i = 0; i < progressLeaves.Length; i++)
        {
            
            float r =  progressLeaves[i].color.r;
            float g =  progressLeaves[i].color.g;
            float b =  progressLeaves[i].color.b;
            int lerp;
            // With five leaves and id 2, leaves 0–2 become visible and 3–4 hidden; an id of -1
            // hides them all.
            if(i > id){
                lerp = 0;
            }else{
                lerp = 1;
            }
            var color = new Color(r, g, b, lerp);
            progressLeaves[i].color = color;
        }
    }
}
