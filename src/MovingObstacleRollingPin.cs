using UnityEngine;

/// <summary>
/// MovingObstacle subtype that spins a roller transform of the obstacle at
/// angularVelocity * spinFactor each frame.
/// </summary>
public class MovingObstacleRollingPin : MovingObstacle
{
    public Transform roller;
    public float spinFactor;

    protected override void Update()
    {
        base.Update();

        // Spin rate scales with the obstacle's angular velocity, so the roller stops when the
        // obstacle stops.
        roller.Rotate(Vector3.forward, angularVelocity * spinFactor * Time.deltaTime);
    }
}
