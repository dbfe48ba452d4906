/*
 * Lets the player trigger effects on a scene object. Entering or leaving its trigger raises static
 * events that other code uses to show or hide an interaction button. Interact runs each configured
 * effect in turn: a music toggle, an animator trigger, a scale pulse, particles with sound, and a
 * random localised message. Showing a message also blocks interaction for ten seconds through
 * canInteract, which both trigger handlers check.
 */
using System.Collections;
using UnityEngine;

public class InteractiveEnvObject : MonoBehaviour
{
    public static System.Action<InteractiveEnvObject> ShowInteractiveButton;
    public static System.Action HideInteractiveButton;

    [SerializeField] private string musicName;
    [SerializeField] private string triggerName;
    [SerializeField] private Animator animator;
    [SerializeField] private ScalePulse scalePulse;
    [SerializeField] private ParticleSystem particle;
    [SerializeField] private AudioSource particleAudio;

    [SerializeField] private string messageKey;
    [SerializeField] private int messageKeyStartIndex;
    [SerializeField] private int messageKeyEndIndex;

    private bool canInteract = true;
    
    private bool isMusicPlaying;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && canInteract)
        {
            ShowInteractiveButton?.Invoke(this);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && canInteract)
        {
            HideInteractiveButton?.Invoke();
        }
    }

    public void Interact()
    {
        if (!string.IsNullOrWhiteSpace(musicName))
        {
            PlayStopMusic();
        }
        
        if (!string.IsNullOrWhiteSpace(triggerName) && animator != null)
        {
            PlayAnimation();
        }

        if (scalePulse != null)
        {
            scalePulse.PlayPulse();
        }

        if (particle != null)
        {
            particle.Play();

            if (particleAudio != null)
            {
                particleAudio.Play();
            }
        }

        if (!string.IsNullOrWhiteSpace(messageKey))
        {
            // Integer Range excludes the end, so a start of 1 and an end of 4 pick 1, 2 or 3,
            // which is appended to messageKey to form the lookup key.
            int randomIndex = Random.Range(messageKeyStartIndex, messageKeyEndIndex);
            string message = Session.GetLanguageString($"{messageKey}{randomIndex}");
            StartCoroutine(Singleton<SimpleGameManager>.I.ShowMessagePanelForSeconds(7, message));
            // Interaction stays blocked for ten seconds, three seconds longer than the
            // seven-second message.
            StartCoroutine(DisableInteractAbilityForSeconds(10));
        }
    }

    private IEnumerator DisableInteractAbilityForSeconds(float seconds)
    {
        HideInteractiveButton?.Invoke();
        canInteract = false;
        yield return new WaitForSeconds(seconds);
        canInteract = true;
    }

    public void PlayAnimation() 
    {
        // Fires only once the current state on layer 0 has played through and no transition is
        // running, so presses made during the animation are ignored.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f && !animator.IsInTransition(0))
        {
            animator.SetTrigger(triggerName);
        }
    }
    
    public void PlayStopMusic()
    {
        // The toggle state is kept per object, and the stop branch calls StopAll on the controller
        // rather than stopping this track by name.
        if(isMusicPlaying)
        {
            Singleton<AudioController>.I.StopAll();
            isMusicPlaying = false;
        }
        else
        {
            Singleton<AudioController>.I.PlayMusic(musicName);
            isMusicPlaying = true;
        }
    }
}
