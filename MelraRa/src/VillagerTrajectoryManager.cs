using System.Linq;
using UnityEngine;

/// <summary>
/// The villagers' walking routes. A route is an object whose children are its points in order;
/// a farmhouse has one route, a herbalist's house two (one per herbalist).
/// </summary>
public class VillagerTrajectoryManager : Singleton<VillagerTrajectoryManager>
{
    [SerializeField] private Transform[] farmerTrajectories;
    [SerializeField] private Transform[] herbalistTrajectories;

    public Transform[] GetFarmerTrajectory(int id) => GetPoints(farmerTrajectories[id]);

    public Transform[] GetHerbalistTrajectory(int id) => GetPoints(herbalistTrajectories[id]);

    private static Transform[] GetPoints(Transform trajectory) => trajectory.Cast<Transform>().ToArray();
}
