using UnityEngine;

/// <summary>
/// The visible model of an actor: its animator, face, hat, held discs, colours and the looks of
/// its deaths (sliced, squished, burnt). The actor drives it; menus show it without an actor.
/// </summary>
public class Character : MonoBehaviour
{
    /// <summary>
    /// Gameplay characters belong to an actor; menu characters have none and run on real time,
    /// so they keep moving while the game is paused.
    /// </summary>
    public enum CharacterMode
    {
        Gameplay,
        Menu
    }

    [Header("Identity")]
    public CharacterType characterType;
    public HatType equippedHat;
    public Actor actor;
    public Animator anim;

    [Header("Colours")]
    public Color colorDefault = Color.white;
    public Color colorTeamOne = new Color(0.9f, 0.25f, 0.2f);
    public Color colorTeamTwo = new Color(0.2f, 0.45f, 0.9f);
    public Color dangerColor = new Color(1f, 0.1f, 0.1f);
    public Color slimeColor = new Color(0.4f, 0.9f, 0.3f);

    [Header("Joints")]
    public Transform headJoint;
    public Transform hipJoint;
    public Transform leftHandJoint;
    /// <summary>
    /// The hip's height when the model stands; the actor shrinks the shadow as the hip drops.
    /// </summary>
    [HideInInspector]
    public float hipJointPosZ;

    [Header("Placement")]
    public Vector3 characterOffset;
    public Vector3 shadowOffset;
    public float shadowScale = 1f;
    public float groundSlamDelayOnSpawn = 0.5f;

    [Header("Discs")]
    public GameObject leftDisc;
    public GameObject rightDisc;
    public GameObject leftMiniDisc;
    public GameObject rightMiniDisc;

    [Header("Face")]
    /// <summary>
    /// Shows one cell of the 4x4 face sheet, picked by the FacialExpression's value.
    /// </summary>
    public Renderer face;
    public FacialExpression spawnFace = FacialExpression.happy;
    /// <summary>
    /// Time left on the current expression; at zero the face goes back to rest.
    /// </summary>
    public float facialExpressionTimer;

    [Header("Hats")]
    /// <summary>
    /// The hats this character can wear, one prefab per type.
    /// </summary>
    public Hat[] hats = new Hat[0];

    [Header("Sprites")]
    public Sprite lobbySpriteIdle;
    public Sprite lobbySpriteHappy;
    public Sprite scoresSpriteIdle;

    protected Hat _currentHat;
    protected CharacterMode mode;
    protected int team;
    private FacialExpression currentExpression;
    private MaterialPropertyBlock facePropertyBlock;
    private float blinkTimer = 3f;
    private bool isBlinking;
    private bool _isVisible = true;
    private bool _isBurnt;
    private bool _isSquished;
    private bool _isSliced;
    private bool _isSlimed;
    private bool _isHoldingGoldenDisc;
    private float _dangerEffect;

    public Hat CurrentHat
    {
        get { return _currentHat; }
    }

    /// <summary>
    /// The character's own tint: per team in team colours, else the default one.
    /// </summary>
    public virtual Color Color
    {
        get { return TeamColor; }
    }

    protected Color TeamColor
    {
        get
        {
            if (team == 1)
            {
                return colorTeamOne;
            }
            if (team == 2)
            {
                return colorTeamTwo;
            }
            return colorDefault;
        }
    }

