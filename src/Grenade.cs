using UnityEngine;

/// <summary>
/// The fuse on an explosive disc. Lit when the disc is armed, it burns down during play and then
/// blows the disc up: the blast belongs to the disc's owner and the owner gets a new disc later.
/// A fire or slime disc makes a fire or freezing blast.
/// </summary>
public class Grenade : MonoBehaviour
{
    [System.NonSerialized]
    public Player discOwner;
    [System.NonSerialized]
    public Disc parentDisc;
    public float explosiveTimer;
    public float fuseDuration = 1.5f;
    public float discRespawnTime = 1f;

    private void OnEnable()
    {
        explosiveTimer = fuseDuration;
        Singleton<GameManager>.Instance.activeExplosives.Add(gameObject);
    }

    private void OnDisable()
    {
        if (Singleton<GameManager>.InstanceExists)
        {
            Singleton<GameManager>.Instance.activeExplosives.Remove(gameObject);
        }
    }

    private void FixedUpdate()
    {
        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
        {
            return;
        }
        explosiveTimer -= Time.fixedDeltaTime;
        if (explosiveTimer <= 0f)
        {
            Explode();
        }
    }

    private void Explode()
    {
        GameObject blast = Instantiate(parentDisc.explosionPrefab, transform.position, Quaternion.identity);
        if (parentDisc.discPowerup.HasPowerup(PowerupType.FireDisc))
        {
            blast.tag = "ExplosionFire";
        }
        else if (parentDisc.discPowerup.HasPowerup(PowerupType.SlimeDisc))
        {
            blast.tag = "ExplosionFreeze";
        }
        blast.GetComponent<Explosion>().owner = discOwner;
        // The disc goes with the blast, which also puts this fuse out.
        parentDisc.Explode(discRespawnTime);
    }
}
