/*
 * Plays game audio from one persistent singleton: spoken numbers, beeps, answer sounds and
 * voice-overs on the main source, and music on a separate source. CreateAudioArray precomputes one
 * clip per number of an exercise, choosing for each either a spoken number or a note sequence
 * depending on whether it can be spoken within its delay, and PlaySequenceItem later plays those
 * clips by index. IsNote, GetTimeForFirstNumber and CheckNeedSound share the digit-count
 * thresholds behind these choices. Volume and the AType flag are loaded in Start and saved on
 * quit.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class AudioController : Singleton<AudioController>
{
    /// <summary>
    /// Assigned in Start; methods that play through it need Start to have run.
    /// </summary>
    public AudioSource ASource { get; private set; }
    /// <summary>
    /// Volume scale for beeps played with PlayOneShot.
    /// </summary>
    [SerializeField] float BeepVolume = 0.5f;
    /// <summary>
    /// Clips built by CreateAudioArray, one per number, read by index in PlaySequenceItem.
    /// </summary>
    AudioClip[] sequenceAudio;
    /// <summary>
    /// Separate source for music, so sequence audio and beeps do not interrupt it.
    /// </summary>
    [SerializeField] AudioSource musicAudio;
    /// <summary>
    /// When true, IsNote always chooses notes; persisted as "AudioType".
    /// </summary>
    public bool AType { get; set; } = false;

    const string BeepFolder = "Beep";
    const string MusicFolder = "Music";

    /// <summary>
    /// A second instance is destroyed before reaching DontDestroyOnLoad, so only one controller
    /// survives scene changes.
    /// </summary>
    void Awake()
    {
        if (CheckInstanceStatic() && I != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(this);
    }

    public override void Start()
    {
        base.Start();
        ASource = GetComponent<AudioSource>();
        LoadAudioSettings();
    }

    void OnApplicationQuit()
    {
        SaveAudioSettings();
    }

    public void Stop() 
    {
        ASource.Stop();
    }

    public void StopAll()
    {
        Stop();
        musicAudio.Stop();
    }

    public void CreateAudioArray(int[] sequence, float delay, GameSettings gameSettings)
    {
        // The first pass only finds whether any number needs a note; if so, every number after the
        // first is voiced as notes in the second pass, while the first keeps its own check.
        sequenceAudio = new AudioClip[sequence.Length];

        AudioClip pikBeep = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, BeepFolder, "pik"));

        bool useNote = false;
        float d;

        for (int i = 0; i < sequence.Length; i++)
        {
            d = delay;
            // For the first number, when sound is needed and it can be spoken in time, its delay
            // becomes the speaking time: 4567 in English gets 2.5, which IsNote accepts as spoken.
            if(i == 0 && CheckNeedSound(sequence, gameSettings.OpnumStr.Length - 2, 0, null, delay) && GetTimeForFirstNumber(sequence[i], out var time, delay))
            {
                d = time;
            }
            useNote = IsNote(sequence[i], d);
            if (useNote) break;
        }

        for (int i = 0; i < sequence.Length; i++)
        {
            d = delay;
            if (i == 0 && CheckNeedSound(sequence, gameSettings.OpnumStr.Length - 2, 0, null, delay) && GetTimeForFirstNumber(sequence[i], out var time, delay))
            {
                d = time;
            }
            if((useNote && i != 0) || IsNote(sequence[i], d))
            {
                sequenceAudio[i] = SorobanUtility.Combine(SorobanUtility.NoteSequence(sequence[i]));
            }
            else
            {
                var audio = SorobanUtility.Combine(SorobanUtility.AudioSequence(sequence[i]));
                // A number with no combined clip falls back to the short beep.
                sequenceAudio[i] = audio ?? pikBeep;
            }
        }
    }

    public void CreateAudioArray(Api.Types.Operation[] operations, bool needFix, bool disableForceNote = false)
    {
        // FixFirstNumber writes the first operation's time in milliseconds into the caller's
        // array, e.g. 2.5 s becomes 2500.
        if (needFix) FixFirstNumber(ref operations);

        sequenceAudio = new AudioClip[operations.Length];

        AudioClip pikBeep = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, BeepFolder, "pik"));

        bool useNote = false;

        // With disableForceNote useNote stays false, so each number is judged on its own.
        if (!disableForceNote)
        {
            for (int i = 0; i < operations.Length; i++)
            {
                var operation = operations[i];
                int current_number = operation.GetNumber();
                float seconds = operation.GetSeconds();
                useNote = IsNote(current_number, seconds);
                if (useNote) break;
            }
        }

        for (int i = 0; i < operations.Length; i++)
        {
            var operation = operations[i];
            int current_number = operation.GetNumber();
            float seconds = operation.GetSeconds();
            // With needFix the first operation keeps its own check, as in the int overload;
            // without it the forced note covers every operation.
            if ((useNote && (i > 0 || !needFix)) || IsNote(current_number, seconds))
            {
                sequenceAudio[i] = SorobanUtility.Combine(SorobanUtility.NoteSequence(current_number));
            }
            else
            {
                var audio = SorobanUtility.Combine(SorobanUtility.AudioSequence(current_number));
                sequenceAudio[i] = audio ?? pikBeep;
            }
        }
    }

    void FixFirstNumber(ref Api.Types.Operation[] operations)
    {
        if (GetTimeForFirstNumber(Mathf.Abs(operations[0].GetNumber()), out var time, operations[0].GetSeconds()))
        {
            float t = time * 1000;
            operations[0].time = (int)t;
        }
    }

    /// <summary>
    /// Converts operations into number and per-operation delay arrays for the main overload.
    /// </summary>
    public bool CheckNeedSound(Api.Types.Operation[] operations, int baseNumber, int startNumber)
    {
        return CheckNeedSound(operations.Select(operation => operation.GetNumber()).ToArray(), baseNumber, startNumber, operations.Select(operation => operation.GetSeconds()).ToArray());
    }

    /// <summary>
    /// Returns true at once for a positive base or start number, or when any number differs in
    /// digit count from the first; otherwise false if any number after the first would be a note at
    /// its delay. Example: 12, 34, 56 with zero base and start and delay 1.0 gives false, since
    /// IsNote(34, 1.0) is true. numbers must not be empty.
    /// </summary>
    public bool CheckNeedSound(int[] numbers, int baseNumber, int startNumber, float[] delays, float delay = 0f)
    {
        if (baseNumber > 0 || startNumber > 0) return true;

        int dimension = Mathf.Abs(numbers[0]).ToString().Length;
        for (int i = 1; i < numbers.Length; i++)
        {
            int num = Mathf.Abs(numbers[i]).ToString().Length;
            if (dimension != num) { return true; }
        }

        bool result = true;
        for (int i = 1; i < numbers.Length; i++)
        {
            if (IsNote(numbers[i], delays != null ? delays[i] : delay))
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Sets time to the speaking time by digit count, from 0.7 s for one digit to 3.2 s for five,
    /// and returns true only if delay does not exceed it; numbers above 99999, and four- or
    /// five-digit numbers in Polish, return false with time 0.
    /// </summary>
    public bool GetTimeForFirstNumber(int number, out float time, float delay)
    {
        time = 0;
        if(number > 99999)
        {
            return false;
        }

        bool useNote = false;

        if (number > 9999)
        {
            if(Session.Language != SystemLanguage.Polish)
            {
                time = 3.2f;
                useNote = true;
            }
        }
        else if (number > 999)
        {
            if (Session.Language != SystemLanguage.Polish)
            {
                time = 2.5f;
                useNote = true;
            }
        }
        else if (number > 99)
        {
            time = 1.6f;
            useNote = true;
        }
        else if (number > 9)
        {
            time = 1.2f;
            useNote = true;
        }
        else
        {
            time = 0.7f;
            useNote = true;
        }
        if (delay > time) useNote = false;
        return useNote;
    }

    /// <summary>
    /// True when the number cannot be spoken within delay, by digit count of its absolute value:
    /// over five digits always notes; five digits speak only with at least 3.2 s in Ukrainian,
    /// English or Russian; four need 2.5 s and never speak in Polish; three need 1.6 s, two 1.2 s,
    /// one 0.7 s. Example: 345 at 1.5 s gives a note, at 2.0 s speech.
    /// </summary>
    public bool IsNote(int number, float delay)
    {
        if (AType)
        {
            return true;
        }

        bool useNote;

        if (Mathf.Abs(number) > 99999)
        {
            useNote = true;
        }
        else if (Mathf.Abs(number) > 9999)
        {
            if (delay >= 3.2f && (Session.Language == SystemLanguage.Ukrainian || Session.Language == SystemLanguage.English || Session.Language == SystemLanguage.Russian))
            {
                useNote = false;
            }
            else
            {
                useNote = true;
            }
        }
        else if (Mathf.Abs(number) > 999)
        {
            if (delay < 2.5f || (Session.Language == SystemLanguage.Polish))
            {
                useNote = true;
            }
            else
            {
                useNote = false;
            }
        }
        else if (Mathf.Abs(number) > 99)
        {
            if (delay < 1.6f)
            {
                useNote = true;
            }
            else
            {
                useNote = false;
            }
        }
        else if (Mathf.Abs(number) > 9)
        {
            if (delay < 1.2f)
            {
                useNote = true;
            }
            else
            {
                useNote = false;
            }
        }
        else
        {
            useNote = delay < 0.7f;
        }
        return useNote;
    }

    /// <summary>
    /// Replaces the main clip and returns its length so callers can time the next item; returns 0
    /// before any array is built. id must lie within the array.
    /// </summary>
    public float PlaySequenceItem(int id)
    {
        if (sequenceAudio == null)
            return 0;

        ASource.clip = sequenceAudio[id];
        ASource.Play();

        return ASource.clip.length;
    }

    /// <summary>
    /// Replaces the current clip, unlike PlayLongBeep, which overlays its clip at BeepVolume.
    /// </summary>
    public float PlayLongBeepES()
    {
        ASource.clip = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, BeepFolder, "beep_2"));
        ASource.Play();

        return ASource.clip.length;
    }     

    public float PlayLongBeep()
    {
        AudioClip beepSound = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, BeepFolder, "beep"));
        ASource.PlayOneShot(beepSound, BeepVolume);

        return beepSound.length;
    }

    public float PlayShortBeep()
    {
        AudioClip beepSound = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, BeepFolder, "pik"));
        ASource.PlayOneShot(beepSound, BeepVolume);
        
        return beepSound.length;
    }

    public float PlayCorrectAnswer()
    {
        // Correct and wrong sounds replace the main clip, stopping whatever it was playing.
        AudioClip rightSound = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, BeepFolder, "right"));
        ASource.clip = rightSound;
        ASource.Play();

        return ASource.clip.length;
    }

    public float PlayWrongAnswer()
    {
        AudioClip wrongSound = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, BeepFolder, "wrong"));
        ASource.clip = wrongSound;
        ASource.Play();

        return ASource.clip.length;
    }

    public float PlayDance(int id)
    {
        AudioClip danceSound = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, MusicFolder, "SorobanDance"));
        ASource.clip = danceSound;
        ASource.Play();

        return ASource.clip.length;
    }

    public float PlayMultiplyHelp(int factor)
    {
        var language = Session.Language;
        // German uses the English clips; the file name is "x" plus the factor, so factor 7 loads
        // "x7".
        if (language == SystemLanguage.German) language = SystemLanguage.English;
        AudioClip multiply = Resources.Load<AudioClip>(Path.Combine(Path.Combine(Path.Combine(Session.AUDIO_PATH, Session.VOICEOVER_PATH, language.ToString()), "Multiply"), "x" + factor));
        ASource.PlayOneShot(multiply);
        return multiply.length;
    }

    public void PlayQuest(string gender, string questName)
    {
        var language = Session.Language;
        AudioClip quest = Resources.Load<AudioClip>(Path.Combine(Path.Combine(Path.Combine(Path.Combine(Session.AUDIO_PATH, Session.VOICEOVER_PATH, language.ToString()), "Quests"), gender), questName));
        // A missing quest clip plays nothing and leaves the current clip untouched.
        if (quest != null)
        {
            ASource.clip = quest;
            ASource.Play();
        }
    }

    public void PlayNotification(string notificationName)
    {
        var language = Session.Language;

        AudioClip notification = Resources.Load<AudioClip>(Path.Combine(Path.Combine(Path.Combine(Session.AUDIO_PATH, Session.VOICEOVER_PATH, language.ToString()), "Notifications"), notificationName));
        if(notification != null)
        {
            ASource.clip = notification;
            ASource.Play();
        }
    }

    public void SetListener(bool isEnabled)
    {
        // Requires an AudioListener on this object.
        GetComponent<AudioListener>().enabled = isEnabled;
    }

    public void SaveAudioSettings()
    {
        // Skipped until Start has assigned ASource, e.g. when quitting before Start ran.
        if(ASource != null)
        {
            SecurePlayerPrefs.SetFloat("SoundVolume", ASource.volume);
            SecurePlayerPrefs.SetBool("AudioType", AType);
        }
    }

    void LoadAudioSettings()
    {
        // Defaults to full volume and AType false when nothing is saved.
        ASource.volume = SecurePlayerPrefs.GetFloat("SoundVolume", 1f);
        AType = SecurePlayerPrefs.GetBool("AudioType", false);
    }

    public void PlayNumber(int number)
    {
        AudioClip clip = SorobanUtility.Combine(SorobanUtility.AudioSequence(number));
        ASource.clip = clip;
        ASource.Play();
    }

    public void PlayMusic(string musicName)
    {
        // Unknown names leave the current music playing.
        AudioClip clip = Resources.Load<AudioClip>(Path.Combine(Session.AUDIO_PATH, MusicFolder, musicName));
        if (clip != null)
        {
            musicAudio.clip = clip;
            musicAudio.Play();
        }
    }
}
