/*
 * Plays character and enemy sound effects through AudioManager, drawing each clip from the
 * inspector array by a fixed index. Volumes are picked at random between the inspector minimum and
 * maximum for each action. A second factor is randomized in a fixed range.
 */
using Sounds;
using UnityEngine;
using static PlatformerSoundType;

public class SoundController : MonoBehaviour
{
    //0 - step
    //1 - jumping
    //2 - hit
    //3 - toss
    //4 - Knock
    //5 - enemySlope(podkat)
    //6 - PotionDrink
    //7 - PotionGrop
    [SerializeField]
    AudioClip[] clips;

    /// <summary>
    /// Paired with minVolume to bound the random step volume. Each action has its own pair below.
    /// </summary>
    [Range(0,1)]
    public float maxVolume;
    [Range(0, 1)]
    public float minVolume;

    [Range(0, 1)]
    public float maxJumpVolume;
    [Range(0, 1)]
    public float minJumpVolume;

    [Range(0, 1)]
    public float maxTossVolume;
    [Range(0, 1)]
    public float minTossVolume;

    [Range(0, 1)]
    public float maxHitVolume;
    [Range(0, 1)]
    public float minHitVolume;
    public void PlayStepSound()
    {
        // Both random values are drawn fresh on every call. For example, with minVolume 0.2 and
        // maxVolume 0.4, each step plays between 0.2 and 0.4.
        AudioManager.PlayClip(OtherSounds, clips[0],
                          UnityEngine.Random.Range(minVolume, maxVolume),
                          UnityEngine.Random.Range(0.8f, 1.1f));
    }

    void Jump()
    {
        AudioManager.PlayClip(OtherSounds, clips[1],
                          UnityEngine.Random.Range(minJumpVolume, maxJumpVolume),
                          UnityEngine.Random.Range(0.8f, 1.1f));
    }

    void Toss()
    {
        AudioManager.PlayClip(OtherSounds, clips[2],
                          UnityEngine.Random.Range(minTossVolume, maxTossVolume),
                          UnityEngine.Random.Range(0.8f, 1.1f));
    }

    void Hit()
    {
        AudioManager.PlayClip(OtherSounds, clips[3],
                          UnityEngine.Random.Range(minHitVolume, maxHitVolume),
                          UnityEngine.Random.Range(0.8f, 1.1f));

    }

    public void EnemySlope() // =5
    {
        // Uses the enemy channel at a fixed volume of 1, with only the second factor randomized.
        AudioManager.PlayClip(EnemySounds, clips[5],
                          1f,
                          UnityEngine.Random.Range(0.8f, 1.1f));
    }

    public void UsePotion(bool reduce)
    {
        // reduce picks clip 6, otherwise clip 7, so the array must hold at least eight clips.
        if (reduce)
        {
            AudioManager.PlayClip(EnemySounds, clips[6],
                              UnityEngine.Random.Range(0.3f, 0.5f),
                              UnityEngine.Random.Range(0.5f, 0.6f));
        }
        else
        {
            AudioManager.PlayClip(EnemySounds, clips[7],
                              UnityEngine.Random.Range(0.3f, 0.5f),
                              UnityEngine.Random.Range(0.5f, 0.6f));
        }
    }
}
