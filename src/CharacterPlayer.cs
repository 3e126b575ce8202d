using System.Collections;

using UnityEngine;

/// <summary>
/// A playable food character: it takes its team's tint, throws discs of that tint, and after a
/// slice falls on its face a moment later.
/// </summary>
public class CharacterPlayer : Character
{
    [Header("Body")]
    public GameObject[] bodyNormal = new GameObject[0];
    public GameObject[] bodySliced = new GameObject[0];
    public float faceplantDelay = 0.4f;

    /// <summary>
    /// The team tint, whatever the body's colour turns into after death.
    /// </summary>
    public Color DiscColor
    {
        get { return TeamColor; }
    }

    public void SetTeam(int team)
    {
        this.team = team;
        UpdateColors();
    }

    public override void Slice(Vector3 sliceVector)
    {
        if (actor != null && actor.actorState == Actor.ActorState.Alive)
        {
            anim.SetBool("IsSliced", true);
        }
        base.Slice(sliceVector);
        StartCoroutine(DelayFaceplant());
    }

    protected IEnumerator DelayFaceplant()
    {
        yield return new WaitForSeconds(faceplantDelay);
        Faceplant();
    }

    /// <summary>
    /// The cut body lands on the floor and leaves a splat of its colour there.
    /// </summary>
    protected virtual void Faceplant()
    {
        Vector3 position = transform.position;
        position.z = -0.02f;
        Singleton<DecalManager>.Instance.SpawnSplatDecal(null, position, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)), Color);
    }
}
