using System.Collections;

using UnityEngine;

/// <summary>
/// The spark burst of a ricochet or block: one burst of particles in the given colour and speed,
/// after which the effect goes back to the pool.
/// </summary>
public class VFXRico : MonoBehaviour
{
    public int burstCount = 12;

    public void Emit(Color color, float speed)
    {
        ParticleSystem particles = GetComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        main.startColor = color;
        main.startSpeed = speed;
        particles.Emit(burstCount);
        StopAllCoroutines();
        StartCoroutine(RecycleAfter(main.startLifetime.constantMax));
    }

    private IEnumerator RecycleAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.Recycle();
    }
}
