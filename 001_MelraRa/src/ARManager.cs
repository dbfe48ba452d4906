using UnityEngine;

public class ARManager : MonoBehaviour
{
    public Transform animations;
    public GameObject arCamera;
    public GameObject loading;
    public GameObject lockGameObject;
    
    GameObject currentAnimation;
    AssetBundle currentBundle;

    public string testBundleUrl;
    void FinishedLoadingAnimation(AssetBundle bundle)
    {
        currentBundle = bundle;
        // The prefab must be the bundle's first asset; a null bundle leaves animation null and
        // only hides the loading indicator.
        var animation = bundle?.LoadAsset<GameObject>(bundle.GetAllAssetNames()[0]);

        loading.SetActive(false);
        if (animation != null)
        {
            // Only one animation instance is kept under the animations parent.
            if (currentAnimation != null)
                Destroy(currentAnimation);

            currentAnimation = Instantiate(animation, animations);

            currentAnimation.transform.localScale = currentAnimation.transform.localScale * 10f;

            // Scaled tenfold and turned 180 degrees about Y to face the camera side.
            currentAnimation.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        }

    }

    private void OnDisable()
    {
        if(currentBundle != null)
        {
            // Passing true also destroys objects loaded from the bundle, including the shown
            // animation.
            currentBundle.Unload(true);
        }
    }
}
