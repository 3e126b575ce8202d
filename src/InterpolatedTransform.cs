using System.Collections;
using UnityEngine;

/// <summary>
/// Smooths an object that moves in fixed steps: it keeps the pose of the last two physics steps
/// (local to the parent, so a rider moves with its moving floor) and, for drawing, shows the pose
/// in between that matches the time since the last step: from LateUpdate until the end of the
/// frame, after which the true pose is put back, so game code always works with the true pose.
/// LateFixedUpdate records a step (the InterpolatedTransformUpdater calls it after the object's
/// scripts moved it). Teleports call ForgetPreviousTransforms so the jump is not smeared; a change
/// of parent calls ReparentPreviousTransforms to carry the history over.
/// </summary>
public class InterpolatedTransform : MonoBehaviour
{
    struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    [System.NonSerialized] Pose[] poses = new Pose[2];
    [System.NonSerialized] int newest;
    [System.NonSerialized] bool isShowingInterpolated;
    [System.NonSerialized] Pose shown;

    private void OnEnable()
    {
        ForgetPreviousTransforms();
        StartCoroutine(RestoreAtEndOfFrame());
    }

    /// <summary>
    /// Both remembered poses become the current one, so nothing is interpolated until the object
    /// moves again.
    /// </summary>
    public void ForgetPreviousTransforms()
    {
        poses[0] = poses[1] = Current();
        isShowingInterpolated = false;
    }

    /// <summary>
    /// Moves the remembered poses from oldParent's space into newParent's (null: world), after the
    /// transform itself has been reparented.
    /// </summary>
    public void ReparentPreviousTransforms(Transform oldParent, Transform newParent = null)
    {
        for (int i = 0; i < poses.Length; i++)
        {
            Vector3 worldPosition = oldParent != null ? oldParent.TransformPoint(poses[i].position) : poses[i].position;
            Quaternion worldRotation = oldParent != null ? oldParent.rotation * poses[i].rotation : poses[i].rotation;
            poses[i].position = newParent != null ? newParent.InverseTransformPoint(worldPosition) : worldPosition;
            poses[i].rotation = newParent != null ? Quaternion.Inverse(newParent.rotation) * worldRotation : worldRotation;
            poses[i].scale = transform.localScale;
        }
    }

    /// <summary>
    /// Records the pose at the end of a physics step.
    /// </summary>
    public void LateFixedUpdate()
    {
        newest = 1 - newest;
        poses[newest] = Current();
    }

    private void LateUpdate()
    {
        // A move made outside the physics step (a teleport, a respawn) is shown as it is.
        if (!Same(Current(), poses[newest]))
        {
            ForgetPreviousTransforms();
            return;
        }

        // The drawn pose trails the simulation by one step: between the two recorded steps.
        Pose older = poses[1 - newest];
        float t = Time.fixedDeltaTime > 0f ? Mathf.Clamp01((Time.time - Time.fixedTime) / Time.fixedDeltaTime) : 1f;
        Apply(new Pose
        {
            position = Vector3.Lerp(older.position, poses[newest].position, t),
            rotation = Quaternion.Slerp(older.rotation, poses[newest].rotation, t),
            scale = Vector3.Lerp(older.scale, poses[newest].scale, t)
        });
        shown = Current();
        isShowingInterpolated = true;
    }

    private IEnumerator RestoreAtEndOfFrame()
    {
        WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
        while (true)
        {
            yield return endOfFrame;
            // The true pose comes back unless something moved the object since it was drawn.
            if (isShowingInterpolated && Same(Current(), shown))
                Apply(poses[newest]);
            isShowingInterpolated = false;
        }
    }

    Pose Current()
    {
        return new Pose { position = transform.localPosition, rotation = transform.localRotation, scale = transform.localScale };
    }

    void Apply(Pose pose)
    {
        transform.localPosition = pose.position;
        transform.localRotation = pose.rotation;
        transform.localScale = pose.scale;
    }

    static bool Same(Pose a, Pose b)
    {
        return a.position == b.position && a.rotation == b.rotation && a.scale == b.scale;
    }
}
