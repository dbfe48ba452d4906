/*
 * Holds a single integer field, the number of remaining coins.
 */
using UnityEngine;

public class ConstructBuildingData
{
    public int remainingCoins;
}
