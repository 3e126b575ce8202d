using UnityEngine;

/// <summary>
/// The game clock and its time effects: slow motion that eases in, holds and eases back out,
/// and freeze frames (hit pauses). Effects run on real time so they are not slowed by themselves,
/// and they honour the enableSlowMo and freezeFramesEnabled options.
/// </summary>
public class TimeKeeper : Singleton<TimeKeeper>
{
    /// <summary>
    /// The time scale the game rests at and every effect returns to.
    /// </summary>
    public float targetScale = 1f;

    /// <summary>
    /// True while a slow-motion effect is running.
    /// </summary>
    [HideInInspector] public bool slowMo;

    bool warping;
    float slowScale;
    float easeInDuration;
    float holdDuration;
    float easeOutDuration;
    float effectTimer;
    float freezeTimer;

    public float CurrentTime
    {
        get { return Time.time; }
    }

    public float TimeSince(float time)
    {
        return Time.time - time;
    }

    /// <summary>
    /// Drops time to scale at once, holds it for duration and eases back over easeOut (real
    /// seconds). With overrideCurrent false a running slow motion is left alone; a time warp
    /// always is.
    /// </summary>
    public void SlowMoEffect(float scale, float duration, float easeOut, bool overrideCurrent = true)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.enableSlowMo || warping || (slowMo && !overrideCurrent))
        {
            return;
        }

        StartSlowMo(scale, 0f, duration, easeOut);
    }

    /// <summary>
    /// The time-immune warp: eases time down to scale over easeIn, holds it until duration has
    /// passed and eases back over easeOut (real seconds). It is the powerup itself, so it runs
    /// whatever the slow-mo option says.
    /// </summary>
    public void SlowMoTimeWarp(float duration, float scale, float easeIn, float easeOut)
    {
        StartSlowMo(scale, easeIn, Mathf.Max(0f, duration - easeIn), easeOut);
        warping = true;
    }

    void StartSlowMo(float scale, float easeIn, float hold, float easeOut)
    {
        slowMo = true;
        slowScale = scale;
        easeInDuration = easeIn;
        holdDuration = hold;
        easeOutDuration = easeOut;
        effectTimer = 0f;

        if (freezeTimer <= 0f)
        {
            Time.timeScale = CurrentEffectScale();
        }
    }

    /// <summary>
    /// Stops time for duration real seconds, then lets any slow motion carry on.
    /// </summary>
    public void FreezeFrame(float duration)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.freezeFramesEnabled)
        {
            return;
        }

        freezeTimer = Mathf.Max(freezeTimer, duration);
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Ends every effect and puts time back to targetScale.
    /// </summary>
    public void ResetTimeScale()
    {
        slowMo = false;
        warping = false;
        freezeTimer = 0f;
        Time.timeScale = targetScale;
    }

    float CurrentEffectScale()
    {
        if (!slowMo)
        {
            return targetScale;
        }

        float t = effectTimer;
        if (t < easeInDuration)
        {
            return Mathf.Lerp(targetScale, slowScale, Easing.EaseOut(t / easeInDuration));
        }

        t -= easeInDuration + holdDuration;
        if (t < 0f)
        {
            return slowScale;
        }

        return Mathf.Lerp(slowScale, targetScale, Easing.EaseIn(Mathf.Clamp01(t / easeOutDuration)));
    }

    void Update()
    {
        // A pause owns the time scale until it ends.
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Paused)
        {
            return;
        }

        float dt = Time.unscaledDeltaTime;
        if (freezeTimer > 0f)
        {
            // Slow motion waits out the freeze and then carries on where it was.
            freezeTimer -= dt;
            if (freezeTimer <= 0f)
            {
                Time.timeScale = CurrentEffectScale();
            }
            return;
        }

        if (!slowMo)
        {
            return;
        }

        effectTimer += dt;
        if (effectTimer >= easeInDuration + holdDuration + easeOutDuration)
        {
            ResetTimeScale();
        }
        else
        {
            Time.timeScale = CurrentEffectScale();
        }
    }
}
