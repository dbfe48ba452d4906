/*
 * Plays lesson voice clips and random feedback sounds through one AudioSource, and tells
 * LessonsController.I.PlayState when a voice clip has ended. PlayClip arms _needCheck, and Update
 * reports the end of playback once, only while the scene isn't paused. PlaySound first plays a
 * random good, bad or repeat sound, then chains into PlayClip with the given clip. Volume is
 * reloaded from LessonCache settings whenever a lesson starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ControlAudio : MonoBehaviour
{
    private AudioSource _audioSource;

    [SerializeField] private AudioClip[] goodSounds;
    [SerializeField] private AudioClip[] badSounds;
    [SerializeField] private AudioClip[] repitSounds;

    [SerializeField] private float soundVolume;
    [SerializeField] private float voiceVolume;

    /// <summary>
    /// Set while a voice clip is playing whose end must be reported; cleared after one report, so
    /// PlayState fires once per clip.
    /// </summary>
    bool _needCheck;

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        // StartedLesson is static, so OnDestroy removes the handler to keep it from calling into a
        // destroyed component.
        LessonsController.StartedLesson += OnStartedLesson;
    }

    private void OnDestroy()
    {
        LessonsController.StartedLesson -= OnStartedLesson;
    }

    private void OnStartedLesson()
    {
        var settings = LessonCache.I.LoadAppSettings();
        SetAudioSettings(settings.soundsVolume, settings.voiceVolume);
    }

    private void Update()
    {
        if (!_audioSource.isPlaying && _needCheck && !SchoolSceneManager.isPaused)
        {
            // Cleared first so the next frame doesn't report again.
            _needCheck = false;
            LessonsController.I.PlayState();
        }
    }


    public void Pause()
    {
        // Toggles: pauses when playing, otherwise resumes.
        if (_audioSource.isPlaying)
        {
            _audioSource.Pause();
            return;
        }
        _audioSource.UnPause();
    }

    public void PlayClip(AudioClip clip)
    {
        if (clip == null)
        {
            // A missing clip counts as finished at once, so the lesson still advances.
            LessonsController.I.PlayState();
            return;
        }
        _audioSource.clip = clip;
        _audioSource.Play();
        _needCheck = true;
    }
    public void PlaySound(SoundType type, AudioClip clip = null)
    {
        StartCoroutine(PlaySoundCoroutine(type, clip));
    }
    
    public void StopAudio()
    {
        _needCheck = false;
        // Stops any pending PlaySoundCoroutine so it cannot chain into PlayClip after the stop.
        StopAllCoroutines();
        _audioSource.Stop();
    }
    private void SkipAudio()
    {
        // Stopping with _needCheck set makes the next Update report the clip as finished, unless
        // the scene is paused.
        _needCheck = true;
        _audioSource.Stop();
    }

    public void SetAudioSettings(float soundVolume, float voiceVolume)
    {
        // Only voiceVolume is applied to the shared source.
        _audioSource.volume = voiceVolume;
    }
    public void SetVoiceVolume(float volume)
    {
        _audioSource.volume = volume;
    }
    public void SetSoundVolume(float volume)
    {}

    IEnumerator PlaySoundCoroutine(SoundType type, AudioClip clip = null)
    {
        // Outside a lesson nothing plays, and the chained clip isn't started either.
        if(!LessonsController.I.inLesson)
        {
            yield break;
        }
        List<AudioClip> sounds = new List<AudioClip>();
        switch (type)
        {
            case SoundType.Good:
                sounds.AddRange(goodSounds);
                break;
            case SoundType.Bad:
                sounds.AddRange(badSounds);
                break;
            case SoundType.Repit:
                sounds.AddRange(repitSounds);
                break;
        }
        // The array for the type must hold at least one clip: Random.Range(0, 0) returns 0, and
        // indexing an empty list throws.
        int i = Random.Range(0, sounds.Count);
        _audioSource.clip = sounds[i];
        _audioSource.Play();
        // Also waits while paused, so the follow-up clip starts only after the feedback sound ends
        // and the scene resumes.
        yield return new WaitUntil(() => !_audioSource.isPlaying && !SchoolSceneManager.isPaused);
        PlayClip(clip);
    }
}
