/*
 * Drives three AudioSources: a looping music track, a looping engine sound whose pitch follows a
 * simple speed model, and one-shot effects. Music and engine each keep their own on/paused flags.
 * Pause, resume and stop do nothing in the wrong state, and the query methods answer from these
 * flags, not from the AudioSource. For the engine, SetEngineType picks the clip set, and
 * CarAccelerateSound starts the acceleration loop. SetAccelerationPitch sets the speed values that
 * Update advances each frame until AccelerationLoop swaps in the top-speed clip at full pitch.
 */
using UnityEngine;

// Music (menu and level tracks), the car's engine and one-shot sound effects. Lives across scenes.
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    [SerializeField]
    private AudioSource musicSource;
    [SerializeField]
    private AudioSource engineSource;
    [SerializeField]
    private AudioSource effectsSource;

    [SerializeField]
    private AudioClip crashSound;
    [SerializeField]
    private AudioClip exhaustSound;
    [SerializeField]
    private AudioClip gooseCackleSound;

    // Engine clips, indexed by (int)EngineType
    [SerializeField]
    private AudioClip[] engineAccelerationSounds;
    [SerializeField]
    private AudioClip[] engineTopSpeedSounds;

    [SerializeField]
    private float minEnginePitch = 0.7f;
    [SerializeField]
    private float maxEnginePitch = 1.6f;

    // Music state
    private bool isMusicOn;
    private bool isMusicPaused;
    private bool isLevelTrack;
    /// <summary>
    /// Which menu the current non-level track belongs to; only IsMainMenuSound reads it.
    /// </summary>
    private Menus menuTrack;

    // Engine state
    private EngineType engineType;
    private bool isEngineOn;
    private bool isEnginePaused;
    private bool isTopSpeedLoop;
    private float engineMaxSpeed;
    private float engineSpeed;
    private float engineAcceleration;
    /// <summary>
    /// Added to engineAcceleration each frame by Update.
    /// </summary>
    private float engineStep;

    void Awake()
    {
        MakeSingleton();
    }

    void MakeSingleton()
    {
        if (instance == null)
        {
            instance = this;
            // Keeps the first instance across scene loads; duplicates destroy themselves, so the
            // music is not restarted by a second manager.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    void Update()
    {
        //Raise the engine pitch while the car speeds up
        if (isEngineOn && !isEnginePaused && !isTopSpeedLoop && engineSpeed < engineMaxSpeed)
        {
            // The gain is per frame, not per second. E.g. acceleration 0.5, step 0.1, speed 0 and
            // max 30 reach max after 50 frames.
            engineSpeed += engineAcceleration + engineStep;

            if (engineSpeed > engineMaxSpeed)
            {
                // Clamped so the Lerp below never passes maxEnginePitch.
                engineSpeed = engineMaxSpeed;
            }

            engineSource.pitch = GetEnginePitch();
        }
    }

    // ---------- Music ----------

    // Starts a looping level track
    public void PlayCarSound(AudioClip clip)
    {
        PlayMusic(clip);
        isLevelTrack = true;
    }

    // Starts the menu track unless that clip is already playing, and records the menu it is for
    public void MenuSound(AudioClip clip, Menus menu)
    {
        // A track already playing with the same clip keeps running between menus. A paused or
        // different track goes through PlayMusic again.
        if (!IsMusicPlaying() || musicSource.clip != clip)
        {
            PlayMusic(clip);
        }

        isLevelTrack = false;
        menuTrack = menu;
    }

    // True while the main menu's track is playing
    public bool IsMainMenuSound()
    {
        // False while paused or on a level track.
        return IsMusicPlaying() && !isLevelTrack && menuTrack == Menus.MainMenu;
    }

    // True while a level track is on (playing or paused)
    public bool IsLevelSound()
    {
        // Unlike IsMainMenuSound, this stays true while the track is paused.
        return isMusicOn && isLevelTrack;
    }

    public void StopCarSound()
    {
        musicSource.Stop();
        isMusicOn = false;
        isMusicPaused = false;
        isLevelTrack = false;
    }

    public void PauseCarSound()
    {
        // Only a track that is on and unpaused is paused, so a second call changes nothing.
        if (IsMusicPlaying())
        {
            musicSource.Pause();
            isMusicPaused = true;
        }
    }

    public void ResumeCarSound()
    {
        if (isMusicOn && isMusicPaused)
        {
            musicSource.UnPause();
            isMusicPaused = false;
        }
    }

    void PlayMusic(AudioClip clip)
    {
        musicSource.clip = clip;
        musicSource.loop = true;
        musicSource.Play();
        // Any previous pause is cleared, since Play starts the new clip.
        isMusicOn = true;
        isMusicPaused = false;
    }

    bool IsMusicPlaying()
    {
        return isMusicOn && !isMusicPaused;
    }

    // ---------- Engine ----------

    // Chooses the engine clip set (car Awake)
    public void SetEngineType(EngineType engineType)
    {
        this.engineType = engineType;
    }

    // Starts the looping acceleration sound (race start)
    public void CarAccelerateSound()
    {
        // Null when the engine type has no clip in the array, and then the source plays nothing.
        engineSource.clip = GetEngineClip(engineAccelerationSounds);
        engineSource.loop = true;
        isTopSpeedLoop = false;
        // Uses the speed values already stored; before any SetAccelerationPitch call, maxSpeed is
        // 0, giving minEnginePitch.
        engineSource.pitch = GetEnginePitch();
        engineSource.Play();
        isEngineOn = true;
        isEnginePaused = false;
    }

    // The pitch follows speed / maxSpeed; Update raises speed by acceleration + step each frame
    public void SetAccelerationPitch(float maxSpeed, float speed, float acceleration, float step)
    {
        engineMaxSpeed = maxSpeed;
        engineSpeed = speed;
        engineAcceleration = acceleration;
        engineStep = step;
        isTopSpeedLoop = false;
        // Clearing the top-speed flag lets Update resume raising the pitch from the new speed.
        engineSource.pitch = GetEnginePitch();
    }

    // Top gear: switches to the steady top-speed loop
    public void AccelerationLoop()
    {
        if (!isEngineOn)
        {
            // Ignored while the engine is off, so a top-gear call after StopEngineSound starts no
            // sound.
            return;
        }

        isTopSpeedLoop = true;
        // Pinning speed to max, together with isTopSpeedLoop, keeps Update from changing the
        // pitch.
        engineSpeed = engineMaxSpeed;
        engineSource.clip = GetEngineClip(engineTopSpeedSounds);
        engineSource.loop = true;
        engineSource.pitch = maxEnginePitch;
        engineSource.Play();

        // Play starts the source even during a pause, so it is paused again to match
        // isEnginePaused.
        if (isEnginePaused)
        {
            engineSource.Pause();
        }
    }

    public void PauseEngineSound()
    {
        if (isEngineOn && !isEnginePaused)
        {
            engineSource.Pause();
            isEnginePaused = true;
        }
    }

    public void ResumeEngineSound()
    {
        if (isEngineOn && isEnginePaused)
        {
            engineSource.UnPause();
            isEnginePaused = false;
        }
    }

    public void StopEngineSound()
    {
        engineSource.Stop();
        isEngineOn = false;
        isEnginePaused = false;
        isTopSpeedLoop = false;
    }

    float GetEnginePitch()
    {
        if (engineMaxSpeed <= 0)
        {
            // Guards the division below against a zero or negative max.
            return minEnginePitch;
        }

        // Lerp clamps its fraction to 0..1. E.g. min 0.7, max 1.6, speed 15 of 30 gives 0.7 + 0.9
        // × 0.5 = 1.15.
        return Mathf.Lerp(minEnginePitch, maxEnginePitch, engineSpeed / engineMaxSpeed);
    }

    AudioClip GetEngineClip(AudioClip[] clips)
    {
        int index = (int)engineType;

        if (clips == null || index < 0 || index >= clips.Length)
        {
            // An out-of-range type or a missing array gives no clip rather than an exception.
            return null;
        }

        return clips[index];
    }

    // ---------- Effects ----------

    public void PlayButtonSound(AudioClip clip)
    {
        PlayEffect(clip);
    }

    public void PlayCrashSound()
    {
        PlayEffect(crashSound);
    }

    public void PlayExhaustSound()
    {
        PlayEffect(exhaustSound);
    }

    public void PlayGooseCackle()
    {
        PlayEffect(gooseCackleSound);
    }

    void PlayEffect(AudioClip clip)
    {
        if (clip != null)
        {
            // PlayOneShot lets effects overlap on one source without cutting each other off.
            effectsSource.PlayOneShot(clip);
        }
    }
}
