using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the shared particle effects by PFXType from pooled copies of their prefabs, tinted and
/// parented as asked. A copy goes back to the pool once it has stopped and its particles are gone.
/// </summary>
public class ParticleManager : Singleton<ParticleManager>
{
    [Serializable]
    public class PFXPrefab
    {
        public PFXType type;
        public ParticleSystem prefab;
    }

    [Header("Effects")]
    public List<PFXPrefab> pfxPrefabs = new List<PFXPrefab>();

    [NonSerialized] private readonly List<ParticleSystem> playingPFX = new List<ParticleSystem>();

    public ParticleSystem PlayPFX(PFXType type, Vector3 position, Transform parent = null)
    {
        return Play(type, position, null, parent, null);
    }

    public ParticleSystem PlayPFX(PFXType type, Vector3 position, Color color, Transform parent = null)
    {
        return Play(type, position, color, parent, null);
    }

    public ParticleSystem PlayPFX(PFXType type, Vector3 position, Color color, Transform parent, Quaternion rotation)
    {
        return Play(type, position, color, parent, rotation);
    }

    /// <summary>
    /// Returns the effect that played, or null when no prefab is set for the type.
    /// </summary>
    private ParticleSystem Play(PFXType type, Vector3 position, Color? color, Transform parent, Quaternion? rotation)
    {
        PFXPrefab entry = pfxPrefabs.Find(p => p.type == type && p.prefab != null);
        if (entry == null)
        {
            return null;
        }
        ParticleSystem pfx = entry.prefab.Spawn(parent, position, rotation ?? entry.prefab.transform.rotation);
        if (color.HasValue)
        {
            ParticleSystem.MainModule main = pfx.main;
            main.startColor = color.Value;
        }
        pfx.Play();
        if (!playingPFX.Contains(pfx))
        {
            playingPFX.Add(pfx);
        }
        return pfx;
    }

    /// <summary>
    /// Stops emitting; the effect is recycled once its last particles are gone.
    /// </summary>
    public void StopPFXAndRecycle(ParticleSystem pfx)
    {
        if (pfx != null)
        {
            pfx.Stop();
        }
    }

    private void LateUpdate()
    {
        for (int i = playingPFX.Count - 1; i >= 0; i--)
        {
            ParticleSystem pfx = playingPFX[i];
            if (pfx == null || !pfx.gameObject.activeInHierarchy)
            {
                // Destroyed with its parent, or hidden with a parent that was put away.
                playingPFX.RemoveAt(i);
                if (pfx != null)
                {
                    pfx.Recycle();
                }
            }
            else if (!pfx.IsAlive())
            {
                playingPFX.RemoveAt(i);
                pfx.Recycle();
            }
        }
    }
}
