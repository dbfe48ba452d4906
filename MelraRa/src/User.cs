/*
 * Holds the player's name, PIN and balance; Awake publishes the component as Instance, which
 * ATMController reads for the PIN check and greeting.
 */
using UnityEngine;

public class User : MonoBehaviour
{
    public static User Instance;
    
    public string Name;
    public string PINCode;
    public double Balance;

    private void Awake()
        => Instance = this;
}
