/*
 * Plays a random clip from soundClips at random intervals, each with a random pitch and volume,
 * while the component is enabled. A single coroutine does the work; isPlaying guards against a
 * second start and also ends the loop.
 */
using System.Collections;
using UnityEngine;
    [RequireComponent(typeof(AudioSource))]
    public class RandomSoundPlayer : MonoBehaviour
    {
      
        /// <summary>
        /// Each Vector2 is a min and max pair passed to Random.Range, with x as the lower bound.
        /// </summary>
        [SerializeField] Vector2 pitchRange = new Vector2(0.9f, 1.1f);
        [SerializeField] private Vector2 volumeRange = new Vector2(0.3f, 0.8f);
        [SerializeField] private Vector2 timeDelayRange = new Vector2(1, 7);
        [SerializeField] AudioClip[] soundClips;
        [SerializeField] AudioSource audioSource;
        
        bool isPlaying;
        Coroutine playbackCoroutine;

        private void OnEnable() => StartPlaying();
       

        private void OnDisable() => StopPlaying();
       

        public void StartPlaying()
        {
            if (!isPlaying)
            {
                isPlaying = true;
                // The handle is kept so that StopPlaying can stop this exact coroutine.
                playbackCoroutine = StartCoroutine(PlayRandomSounds());
            }
        }

        public void StopPlaying()
        {
            if (isPlaying && playbackCoroutine != null)
            {
                StopCoroutine(playbackCoroutine);
                playbackCoroutine = null;
                isPlaying = false;
            }
        }

        IEnumerator PlayRandomSounds()
        {
            while (isPlaying)
            {
                // The wait comes before the first sound and uses scaled time, so it pauses while
                // timeScale is 0.
                yield return new WaitForSeconds(Random.Range(timeDelayRange.x, timeDelayRange.y));

                if (soundClips.Length > 0 && audioSource != null)
                {
                    // The integer Random.Range excludes its upper bound, so the index always falls
                    // inside the array.
                    var randomIndex = Random.Range(0, soundClips.Length);
                    var randomClip = soundClips[randomIndex];
                    audioSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
                    // This source volume also scales the one-shot clip, so 0.5 plays it at half
                    // level.
                    audioSource.volume = Random.Range(volumeRange.x, volumeRange.y);
                    audioSource.PlayOneShot(randomClip);
                }
            }
        }
    }
