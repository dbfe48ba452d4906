/*
 * Clickable object that, when its own transform is clicked, shakes for a quarter second, plays its
 * particle system and runs the base click handling one second later.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class TreeTrigger : Clickable
{
    private const float shakeDelta = 0.04f;

    private Vector3 defaultPosition;
    private float shakeCounter;
    private ParticleSystem pSystem;

    protected override void Clicked(Component[] components)
    {
        if (components == null || components[0] != transform)
            return;

        Api.ApiHelper.Invoke(() => base.Clicked(components), 1f);

        Shake();
    }

    private void Start()
    {
        defaultPosition = transform.localPosition;
        pSystem = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if (shakeCounter > 0)
        {
            float newDelta = shakeDelta;
            // Offsets add up each frame, up to 0.04 per axis, and the position saved in Start is
            // restored when the 0.25-second counter runs out.
            float x = Random.Range(-newDelta, newDelta);
            float y = Random.Range(-newDelta, newDelta);
            float z = Random.Range(-newDelta, newDelta);

            transform.localPosition += new Vector3(x, y, z);
            shakeCounter -= Time.deltaTime;
            if (shakeCounter <= 0)
            {
                transform.localPosition = defaultPosition;
            }
        }
    }

    private void Shake()
    {
        shakeCounter = 0.25f;
        pSystem.Play();
    }
}
