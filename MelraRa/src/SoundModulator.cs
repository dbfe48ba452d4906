using UnityEngine;

public class SoundModulator : MonoBehaviour
{

    // Global parameters to be set in the Inspector
    public Vector2 pitchRange = new Vector2(0.8f, 1.1f);  // Pitch range (min, max), where 1 is the base frequency
    public Vector2 volumeRange = new Vector2(0f, 1f);    // Volume range (min, max)
    public Vector2 changeIntervalRange = new Vector2(2f, 5f); // Time range (min, max) sec

    // The audio source to which the effect will be applied
    public AudioSource audioSource;

    private float timer;
    private float nextChangeTime;

    void Start()
    {
        if (audioSource == null)
        {
            // Without a source the component disables itself, so Update never runs.
            enabled = false;
            return;
        }
        SetNextChangeTime();
    }

    void Update()
    {
        timer += Time.deltaTime;

        if (timer >= nextChangeTime)
        {
            ApplyRandomAudioModulation();
            SetNextChangeTime();
            // The timer restarts after each change, so a draw of 3.2 changes the sound 3.2 seconds
            // after the previous change.
            timer = 0f; 
        }
    }

    void ApplyRandomAudioModulation()
    {
        audioSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
        // The volume range starts at 0, so a change can mute the source until the next one.
        audioSource.volume = Random.Range(volumeRange.x, volumeRange.y);
    }

    void SetNextChangeTime()
    {
		nextChangeTime = UnityEngine.Random.Range (changeIntervalRange.x, changeIntervalRange.y);
    }
}
