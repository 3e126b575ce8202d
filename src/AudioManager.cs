using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays the game's sounds through FMOD: one-shots (at a point, attached to an object, or with a
/// parameter set first), loops that follow an object until stopped, and the music stings. The
/// options' 0–10 volumes set the Music and SFX buses. It sits in the boot scene and survives scene
/// loads, because the start-up sound and the sound options are applied before the game scene
/// exists.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    [Header("Buses")]
    public string musicBusPath = "bus:/Music";
    public string sfxBusPath = "bus:/SFX";

    [Header("Stings")]
    [EventRef] public string stingEvent = "event:/music/sting";
    [EventRef] public string winMatchEvent = "event:/music/win_match";

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void PlayOneShot(string eventPath)
    {
        if (!string.IsNullOrEmpty(eventPath))
        {
            RuntimeManager.PlayOneShot(eventPath);
        }
    }

    /// <summary>
    /// Plays the event at a world position, or attached to parent when one is given.
    /// </summary>
    public void PlayOneShotAt(string eventPath, Vector3 position, Transform parent = null)
    {
        if (string.IsNullOrEmpty(eventPath))
        {
            return;
        }
        if (parent != null)
        {
            RuntimeManager.PlayOneShotAttached(eventPath, parent.gameObject);
        }
        else
        {
            RuntimeManager.PlayOneShot(eventPath, position);
        }
    }

    public void PlayOneShotAttached(string eventPath, GameObject target)
    {
        if (!string.IsNullOrEmpty(eventPath))
        {
            RuntimeManager.PlayOneShotAttached(eventPath, target);
        }
    }

    /// <summary>
    /// A one-shot whose parameter is set before it starts; it follows attachTo when given. The
    /// instance is released at once and goes when it stops.
    /// </summary>
    public void PlayOneShotAndSetParameter(string eventPath, string parameter, float value, Transform attachTo = null)
    {
        EventInstance instance = CreateLoop(eventPath, attachTo);
        StartAndRelease(instance, parameter, value);
    }

    public void PlayOneShotAndSetParameterAt(string eventPath, string parameter, float value, Vector3 position)
    {
        EventInstance instance = CreateLoop(eventPath, null);
        instance.set3DAttributes(position.To3DAttributes());
        StartAndRelease(instance, parameter, value);
    }

    void StartAndRelease(EventInstance instance, string parameter, float value)
    {
        if (!instance.isValid())
        {
            return;
        }
        instance.setParameterByName(parameter, value);
        instance.start();
        instance.release();
    }

    /// <summary>
    /// Creates a looping instance that follows attachTo, started. An empty path gives an invalid
    /// instance.
    /// </summary>
    public EventInstance PlayLooping(string eventPath, Transform attachTo)
    {
        EventInstance instance = CreateLoop(eventPath, attachTo);
        instance.start();
        return instance;
    }

    /// <summary>
    /// Creates an instance that follows attachTo but does not start it; the caller starts it.
    /// </summary>
    public EventInstance CreateLoop(string eventPath, Transform attachTo)
    {
        if (string.IsNullOrEmpty(eventPath))
        {
            return default(EventInstance);
        }
        EventInstance instance = RuntimeManager.CreateInstance(eventPath);
        if (attachTo != null)
        {
            RuntimeManager.AttachInstanceToGameObject(instance, attachTo);
        }
        return instance;
    }

    /// <summary>
    /// Stops the instance (at once, or letting it fade out) and releases it.
    /// </summary>
    public void StopLooping(EventInstance instance, bool immediate = false)
    {
        instance.stop(immediate ? STOP_MODE.IMMEDIATE : STOP_MODE.ALLOWFADEOUT);
        instance.release();
    }

    public void SetEventInstanceParameter(EventInstance instance, string parameter, float value)
    {
        instance.setParameterByName(parameter, value);
    }

    /// <summary>
    /// The short musical hit played on blocks and hard deflections.
    /// </summary>
    public void PlaySting()
    {
        PlayOneShot(stingEvent);
    }

    /// <summary>
    /// The fanfare played when a row on the scoreboard reaches the match goal.
    /// </summary>
    public void WinMatch()
    {
        PlayOneShot(winMatchEvent);
    }

    /// <summary>
    /// volume is the options' 0–10 value.
    /// </summary>
    public void SetMusicBusVolume(int volume)
    {
        RuntimeManager.GetBus(musicBusPath).setVolume(volume / 10f);
    }

    public void SetSFXBusVolume(int volume)
    {
        RuntimeManager.GetBus(sfxBusPath).setVolume(volume / 10f);
    }
}
