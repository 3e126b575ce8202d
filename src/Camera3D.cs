using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game camera rig. Each frame it frames its targets (players, discs, switches): it looks at
/// their centre weighted by influence, pulled toward the level's camera magnets, and backs off far
/// enough to keep every target and its size in view. Targets fade their influence in and out, so
/// the camera glides when one joins or leaves. It also shakes, zooms in on the last kill of a
/// round, and turns the rain on for stormy levels. The replay recorder sits on this object.
/// </summary>
public class Camera3D : Singleton<Camera3D>
{
    private class CameraTarget
    {
        public Transform transform;
        public float size;
        public float influence;
        public float fromInfluence;
        public float toInfluence;
        public float fadeDuration;
        public float fadeTimer;
        public bool removeWhenFaded;
    }

    [Header("Camera")]
    public Camera gameCamera;
    public GameObject rain;

    [Header("Framing")]
    public float minDistance = 12f;
    public float maxDistance = 40f;
    [Tooltip("Room kept around the targets, in world units.")]
    public float framePadding = 2f;
    [Tooltip("How quickly the camera catches up with the framing.")]
    public float followSharpness = 4f;

    [Header("Kill Zoom")]
    public float killZoomDistance = 8f;
    public float killZoomDuration = 1.5f;

    private readonly List<CameraTarget> targets = new List<CameraTarget>();
    private Vector3 lookPoint;
    private float distance;
    private Transform killZoomTarget;
    private float killZoomTimer;
    private float shakeAmount;
    private float shakeDuration;
    private float shakeTimer;

    private void Awake()
    {
        if (gameCamera == null)
        {
            gameCamera = GetComponentInChildren<Camera>();
        }
        distance = minDistance;
        lookPoint = gameCamera.transform.position + gameCamera.transform.forward * distance;
    }

    /// <summary>
    /// Starts following target; its influence fades in from 0 to 1 over fadeInDuration.
    /// </summary>
    public void AddCameraTarget(Transform target, float size, float fadeInDuration)
    {
        CameraTarget cameraTarget = targets.Find(t => t.transform == target);
        if (cameraTarget == null)
        {
            cameraTarget = new CameraTarget { transform = target };
            targets.Add(cameraTarget);
        }
        cameraTarget.size = size;
        FadeInfluence(cameraTarget, 1f, fadeInDuration, false);
    }

    /// <summary>
    /// Fades the target's influence out over fadeOutDuration, then forgets it.
    /// </summary>
    public void RemoveCameraTarget(Transform target, float fadeOutDuration = 0f)
    {
        CameraTarget cameraTarget = targets.Find(t => t.transform == target);
        if (cameraTarget != null)
        {
            FadeInfluence(cameraTarget, 0f, fadeOutDuration, true);
        }
    }

    public void SetCameraTargetInfluence(Transform target, float influence, float fadeDuration)
    {
        CameraTarget cameraTarget = targets.Find(t => t.transform == target);
        if (cameraTarget != null)
        {
            FadeInfluence(cameraTarget, influence, fadeDuration, false);
        }
    }

    private void FadeInfluence(CameraTarget cameraTarget, float influence, float duration, bool remove)
    {
        cameraTarget.fromInfluence = cameraTarget.influence;
        cameraTarget.toInfluence = influence;
        cameraTarget.fadeDuration = duration;
        cameraTarget.fadeTimer = 0f;
        cameraTarget.removeWhenFaded = remove;
    }

