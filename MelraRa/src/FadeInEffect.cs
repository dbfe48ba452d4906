/*
 * Fades every renderer under this object in from invisible to fully visible. StartFadeInEffect
 * collects the child renderers once and starts the coroutine. The coroutine switches each material
 * to alpha blending at zero alpha, raises the alpha over fadeDuration seconds, and finally
 * restores the opaque blend settings.
 */
using System.Collections;

using UnityEngine;

public class FadeInEffect : MonoBehaviour
{
    private float fadeDuration = 2f;
    private Renderer[] renderers;
    
    public void StartFadeInEffect()
    {
        // Renderers are captured here, so children added later are not faded.
        renderers = GetComponentsInChildren<Renderer>();
        StartCoroutine(FadeIn());
    }
    
    private IEnumerator FadeIn()
    {
        float elapsedTime = 0f;
        
        // Устанавливаем начальную прозрачность и режим рендеринга
        foreach (var rend in renderers)
        {
            // Reading material gives this renderer its own material instance, so the fade does not
            // alter a shared material.
            Material material = rend.material;
            // Устанавливаем режим рендеринга с прозрачностью
            ToTransparentMode(material);
            Color color = material.color;
            color.a = 0f; // Полная прозрачность
            material.color = color;
        }

        // Постепенное увеличение прозрачности
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // Alpha is the elapsed fraction: half a second into the 2-second fade gives 0.25.
            // Clamp01 keeps the last frame at exactly 1.
            float alpha = Mathf.Clamp01(elapsedTime / fadeDuration);
            
            foreach (var rend in renderers)
            {
                Material material = rend.material;
                Color color = material.color;
                color.a = alpha;
                material.color = color;
            }
            yield return null;
        }

        // The alpha stays at 1 here; only the blend settings change back.
        yield return new WaitForSeconds(0.1f);

        // Возвращаем материал в режим рендеринга типа Opaque
        foreach (var rend in renderers)
        {
            Material material = rend.material;
            ToOpaqueMode(material);
        }
    }
    
    private void ToOpaqueMode(Material material)
    {
        material.SetOverrideTag("RenderType", "Opaque");
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        material.SetInt("_ZWrite", 1);
        material.DisableKeyword("_ALPHATEST_ON");
        material.DisableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = -1; // Default render queue
    }
    private void ToTransparentMode(Material material)
    {
        material.SetOverrideTag("RenderType", "Transparent");
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 1);
        material.DisableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = 3000; // Transparent render queue
    }
}
