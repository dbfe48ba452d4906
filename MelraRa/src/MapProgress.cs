/*
 * Turns the skybox by 10 degrees per second and wraps the rotation back below 360.
 */
using UnityEngine;

public class MapProgress : MonoBehaviour
{
    private void UpdateSkybox()
    {
        float value = RenderSettings.skybox.GetFloat("_Rotation");
        value += 10 * Time.deltaTime;
        if (value >= 360)
        {
            value -= 360;
        }

        RenderSettings.skybox.SetFloat("_Rotation", value);
    }
}
