/*
 * Holds an integer Id on a scene object.
 */
using UnityEngine;

public class BuildingIdReference : MonoBehaviour
{
    public int Id;
}
