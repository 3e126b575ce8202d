/*
 * Moves the obstacle along a spline at constant world speed instead of between waypoints. Start
 * measures the spline and bakes evenly spaced positions, and optionally rotations, once.
 * FixedUpdate advances a normalized distance t and interpolates between neighbouring samples. It
 * then repeats the base obstacle's per-step work: velocity from displacement, pushing interactive
 * obstacles, extinguishing cells and throttled rescans.
 */
using UnityEngine;

public class MovingObstacleBezier : MovingObstacle
{
    [SerializeField]
    private BezierCurve spline;

    [SerializeField]
    private float speed = 1f;

    [SerializeField]
    private bool loop = true;

    [SerializeField]
    private bool lookForward = true;

    [SerializeField, Tooltip("Precalculated path resolution, in samples per world unit of spline length. Higher is smoother but uses more memory (28 bytes per sample).")]
    private float bakedSamplesPerUnit = 4.0f;

    /// <summary>
    /// Bounds on the baked sample count, whatever the spline length.
    /// </summary>
    private const int minBakedSamples = 32;
    private const int maxBakedSamples = 2048;

    /// <summary>
    /// Polyline estimate of the spline length, used to turn speed into t per second.
    /// </summary>
    protected float splineLength;
    /// <summary>
    /// Normalized distance along the path, from 0 to 1.
    /// </summary>
    private float t;

    // Precalculated positions and rotations.
    private Vector3[] bakedPositions;
    private Quaternion[] bakedRotations;
    /// <summary>
    /// Number of baked segments; each array holds one more entry, so sampleIndex + 1 is always
    /// valid.
    /// </summary>
    private int bakedSampleCount;

    private InterpolatedTransform interpolatedTransform;

    protected override void Start()
    {
        base.Start();

        interpolatedTransform = GetComponent<InterpolatedTransform>();

        if (spline != null)
        {
            spline.RebuildArcLengthTable(300);
            splineLength = GetApproxLength(100);
        }

        // The serialized movePercent sets the starting point along the path.
        t = movePercent;
        BakePath();
        // Keeps the base Update from calling OnReachedTarget and playing the stop sound.
        hasReachedEndAudio = true;
    }

    protected override void FixedUpdate()
    {
        // With no baked path the obstacle stays still.
        if (bakedSampleCount == 0) return;

        // With speed 1 and a length of 10, a 0.02 s step adds 0.002 to t, so one lap takes 10 s.
        t += speed / splineLength * Time.fixedDeltaTime;

        bool forgetPreviousTransforms = false;

        if (loop)
        {
            // On wrap, the interpolated transform's history is cleared after the jump back to the
            // start.
            if (t > 1f)
            {
                t %= 1;
                forgetPreviousTransforms = true;
            }
        }
        else
        {
            t = Mathf.Clamp01(t);
        }

        // Look up the nearest baked sample and lerp 
        float samplePosF = Mathf.Clamp01(t) * bakedSampleCount;
        // With 100 samples, t 0.255 gives samplePosF 25.5, index 25 and fraction 0.5; t 1 clamps
        // to index 99 with fraction 1, which is the last sample.
        int sampleIndex = Mathf.Clamp((int)samplePosF, 0, bakedSampleCount - 1);
        float lerpFraction = samplePosF - sampleIndex;
        obstacleTransform.position = Vector3.Lerp(bakedPositions[sampleIndex], bakedPositions[sampleIndex + 1], lerpFraction);
        // Rotations exist only when lookForward was set at bake time.
        if (bakedRotations != null)
        {
            obstacleTransform.rotation = Quaternion.Slerp(bakedRotations[sampleIndex], bakedRotations[sampleIndex + 1], lerpFraction);
            
        }

        if (forgetPreviousTransforms)
            interpolatedTransform.ForgetPreviousTransforms();

        if (Singleton<LevelManager>.Instance.level != null)
            Singleton<LevelManager>.Instance.level.MarkObstaclesDirty();

        // Same z restore and velocity measurement as the base class; without it z would not match
        // the value captured in Start.
        obstacleTransform.localPosition += new Vector3(0, 0, zPos);
        velocity = ((Vector2)obstacleTransform.position - lastPos) / Time.fixedDeltaTime;
        lastPos = obstacleTransform.position;
        if (obstacleLayer != LayerMaskName.None)
        {
            int overlappingColliderCount = Physics2D.OverlapCollider(collider, contactFilter2D, overlappingColliders);
            for (int j = 0; j < overlappingColliderCount; j++)
            {
                if (overlappingColliders[j] != null && overlappingColliders[j].CompareTag("InteractiveObstacle"))
                {
                    overlappingColliders[j].GetComponent<InteractiveObstacle>().Interact(velocity);
                }
            }
        }

        Singleton<CellManager>.Instance.ExtinguishCellsTouchingCollider2D(collider);

        if (scanTimer < scanRate)
        {
            scanTimer += Time.deltaTime;
            return;
        }
        else
        {
            UpdatePaths();
            scanTimer = 0;
        }
    }

    /// <summary>
    /// Rebuilds the baked arrays from the current spline; with no usable spline it clears them, so
    /// FixedUpdate does nothing.
    /// </summary>
    public void BakePath()
    {
        // Check if spline is null or we would get a divide by zero

        if (spline == null || spline.CurveCount == 0 || spline.TotalLength <= 0f)
        {
            bakedPositions = null;
            bakedRotations = null;
            bakedSampleCount = 0;
            return;
        }

        // This is just a number I arbitrarily picked, feel free to adjust this.
        // If Clamp wasn't run, in some cases this code might have wasted memory needlessly.
        bakedSampleCount = Mathf.Clamp(Mathf.CeilToInt(spline.TotalLength * bakedSamplesPerUnit), minBakedSamples, maxBakedSamples);

        // A length of 20 at 4 samples per unit gives 80 samples; a length of 5 gives 20, which is
        // clamped up to 32.
        bakedPositions = new Vector3[bakedSampleCount + 1];
        bakedRotations = lookForward ? new Quaternion[bakedSampleCount + 1] : null;

        Quaternion rotation = obstacleTransform.rotation;

        for (int i = 0; i <= bakedSampleCount; ++i)
        {
            // Lookup the Distance Fraction to avoid uneven speed
            float uniformDistance = (float)i / bakedSampleCount * spline.TotalLength;
            // Each sample sits at an equal distance step, so motion through the samples has even
            // speed.
            float distanceFraction = spline.GetTByDistance(uniformDistance);

            bakedPositions[i] = spline.GetPoint(distanceFraction);

            if (lookForward)
            {
                Vector3 forward = spline.GetTangent(distanceFraction);

                // A zero tangent has no direction, so the previous rotation is kept
                if (forward != Vector3.zero)
                {
                    // The Z rotation points the local x axis along the tangent.
                    float angle = Mathf.Atan2(forward.y, forward.x) * Mathf.Rad2Deg;
                    rotation = Quaternion.Euler(0, 0, angle);
                }

                bakedRotations[i] = rotation;
            }
        }
    }

    /// <summary>
    /// Sums the chords between samples + 1 points spaced evenly in curve parameter. It returns 1
    /// when there are no curves, which keeps the division in FixedUpdate finite.
    /// </summary>
    private float GetApproxLength(int samples = 50)
    {
        if (spline == null || spline.CurveCount == 0)
            return 1f;

        float length = 0;
        Vector3 prev = spline.GetPoint(0);
        for (int i = 1; i <= samples; i++)
        {
            Vector3 curr = spline.GetPoint(i / (float)samples);
            length += Vector3.Distance(prev, curr);
            prev = curr;
        }
        return length;
    }
}
