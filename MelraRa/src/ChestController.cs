/*
 * Places chests at random free spawn points and handles their opening. spawnedChests maps each
 * occupied spawn transform to its chest, and availablePositions holds the free ones. TryToSpawn
 * reuses a chest with the same id, otherwise takes a random free point. Opening a chest calls the
 * village API under a loading panel. The reply then drives the chest animation and the bead
 * display, and the spawn point goes back into the free pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

public class ChestController : Singleton<ChestController>
{
    [SerializeField] private Transform[] spawnPositions;
    [SerializeField] private GameObject chestPrefab;

    private Dictionary<Transform, Chest> spawnedChests = new();
    private List<Transform> availablePositions;

    private void Start()
    {
        // A copy, so taking positions out of the pool leaves the serialized array as it is.
        availablePositions = new List<Transform>(spawnPositions);
    }

    public bool HasSpawnedChests()
    {
        return spawnedChests.Count > 0;
    }

    /// <summary>
    /// Vector3.zero doubles as "no chest", and callers test for it. With several chests, the result
    /// is whichever key the dictionary enumerates first.
    /// </summary>
    public Vector3 GetChestPosition()
    {
        if (spawnedChests == null || spawnedChests.Count == 0)
        {
            return Vector3.zero;
        }
        
        return spawnedChests.Keys.FirstOrDefault().position;
    }

    [Button]
    public void Spawn()
    {
        TryToSpawn(Guid.NewGuid().ToString(), 1);
    }

    public Chest TryToSpawn(string id, int beads)
    {
        // A known id only updates the bead count, so spawning the same id twice never creates a
        // duplicate.
        var existingChest = spawnedChests.Values.FirstOrDefault(x => x.id == id);

        if (existingChest != null)
        {
            existingChest.beads = beads;
            return existingChest;
        }
        
        if (availablePositions.Count == 0)
        {
            // Null means every spawn point is taken.
            return null;
        }

        var spawnPosition = GetRandomAvailablePosition();
        var chestObject = InstantiateChestAtPosition(spawnPosition);

        return ConfigureChest(chestObject, spawnPosition, id, beads);
    }

    private Transform GetRandomAvailablePosition()
    {
        int index = UnityEngine.Random.Range(0, availablePositions.Count);
        Transform position = availablePositions[index];
        // Removing the point makes sure two chests never share a spawn point until one is opened.
        availablePositions.RemoveAt(index);
        return position;
    }

    private GameObject InstantiateChestAtPosition(Transform position)
    {
        var go = Instantiate(chestPrefab, position.position, position.rotation);
        spawnedChests[position] = go.GetComponent<Chest>();
        return go;
    }

    private Chest ConfigureChest(GameObject chestObject, Transform spawnPosition, string id, int beads)
    {
        var chestScript = chestObject.GetComponent<Chest>();
        chestScript.id = id;
        chestScript.beads = beads;

        if (chestScript != null)
        {
            chestScript.OnChestOpened += (chestId, beadsReceived) => OnChestOpened(chestScript, spawnPosition, chestId);
        }

        return chestScript;
    }

    private void OnChestOpened(Chest chest, Transform position, string chestId)
    {
        UIPrimeController.I.GoLoadingPanel(true);

        Api.VillageApi.ChestOpen(chestId, (chestOpenData) =>
        {
            UIPrimeController.I.GoLoadingPanel(false);

            // A null reply is shown as "0" beads.
            var beads = chestOpenData == null ? "0" : chestOpenData.earnedCoins.ToString();

            chest.ShowAnimation();

            ChestBeadsDisplay.I.ShowChestBeads(beads);

            // The point returns to the pool only once, even if the chest opens again before it is
            // destroyed.
            if (spawnedChests.ContainsKey(position))
            {
                spawnedChests.Remove(position);

                if (!availablePositions.Contains(position))
                {
                    availablePositions.Add(position);
                }
            }
        });
    }
}
