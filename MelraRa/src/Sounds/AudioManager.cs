/*
 * Plays sounds through AudioSource children collected at Awake, keyed by GameObject name. Those
 * names have to match PlatformerSoundType member names. Music and sound volume and their on/off
 * switches persist in PlayerPrefs; each setter stores the value and then reapplies volume to a
 * source. Play and PlayClip reapply volume before playing, so the current settings take effect on
 * every play.
 */
using System.Collections.Generic;
using System.Linq;
using Sounds;
using UnityEngine;

namespace Sounds
{
    class AudioManager : Singleton<AudioManager> 
    {
        public AudioSource musicSource;
        /// <summary>
        /// Keyed by child GameObject name; ToDictionary throws at Awake if two children share a
        /// name.
        /// </summary>
        private Dictionary<string, AudioSource> _clips;
        public static float defaultMusicVolume = 0.5f;
        public static float defaultSoundVolume = 0.5f;

        public static float MusicVolume
        {
            // Returns the default whenever no value has been saved yet.
            get => PlayerPrefs.GetFloat("MusicVolume", defaultMusicVolume);
            set
            {
                PlayerPrefs.SetFloat("MusicVolume", value);
                UpdateVolume(PlatformerSoundType.Music);
            }
        }

        public static float SoundVolume
        {
            get => PlayerPrefs.GetFloat("SoundVolume", defaultSoundVolume);
            set
            {
                PlayerPrefs.SetFloat("SoundVolume", value);
                // Only the BeadCollect source is refreshed at once; other sound sources pick up
                // the new volume at their next Play.
                UpdateVolume(PlatformerSoundType.BeadCollect);
            }
        }

        public static bool MusicOn
        {
            get => PlayerPrefs.GetInt("MusicOn", 1) == 1;
            set
            {
                PlayerPrefs.SetInt("MusicOn", value ? 1 : 0);
                UpdateVolume(PlatformerSoundType.Music);
            }
        }

        public static bool SoundOn
        {
            get => PlayerPrefs.GetInt("SoundOn", 1) == 1;
            set
            {
                PlayerPrefs.SetInt("SoundOn", value ? 1 : 0);
                UpdateVolume(PlatformerSoundType.Music);
            }
        }


        public static void Play(PlatformerSoundType type)
        {
            // The lookup throws if no child object is named after the type.
            var sound = Singleton<AudioManager>.I._clips[type.ToString()];
            UpdateVolume(type);
            sound.PlayOneShot(sound.clip);
        }

        public static void PlayClip(PlatformerSoundType type, AudioClip clip, float relativeVolume = 1f, float pitch = 1f)
        {
            // The clip plays on the type's source, so its volume and pitch settings apply to an
            // arbitrary clip.
            var sound = Singleton<AudioManager>.I._clips[type.ToString()];
            UpdateVolume(type, relativeVolume, pitch);
            sound.PlayOneShot(clip);
        }

        /// <summary>
        /// Sets pitch and volume on the shared source, and they stay until the next call; Play
        /// passes the defaults, which resets pitch to 1 after a pitched PlayClip.
        /// </summary>
        public static void UpdateVolume(PlatformerSoundType type, float relativeVolume = 1.0f, float pitch = 1.0f)
        {
            // Returns without effect when no instance exists, so the static setters can run before
            // any AudioManager is loaded.
            if (Singleton<AudioManager>.I == null)
                return;

            var sound = Singleton<AudioManager>.I._clips[type.ToString()];
            // Music uses the music settings and every other type uses the sound settings. With
            // SoundVolume 0.5 and relativeVolume 0.4 the source gets 0.2; when the switch is off
            // it gets 0 whatever the factor.
            bool isOn = type == PlatformerSoundType.Music ? MusicOn : SoundOn;
            sound.pitch = pitch;
            if (isOn)
            {
                sound.volume = type == PlatformerSoundType.Music ? MusicVolume : SoundVolume;
                sound.volume *= relativeVolume;
            }
            else
            {
                sound.volume = 0f;
            }
        }

        public void UpdateMusic()
        {

        }

        private void Awake()
        {
            // Passing true includes inactive children, so disabled sources are still registered.
            _clips = GetComponentsInChildren<AudioSource>(true).ToDictionary(sound => sound.gameObject.name, sound => sound);
            UpdateVolume(PlatformerSoundType.Music);
        }
    }
}
