/*
 * Swaps a static idle grandfather for a spawned walking version that carries its own camera, and
 * swaps it back later. Walk hides the idle object, turns off the camera cached in Start and
 * instantiates a prefab. The prefab variant is chosen from the idle object's name. StopWalk
 * reverses all of this, while FreezeWalk and UnfreezeWalk only trade which of the two cameras
 * renders. The spawned instance is held in grandfather, so Walk must run before the other three
 * methods.
 */
using UnityEngine;

public class IdleToWalker : Singleton<IdleToWalker>
{
    [SerializeField] private GameObject idleGrandfather;
    [SerializeField] private GameObject walkingGrandpaPrefab;
    [SerializeField] private GameObject walkingGrandpaSamuraiPrefab;
    [SerializeField] private GameObject walkingGrandpaNewYearSkinPrefab;

    private GameObject grandfather;
    
    private Camera mainCamera;

    /// <summary>
    /// Static, so handlers subscribe on the class rather than on an instance. It is raised only
    /// when StopWalk is passed true.
    /// </summary>
    public static event System.Action OnWalkingGrandfatherDestroyed;

    void Start()
    {
        mainCamera = Camera.main;
    }
    public void Walk()
    {
        mainCamera.enabled = false;
        idleGrandfather.SetActive(false);
        // The variant depends only on the idle object's name. "SamuraiNewYear" takes the samurai
        // prefab alone, while "GrandpaNewYear" takes the plain prefab and then gets the New Year
        // skin.
        string nameOfIdleGrandfather = idleGrandfather.name;
        // if contains "Samurai" then use samurai prefab
        if (nameOfIdleGrandfather.Contains("Samurai"))
        {
            grandfather = Instantiate(walkingGrandpaSamuraiPrefab, new Vector3(25.6f, -0.2f, 76.324f), transform.rotation);
        }
        else
        {
            grandfather = Instantiate(walkingGrandpaPrefab, new Vector3(25.6f, -0.2f, 76.324f), transform.rotation);
            if (nameOfIdleGrandfather.Contains("NewYear"))
            {
                // Renderers of the spawned child and of the skin prefab are paired by position in
                // GetComponentsInChildren order, so both hierarchies must list them in the same
                // order.
                var walkPrefabMRs = grandfather.transform.Find("EllenController2").transform.Find("GrandpaSpeaker").GetComponentsInChildren<SkinnedMeshRenderer>();
                var newYearWalkPrefabMRs = walkingGrandpaNewYearSkinPrefab.GetComponentsInChildren<SkinnedMeshRenderer>();

                ReplaceMeshes(walkPrefabMRs, newYearWalkPrefabMRs);
            }
        }

        var grandpaCamera = grandfather.GetComponentInChildren<Camera>();
        if (grandpaCamera != null)
        {
            var grandpaCameraAudioListener = grandpaCamera.GetComponent<AudioListener>();
            if (grandpaCameraAudioListener != null)
            {
                grandpaCameraAudioListener.enabled = true;
            }
        }
    }


    /// <summary>
    /// Copies mesh and materials from newMeshRenderers[i] onto currentMeshRenderers[i], so
    /// newMeshRenderers needs at least as many entries. The mesh is swapped only when both objects
    /// carry a MeshFilter, while materials are always assigned.
    /// </summary>
    private void ReplaceMeshes(SkinnedMeshRenderer[] currentMeshRenderers, SkinnedMeshRenderer[] newMeshRenderers)
    {
        for (int i = 0; i < currentMeshRenderers.Length; i++)
        {
            SkinnedMeshRenderer currentSkinMesh = currentMeshRenderers[i];
            SkinnedMeshRenderer newSkinMesh = newMeshRenderers[i];

            // Assign the new mesh
            MeshFilter currentMeshFilter = currentSkinMesh.GetComponent<MeshFilter>();
            MeshFilter newMeshFilter = newSkinMesh.GetComponent<MeshFilter>();

            if (currentMeshFilter != null && newMeshFilter != null)
            {
                currentMeshFilter.sharedMesh = newMeshFilter.sharedMesh;
            }

            // Assign the new materials
            currentSkinMesh.sharedMaterials = newSkinMesh.sharedMaterials;
        }
    }

    public void StopWalk(bool triggerEvent)
    {
        // Audio stops before the walker is destroyed, and the idle object and main camera come
        // back, returning the scene to its state before Walk.
        Singleton<AudioController>.I.StopAll();
        Destroy(grandfather);
        idleGrandfather.SetActive(true);
        mainCamera.enabled = true;

        if(triggerEvent)
        {
            OnWalkingGrandfatherDestroyed?.Invoke();
        }
    }

    public void FreezeWalk()
    {
        grandfather.GetComponentInChildren<Camera>().enabled = false;
        mainCamera.enabled = true;
    }
    public void UnfreezeWalk()
    {
        grandfather.GetComponentInChildren<Camera>().enabled = true;
        mainCamera.enabled = false;
    }
}
