using UnityEngine;

/// <summary>
/// Holds coins remaining after construction.
/// </summary>
public class ConstructBuildingData : MonoBehaviour
{
    public int remainingCoins;
}
