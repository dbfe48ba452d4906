/*
 * Spawns the player's chosen character skin at a stored pose and replaces any earlier copy.
 * InstantiateSkin records the position, rotation and optional parent. It then asks the offline
 * store for the selected skin id and passes it to ChangeSkin. ChangeSkin can also be called later
 * on its own to swap skins at that same pose.
 */
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

using Api.Village;
using System;

public class SkinManager : Singleton<SkinManager>
{
    [NonSerialized]
    public GameObject dedGO;

    [SerializeField]
    private List<GameObject> skinPrefabs;

    private Vector3 position;
    private Quaternion rotation;
    private Transform parent;

    public void InstantiateSkin(GameObject prefabDed, Vector3 position, Quaternion rotation, Transform parent, Action callback = null)
    {
        this.position = position;
        this.rotation = rotation;
        this.parent = parent;

        OfflineStore.GetSelectedSkinId(id => ChangeSkin(id));

        callback?.Invoke();
    }

    public void InstantiateSkin(GameObject prefabDed, Vector3 position, Quaternion rotation, Action callback)
    {
        this.position = position;
        this.rotation = rotation;
        this.parent = null;

        OfflineStore.GetSelectedSkinId(id => ChangeSkin(id));

        callback?.Invoke();
    }

    public void ChangeSkin(int id)
    {
        // Skin ids start at 1, so id 1 picks the first prefab in the list and id 3 picks the
        // third.
        GameObject prefab = skinPrefabs[id - 1];

        Object.Destroy(dedGO);

        if (parent == null)
        {
            dedGO = Object.Instantiate(prefab, position, rotation);
        }
        else
        {
            dedGO = Object.Instantiate(prefab, position, rotation, parent);
        }

        dedGO.name = prefab.name;
    }
}