    public bool IsVisible
    {
        get { return _isVisible; }
        set
        {
            // Only the renderers under the model: a hat knocked off or a slice thrown away keeps
            // its own.
            _isVisible = value;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = value;
            }
        }
    }

    public virtual bool IsBurnt
    {
        get { return _isBurnt; }
        set { _isBurnt = value; }
    }

    /// <summary>
    /// A squished model lies flattened on the floor.
    /// </summary>
    public virtual bool IsSquished
    {
        get { return _isSquished; }
        set
        {
            _isSquished = value;
            transform.localScale = value ? new Vector3(1.3f, 1.3f, 0.15f) : Vector3.one;
        }
    }

    public virtual bool IsSliced
    {
        get { return _isSliced; }
        set { _isSliced = value; }
    }

    public bool IsSlimed
    {
        get { return _isSlimed; }
        set
        {
            _isSlimed = value;
            SetRendererColor("_SlimeColor", value ? slimeColor : Color.clear);
        }
    }

    /// <summary>
    /// Strength of the out-of-bounds warning flash, 0 to 1.
    /// </summary>
    public float DangerEffect
    {
        get { return _dangerEffect; }
        set
        {
            _dangerEffect = value;
            SetRendererColor("_DangerColor", dangerColor * value);
        }
    }

    /// <summary>
    /// Held discs turn golden while the golden disc is in hand.
    /// </summary>
    public bool IsHoldingGoldenDisc
    {
        get { return _isHoldingGoldenDisc; }
        set
        {
            _isHoldingGoldenDisc = value;
            UpdateColors();
        }
    }

    public virtual void InitCharacter(Character.CharacterMode mode)
    {
        this.mode = mode;
        anim.updateMode = mode == CharacterMode.Menu ? AnimatorUpdateMode.UnscaledTime : AnimatorUpdateMode.Normal;
        if (hipJoint != null)
        {
            hipJointPosZ = hipJoint.position.z;
        }
        SetHat();
        SetMeleeDiscs(0);
        SetMiniDiscs(0);
        UpdateColors();
        SetFacialExpression(FacialExpression.idle, 0f);
    }

    /// <summary>
    /// Back to a whole, clean, living model with its hat on, for a new life.
    /// </summary>
    public virtual void Reset()
    {
        IsSliced = false;
        IsSquished = false;
        IsBurnt = false;
        IsSlimed = false;
        DangerEffect = 0f;
        anim.SetBool("IsSliced", false);
        anim.SetBool("IsBurnt", false);
        if (_currentHat != null)
        {
            _currentHat.PutBack();
            ShowCurrentHat();
        }
        SetFacialExpression(FacialExpression.idle, 0f);
    }

    /// <summary>
    /// Tints the held and mini discs.
    /// </summary>
    public virtual void UpdateColors()
    {
        Color discColor = _isHoldingGoldenDisc ? Singleton<GameManager>.Instance.goldenDiscColor : TeamColor;
        foreach (GameObject disc in new GameObject[] { leftDisc, rightDisc, leftMiniDisc, rightMiniDisc })
        {
            if (disc == null)
            {
                continue;
            }
            foreach (Renderer r in disc.GetComponentsInChildren<Renderer>(true))
            {
                r.material.color = discColor;
            }
        }
    }

    /// <summary>
    /// Shows a disc in the right hand for the first held disc and in the left for the second.
    /// </summary>
    public virtual void SetMeleeDiscs(int numDiscs)
    {
        rightDisc.SetActive(numDiscs >= 1);
        leftDisc.SetActive(numDiscs >= 2);
    }

    /// <summary>
    /// Shows a mini disc in hand slot 1 (right) or 2 (left); any other value shows none.
    /// </summary>
    public void SetMiniDiscs(int slot)
    {
        if (rightMiniDisc != null)
        {
            rightMiniDisc.SetActive(slot == 1);
        }
        if (leftMiniDisc != null)
        {
            leftMiniDisc.SetActive(slot == 2);
        }
    }

    public virtual void Slice(Vector3 sliceVector)
    {
        IsSliced = true;
        LoseCurrentHat(sliceVector);
    }

    /// <summary>
    /// The pieces left after a death vanish; a knocked-off hat goes with them.
    /// </summary>
    public virtual void EvaporateSlice()
    {
        if (_currentHat != null && _currentHat.IsLost && _currentHat.gameObject.activeSelf)
        {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SpawnBurst, _currentHat.transform.position, null);
            _currentHat.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called as the actor starts falling into a hazard; models that change shape in a fall
    /// override it.
    /// </summary>
    public virtual void StartFalling()
    {
    }

    /// <summary>
    /// Called when a fall is caught in time; undoes what StartFalling changed.
    /// </summary>
    public virtual void FallSaved()
    {
    }

    /// <summary>
    /// The model has gone under: nothing of it shows until it is reset.
    /// </summary>
    public void FallInHazard()
    {
        IsVisible = false;
    }

    public void SetFacialExpression(FacialExpression expression, float duration)
    {
        currentExpression = expression;
        facialExpressionTimer = duration;
        isBlinking = false;
        SetFaceSheetOffset(expression);
    }

    /// <summary>
    /// Moves the face material onto the expression's cell; cells run left to right, top row
    /// first.
    /// </summary>
    public virtual void SetFaceSheetOffset(FacialExpression expression)
    {
        if (face == null)
        {
            return;
        }
        if (facePropertyBlock == null)
        {
            facePropertyBlock = new MaterialPropertyBlock();
        }
        float column = (int)expression % 4;
        float row = (int)expression / 4;
        facePropertyBlock.SetVector("_MainTex_ST", new Vector4(0.25f, 0.25f, column / 4f, 0.75f - row / 4f));
        face.SetPropertyBlock(facePropertyBlock);
    }

    private void Update()
    {
        float deltaTime = mode == CharacterMode.Menu ? Time.unscaledDeltaTime : Time.deltaTime;
        if (facialExpressionTimer > 0f)
        {
            facialExpressionTimer -= deltaTime;
            if (facialExpressionTimer <= 0f)
            {
                // A dead actor's face rests on the dead face, a living one's on idle.
                SetFacialExpression(actor != null && actor.actorState == Actor.ActorState.Dead ? FacialExpression.dead : FacialExpression.idle, 0f);
            }
            return;
        }
        if (currentExpression != FacialExpression.idle)
        {
            return;
        }
        // At rest the face blinks every 2 to 5 seconds for a tenth of a second.
        blinkTimer -= deltaTime;
        if (blinkTimer <= 0f)
        {
            isBlinking = !isBlinking;
            blinkTimer = isBlinking ? 0.1f : Random.Range(2f, 5f);
            SetFaceSheetOffset(isBlinking ? FacialExpression.blink : FacialExpression.idle);
        }
    }

    /// <summary>
    /// Wears the equipped hat.
    /// </summary>
    public void SetHat()
    {
        AddHat(equippedHat);
    }

    /// <summary>
    /// Replaces the hat worn with one of the given type, on the joint the hat asks for. A type
    /// this character has no hat for leaves it bare.
    /// </summary>
    public virtual void AddHat(HatType targetHatType)
    {
        RemoveCurrentHat();
        foreach (Hat prefab in hats)
        {
            if (prefab.hatType == targetHatType && targetHatType != HatType.None)
            {
                Transform joint = prefab.hatAttachment == Hat.Attachment.Head ? headJoint : hipJoint;
                _currentHat = Instantiate(prefab, joint);
                ShowCurrentHat();
                return;
            }
        }
    }

    public virtual void RemoveCurrentHat()
    {
        if (_currentHat != null)
        {
            Destroy(_currentHat.gameObject);
            _currentHat = null;
        }
    }

    public virtual void ShowCurrentHat()
    {
        if (_currentHat != null)
        {
            _currentHat.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Knocks the hat off, flying along the direction given.
    /// </summary>
    public void LoseCurrentHat(Vector3 direction)
    {
        if (_currentHat != null)
        {
            _currentHat.Lose(direction);
        }
    }

    public void SquashTallHat(bool squash)
    {
        if (_currentHat != null && _currentHat.isTall && !_currentHat.IsLost)
        {
            _currentHat.transform.localScale = squash ? new Vector3(1f, 1f, 0.3f) : Vector3.one;
        }
    }

    private void SetRendererColor(string property, Color value)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.material.SetColor(property, value);
        }
    }

    private void OnDestroy()
    {
        // A knocked-off hat is no longer under the model, so it goes separately.
        if (_currentHat != null && _currentHat.IsLost)
        {
            Destroy(_currentHat.gameObject);
        }
    }
}
