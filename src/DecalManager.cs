using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prints the splat decals left on the floor by deaths and spills, from pooled copies of
/// splatDecalPrefab, and wipes them where the floor goes away (a tile sinking, a manhole lid
/// opening). A decal without a parent is put under the level, so it goes when the level unloads.
/// </summary>
public class DecalManager : Singleton<DecalManager>
{
    [Header("Decals")]
    public SplatDecal splatDecalPrefab;

    private readonly List<SplatDecal> activeDecals = new List<SplatDecal>();

    /// <summary>
    /// Returns the printed decal, or null when there is no decal prefab.
    /// </summary>
    public SplatDecal SpawnSplatDecal(Transform parent, Vector3 position, Quaternion rotation, Color color)
    {
        if (splatDecalPrefab == null)
        {
            return null;
        }
        if (parent == null && Singleton<LevelManager>.Instance.level != null)
        {
            parent = Singleton<LevelManager>.Instance.level.transform;
        }
        activeDecals.RemoveAll(d => d == null || !d.gameObject.activeSelf);
        SplatDecal decal = splatDecalPrefab.Spawn(parent, position, rotation);
        decal.Init(color);
        activeDecals.Add(decal);
        return decal;
    }

    public void RemoveDecalsTouchingCollider(Collider2D collider)
    {
        RemoveDecals(d => collider.OverlapPoint(d.transform.position));
    }

    public void RemoveDecalsInCircle(Vector3 center, float radius)
    {
        RemoveDecals(d => ((Vector2)(d.transform.position - center)).sqrMagnitude <= radius * radius);
    }

    private void RemoveDecals(System.Predicate<SplatDecal> touches)
    {
        for (int i = activeDecals.Count - 1; i >= 0; i--)
        {
            SplatDecal decal = activeDecals[i];
            if (decal == null || !decal.gameObject.activeSelf)
            {
                activeDecals.RemoveAt(i);
            }
            else if (touches(decal))
            {
                activeDecals.RemoveAt(i);
                decal.Recycle();
            }
        }
    }
}
