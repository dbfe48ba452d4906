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

    /// <summary>
    /// Shows the animation of the card with this AR code. A card the pupil has not been given
    /// stays locked; testBundleUrl, when set, stands in for the card's bundle.
    /// </summary>
    public void LoadAnimation(int arCode)
    {
        CardResponse card = Singleton<PuzzleManager>.I.GetCard(arCode);
        lockGameObject.SetActive(card == null);
        if (card == null)
            return;

        // A bundle cannot be loaded twice, so the one shown before is let go first.
        if (currentBundle != null)
        {
            currentBundle.Unload(true);
            currentBundle = null;
        }

        loading.SetActive(true);
        if (string.IsNullOrEmpty(testBundleUrl))
            Session.I.RequestAssetBundle(card, FinishedLoadingAnimation);
        else
            Session.I.RequestAssetBundle(testBundleUrl, card.version, FinishedLoadingAnimation);
    }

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
