/*
 * Schedules its GameObject's destruction time seconds after Start and disables the component, so
 * the empty Update does not run.
 */
using UnityEngine;

public class ThisDestroy : MonoBehaviour
{
    public float time = 1;
    void Start()
    {
        Destroy(gameObject, time);
	    enabled = false;
    }
    void Update()
    {
        
    }
}
