/*
 * In hide-and-seek matches, flashes an obstacle's renderers red when something interacts with it,
 * unless its disguiseType is None.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class InteractiveObstacle : MonoBehaviour
{
    public enum ObstacleMaterial { Stone, Wood, Bamboo, Tree, Shrub, Metal, MetalHollow };
    public Player.DisguiseType disguiseType;
    public ObstacleMaterial obstacleMaterial;
    public bool includedInHideAndSeekPool = true;

    Renderer[] renderers;
    IEnumerator flashRedRoutine;
    private const float flashRedDur = 0.4f;

    protected virtual void Start()
    {
        // Renderers, including inactive ones, are gathered only in hide-and-seek, the only mode in
        // which Interact reads them.
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
            renderers = GetComponentsInChildren<Renderer>(true); 
    }

    public virtual void Interact(Vector2 force)
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (disguiseType == Player.DisguiseType.None) return;
            if (renderers.Length == 0) return;
            foreach (Renderer r in renderers)
            {
                r.material.SetColor("_AddColor", Color.red);
                // Sets the added colour to red, then tweens it to black over 0.4 seconds.
                r.material.DOColor(Color.black, "_AddColor", flashRedDur).SetEase(Ease.InOutQuad);
            }
        }
    }
}
