using UnityEngine;

/// <summary>
/// A loose piece lying on the floor (rubble, a cut-off slice). It is flung with a hop, slides to
/// rest, bounces off obstacles, is kicked by actors and explosions that touch it, sinks where
/// there is no floor under it and vanishes when squished.
/// </summary>
public class Debris3D : CollisionBehaviour
{
    public float launchSpeed = 6f;
    public float hopSpeed = 6f;
    public float drag = 6f;
    public float floorZ = -0.1f;
    public LayerMask obstacleLayers;

    private static float gravity = 40f;
    private static float sinkDuration = 0.5f;

    private Vector2 velocity;
    private float zVelocity;
    private bool isAirborne;
    private float sinkTimer = -1f;

    /// <summary>
    /// Flings the piece along the direction with a hop.
    /// </summary>
    public void ApplyForce(Vector2 direction)
    {
        velocity = direction.normalized * launchSpeed;
        zVelocity = -hopSpeed;
        isAirborne = true;
    }

    /// <summary>
    /// Starts sinking when no floor is left under the piece.
    /// </summary>
    public void CheckForHazards()
    {
        if (sinkTimer < 0f && Physics2D.OverlapPoint(transform.position, Singleton<LevelManager>.Instance.floorLayers) == null)
        {
            sinkTimer = 0f;
        }
    }

    public void GetSquished()
    {
        Stop();
        gameObject.SetActive(false);
    }

    protected void Stop()
    {
        velocity = Vector2.zero;
        zVelocity = 0f;
        isAirborne = false;
        sinkTimer = -1f;
    }

    public override void CollisionEnter2D(Vector2 normal, Collider2D collider)
    {
        velocity = Vector2.Reflect(velocity, normal) * 0.5f;
    }

    /// <summary>
    /// Whoever walks into the piece, or an explosion reaching it, kicks it away.
    /// </summary>
    public override void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.GetComponentInParent<Actor>() != null || collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFire") || collider.CompareTag("ExplosionFreeze"))
        {
            ApplyForce(transform.position - collider.transform.position);
        }
    }

    private void FixedUpdate()
    {
        float deltaTime = Time.fixedDeltaTime;
        Vector3 position = transform.position;
        if (sinkTimer >= 0f)
        {
            sinkTimer += deltaTime;
            transform.position = position + new Vector3(0f, 0f, 6f * deltaTime);
            if (sinkTimer >= sinkDuration)
            {
                GetSquished();
            }
            return;
        }
        if (!isAirborne && velocity == Vector2.zero)
        {
            return;
        }
        if (isAirborne)
        {
            // Negative z is up: the hop rises and falls back onto the floor.
            zVelocity += gravity * deltaTime;
            position.z += zVelocity * deltaTime;
            if (position.z >= floorZ && zVelocity > 0f)
            {
                position.z = floorZ;
                isAirborne = false;
            }
        }
        else
        {
            velocity *= Mathf.Max(0f, 1f - drag * deltaTime);
        }
        Vector2 step = velocity * deltaTime;
        RaycastHit2D hit = Physics2D.Raycast(position, velocity.normalized, step.magnitude, obstacleLayers);
        if (hit)
        {
            CollisionEnter2D(hit.normal, hit.collider);
        }
        else
        {
            position += (Vector3)step;
        }
        transform.position = position;
        transform.Rotate(0f, 0f, velocity.magnitude * 20f * deltaTime);
        // Come to rest and see whether the floor is still there.
        if (!isAirborne && velocity.magnitude < 0.2f)
        {
            velocity = Vector2.zero;
            CheckForHazards();
        }
    }
}