    /// <summary>
    /// Shakes by up to amount world units, dying away over duration. A weaker shake does not cut
    /// a stronger one short. Nothing happens when screen shake is off in the options.
    /// </summary>
    public void Shake(float amount, float duration)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.screenShakeEnabled)
        {
            return;
        }
        if (shakeTimer > 0f && amount < shakeAmount * shakeTimer / shakeDuration)
        {
            return;
        }
        shakeAmount = amount;
        shakeDuration = duration;
        shakeTimer = duration;
    }

    /// <summary>
    /// Frames the victim of the round's last kill closely for killZoomDuration (real time, so the
    /// slow motion of the kill does not stretch it).
    /// </summary>
    public void ZoomInOnKill(Transform victim)
    {
        killZoomTarget = victim;
        killZoomTimer = killZoomDuration;
    }

    public void TurnOnRain()
    {
        if (rain != null)
        {
            rain.SetActive(true);
        }
    }

    public void TurnOffRain()
    {
        if (rain != null)
        {
            rain.SetActive(false);
        }
    }

    private void LateUpdate()
    {
        UpdateInfluences();

        Vector3 framePoint;
        float frameDistance;
        if (killZoomTimer > 0f && killZoomTarget != null)
        {
            killZoomTimer -= Time.unscaledDeltaTime;
            framePoint = killZoomTarget.position;
            frameDistance = killZoomDistance;
        }
        else if (!FrameTargets(out framePoint, out frameDistance))
        {
            framePoint = lookPoint;
            frameDistance = distance;
        }
        framePoint.z = 0f;

        float follow = 1f - Mathf.Exp(-followSharpness * Time.unscaledDeltaTime);
        lookPoint = Vector3.Lerp(lookPoint, framePoint, follow);
        distance = Mathf.Lerp(distance, frameDistance, follow);

        Vector3 shakeOffset = Vector3.zero;
        if (shakeTimer > 0f)
        {
            shakeTimer -= Time.unscaledDeltaTime;
            shakeOffset = Random.insideUnitSphere * shakeAmount * Mathf.Clamp01(shakeTimer / shakeDuration);
        }
        // The rig moves so that the camera (itself or a child) lands on the framing.
        Vector3 cameraPosition = lookPoint - gameCamera.transform.forward * distance + shakeOffset;
        transform.position += cameraPosition - gameCamera.transform.position;
    }

    private void UpdateInfluences()
    {
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            CameraTarget cameraTarget = targets[i];
            if (cameraTarget.transform == null)
            {
                targets.RemoveAt(i);
                continue;
            }
            cameraTarget.fadeTimer += Time.deltaTime;
            float t = cameraTarget.fadeDuration > 0f ? Mathf.Clamp01(cameraTarget.fadeTimer / cameraTarget.fadeDuration) : 1f;
            cameraTarget.influence = Mathf.Lerp(cameraTarget.fromInfluence, cameraTarget.toInfluence, t);
            if (t >= 1f && cameraTarget.removeWhenFaded)
            {
                targets.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// The influence-weighted centre of the targets and the distance that keeps them all in view;
    /// false when no target has any influence.
    /// </summary>
    private bool FrameTargets(out Vector3 center, out float frameDistance)
    {
        center = Vector3.zero;
        frameDistance = distance;
        float totalInfluence = 0f;
        foreach (CameraTarget cameraTarget in targets)
        {
            center += cameraTarget.transform.position * cameraTarget.influence;
            totalInfluence += cameraTarget.influence;
        }
        if (totalInfluence <= 0f)
        {
            return false;
        }
        center /= totalInfluence;

        Level level = LevelManager.InstanceExists ? Singleton<LevelManager>.Instance.level : null;
        if (level != null && level.allCameraMagnets != null)
        {
            foreach (CameraMagnet magnet in level.allCameraMagnets)
            {
                center = Vector3.Lerp(center, magnet.transform.position, magnet.cameraMagnetism);
            }
        }

        // Each target's reach from the centre, scaled by its influence, so a fading target lets
        // the frame shrink smoothly.
        Vector2 halfSize = Vector2.zero;
        foreach (CameraTarget cameraTarget in targets)
        {
            Vector2 offset = cameraTarget.transform.position - center;
            halfSize.x = Mathf.Max(halfSize.x, (Mathf.Abs(offset.x) + cameraTarget.size) * cameraTarget.influence);
            halfSize.y = Mathf.Max(halfSize.y, (Mathf.Abs(offset.y) + cameraTarget.size) * cameraTarget.influence);
        }
        float halfHeight = Mathf.Max(halfSize.y, halfSize.x / gameCamera.aspect) + framePadding;
        frameDistance = Mathf.Clamp(halfHeight / Mathf.Tan(gameCamera.fieldOfView * 0.5f * Mathf.Deg2Rad), minDistance, maxDistance);
        return true;
    }
}
