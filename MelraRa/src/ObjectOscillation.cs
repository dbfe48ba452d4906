using UnityEngine;

public class ObjectOscillation : MonoBehaviour
{
    [SerializeField] float amp;
    [SerializeField] float frequency;
    Vector3 initPosition;

    // Start is called before the first frame update
    void Start()
    {
        initPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Frequency is in radians per second, so 6.28 gives about one cycle per second. The x and
        // z values stay at the start position.
        transform.position = new Vector3(initPosition.x, Mathf.Sin(Time.time * frequency) * amp + initPosition.y, initPosition.z);
    }
}
