/*
 * Keeps one audio controller alive across scenes, built on FMOD Studio. Awake makes the first
 * instance the global singleton, and Start creates the music and a looping fight-effect instance,
 * then starts the music. Scene changes drive the music's intensity through MusicSwitchScene, which
 * sets FMOD parameters and starts or fades out the effect loop. Two flags record the player's
 * music and sound toggles: music is muted by volume, while turning sound off pauses all FMOD
 * events. Init must run before the toggle and switch methods, since they use the event instances
 * it creates.
 */
using System;
using System.Runtime.InteropServices;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using EVENT_CALLBACK = FMOD.Studio.EVENT_CALLBACK;

public class AudioService : MonoBehaviour
{
    /// <summary>
    /// Set by the first AudioService to run Awake; callers reach the service only through this
    /// property.
    /// </summary>
    public static AudioService Instance { get; private set; }

    // Define instances of FMOD events
    private FMOD.Studio.EventInstance musicEvt;
    private FMOD.Studio.EventInstance soundEvt;
    /// <summary>
    /// Held in a field so the delegate handed to native FMOD stays referenced, and is not
    /// collected, while the music instance can still call it.
    /// </summary>
    private EVENT_CALLBACK musicCallback;

    private FMOD.Studio.EventInstance sfxEvt;

    private const string musicAssetPath = "event:/MUSIC/MAIN MUSIC APPROACH 2";
    private const string clickAssetPath = "event:/SOUNDS/TAP CLICK 2/TAP CLICK 2 MULTI";
    private const string buttonAssetPath = "event:/SOUNDS/OTHER/FX SELECT 2";

    private const float tensionMain = 0f;
    private const float tensionWar = 0.6f;
    private const float tensionBoss = 1f;
    
    private bool isMusic = false;
    private bool isSound = false;

    private string musicPlaying;

    private float tensionValue;

    private void Awake()
    {
        // A second AudioService, for example from reloading a scene that contains one, destroys
        // its own object so only the first one survives.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        Init();

    }

    void Init()
    {
        // Instansiated event Initialization
        // Music
        musicEvt = FMODUnity.RuntimeManager.CreateInstance(musicAssetPath);

        // SFX
        sfxEvt = FMODUnity.RuntimeManager.CreateInstance("event:/SOUNDS/OTHER/FIGHT LOOP");

        // Both toggles start on each time Init runs, whatever state they had before.
        isMusic = true;
        isSound = true;

        musicCallback = new EVENT_CALLBACK(StudioEventCallback);
        // Only marker and beat events from the music's timeline reach StudioEventCallback.
        musicEvt.setCallback(musicCallback, FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_MARKER | FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_BEAT);

        tensionValue = tensionMain;

        musicEvt.start();
    }

    /// <summary>
    /// FMOD passes a native pointer whose struct type depends on the callback type; this marshals
    /// it into the matching marker or beat properties struct and returns OK so playback continues.
    /// </summary>
    public FMOD.RESULT StudioEventCallback(FMOD.Studio.EVENT_CALLBACK_TYPE type, IntPtr eventInstance, IntPtr parameters)
    {

        if (type == FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_MARKER)
        {
            FMOD.Studio.TIMELINE_MARKER_PROPERTIES parameter = (FMOD.Studio.TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(parameters, typeof(FMOD.Studio.TIMELINE_MARKER_PROPERTIES));
            string name = (string)parameter.name;
        }
        if (type == FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_BEAT)
        {
            FMOD.Studio.TIMELINE_BEAT_PROPERTIES parameter = (FMOD.Studio.TIMELINE_BEAT_PROPERTIES)Marshal.PtrToStructure(parameters, typeof(FMOD.Studio.TIMELINE_BEAT_PROPERTIES));
        }
        
        return FMOD.RESULT.OK;
    }

    /// <summary>
    /// Setting volume to 0 keeps the music timeline running, so turning music back on resumes at
    /// the current position instead of restarting.
    /// </summary>
    public void MusicTurnOnOff()
    {
        if(isMusic)
        {
            isMusic = false;
            musicEvt.setVolume(0f);
        }
        else
        {
            isMusic = true;
            musicEvt.setVolume(1f);
        }
    }

    /// <summary>
    /// Pausing all events also pauses the music and fight loop, independently of isMusic, so the
    /// two toggles can be in any combination.
    /// </summary>
    public void SoundTurnOnOff()
    {
        if(isSound)
        {
            isSound = false;

            RuntimeManager.PauseAllEvents(true);
        }
        else
        {
            isSound = true;

            RuntimeManager.PauseAllEvents(false);
        }
    }

    public bool GetMusicStatus()
    {
        return isMusic;
    }

    public bool GetSoundStatus()
    {
        return isSound;
    }

    /// <summary>
    /// A repeated call with the same scene name does nothing, so the parameters are not reset on
    /// each entry. An unknown name is recorded but changes no sound. For example, "War" after
    /// "Leveling" starts the fight loop and sets Fight to 0.51 and Boss to 0.
    /// </summary>
    public void MusicSwitchScene(string sceneName)
    {
        if(musicPlaying != sceneName)
        {
            musicPlaying = sceneName;

            if(sceneName == "Leveling")
            {
                sfxEvt.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

                musicEvt.setParameterValue("Fight", 0f);
                musicEvt.setParameterValue("Boss", 0f);
            }
            else if(sceneName == "War")
            {
                sfxEvt.start();

                musicEvt.setParameterValue("Fight", 0.51f);
                musicEvt.setParameterValue("Boss", 0f);
            }
            else if(sceneName == "Boss")
            {
                sfxEvt.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

                // Fight is left at whatever the previous scene set, such as 0.51 after "War".
                musicEvt.setParameterValue("Boss", 1f);
            }
        }
    }

    public void FadeOutSFX()
    {
        sfxEvt.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public void PlayClick()
    {
        // Skipped while sound is toggled off; each PlayOneShot makes its own instance, so rapid
        // clicks overlap.
        if(Instance.GetSoundStatus())
        {
            FMODUnity.RuntimeManager.PlayOneShot(clickAssetPath, Vector3.zero); 
        }
    }

    public void PlayButton()
    {
        if(Instance.GetSoundStatus())
        {
            FMODUnity.RuntimeManager.PlayOneShot(buttonAssetPath, Vector3.zero); 
        }
    }
}
