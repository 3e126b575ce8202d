using UnityEngine;

/// <summary>
/// A blast: a trigger collider that hurts what it touches for a moment, credited to its owner.
/// Its tag says the kind: "Explosion" kills, "ExplosionFire" burns, "ExplosionFreeze" freezes.
/// The object goes away once its effects have played.
/// </summary>
public class Explosion : MonoBehaviour
{
    /// <summary>
    /// Whose blast it is; the kills go to them.
    /// </summary>
    [System.NonSerialized]
    public Player owner;
    public float damageDuration = 0.2f;
    public float lifetime = 1.5f;

    private Collider2D blastCollider;
    private float age;

    private void Awake()
    {
        blastCollider = GetComponent<Collider2D>();
    }

    private void Start()
    {
        Singleton<GameManager>.Instance.activeExplosives.Add(gameObject);
        Singleton<Camera3D>.Instance.Shake(0.4f, 0.4f);
        Destroy(gameObject, lifetime);
    }

    private void FixedUpdate()
    {
        age += Time.fixedDeltaTime;
        if (blastCollider.enabled && age >= damageDuration)
        {
            blastCollider.enabled = false;
            Singleton<GameManager>.Instance.activeExplosives.Remove(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Singleton<GameManager>.InstanceExists)
        {
            Singleton<GameManager>.Instance.activeExplosives.Remove(gameObject);
        }
    }
}
