using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Random = UnityEngine.Random;
using ProBuilder2.Common;
using ProBuilder2.Math;
using FMOD.Studio;
using DG.Tweening;
using System.Linq;

///<summary>
/// Player. Controller for players, handles movement, aiming, shooting, inputs, & powerups.
///</summary>

public class Player : Actor
{
	/// <summary>
	/// Bots skip the hazard slowdown in SlowDownForHazards; DropInAI sets this to Bot and
	/// DropInPlayer sets it back to Human.
	/// </summary>
	public PlayerType playerType = PlayerType.Human;
	/// <summary>
	/// Set by Init only when the match uses lives, and set to zero on tutorial levels. Die
	/// decrements it when the recorded killer is a Player and respawns the player while it stays
	/// above zero.
	/// </summary>
	public int numLivesLeft = 0;

	[HideInInspector]
	private Vector3 positionLastFrame;

	[Header("Player analytics")]
	[SerializeField]
	public PlayerMetadata metadata = new PlayerMetadata();
	public List<MatchAward> awards = new List<MatchAward>();
	/// <summary>
	/// Discs of this player that are in flight. Retrieval, orbit triggering, teleporting and the
	/// dead-disc reveal in Die all read it, and Init is the only place in this class that clears
	/// it.
	/// </summary>
	[HideInInspector] public List<Disc> thrownDiscs = new List<Disc>();

	[HideInInspector] public bool hasCompletedTutorial = true;
	/// <summary>
	/// Incremented on the killer in Die and reset by Init at the start of a round, but not on a
	/// respawn.
	/// </summary>
	[HideInInspector] public int killsThisRound = 0;
	/// <summary>
	/// Streak state for RecordKill. HasTeammateKilledRecently also reads timeOfLastKill, on every
	/// player of the team.
	/// </summary>
	int numRecentKills = 0;
	float timeOfLastKill = 0;
	float lastHighFiveTimestamp = 0;
	/// <summary>
	/// RecordKill restarts the streak when more than 1.2 seconds have passed since the previous
	/// kill. The gap is measured from the last kill, not the first, so kills at 0, 1.0 and 2.0
	/// seconds still make a triple.
	/// </summary>
	private static float recentKillMaxTime = 1.2f;
	/// <summary>
	/// High fives are ignored for one second after the last one. A high five needs a teammate, or
	/// this player, to have killed within the last three seconds.
	/// </summary>
	private static float highFiveCooldown = 1f;
	private static float highFiveKillWindow = 3f;

	/// <summary>
	/// How far in front of the player a thrown disc appears. ThrowDisc casts twice this far, and
	/// DropDisc casts this far, to keep new discs out of walls.
	/// </summary>
	private static float discSpawnDistance = 0.75f;
	/// <summary>
	/// Radius, in world units, of the pushes made by PushBackNearbyPlayers and
	/// PushBackNearbyPlayersAndDiscs.
	/// </summary>
	private static float goldenDiscPushbackRadius = 10f;
	/// <summary>
	/// Delay before the first disc appears in Go. Trailer mode uses zero instead.
	/// </summary>
	private static float combatDelayAtStart = 1.2f;

	[Header("Player input")]
	public PlayerInput playerInput;
	/// <summary>
	/// Holds up to the last ten normalized move inputs, recorded in FixedUpdate once aiming is
	/// halfway to aimStartTime. ThrowDisc compares the oldest entry with the current input to get
	/// the disc's spin, and StopAiming empties the queue.
	/// </summary>
	private Queue<Vector2> rotationQueue = new Queue<Vector2>();

	[Header("Player colliders")]
	public Collider2D shieldCollider;
	public Collider2D disarmCollider;
	public Collider2D insidesCollider;
	public Collider2D pickupCollider;
	public Collider2D deathCollider;

	private GameObject discMeleeGhost;

	private Animator shieldAnimator;

	[Header("Player appearance")]
	public GameObject shield;
	private GameObject retrievePFX;
	private GameObject controlledPFX;

	private Canvas bamboozledTimeUI;
	private Image bamboozledTimeUIClock;

	protected Canvas slimeTimeUI;
	protected Image slimeTimeUIClock;

	private Canvas goldenTimeUI;
	private Image goldenTimeUIClock;

	private Canvas reviveTimeUI;
	private Image reviveTimeUIClock;

	public ParticleSystem revivingPFX;
	private Animator outOfBoundsEffect;
	public OutOfBoundsArrow outOfBoundsArrow;

	private EventInstance reviveSFXInstance;

	public ParticleSystem meleeTrailRight, meleeTrailLeft;
	/// <summary>
	/// Captured from the right trail in Start. Attack divides both by timeScaler, so a time-immune
	/// player's trail plays at normal visual speed.
	/// </summary>
	protected float meleeTrailDefaultLifetime, meleeTrailDefaultDelay;

	public ParticleSystem seekerPFX, hiderPFX;


	[Header("Player states")]
	[SerializeField]
	private bool _isHidden = false;
	private bool _isDisarming = false;

	[SerializeField]
	private int _hasDiscs = 0;
	private bool _isDisarmed = false;
	/// <summary>
	/// Update puts this back to one whenever no attack is cooling down. A disarm lunge spends it,
	/// and CanDisarm needs it above zero.
	/// </summary>
	[HideInInspector] public int disarmsLeft = 0;

	[SerializeField]
	private bool _isShielded = false;

	[HideInInspector] public Decoy decoy;
	/// <summary>
	/// Only one decoy is made per life. Dash sets this through CreateDecoy. Init clears it at a new
	/// round, when resetPowerups is true, and on respawns in golden disc or lives matches.
	/// </summary>
	[HideInInspector] public bool hasCreatedDecoy = false;
	/// <summary>
	/// Blocks disc swaps for 0.5 seconds after a swap. SwapDiscsWithOtherPlayer checks it on both
	/// players so two touching teammates do not pass discs back and forth every frame.
	/// </summary>
	protected bool _hasJustSwappedDiscs = false;


	[Header("Golden boomerang")]
	[SerializeField]
	private Player.HoldingGoldenDisc _hasGoldenDisc = Player.HoldingGoldenDisc.No;

	[HideInInspector] public Disc thrownGoldenDisc;
	/// <summary>
	/// Seconds scored in Survival golden disc matches. RunGoldenDiscTimer adds to it while the
	/// player holds the disc, and the HasGoldenDisc setter takes 5% of the goal score away when the
	/// disc is lost.
	/// </summary>
	[HideInInspector] public float goldenHoldTime = 0f;
	/// <summary>
	/// Kills counted for LastToKill golden disc matches. Die adds to it when the killer type is
	/// GoldenDisc.
	/// </summary>
	[HideInInspector] public int goldenDiscKills = 0;

	public Transform goldenDiscPFX;
	public GameObject goldenPlayerPFX;
	public GameObject goldenWinPFX;

	private EventInstance goldenDiscAudioLoop;


	public ParticleSystem timeImmunePFX;
	public ParticleSystem illuminatePFX;
	public ParticleSystem skullPFX;

	[Header("Player appearance")]
	[HideInInspector] public bool isInTheLead;
	public AlertBar alertBar;

	/// <summary>
	/// When convention mode is on, Update counts idle time and hands a tutorial player who has been
	/// idle for more than 20 seconds to the AI. Init sets it on tutorial levels for non-respawn
	/// spawns.
	/// </summary>
	[HideInInspector] public bool dropInAIOnTimeOut = false;


	[Header("Player combat")]
	[HideInInspector] public float outOfBoundsTimer = 0;
	/// <summary>
	/// Seconds of standing almost still before a player holding the Disguise powerup turns into a
	/// prop.
	/// </summary>
	public static float disguiseStartDuration = 0.2f;
	[HideInInspector] public bool isOutOfBounds = false;
	public GameObject discPrefab;
	public Grenade grenadePrefab;
	/// <summary>
	/// The most recent RespawnDiscRoutine. Init, Teleport and Die stop it; Die and Init also clear
	/// pendingDiscs so no hand slot stays reserved.
	/// </summary>
	[HideInInspector] private IEnumerator respawnDiscRoutine;


	[Header("Powerups")]
	[BitMask(typeof(PowerupType))]
	public PowerupType activePowerup = PowerupType.None;
	/// <summary>
	/// Timer for the ReverseInputs powerup, which the bamboozled UI shows. powerupTimeLimit is the
	/// full duration, used to work out the clock fill.
	/// </summary>
	float powerupTimeLimit;
	float powerupTimer = 0f;
	bool isPowerupTimerOn = false;

	/// <summary>
	/// Hits the shield can take. StartShield sets it to one, so the first hit in ShieldTakesDamage
	/// removes the shield.
	/// </summary>
	public int shieldHitsLeft = 0;

	/// <summary>
	/// Discs promised by RespawnDisc but not yet in hand. Checks written as HasDiscs + pendingDiscs
	/// &lt; 2 use it so the hands are never filled past two.
	/// </summary>
	[HideInInspector] public int pendingDiscs = 0;

	/// <summary>
	/// Mini discs only turn into a full disc once miniDiscsRequired of them are collected; see
	/// PickUpMiniDisc.
	/// </summary>
	[HideInInspector] public int miniDiscsCollected = 0;
	[HideInInspector] public int miniDiscsRequired = 0;
	/// <summary>
	/// Holding the throw button with nothing to aim raises retrieveCharge by 1/4 per second, scaled
	/// by timeScaler. Aim stops raising it once it reaches 1.4.
	/// </summary>
	float retrieveChargeDuration = 4f;
	[HideInInspector] public float retrieveCharge = 0f;

	public Disguise[] disguises;
	public Animator disguiseAnimator;
	/// <summary>
	/// Static, so every Player shares it. CheckIfPlayerIsInBounds sets it to 3 or 3.75 each time a
	/// player leaves the bounds.
	/// </summary>
	public static float outOfBoundsDuration = 3f;
	public Transform disguiseObstacle;
	/// <summary>
	/// Counts up while a Disguise holder stands still. Reaching disguiseStartDuration turns the
	/// disguise on, and BreakDisguise resets the count.
	/// </summary>
	[HideInInspector] public float disguiseTimer;

	[SerializeField]
	private bool _isDisguised = false;


	// Time Immune
	private bool _isInTheShadows = false;

	/// <summary>
	/// Time-immune effect length in seconds. Update stops counting it down at zero and then waits
	/// for world time to recover before it removes the powerup.
	/// </summary>
	float timeImmuneTimer = 0f;
	const float timeImmuneDuration = 1.5f;
	/// <summary>
	/// Fire progress: Update adds moved distance divided by dashDistance, times 0.24. Reaching 1
	/// puts the fire out, so about 4.2 dash lengths of movement (1 / 0.24) are enough.
	/// </summary>
	float extinguishAmount = 0;

	/// <summary>
	/// Speed multiplier for hiders during the seeking phase; see GetMoveSpeed.
	/// </summary>
	float hideFactor = 0.33f;


	[HideInInspector] public ParticleSystem moveFasterPFX;


	private static float skullPFXDelay = 0.3f;
	/// <summary>
	/// A timestamp, despite the name. EmitSkullParticle compares it with the current time to space
	/// skulls at least 0.3 seconds apart.
	/// </summary>
	float timeSinceLastSkullPFX = 0;
	/// <summary>
	/// Update uses it to skip the fire-extinguish distance for the frame of a teleport, so the jump
	/// itself does not put out the fire.
	/// </summary>
	[HideInInspector] public float lastTeleportTimestamp = 0;

	/// <summary>
	/// Seeker guesses left when limitSeekAttempts is on. Both ThrowDisc and a melee Attack spend
	/// one and refuse once none are left.
	/// </summary>
	[HideInInspector] public int seekAttemptsRemaining = 0;
	[HideInInspector] public float timeInCurrentDisguise = 0;
	/// <summary>
	/// Lasting powerups in pickup order. StartPowerup removes the oldest entry and its flag once
	/// the list grows past maxActivePowerups (3).
	/// </summary>
	[SerializeField] public List<PowerupType> powerupHistory = new List<PowerupType>();
	int maxActivePowerups = 3;


	public override bool IsDashing
	{
		get
		{
			return base.IsDashing;
		}
		set
		{
			base.IsDashing = value;
		}
	}

	public override bool IsAiming
	{
		get
		{
			return base.IsAiming;
		}
		set
		{
			base.IsAiming = value;
		}
	}

	/// <summary>
	/// Set every Update: true while wading slowly through plants and not attacking, false
	/// otherwise.
	/// </summary>
	public bool IsHidden
	{
		get
		{
			return _isHidden;
		}
		set
		{
			// The health pip updates run before the early return below, so hiding pips again on a
			// true-to-true set is harmless, and pips are shown only on a real true-to-false
			// change.
			if (Singleton<SettingsManager>.Instance.PlayersHaveLives)
			{
				HealthBar playerHealthBar = Singleton<GameManager>.Instance.GetPlayerHealthBar(this);
				if (playerHealthBar != null)
				{
					if (value)
						playerHealthBar.HidePips(0.1f);
					else if (_isHidden != value)
						playerHealthBar.ShowPips();
				}
				HealthBar playerDecoyHealthBar = Singleton<GameManager>.Instance.GetDecoyHealthBar(this);
				if (playerDecoyHealthBar != null)
				{
					if (value)
						playerDecoyHealthBar.HidePips(0.1f);
					else if (_isHidden != value)
						playerDecoyHealthBar.ShowPips();
				}
			}

			// Update assigns false almost every frame. This return skips the animator and hat work
			// when the player was not hidden anyway.
			if (_isHidden == false && value == false)
				return;

			_isHidden = value;

			if (character.anim.isActiveAndEnabled)
				character.anim.SetBool("IsHiddenByPlants", value);

			character.SquashTallHat(value);

			// A hidden player's shield gets a z scale of 1 instead of 3, which keeps the bubble
			// low in the plants.
			if (value)
				shield.transform.localScale = new Vector3(3f, 3f, 1f);
			else
				shield.transform.localScale = Vector3.one * 3f;
		}
	}

	/// <summary>
	/// On the true-to-false edge of an attack, the held-disc meshes and mini-disc display are
	/// rebuilt from _hasDiscs, because the attack animation changes what is shown.
	/// </summary>
	public override bool IsAttacking
	{
		get
		{
			return base.IsAttacking;
		}
		set
		{
			if (IsAttacking && value == false)
			{
				character.SetMeleeDiscs(_hasDiscs);
				CheckNumMiniDiscs();
			}
			base.IsAttacking = value;
		}
	}

	/// <summary>
	/// The disarm collider is enabled exactly while this is true. CooldownAttack, InterruptAttack
	/// and DisableColliders are what set it back to false.
	/// </summary>
	public bool IsDisarming
	{
		get
		{
			return _isDisarming;
		}
		set
		{
			// Setting true fires the disarm animation each time. Setting false restores the
			// held-disc visuals only on a true-to-false change.
			disarmCollider.enabled = value;
			if (value)
			{
				character.anim.SetTrigger("AttackDisarm");
				character.SetFacialExpression(FacialExpression.aggressive, 0.7f);
			}
			else if (_isDisarming != value)
			{
				character.SetMeleeDiscs(_hasDiscs);
				CheckNumMiniDiscs();
			}
			_isDisarming = value;
		}
	}

	/// <summary>
	/// Changing the count updates the animator integer and the held meshes. Assigning the same
	/// value does nothing, so callers can assign freely.
	/// </summary>
	public int HasDiscs
	{
		get
		{
			return _hasDiscs;
		}
		set
		{
			if (_hasDiscs == value)
				return;

			character.anim.SetInteger("HasDiscs", value);
			character.SetMeleeDiscs(value);
			_hasDiscs = value;
		}
	}

	/// <summary>
	/// Changes show or hide the teleport hint through PlayerInput. Update clears this whenever the
	/// player holds a disc.
	/// </summary>
	public bool IsDisarmed
	{
		get
		{
			return _isDisarmed;
		}
		set
		{
			if (_isDisarmed == value)
				return;

			_isDisarmed = value;

			if (_isDisarmed)
            {
				playerInput.ConsiderShowingTeleportHint();
			}
			else
            {
				playerInput.ConsiderHidingTeleportHint();
			}
		}
	}

	/// <summary>
	/// The shield object and its collider follow this flag. Disguises and shadows hide the shield
	/// object on their own, but the collider stays enabled.
	/// </summary>
	public bool IsShielded
	{
		get
		{
			return _isShielded;
		}
		set
		{
			if (shieldAnimator.isActiveAndEnabled)
				shieldAnimator.SetBool("IsOn", value);

			shield.SetActive(value);
			shieldCollider.enabled = value;

			_isShielded = value;
		}
	}

	/// <summary>
	/// Entering slime shows the slime clock and breaks any disguise. Leaving it hides the clock.
	/// </summary>
	public override bool IsSlimed
	{
		get
		{
			return base.IsSlimed;
		}
		set
		{
			base.IsSlimed = value;

			if (_isSlimed)
			{
				slimeTimeUI.enabled = true;
				slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
				BreakDisguise();
			}
			else
			{
				slimeTimeUI.enabled = false;
				slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
			}

		}
	}

	public override bool IsFrozen
	{
		get
		{
			return base.IsFrozen;
		}
		set
		{
			base.IsFrozen = value;

			if (_isFrozen == value)
				return;

			// Being frozen hides the slime clock and empties it, and PlayerInput may show the
			// chip-out hint.
			if (value)
			{
				slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
				slimeTimeUIClock.fillAmount = 0;
				playerInput.ConsiderShowingChipOutHint();
			}
			else
			{
				if (IsSlimed == false)
				{
					slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
					slimeTimeUIClock.fillAmount = 0;
				}
				playerInput.ConsiderHidingChipOutHint();
			}
		}
	}

	// Justswapdisctimer
	public bool HasJustSwappedDiscs
	{
		get
		{
			return _hasJustSwappedDiscs;
		}
		set
		{
			if (_hasJustSwappedDiscs == value)
				return;

			// Starts the 0.5 second timer that clears the flag; see JustSwappedDiscsTimer.
			if (value)
				StartCoroutine(JustSwappedDiscsTimer(0.5f));

			_hasJustSwappedDiscs = value;
		}
	}

	/// <summary>
	/// Keeps effects, UI, audio and the score penalty in step with the golden disc state. Assigning
	/// the current value does nothing.
	/// </summary>
	public HoldingGoldenDisc HasGoldenDisc
	{
		get
		{
			return _hasGoldenDisc;
		}
		set
		{
			if (_hasGoldenDisc == value)
				return;

			// The collect sound plays only when the player takes hold of the disc from a state
			// other than IsThrown, so catching your own thrown golden disc is silent.
			if ((value == HoldingGoldenDisc.IsHolding) && (_hasGoldenDisc != HoldingGoldenDisc.IsThrown))
			{
				Singleton<AudioManager>.Instance.PlayOneShotAndSetParameterAt("event:/powerups/collect_golden_boomerang", "playerID", playerID, transform.position);
			}

			_hasGoldenDisc = value;

			ToggleGoldenDiscPFX();

			// The disc glow shows only while holding. The player glow also stays on while the disc
			// is thrown.
			goldenDiscPFX.gameObject.SetActive(_hasGoldenDisc == HoldingGoldenDisc.IsHolding);
			goldenPlayerPFX.gameObject.SetActive(_hasGoldenDisc == HoldingGoldenDisc.IsHolding || _hasGoldenDisc == HoldingGoldenDisc.IsThrown);

			if (_hasGoldenDisc == HoldingGoldenDisc.IsHolding)
			{
				goldenTimeUI.enabled = true;
				goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
				aimAssistantRenderer.material.color = Singleton<GameManager>.Instance.goldenDiscColor.SetAlpha(0f);
				goldenDiscAudioLoop = Singleton<AudioManager>.Instance.PlayLooping("event:/powerups/charge_golden_boomerang", transform);
			}
			else if (_hasGoldenDisc == HoldingGoldenDisc.No || _hasGoldenDisc == HoldingGoldenDisc.IsDropped)
			{
				// Losing the disc, to No or IsDropped, costs 5% of the goal score; with a goal of
				// 60 that is 3 seconds. A drop that takes goldenHoldTime below zero is turned into
				// No by RunGoldenDiscTimer.
				goldenHoldTime -= Singleton<GameManager>.Instance.goldenGoalScore * 0.05f;
				goldenTimeUI.enabled = false;
				goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
			}

			// The charging loop runs only while holding, so any other state stops it.
			if (_hasGoldenDisc != HoldingGoldenDisc.IsHolding && goldenDiscAudioLoop.isValid())
			{
				Singleton<AudioManager>.Instance.StopLooping(goldenDiscAudioLoop, true);
			}
		}
	}

	/// <summary>
	/// Turning the disguise on picks a prop, hides the character and pips, and plays the disguise
	/// animator. Turning it off reverses all of this. Assigning the current value does nothing.
	/// </summary>
	public bool IsDisguised
	{
		get
		{
			return _isDisguised;
		}
		set
		{
			if (_isDisguised == value)
				return;

			_isDisguised = value;

			if (_isDisguised)
			{
				// Random.Range with int arguments leaves out the upper bound, so the fallback
				// index lies between 1 and disguises.Length - 1.
				int index = Random.Range(1, disguises.Length);

				if (Singleton<LevelManager>.Instance.level != null)
				{
					// Prefers the disguise type nearest the player within 15 units. If none is
					// near, a random type from the level's available list is used.
					Player.DisguiseType nearestDisguise = Singleton<LevelManager>.Instance.level.GetNearestDisguse(transform.position, 15f);
					if (nearestDisguise == Player.DisguiseType.None && Singleton<LevelManager>.Instance.level.availableDisguiseTypes.Length > 0)
						nearestDisguise = Singleton<LevelManager>.Instance.level.availableDisguiseTypes[Random.Range(0, Singleton<LevelManager>.Instance.level.availableDisguiseTypes.Length)];

					if (nearestDisguise != Player.DisguiseType.None)
					{
						// Every entry is checked, so if two entries share the type, the later one
						// is used.
						for (int i = 0; i < disguises.Length; i++)
						{
							if (disguises[i].type == nearestDisguise)
							{
								index = i;
							}
						}
					}
				}

				TurnOnDisguise(index);

				character.IsVisible = false;

				// A shielded player's bubble is hidden; otherwise a frozen player's ice block is
				// hidden. The shield check comes first, so a frozen and shielded player keeps the
				// ice block shown.
				if (IsShielded)
					shield.SetActive(false);
				else if (IsFrozen)
					frozenBlockAnimator.SetBool("IsOn", false);

				// Hide health pip when disguised
				if (Singleton<SettingsManager>.Instance.PlayersHaveLives)
				{
					HealthBar playerHealthBar = Singleton<GameManager>.Instance.GetPlayerHealthBar(this);
					if (playerHealthBar != null)
						playerHealthBar.HidePips(0.1f);

					HealthBar playerDecoyHealthBar = Singleton<GameManager>.Instance.GetDecoyHealthBar(this);
					if (playerDecoyHealthBar != null)
						playerDecoyHealthBar.HidePips(0.1f);
				}
			}
			else
			{
				// Leaving the disguise resets the stand-still timer, so the player must stand
				// still for disguiseStartDuration again before the next disguise.
				disguiseTimer = 0;
				character.IsVisible = true;

				if (IsShielded)
					shield.SetActive(true);
				else if (IsFrozen)
					frozenBlockAnimator.SetBool("IsOn", true);

				// Show health pip again when no longer disguised
				if (Singleton<SettingsManager>.Instance.PlayersHaveLives)
				{
					HealthBar playerHealthBar = Singleton<GameManager>.Instance.GetPlayerHealthBar(this);
					if (playerHealthBar != null)
						playerHealthBar.ShowPips();

					HealthBar playerDecoyHealthBar = Singleton<GameManager>.Instance.GetDecoyHealthBar(this);
					if (playerDecoyHealthBar != null)
						playerDecoyHealthBar.ShowPips();
				}
			}

			// The On trigger resets Off first so a queued Off does not undo a fresh disguise.
			// Animator calls are skipped while the animator is inactive.
			if (disguiseAnimator.isActiveAndEnabled)
			{
				if (_isDisguised)
				{
					disguiseAnimator.ResetTrigger("Off");
					disguiseAnimator.SetTrigger("On");
				}
				else
					disguiseAnimator.SetTrigger("Off");
			}
		}
	}

	/// <summary>
	/// Enables the disguise at disguiseIndex and disables all the others. Some prop types get a
	/// random size so that disguised players do not all look the same.
	/// </summary>
	private void TurnOnDisguise(int disguiseIndex)
	{
		// Set appropriate index object active, turn off all others
		for (int i = 0; i < disguises.Length; i++)
		{
			if (i == disguiseIndex)
			{
				disguises[i].gameObject.SetActive(true);

				if (disguises[i].type == DisguiseType.Rock || disguises[i].type == DisguiseType.RockJungle)
				{
					disguises[i].gameObject.transform.localScale = new Vector3(Random.Range(0.4f, 0.5f), Random.Range(0.75f, 1f), Random.Range(0.4f, 0.5f));
					// Rocks are placed below the player by the disguise obstacle's y scale.
					disguises[i].gameObject.transform.localPosition = new Vector3(0, 0, -disguiseObstacle.localScale.y);
				}
				else if (disguises[i].type == DisguiseType.Bamboo)
				{
					float width = Random.Range(0.8f, 1.25f);
					disguises[i].gameObject.transform.localScale = new Vector3(width, Random.Range(0.8f, 1.25f), width);
				}
				else if (disguises[i].type == DisguiseType.Pottery)
				{
					float scale = Random.Range(0.95f, 1.2f);
					disguises[i].gameObject.transform.localScale = new Vector3(scale, scale, scale);
				}
			}
			else
				disguises[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fire, freezing, dashing and aiming force the value to false, so those states always keep the
	/// player visible. Visibility is only changed while the player is Alive.
	/// </summary>
	public bool IsInTheShadows
	{
		get
		{
			return _isInTheShadows;
		}
		set
		{
			if (isOnFire || IsFrozen || IsDashing || IsAiming)
			{
				value = false;
			}

			if (IsShielded)
				shield.SetActive(!value);

			_isInTheShadows = value;

			if (actorState == ActorState.Alive)
			{
				if (value == true)
				{
					character.IsVisible = false;
				}
				else if (value == false)
				{
					character.IsVisible = true;
				}
			}
		}
	}

	/// <summary>
	/// GameManager decides who is seeker. IsHider is its opposite, but only in Hide and Seek
	/// matches.
	/// </summary>
	public bool IsSeeker
	{
		get
		{
			return Singleton<GameManager>.Instance.IsPlayerSeeker(this);
		}
	}

	public bool IsHider
	{
		get
		{
			if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
				return false;

			return !IsSeeker;
		}
	}

	/// <summary>
	/// Melee and shield colliders belong to the same player and must not hit each other. The same
	/// holds for the disarm and damage colliders.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		Physics2D.IgnoreCollision(meleeCollider, shieldCollider);
		Physics2D.IgnoreCollision(disarmCollider, damageCollider);
	}

	/// <summary>
	/// Creates the chosen character prefab under the appearance transform and copies the hat from
	/// the selection. Start and Init expect character to be set, so this must run first.
	/// </summary>
	public void SetupCharacter(Character setCharacter)
	{
		// Setup selected character's appearance
		character = UnityEngine.Object.Instantiate<Character>(Singleton<GameManager>.Instance.GetCharacterPrefab(setCharacter.characterType), appearance);
		character.actor = this;
		character.equippedHat = setCharacter.equippedHat;
		character.InitCharacter(Character.CharacterMode.Gameplay);
	}

	public void WipeMetadata()
	{
		metadata = new PlayerMetadata();
	}

	/// <summary>
	/// Looks up child objects by fixed paths before base.Start, so any rename in the prefab breaks
	/// these lookups. The retrieve effect is moved onto the character's left hand, which is why
	/// SetupCharacter has to run earlier.
	/// </summary>
	protected override void Start()
	{
		playerInput = GetComponent<PlayerInput>();
		shieldAnimator = transform.Find("Appearance/Shield").GetComponent<Animator>();
		retrievePFX = transform.Find("Appearance/RetrievePFX").gameObject;
		controlledPFX = retrievePFX.transform.Find("Glow").gameObject;
		retrievePFX.transform.SetParent(character.leftHandJoint);
		retrievePFX.transform.localPosition = Vector3.zero;

		bamboozledTimeUI = transform.Find("UITimer").GetComponent<Canvas>();
		bamboozledTimeUIClock = transform.Find("UITimer/Time").GetComponent<Image>();

		slimeTimeUI = transform.Find("UISlimed").GetComponent<Canvas>();
		slimeTimeUIClock = transform.Find("UISlimed/Time").GetComponent<Image>();

		goldenTimeUI = transform.Find("UIGoldenTimer").GetComponent<Canvas>();
		goldenTimeUIClock = transform.Find("UIGoldenTimer/Time").GetComponent<Image>();

		reviveTimeUI = transform.Find("DeathCollider/UIRevive").GetComponent<Canvas>();
		reviveTimeUIClock = transform.Find("DeathCollider/UIRevive/Time").GetComponent<Image>();

		base.Start();

		// The trail's default lifetime and delay are kept so that Attack can rescale them from the
		// originals and not from already scaled values.
		meleeTrailDefaultLifetime = meleeTrailRight.main.startLifetime.constant;
		meleeTrailDefaultDelay = meleeTrailRight.main.startDelay.constant;
	}

	/// <summary>
	/// Resets the player for a round start (respawn false) or a respawn or revive (respawn true).
	/// startDiscs sets the hand count, resetPowerups clears powerups and history, and spawnNewDisc
	/// lets a respawn schedule new discs.
	/// </summary>
	public void Init(int startDiscs = 0, bool resetPowerups = false, bool respawn = false, bool spawnNewDisc = true)
	{
		base.Init();

		// Colliders
		insidesCollider.enabled = false;
		deathCollider.enabled = false;
		pickupCollider.enabled = true;
		damageCollider.enabled = true;

		// Layer
		gameObject.layer = LayerMask.NameToLayer("Player");

		// Timers
		powerupTimer = 0f;
		isPowerupTimerOn = false;

		// Golden disc
		goldenDiscPFX.gameObject.SetActive(false);
		goldenPlayerPFX.SetActive(false);
		goldenWinPFX.SetActive(false);

		// State
		canWalk = false;
		canRotate = false;
		isSpawningIn = true;
		attacksLeft = HasDiscs;
		disarmsLeft = 1;

		// Internal states 
		IsDisarmed = false;
		IsDisarming = false;
		// pendingDiscs is cleared before the coroutines are stopped, so a cancelled respawn leaves
		// no reserved hand slot.
		pendingDiscs = 0;
		playerInput.inputThrowIsBlocked = false;
		retrieveCharge = 0f;

		timeScaler = 1f;

		// Timers
		timeImmuneTimer = 0f;

		// Stop temporary powerups
		timeImmunePFX.Stop();
		StopTemporaryPowerups();

		// Stop aiming
		StopAiming();

		// Stop coroutines
		if (respawnDiscRoutine != null)
			StopCoroutine(respawnDiscRoutine);

		// Stops every coroutine on this player, including invulnerability blinking and earlier
		// spawn routines. The respawn path below starts fresh ones afterwards, so this order
		// matters.
		StopAllCoroutines();

		// The tutorial rules apply only to the first spawn; respawns inside the tutorial keep the
		// current progress.
		if (Singleton<LevelManager>.Instance.level.isTutorialLevel && !respawn)
		{
			hasCompletedTutorial = false;
			dropInAIOnTimeOut = true;
		}

		// Lists
		HasDiscs = startDiscs;
		character.SetMeleeDiscs(0);
		thrownDiscs.Clear();
		thrownGoldenDisc = null;
		HasGoldenDisc = HoldingGoldenDisc.No;
		SetAppearanceColors(character.Color);

		// Init powerup bars
		bamboozledTimeUI.GetComponent<Animator>().SetTrigger("Init");
		slimeTimeUI.GetComponent<Animator>().SetTrigger("Init");
		goldenTimeUI.GetComponent<Animator>().SetTrigger("Init");
		// A respawn does not re-init the revive UI, so it is not reset in the middle of its
		// animation.
		if (respawn == false)
			reviveTimeUI.GetComponent<Animator>().SetTrigger("Init");

		// Remove revive PFX
		if (reviveTimer > 0)
		{
			// Clears a partly charged revive: UI, particles and the looping sound.
			reviveTimer = 0;
			reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
			revivingPFX.Stop();
			if (reviveSFXInstance.isValid())
			{
				reviveSFXInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
				reviveSFXInstance.release();
			}
		}

		// Skull trail
		if (skullPFX != null)
			skullPFX.Clear();

		// Retrieve animation
		character.anim.SetBool("IsRetrieving", false);
		retrievePFX.SetActive(false);
		controlledPFX.SetActive(false);

		// Stop disguise
		disguiseAnimator.SetTrigger("Init");

		// Only a full reset drops lasting powerups; a plain respawn keeps them along with
		// powerupHistory.
		if (resetPowerups)
		{
			activePowerup = PowerupType.None;
			StopShield();
			powerupHistory.Clear();
			hasCreatedDecoy = false;
		}

		miniDiscsCollected = 0;
		miniDiscsRequired = 0;

		// With no recent attacker, the player counts as their own killer, so a death with nothing
		// else to blame is a suicide.
		SetKiller(this, KillerType.Suicide);

		// Player appearance
		character.IsVisible = false;
		IsShielded = false;

		// Set alert to spawning
		character.SetFacialExpression(character.spawnFace, 1.2f);

		// A new round clears golden disc progress, round kills and lives. A respawn instead
		// schedules one disc after 1.75 seconds (two with ExtraDisc) if the hands are not full,
		// and starts a spawn-in with temporary invulnerability.
		if (respawn == false)
		{
			goldenHoldTime = 0;
			goldenDiscKills = 0;
			killsThisRound = 0;

			hasCreatedDecoy = false;

			if (Singleton<SettingsManager>.Instance.PlayersHaveLives)
				numLivesLeft = Singleton<LevelManager>.Instance.level.isTutorialLevel ? 0 : Singleton<SettingsManager>.Instance.numStartingLives;
		}
		else
		{
			// Spawn new disc
			if (spawnNewDisc && (HasDiscs + pendingDiscs) < 2)
				RespawnDisc(1.75f, EnumExt.HasPowerup(activePowerup, PowerupType.ExtraDisc) ? 2 : 1);

			// Decoys come back on each respawn only in golden disc or lives matches.
			if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc || Singleton<SettingsManager>.Instance.PlayersHaveLives)
				hasCreatedDecoy = false;

			// Temporary Invulnerability
			character.anim.ResetTrigger("Appear");
			character.anim.ResetTrigger("StopAppear");
			character.anim.SetTrigger("Appear");
			IsInvulnerable = true;
			StartCoroutine(SpawnIn(true));
		}

		// Pips are filled with the current lives but stay hidden; SpawnIn shows them when the
		// ground slam lands.
		if (Singleton<SettingsManager>.Instance.PlayersHaveLives)
		{
			HealthBar playerHealthBar = Singleton<GameManager>.Instance.GetPlayerHealthBar(this);
			if (playerHealthBar != null)
			{
				playerHealthBar.UpdatePips(numLivesLeft);
				playerHealthBar.HidePips(0);
			}
			HealthBar playerDecoyHealthBar = Singleton<GameManager>.Instance.GetDecoyHealthBar(this);
			if (playerDecoyHealthBar != null)
			{
				playerDecoyHealthBar.UpdatePips(numLivesLeft);
				playerDecoyHealthBar.HidePips(0);
			}
		}

		// Assists
		switch (Singleton<SettingsManager>.Instance.MatchSettings.edgeProtection)
		{
			// The edge protection setting maps 0, 1 and 2 to 0, 0.5 and 1. Any other value leaves
			// edgeAssist unchanged.
			case 0:
				edgeAssist = 0f;
				break;
			case 1:
				edgeAssist = 0.5f;
				break;
			case 2:
				edgeAssist = 1f;
				break;
		}
	}

	/// <summary>
	/// Takes away part of the movement that heads into a hazard, more strongly the more hazard
	/// cells are nearby. Bots, dashing players and stunned players are not affected.
	/// </summary>
	protected override UnityEngine.Vector2 SlowDownForHazards(UnityEngine.Vector2 moveAmount)
	{
		// Don't slow down for players in hazards
		if(IsDashing || IsStunned || playerType == PlayerType.Bot)
			return moveAmount;

		// At lower assist levels the check point is moved half a physics step ahead along the
		// movement, so the player is slowed before reaching the edge.
		Vector2 checkerPosition = (Vector2)transform.position;

		// Extrapolate the current movement ahead of the player
		if (edgeAssist < 0.95f)
			checkerPosition += (moveAmount * Time.fixedDeltaTime * 0.5f);

		int cells;
		Vector2 hazardNormal = GetHazardNormal(checkerPosition, physicsColliderRadius * 1.5f, physicsColliderRadius * 0.4f, out cells);

		// Nothing changes when there is no hazard nearby or when the movement already points away
		// from it (dot with the outward normal is zero or more).
		if (hazardNormal == Vector2.zero || Vector3.Dot(hazardNormal, moveAmount) >= 0)
			return moveAmount;

		// Add outward biased "free movement" along hazard edges 
		Vector2 newMoveAmount = moveAmount;

		// At full assist, a player already on a hazard also gets pushed outward along the normal,
		// by slideFactorMin of one step's move speed.
		if (edgeAssist >= 0.95f && Singleton<LevelManager>.Instance.IsPointOnHazard(checkerPosition))
			newMoveAmount += hazardNormal * GetMoveSpeed() * Time.fixedDeltaTime * slideFactorMin;

		float reflectFactor = edgeAssist;
		// Increase reactive velocity as we get closer
		if (edgeAssist <= 0.95f)
		{
			// Below full assist, the strength grows with the hazard cell count, capped at 5.
			// Example: edgeAssist 0.5 and 3 cells give 0.5 × 3/5 = 0.3.
			float factor = Mathf.Clamp(cells, 1, 5) / 5f;
			reflectFactor = edgeAssist * factor;
		}

		// Takes away reflectFactor of the inward component. Example: move (0,-10), outward normal
		// (0,1), factor 0.3: the dot is -10, so 3 is added back and the result is (0,-7).
		return newMoveAmount - Vector2.Dot(hazardNormal, moveAmount) * hazardNormal * reflectFactor;
	}

	/// <summary>
	/// Starts the round spawn-in for this player. In test mode nothing happens.
	/// </summary>
	public void GetReady()
	{
		if (Singleton<GameManager>.Instance.testMode)
			return;

		character.anim.ResetTrigger("StopAppear");
		character.anim.ResetTrigger("Appear");
		character.anim.SetTrigger("Appear");
		StartCoroutine(SpawnIn());
		playerInput.roundsSinceLastInputReceived++;
	}

	/// <summary>
	/// Spawn-in timeline: appear and face down, show the shadow at 0.2 s, ground slam at
	/// groundSlamDelayOnSpawn, movement unlocked 0.5 s later, and invulnerability ends after
	/// another 0.5 s unless temporaryInvulnerability handed that job to TemporaryInvulnerability.
	/// </summary>
	private IEnumerator SpawnIn(bool temporaryInvulnerability = false)
	{
		character.IsVisible = true;
		RotateSnapTo(new Vector2(0f, -1f));
		shadow.SetActive(false);
		IsInvulnerable = true;
		character.anim.SetFloat("MoveSpeed", 0f);

		// Update animation to show spawn gesture
		character.SetFacialExpression(character.spawnFace, 1f);
		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SpawnBurst, transform.position);
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/spawnin_whoosh", transform.position);

		// The second wait subtracts the first 0.2 seconds, so the slam lands at
		// groundSlamDelayOnSpawn in total.
		yield return new WaitForSeconds(0.2f);
		shadow.SetActive(true);
		yield return new WaitForSeconds(character.groundSlamDelayOnSpawn - 0.2f);

		// Start out shielded?
		if (EnumExt.HasPowerup(activePowerup, PowerupType.Shield))
			IsShielded = true;
		else if (IsPlayerElligibleForAutobalanceShield())
			StartShield();

		// In Hide and Seek, seekers lose every powerup and hiders start with Disguise.
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if (IsSeeker)
				ClearPowerups();
			else
			{
				seekerPFX.gameObject.SetActive(false);
				StartPowerup(PowerupType.Disguise);
			}
		}

		// DEBUG
		if (Singleton<SettingsManager>.Instance.debugMode && Singleton<SettingsManager>.Instance.currentPlatform != SettingsManager.Platform.Switch && Singleton<SettingsManager>.Instance.MatchSettings.availablePowerups != Powerup.AllPowerups())
		{
			PowerupType[] possiblePowerups = Singleton<LevelManager>.Instance.possiblePowerups.ToArray();
			foreach (PowerupType p in possiblePowerups)
				StartPowerup(p);
		}

		// Ground slam particle effect
		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.GroundSlam, transform.position, character.Color, transform);
		playerInput.StartVibration(0.5f, 0.2f);

		// Ground slam camera shake
		Singleton<Camera3D>.Instance.Shake(1.2f, 0.2f);

		// A respawn runs a 1.5 second blinking invulnerability on top of the spawn-in.
		if (temporaryInvulnerability)
		{
			StartCoroutine(TemporaryInvulnerability(1.5f));
		}

		if (Singleton<SettingsManager>.Instance.PlayersHaveLives)
		{
			HealthBar playerHealthBar = Singleton<GameManager>.Instance.GetPlayerHealthBar(this);
			if (playerHealthBar != null)
				playerHealthBar.ShowPips(false);
		}

		// Walking is unlocked here only if the round is already playing; otherwise Go does it when
		// play starts. Rotation is unlocked either way.
		yield return new WaitForSeconds(0.5f);
		// this set of code is repeated in Go(), Spawn in and Spawnpoint.cs
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			isSpawningIn = false;
			canWalk = true;
			character.anim.ResetTrigger("StopAppear");
			character.anim.SetTrigger("StopAppear");
		}
		canRotate = true;
		yield return new WaitForSeconds(0.5f);

		// With temporaryInvulnerability, TemporaryInvulnerability clears the flag, so it is not
		// cleared here.
		if (!temporaryInvulnerability)
			IsInvulnerable = false;
	}

	/// <summary>
	/// DOComplete finishes any running scale tween first. From() then makes the effect grow from 0
	/// to full size with an overshoot.
	/// </summary>
	public void ShowSeekerPFX()
	{
		seekerPFX.transform.DOComplete();
		seekerPFX.gameObject.SetActive(true);
		seekerPFX.transform.localScale = Vector3.one;
		seekerPFX.transform.DOScale(0f, 0.3f).From().SetEase(Ease.OutBack);
	}

	/// <summary>
	/// Shrinks the seeker effect and disables it only when the tween completes. An effect that is
	/// already inactive is left alone.
	/// </summary>
	public void HideSeekerPFX()
	{
		if (seekerPFX.gameObject.activeSelf)
		{
			seekerPFX.transform.DOComplete();
			seekerPFX.transform.DOScale(0f, 0.3f).SetEase(Ease.OutSine).OnComplete(() => seekerPFX.gameObject.SetActive(false));
		}
	}

	/// <summary>
	/// Auto-balance gives a free shield to a losing player who does not already have the Shield
	/// powerup and has fewer than three lasting powerups. It is never given in Hide and Seek.
	/// </summary>
	public bool IsPlayerElligibleForAutobalanceShield()
	{
		if (EnumExt.HasPowerup(activePowerup, PowerupType.Shield))
			return false;

		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
			return false;

		return (Singleton<SettingsManager>.Instance.MatchSettings.autoBalance && Singleton<GameManager>.Instance.IsALosingPlayer(this, 4) && powerupHistory.Count < maxActivePowerups);
	}

	/// <summary>
	/// Called when the round starts: unlocks movement, sets the Hide and Seek expression and
	/// schedules the first disc after combatDelayAtStart. In test mode the leader icon and hints
	/// are skipped.
	/// </summary>
	public void Go()
	{
		isSpawningIn = false;
		canWalk = true;
		canRotate = true;

		// Update alert
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if (IsSeeker)
				character.SetFacialExpression(FacialExpression.content, 0.7f);
			else
				character.SetFacialExpression(FacialExpression.worried, 0.7f);
		}

		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if (IsSeeker)
			{
				// In Hide and Seek only seekers get a disc, always a single one, and their physics
				// collider is turned on.
				RespawnDisc(Singleton<SettingsManager>.Instance.trailerMode ? 0 : combatDelayAtStart, 1);
				physicsCollider.enabled = true;
			}
		}
		else
			RespawnDisc(Singleton<SettingsManager>.Instance.trailerMode ? 0 : combatDelayAtStart, EnumExt.HasPowerup(activePowerup, PowerupType.ExtraDisc) ? 2 : 1);

		if (Singleton<GameManager>.Instance.testMode)
			return;

		InitLeaderIcon();

		// A tutorial player who has not dashed yet gets the dash hint after 3 seconds; otherwise a
		// Decoy holder may see the decoy hint.
		if (Singleton<LevelManager>.Instance.level.isTutorialLevel && (hasCompletedTutorial == false) && metadata.Dashes == 0)
		{
			StartCoroutine(playerInput.ShowDashHint(3f, true));
        }
		else if (EnumExt.HasPowerup(activePowerup, PowerupType.Decoy))
			playerInput.ConsiderShowingDecoyHint();
	}

	/// <summary>
	/// Copies the movement input before base.FixedUpdate so this step's walk uses it. It then
	/// settles revive charge and records aim direction history.
	/// </summary>
	protected override void FixedUpdate()
	{
		// Update inputs
		inputMove = playerInput.inputMove;

		base.FixedUpdate();

		// The flag is set by AddReviveTime during a living teammate's trigger callbacks in the
		// previous physics step. When it is set and the charge is full, the player revives.
		if (gettingRevivedThisFrame)
		{
			gettingRevivedThisFrame = false;
			if (reviveTimer >= reviveDuration)
			{
				Revive();
				reviveTimer = 0;
			}
		}
		else if (reviveTimer > 0)
		{
			if (revivingPFX.isPlaying)
				revivingPFX.Stop();
			// Without a reviver, the charge drains four times faster than it fills, so one second
			// of reviving is gone in a quarter second.
			reviveTimer -= Time.fixedDeltaTime * 4;

			if (reviveTimer <= 0)
			{
				reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
				revivingPFX.Stop();
				if (reviveSFXInstance.isValid())
				{
					reviveSFXInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
					reviveSFXInstance.release();
				}
			}
		}
		else
			reviveTimer = 0;

		// Store input vector for disc rotation
		if (aimTimer > aimStartTime * 0.5f)
		{
			// Keeps the queue at ten entries, about the last ten physics steps of aim input.
			if (rotationQueue.Count >= 10)
				rotationQueue.Dequeue();

			rotationQueue.Enqueue(lastInputMove.normalized);
		}
	}

	/// <summary>
	/// Runs the per-frame timers in a fixed order. Bounds are checked before the hidden state, and
	/// the retrieve visuals are updated before the disguise check reads velocity.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// Convention mode hands an idle tutorial player to the AI after 20 seconds without input.
		if (dropInAIOnTimeOut && Singleton<SettingsManager>.Instance.GameOptions.conventionMode)
		{
			if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing ||
				Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionOut ||
				Singleton<GameManager>.Instance.gameState == GameManager.GameState.TransitionIn)
			{
				playerInput.timeSinceLastInputReceived += Time.deltaTime;
				if (Singleton<LevelManager>.Instance.level.isTutorialLevel && hasCompletedTutorial == false && playerInput.timeSinceLastInputReceived > 20)
				{
					Debug.Log("Spent too long in tutorial");
					DropInAI();
				}
			}
		}

		// Temporary powerups
		if (EnumExt.HasPowerup(activePowerup, PowerupType.TimeImmune) && Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// While time immune, timeScaler cancels the world slow motion. Example: at
			// Time.timeScale 0.25 the player runs at scale 4.
			timeScaler = (Time.timeScale > 0f) ? (1f / Time.timeScale) : 1f;

			if (timeImmuneTimer > 0f)
			{
				timeImmuneTimer -= Time.deltaTime;
			}
			else
			{
				// Safety check: remove powerup 
				if ((Singleton<TimeKeeper>.Instance.targetScale - Time.timeScale) < 0.4f)
				{
					// After the immunity timer runs out, the powerup is only removed once world
					// time is within 0.4 of the TimeKeeper target, so immunity lasts as long as
					// the slow motion does.
					timeImmuneTimer = 0f;
					activePowerup &= ~PowerupType.TimeImmune;
					timeScaler = 1f;
					timeImmunePFX.Stop();
				}
			}
		}
		else
			timeScaler = 1f;

		// The speed trail shows only for living, visible players with MoveFaster who are not in a
		// manhole. Clear() removes old particles when the trail turns back on.
		if (actorState == ActorState.Alive && IsDisguised == false && IsInManhole == false && EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster))
		{
			if (moveFasterPFX.gameObject.activeSelf == false)
			{
				moveFasterPFX.gameObject.SetActive(true);
				moveFasterPFX.Clear();
			}
		}
		else
		{
			moveFasterPFX.gameObject.SetActive(false);
		}

		// Bounds are checked only while playing and alive. During setup or after death, any
		// warning effect is cleared.
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing && actorState != ActorState.Dead)
			CheckIfPlayerIsInBounds();
		else if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Setup || actorState == ActorState.Dead)
		{
			// Reset out-of-bounds mechanic
			if (isOutOfBounds)
			{
				isOutOfBounds = false;
				StopOutOfBoundsEffect();
			}
		}

		// Hidden in plants while wading slowly
		if ((isWading && (velocity.magnitude < 12f)) && !IsAttacking)
		{
			// Update drives IsHidden every frame, so it is true only while the player wades slowly
			// (speed under 12).
			IsHidden = true;
			metadata.TimeInPlants += Time.deltaTime;
        }
		else
			IsHidden = false;

		// Holding any disc means the player is no longer disarmed.
		if (HasDiscs > 0)
			IsDisarmed = false;

		if (!isCoolingAttack)
		{
			// Attack counters refill from the disc count whenever no attack is cooling down.
			attacksLeft = HasDiscs;
			disarmsLeft = 1;
		}

		// Bamboozled timer
		RunReverseInputsTimer();

		// Golden Disc timer
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
		{
			RunGoldenDiscTimer();
		}

		if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
		{
			// The golden glow follows the right-hand disc.
			goldenDiscPFX.position = character.rightDisc.transform.position;
		}

		if (isOnFire && burnTimer < burnDuration)
		{
			metadata.TimeOnFire += Time.deltaTime;
			if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
				playerInput.StartVibration(burnTimer / burnDuration * 0.5f + 0.25f, 0);

			// Fire is put out by enough movement (extinguishAmount reaching 1) or by standing on a
			// wet floor.
			if (extinguishAmount >= 1 || IsOnWetFloor)
			{
				ToggleFire(false, true);
				++metadata.FiresExtinguished;
			}
		}

		// Freezestickytimer
		if (isSlimeTiming && slimeTimer < slimeDuration)
		{
			// The slime clock eases toward the remaining slime fraction. Example: halfway through
			// slime the clock heads toward 0.5.
			if (!IsFrozen && IsSlimed)
				slimeTimeUIClock.fillAmount = Mathf.Lerp(slimeTimeUIClock.fillAmount, 1 - Mathf.Clamp01(slimeTimer / slimeDuration), Time.deltaTime * 30);
			metadata.TimeSlimed += Time.deltaTime;
		}
		if (IsFrozen && freezeTimer < freezeDuration)
		{
			slimeTimeUIClock.fillAmount = 0;
			metadata.TimeSlimed += Time.deltaTime;
		}

		if (reviveTimer > 0)
		{
			// The revive clock and the pitch parameter of the looping revive sound both show the
			// charge fraction.
			reviveTimeUIClock.fillAmount = reviveTimer / reviveDuration;
			if (reviveSFXInstance.isValid())
				reviveSFXInstance.setParameterByName("retrieveCharge", reviveTimeUIClock.fillAmount);
		}

		// Disc retrieve animation
		if (retrieveCharge > 0f && Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// Animate				
			retrievePFX.SetActive(true);
			// While retrieving, the controller vibrates more as charge builds. ControlledDisc uses
			// a gentler curve (0.1 per unit of charge against 0.333).
			character.anim.SetBool("IsRetrieving", true);

			// Vibrate
			if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
			{
				if (EnumExt.HasPowerup(activePowerup, PowerupType.ControlledDisc))
				{
					playerInput.StartVibration((retrieveCharge * 0.1f) + 0.15f, 0f);
					controlledPFX.SetActive(true);
				}
				else
					playerInput.StartVibration((retrieveCharge * 0.333f) + 0.15f, 0f);
			}
		}
		else
			StopRetrieve();

		// The disguise speed limit is 5.5, raised to the full speed limit during seeking so a
		// hider who is moving can still stay disguised.
		float disguiseVelocity = 5.5f;
		if (Singleton<GameManager>.Instance.IsInSeekingPhase)
			disguiseVelocity = speedLimit;

		// Powerup: Disguise
		if (EnumExt.HasPowerup(activePowerup, PowerupType.Disguise) &&
			(velocity.magnitude < disguiseVelocity) &&
			!IsStunned &&
			!isShowingOff &&
			!IsDashing &&
			!isLunging &&
			!IsFrozen &&
			canWalk &&
			!isSpawningIn &&
			!IsHidden &&
			!IsInManhole &&
			Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing &&
			actorState == ActorState.Alive)
		{
			// Only the stand-still timer starts the disguise, and it needs speed under 0.5. No new
			// disguise is made during the reveal phase.
			if (!IsDisguised && (velocity.magnitude < 0.5f))
			{
				disguiseTimer += Time.deltaTime * timeScaler;

				if (disguiseTimer >= disguiseStartDuration && !Singleton<GameManager>.Instance.IsInRevealPhase)
				{
					IsDisguised = true;
				}
			}
		}
		else if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// When disguise conditions fail, the disguise breaks unless the player is a living
			// hider outside the hiding phase. During seeking, a hider who fails them, for example
			// by moving too fast, stays disguised.
			if (!IsHider || actorState != ActorState.Alive || Singleton<GameManager>.Instance.IsInHidingPhase)
				BreakDisguise();
		}

		if (IsDisguised)
		{
			metadata.TimeDisguised += Time.deltaTime;
			timeInCurrentDisguise += Time.deltaTime;
		}

		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Setup || Singleton<GameManager>.Instance.gameState == GameManager.GameState.Paused || Singleton<GameManager>.Instance.gameState == GameManager.GameState.Loading)
		{
			playerInput.StopVibration();
		}

		// Metadata
		metadata.MoveDistance += (transform.position - positionLastFrame).magnitude;

		// Fire is put out by distance moved. The frame of a teleport and frames when teleportals
		// cannot be used are skipped.
		if (isOnFire)
		{
			if (Singleton<TimeKeeper>.Instance.TimeSince(lastTeleportTimestamp) > Time.deltaTime && canUseTeleportal)
				extinguishAmount += (transform.position - positionLastFrame).magnitude / dashDistance * 0.24f;
		}

		positionLastFrame = transform.position;

		if (IsDisarmed)
			metadata.TimeDisarmed += Time.deltaTime;

		UpdateLeaderIcon();
	}

	/// <summary>
	/// ReverseInputs flips the movement input before the base walk reads it.
	/// </summary>
	protected override Vector2 CalculateWalk()
	{
		if (EnumExt.HasPowerup(activePowerup, PowerupType.ReverseInputs))
		{
			// Flip inputs before being passed
			inputMove *= -1f;
			metadata.TimeBamboozled += Time.fixedDeltaTime;
		}

		return base.CalculateWalk();
	}

	/// <summary>
	/// Works out the walk speed step by step. Golden disc holding ×0.8 and MoveFaster ×1.4 never
	/// both apply. Aiming and retrieving replace the speed, and wading, slime and hider seeking
	/// multiply it. The result is finally scaled by timeScaler clamped to 1–1.75.
	/// </summary>
	protected override float GetMoveSpeed()
	{
		// Different speed limits depending on current circumstances
		float currSpeed = walkSpeed;

		if (IsDisarmed)
			currSpeed = walkSpeedUnarmed;
		else
			currSpeed = walkSpeed;

		// Golden Disc: Slows you down
		if (HasGoldenDisc == HoldingGoldenDisc.IsHolding && !EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster))
			currSpeed *= 0.8f;
		// Example with a walk speed of 10: holding the golden disc gives 8, MoveFaster gives 14,
		// and holding the golden disc with MoveFaster stays at 10.
		if (EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster) && HasGoldenDisc != HoldingGoldenDisc.IsHolding)
			currSpeed *= 1.4f;

		// Aiming
		if (IsAiming)
		{
			currSpeed = aimSpeed;
		}
		else if (aimMoveLag > 0)
		{
			// After aiming, aimMoveLag fades from 1 to 0 over aimMoveLagDuration, and speed eases
			// back from aimSpeed to the normal value.
			aimMoveLag -= Time.fixedDeltaTime * timeScaler * (1f / aimMoveLagDuration);
			currSpeed = Mathf.Lerp(currSpeed, aimSpeed, Easing.EaseOut(aimMoveLag));
		}

		// Retrieving
		if (retrieveCharge > 0f)
		{
			if (EnumExt.HasPowerup(activePowerup, PowerupType.ControlledDisc))
				currSpeed = controlledSpeed;
			else
				currSpeed = retrieveSpeed;
		}

		// Plants
		if (isWading)
		{
			currSpeed *= wadeFactor;
		}

		// Slimed 
		if (IsSlimed)
			currSpeed *= slimedFactor;

		// Hider
		if (IsHider && Singleton<GameManager>.Instance.IsInSeekingPhase)
			currSpeed *= hideFactor;

		// Time immunity speeds the player up by at most 1.75. Example: a timeScaler of 4 with
		// speed 10 gives 17.5.
		return currSpeed * Mathf.Clamp(timeScaler, 1f, 1.75f);
	}

	/// <summary>
	/// Returns whether a dash, or a teleport in its place, happened. Hide and Seek allows dashing
	/// only to hiders while hiding and to seekers while seeking.
	/// </summary>
	public override bool Dash()
	{
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if ((IsHider && !Singleton<GameManager>.Instance.IsInHidingPhase) || (IsSeeker && !Singleton<GameManager>.Instance.IsInSeekingPhase))
				return false;
		}

		if (actorState == ActorState.Falling)
		{
			// A falling player can still dash during the first fallAffordance seconds of the fall.
			if (fallTimer > fallAffordance)
				return false;
		}

		// Teleportal
		if (!IsStunned && !isShowingOff && !IsInManhole && !isLunging && Teleport())
		{
			// TeleportDisc takes the dash input first. A teleport during the grace period of a
			// fall saves the player from the fall.
			if (actorState == ActorState.Falling)
			{
				FallSaved();
			}

			character.SetFacialExpression(FacialExpression.aggressive, 0.7f);

			if (!hasCreatedDecoy && EnumExt.HasPowerup(activePowerup, PowerupType.Decoy))
				CreateDecoy();

			return true;
		}
		// Dashing
		if (base.Dash())
		{
			Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/dash", transform.position);
			character.SetFacialExpression(FacialExpression.aggressive, 0.7f);

			// Move faster
			if (EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster))
			{
				// MoveFaster makes the dash 25% stronger, starts the dash timer 20% of the way
				// through and sets the cooldown timer to 60% of the cooldown.
				dashForce *= 1.25f;
				dashTimer = dashDuration * 0.2f;
				dashCooldownTimer = dashCooldown * 0.6f;
			}

			// Sliding
			if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
			{
				// A golden disc holder's dash starts partway through, at slideFactorMin of the
				// duration.
				dashTimer = dashDuration * slideFactorMin;
			}

			// Thru walls
			if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
			{
				// XOR takes the obstacle layers out of the collision mask for this dash;
				// CalculateDash adds them back. The insides collider is enabled for the dash.
				insidesCollider.enabled = true;
				collisionLayer = collisionLayer ^ obstacleLayer;
			}

			// Decoy
			if (!hasCreatedDecoy && EnumExt.HasPowerup(activePowerup, PowerupType.Decoy))
				CreateDecoy();

			metadata.Dashes++;

			return true;
		}
		return false;
	}

	/// <summary>
	/// When a DashThroughWalls dash ends inside an obstacle, the timer is set back to 40% so the
	/// player keeps moving along the dash direction until clear. Only then are obstacle collisions
	/// restored and the insides collider disabled.
	/// </summary>
	protected override Vector2 CalculateDash()
	{
		// Dashing Through Walls
		if (IsDashing && dashTimer >= dashDuration)
		{
			if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
			{
				// Stop powers if your body is in something
				if (Physics2D.OverlapCircle(transform.position, 0.3f, obstacleLayer))
				{
					// End powerusage
					dashTimer = dashDuration * 0.4f;
					// Also adjusts the cooldown timer so the extended dash does not finish its
					// cooldown early.
					if (dashCooldownTimer < dashTimer)
						dashCooldownTimer = dashDuration;
					
					return dashDirection * currentDashAmt;
				}
				else
					collisionLayer = collisionLayer | obstacleLayer;
			}
			insidesCollider.enabled = false;
		}
		return base.CalculateDash();
	}

	/// <summary>
	/// Skips the base hazard stop while the player is inside an obstacle during a DashThroughWalls
	/// dash, so the dash is not cut off inside a wall.
	/// </summary>
	protected override void StopDashOnHazards()
	{
		if (stopDashOnHazards && !canWalk && !IsStunned && EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
		{
			if (Physics2D.OverlapCircle(transform.position, 0.3f, obstacleLayer))
				return;
		}
		base.StopDashOnHazards();
	}

	/// <summary>
	/// Squish checks are off while dashing through walls.
	/// </summary>
	public override void CheckForSquishing(ref Vector3 newPosition, int recursionDepth = 0)
	{
		if (IsDashing && EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
			return;
		else
			base.CheckForSquishing(ref newPosition, recursionDepth);
	}

	/// <summary>
	/// Player contact handles, in order: team disc swaps (dead teammates too), golden disc kill
	/// credit, dash disarms, push statistics and team high fives.
	/// </summary>
	public override void CollisionEnter2D(Vector2 normal, Collider2D collider)
	{
		base.CollisionEnter2D(normal, collider);

		if (actorState == ActorState.Dead)
			return;

		if (collider.CompareTag("Player"))
		{
			Actor colliderActor = collider.GetComponent<Actor>();
			Player colliderPlayer = colliderActor as Player;

			// Swap discs?
			bool playerDidPerformDiscSwap = SwapDiscsWithOtherPlayer(colliderPlayer);

            // We don't care about collisions with player if player is dead
            if (colliderActor.actorState == ActorState.Dead)
                return;

			// Bumping into a golden disc holder makes the holder the killer when the current
			// killer is this player or that player. The window passed is 3 when this player is
			// frozen, 1.5 otherwise.
			if (colliderPlayer != null && colliderPlayer.HasGoldenDisc == HoldingGoldenDisc.IsHolding && killer != null)
			{
				// The goal of the killer field is to save the last player who killed this player.
				// If the killer is this player or the colliding player, the golden disc holder becomes the new killer.
				if (killer == this || killer == colliderActor)
				{
					SetKiller(colliderActor, KillerType.GoldenDisc, IsFrozen ? 3f : 1.5f);
				}
			}

			// Vibrate controller
			if (colliderActor.IsDashing)
				playerInput.StartVibration(0.3f, 0.3f);

			// Being hit by a dasher while not dashing yourself drops one disc away from the
			// dasher, if the match setting allows it. Slow motion is used outside golden disc
			// matches, or when the victim holds the golden disc.
			if (IsDashing == false)
			{
				// Dash-to-disarm pushback
				if (colliderActor.IsDashing && Singleton<SettingsManager>.Instance.MatchSettings.dashDisarmsOpponents && (HasDiscs > 0))
				{
					Vector3 bumpDirection = -(collider.transform.position - transform.position).normalized;
					if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || HasGoldenDisc == HoldingGoldenDisc.IsHolding)
					{
						Singleton<TimeKeeper>.Instance.SlowMoEffect(0.25f, 0.1f, 0.2f);
					}
					DropDisc(bumpDirection * 2, false);
					metadata.DisarmedByPlayers++;
				}
			}
			else // Record player pushing
			{
				metadata.Pushes++;
			}

			// Avengers Assemble!
			if (Singleton<SettingsManager>.Instance.teamMatch && colliderPlayer != null && Singleton<GameManager>.Instance.AreOpponents(this, colliderActor) == false && !playerDidPerformDiscSwap)
			{
				// A team high five happens when no discs were swapped on this contact and someone
				// on the team killed within highFiveKillWindow.
				if (HasTeammateKilledRecently(highFiveKillWindow))
				{
					HighFive(colliderPlayer);
				}
			}
		}
	}

	/// <summary>
	/// Any push with a stun shows the hurt face, except on frozen or dead players.
	/// </summary>
	public override void StartPushback(Vector2 direction, float duration, float stunDuration = 0, bool emitFootstep = true, bool pushDeadBodies = false)
	{
		base.StartPushback(direction, duration, stunDuration, emitFootstep, pushDeadBodies);
		if (stunDuration > 0 && !IsFrozen && (actorState != ActorState.Dead))
			character.SetFacialExpression(FacialExpression.hurt, 0.7f);

	}

	/// <summary>
	/// Once the stun has run for pushStunDuration, the face timer is shortened so the hurt face
	/// ends.
	/// </summary>
	protected override void CooldownStun()
	{
		base.CooldownStun();

		if (IsStunned && stunTimer >= pushStunDuration)
			character.facialExpressionTimer = 0.1f;
	}

	// R U OUT OF BOUNDS?
	private void CheckIfPlayerIsInBounds()
	{
		// Leaving the bounds starts the countdown only on the in-to-out edge. Coming back clears
		// the flag, so the next exit gets the full time again.
		if (Singleton<LevelManager>.Instance.IsInBounds(transform.position) == false)
		{
			if (isOutOfBounds == false)
			{
				isOutOfBounds = true;

				// Writing the shared static means the last player to leave the bounds sets the
				// duration for everyone.
				if (Singleton<LevelManager>.Instance.isLevelBoundaryShrinking)
					outOfBoundsDuration = 3.75f;
				else
					outOfBoundsDuration = 3f;

				outOfBoundsTimer = outOfBoundsDuration;
			}
		}
		else if (isOutOfBounds)
		{
			// code for returning inbounds without dying
			isOutOfBounds = false;
			// Coming back in bounds stops the warning vibration.
			playerInput.StopVibration();
		}

		// Out of bounds mechanic
		if (isOutOfBounds && !IsInManhole)
		{
			if (outOfBoundsTimer > 0 && actorState == ActorState.Alive)
			{
				// Progress runs from 0 to 1 as the timer runs out, eased in so the warning speeds
				// up near the end.
				float outOfBoundsProgress = Easing.EaseIn(1f - outOfBoundsTimer / outOfBoundsDuration);
				outOfBoundsTimer -= Time.deltaTime;

				// No visual warning for the first 20% of the time. With a 3 second duration the
				// pulsing starts at 2.4 seconds left.
				if (outOfBoundsTimer <= outOfBoundsDuration * 0.8f)
				{
					StartOutOfBoundsEffect();

					// Alpha pulses between 0 and 1. The phase 3π/2 makes it start at 0, and the
					// rate rises from 3 to 20 radians per second as progress grows.
					float alpha = 0.5f + Mathf.Sin((3f * Mathf.PI / 2f) + ((outOfBoundsDuration * 0.8f - outOfBoundsTimer) * (3f + outOfBoundsProgress * 17f))) * 0.5f;

					// The warning sound plays once per pulse, on the frame alpha rises past 0.8,
					// pitched by progress.
					if (alpha > 0.8f && character.DangerEffect <= 0.8f)
					{
						Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/death/outofbounds_warning", "pitch", outOfBoundsProgress, transform);
					}

					character.DangerEffect = alpha;
					outOfBoundsArrow.alpha = alpha;
				}
				else
					character.DangerEffect = 0;

				playerInput.StartVibration(outOfBoundsProgress * 0.5f, 0f);

				metadata.TimeOutOfBounds += Time.deltaTime;
			}
			else if (outOfBoundsTimer <= 0)
			{
				playerInput.StopVibration();
				StopOutOfBoundsEffect();

				// When time runs out the player dies only if still out of bounds.
				if (!Singleton<LevelManager>.Instance.IsInBounds(transform.position))
				{
					Die(DeathType.outofbounds);
				}
			}
		}
		else
			StopOutOfBoundsEffect();
	}

	/// <summary>
	/// A living, free teammate standing in a dead ally's death trigger adds revive time once per
	/// physics step. Two revivers fill the charge twice as fast.
	/// </summary>
	public override void OnTriggerStay2D(Collider2D collider)
	{
		if (Singleton<SettingsManager>.Instance.MatchSettings.teamRevives && actorState == Actor.ActorState.Alive && canWalk
		    && IsFrozen == false && IsStunned == false && collider.gameObject.layer == LayerMask.NameToLayer("PlayerDeath")
		    && IsInManhole == false)
		{
			Player deadPlayer = collider.transform.parent.GetComponent<Player>();

			if (deadPlayer != null && deadPlayer != this && deadPlayer.actorState == Actor.ActorState.Dead && Singleton<GameManager>.Instance.AreOpponents(deadPlayer, this) == false)
			{
				playerInput.StartVibration((deadPlayer.reviveTimer / reviveDuration), 0.1f);
				deadPlayer.AddReviveTime();
            }
		}
		
		base.OnTriggerStay2D(collider);
	}

	/// <summary>
	/// Teleportal entry is filtered for DashThroughWalls players before the base handles it. A dead
	/// player's death trigger offers a disc swap.
	/// </summary>
	public override void OnTriggerEnter2D(Collider2D collider)
	{
		// ONLY choose to teleport if I can. This affects the teleportal sounds since base.OnTriggerEnter2D(collider) triggers sounds.
		if (canUseTeleportal && collider.CompareTag("Teleportal"))
		{
			moveFasterPFX.gameObject.SetActive(false);

			// Only perform teleport if I am in a manhole or if I completely entered the teleportal (I am dashing downwards)
			bool isManhole = collider.GetComponent<Manhole>();
			// With DashThroughWalls, a teleportal other than a manhole is used only when the
			// player is on the side the portal's up axis points to and moving against that axis.
			// Otherwise the base call, and its sounds, are skipped.
			if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
			{
				if (((Vector2.Dot((transform.position - collider.transform.position).normalized, collider.transform.up) < 0) ||
					(Vector2.Dot(velocity.normalized, collider.transform.up) >= 0)) && !isManhole)
				{
					return;
				}
			}
		}

		base.OnTriggerEnter2D(collider);

		if (collider.gameObject.layer == LayerMask.NameToLayer("PlayerDeath"))
		{
			// Ally-swapping discs with another Player
			Player deadPlayer = collider.transform.parent.GetComponent<Player>();
			if (deadPlayer != null && deadPlayer != this)
				SwapDiscsWithOtherPlayer(deadPlayer);
		}
	}

	public override void OnTriggerExit2D(Collider2D collider)
	{
		base.OnTriggerExit2D(collider);
		if (IsDashing && IsPositionOverHazard(transform.position))
		{
			metadata.DashesOverHazards++;
		}
	}

	// Behaviour for throwing a disc
	public bool ThrowDisc()
	{
		// Pressing throw first triggers any charged orbiting discs, then throws a held disc if
		// attacks, state and retrieve charge allow. Returns true only when a disc was thrown.
		if (Singleton<SettingsManager>.Instance.MatchSettings.canThrowDiscs == false)
			return false;

        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
                return false;
        }
        
		// Any throw attempt breaks the disguise, even one that then throws nothing.
		BreakDisguise();
		
		if (!IsStunned && !isShowingOff && !IsInManhole)
			TriggerDisc();

		if (attacksLeft > 0 && !IsStunned && !isShowingOff && !IsFrozen && !IsInManhole && HasDiscs > 0 && retrieveCharge == 0)
		{
			// Don't do anything more if I am a seeker and I have used up all my guesses
			if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && Singleton<SettingsManager>.Instance.limitSeekAttempts)
			{
				// A seeker with limited guesses spends one per throw and cannot throw with none
				// left.
				if (seekAttemptsRemaining > 0)
				{
					--seekAttemptsRemaining;
					Singleton<GameManager>.Instance.OnSeekAttempted(seekAttemptsRemaining);
				}
				else
					return false;
			}

			// Remove 1 attacksLeft for throwing
			--attacksLeft;

			// Find out if the projectile will collider into something on the way out
			Vector2 discSpawnPos = transform.position + transform.up * discSpawnDistance;
			// Circle-casts from just behind the player forward for two spawn distances, using the
			// disc's radius and obstacle layers. If it hits, the disc spawns at the hit centroid
			// pulled 0.1 toward the player, so it never starts inside a wall.
			RaycastHit2D spawnHit = Physics2D.CircleCast(transform.position - transform.up * 0.1f, discPrefab.GetComponent<CircleCollider2D>().radius * discPrefab.transform.lossyScale.x, transform.up, discSpawnDistance * 2, discPrefab.GetComponent<Disc>().obstacleLayer);
			if (spawnHit)
			{
				discSpawnPos = spawnHit.centroid - (spawnHit.point - (Vector2)transform.position).normalized * 0.1f;
			}

			// Initialize a new GameObject projectile            
			var disc = Singleton<GameManager>.Instance.discPrefab.Spawn(new Vector3(discSpawnPos.x, discSpawnPos.y, -0.75f), transform.rotation);
			disc.DiscOwner = this;
			// The disc flies along the last move input, or along the facing when there is no
			// input. A player who cannot walk always throws along the facing.
			disc.throwDirection = lastInputMove.magnitude > 0 ? lastInputMove.normalized : (Vector2)transform.up;
			if (!canWalk) disc.throwDirection = transform.up;

			disc.aimPower = aimPower;

			// time
			disc.timeScaler = timeScaler;

			// Spin Angle
			float angle = 0;
			// Spin comes from the angle between the current input and the oldest queued one,
			// signed by the cross product and clamped to ±90. Example: oldest (0,1) and current
			// (1,0) give 90, with a positive z cross, so +90.
			if (rotationQueue.Count > 0)
			{
				angle = Vector2.Angle(lastInputMove.normalized, rotationQueue.Peek());

				if (Vector3.Cross(lastInputMove.normalized, rotationQueue.Peek()).z < 0)
					angle = -angle;

				angle = Mathf.Clamp(angle, -90f, 90f);
			}
			disc.spinAngle = angle;

			metadata.SpinAngle += Mathf.Abs(angle);

			// A golden disc throw carries no powerups; other throws copy every active powerup flag
			// onto the disc.
			if (HasGoldenDisc != HoldingGoldenDisc.IsHolding)
				disc.discPowerup = activePowerup;

			// Create a reference in GameManager
			Singleton<GameManager>.Instance.activeDiscs.Add(disc);

			// The third argument marks the thrown disc as the golden disc when the player is
			// holding it.
			disc.Init(false, false, (HasGoldenDisc == HoldingGoldenDisc.IsHolding));

			// Aim: slow down preparation
			character.anim.SetFloat("AttackSpeed", 1.75f);

			// Explosive
			if (EnumExt.HasPowerup(activePowerup, PowerupType.ExplosiveDisc) && !EnumExt.HasPowerup(activePowerup, PowerupType.MultiDisc) && HasGoldenDisc != HoldingGoldenDisc.IsHolding)
			{
				disc.grenadeInstance.gameObject.SetActive(true);
				disc.grenadeInstance.parentDisc = disc;
				disc.grenadeInstance.discOwner = this;
			}

			// Two discs play the left-hand throw; one, or any other count, plays the right-hand
			// throw.
			if (HasDiscs == 1)
			{
				character.anim.SetTrigger("ThrowRight");
			}
			else if (HasDiscs == 2)
			{
				character.anim.SetTrigger("ThrowLeft");
			}
			else
			{
				character.anim.SetTrigger("ThrowRight");
			}

			character.SetFacialExpression(FacialExpression.idle, 0.7f);

			// Throwing the golden disc moves the state to IsThrown, which keeps the player glow
			// and stops the charging sound.
			if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
				HasGoldenDisc = HoldingGoldenDisc.IsThrown;

			HasDiscs--;

			if (!Singleton<LevelManager>.Instance.level.isTutorialLevel)
				metadata.Throws++;

			Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/combat/throw", "aimPower", aimPower, disc.transform);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Drops one disc, or every held disc when dropAllDiscs is true, outward along dropDirection. A
	/// held golden disc leaves as the first drop.
	/// </summary>
	private void DropDisc(Vector3 dropDirection, bool dropAllDiscs = true)
	{
		// Without discs in hand there is normally nothing to drop; a golden disc holder with zero
		// discs still drops one (and logs it).
		if (HasDiscs == 0 && HasGoldenDisc != HoldingGoldenDisc.IsHolding)
			return;
		else if (HasDiscs == 0 && HasGoldenDisc == HoldingGoldenDisc.IsHolding)
			Debug.Log(character.name + " should not drop golden disc because they are not holding any discs! How did this happen?");

		// Dropping all of two discs rotates the direction by -15° first and +30° after each drop,
		// so they fan out at -15° and +15°.
		float numToDrop = 1f;
		if (dropAllDiscs)
		{
			if (HasDiscs > 1)
			{
				dropDirection = VectorExt.RotatePointAroundPivot(dropDirection, Vector3.zero, new Vector3(0, 0, -15));
				numToDrop = HasDiscs;
			}
		}

		for (int i = 0; i < numToDrop; ++i)
		{
			// Find out if the projectile will collider into something on the way out
			float dropDistance = discSpawnDistance;

			// A cast from just behind the player limits the drop distance to stop 0.25 short of
			// any obstacle hit.
			RaycastHit2D spawnHit = Physics2D.CircleCast(transform.position - dropDirection.normalized * 0.1f, discPrefab.GetComponent<CircleCollider2D>().radius * discPrefab.transform.lossyScale.x, dropDirection.normalized, discSpawnDistance, discPrefab.GetComponent<Disc>().obstacleLayer);
			if (spawnHit)
			{
				dropDistance = (spawnHit.centroid - (Vector2)transform.position).magnitude - 0.25f;
			}

			var newDisc = Singleton<GameManager>.Instance.discPrefab.Spawn(transform.position + new Vector3(0, 0, -0.75f) + dropDirection.normalized * dropDistance, Quaternion.Euler(dropDirection.normalized));
			newDisc.DiscOwner = this;
			newDisc.throwDirection = dropDirection;
			newDisc.aimPower = 0f;
			newDisc.discPowerup = activePowerup;

			newDisc.Init(true, false, HasGoldenDisc == HoldingGoldenDisc.IsHolding);

			// Create a reference in GameManager
			Singleton<GameManager>.Instance.activeDiscs.Add(newDisc);

			// Aim: slow down preparation
			character.anim.SetFloat("AttackSpeed", 0.75f);

			if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
				HasGoldenDisc = HoldingGoldenDisc.IsDropped;

			HasDiscs--;

			// Turns the direction for the next disc in the fan.
			dropDirection = VectorExt.RotatePointAroundPivot(dropDirection, Vector3.zero, new Vector3(0, 0, 30));
		}
	}    

	/// <summary>
	/// Fires every thrown disc whose orbit is charged, the thrown golden disc included, and plays
	/// the disarm animation if any fired.
	/// </summary>
	public void TriggerDisc()
	{
		if (thrownDiscs.Count == 0 && thrownGoldenDisc == null)
			return;

		int numTriggered= 0;
		for (int i = 0; i < thrownDiscs.Count; ++i)
		{
			if (thrownDiscs[i].orbitIsCharged)
			{
				++metadata.OrbitalThrows;
				thrownDiscs[i].TriggerOrbiter();
				numTriggered++;
			}
		}

		if (HasGoldenDisc == HoldingGoldenDisc.IsThrown && thrownGoldenDisc != null && thrownGoldenDisc.orbitIsCharged)
		{
			++metadata.OrbitalThrows;
			thrownGoldenDisc.TriggerOrbiter();
			numTriggered++;
		}

		if (numTriggered > 0)
		{
			character.anim.SetTrigger("AttackDisarm");
			character.SetFacialExpression(FacialExpression.aggressive, 0.7f);
		}
	}

	/// <summary>
	/// Called every frame the throw button is held. It builds aim time when discs are in hand; with
	/// nothing to aim but discs out, it charges retrieval instead.
	/// </summary>
	public override void Aim()
	{
		if (Singleton<SettingsManager>.Instance.MatchSettings.canThrowDiscs == false)
			return;

		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
				return;
		}

        BreakDisguise();
		
		// Aiming only builds up with a disc in hand, no retrieve charge and no ice.
		if (HasDiscs > 0 && retrieveCharge == 0 && !IsFrozen)
			aimTimer += Time.deltaTime * timeScaler;

		// Update aim power meter
		base.Aim();

		// Particle effects
		if (aimTimer >= aimStartTime)
		{
			// TimeAiming counts frames past aimStartTime. Vibration starts at aimDuration to show
			// a full charge.
			metadata.TimeAiming += Time.deltaTime;
			if (!IsAiming)
			{
				character.SetFacialExpression(FacialExpression.focus, 0.7f);

				// Update power aim assistant colors
				if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
				{
                    aimAssistantRenderer.material.color = Singleton<GameManager>.Instance.goldenDiscColor.SetAlpha(0f);
				}
			}
			if (aimTimer >= aimDuration)
				playerInput.StartVibration(0.1f, 0f);
		}

		// Retrieval only starts when no aiming has happened. It needs thrown discs and a free
		// hand, counting pending discs; returning here skips the cleanup below.
		if (aimTimer == 0 && !IsDashing && !isLunging)
		{            
			if (Singleton<SettingsManager>.Instance.MatchSettings.canRetrieveDiscs || EnumExt.HasPowerup(activePowerup, PowerupType.ControlledDisc))
			{
				// Handle retrieve animation
				if (thrownDiscs.Count > 0 && (HasDiscs + pendingDiscs < 2))
				{
					// Charge stops growing at 1.4.
					if (retrieveCharge < 1.4)
						retrieveCharge += (Time.deltaTime / retrieveChargeDuration) * timeScaler;

					metadata.TimeRetrieving += Time.deltaTime;
					character.SetFacialExpression(FacialExpression.retrieving, 0.7f);
					return;
				}
			}
		}

		// Stop retrieve animation
		if (Singleton<SettingsManager>.Instance.MatchSettings.canRetrieveDiscs || EnumExt.HasPowerup(activePowerup, PowerupType.ControlledDisc))
		{
			// Retrieval is cancelled when nothing is out or the hands are full. The held throw
			// input is marked blocked and released so it does not turn into a throw.
			if (thrownDiscs.Count == 0 || (HasDiscs + pendingDiscs) > 1)
			{
				if (retrieveCharge > 0)
				{
					retrieveCharge = 0;

					if (playerInput.inputThrowHeld)
					{
						playerInput.inputThrowIsBlocked = true;
						playerInput.inputThrowHeld = false;
					}

					character.SetFacialExpression(FacialExpression.idle, 0.7f);
				}
			}
		}
	}

	/// <summary>
	/// Ends aiming, clears the spin history and blocks the held throw input. Any retrieval is
	/// cancelled with a face that shows whether the player is disarmed.
	/// </summary>
	public override void StopAiming()
	{
		if (IsAiming)
		{
			playerInput.StopVibration();
		}

		base.StopAiming();
		rotationQueue.Clear();

		// Block the throw control for a bit
		if (playerInput.inputThrowHeld)
		{
			playerInput.inputThrowIsBlocked = true;
			playerInput.inputThrowHeld = false;
		}

		// Stop retrieve animation
		if (retrieveCharge > 0)
		{
			if (IsDisarmed)
				character.SetFacialExpression(FacialExpression.worried, 0.7f);
			else
				character.SetFacialExpression(FacialExpression.idle, 0.7f);

			retrieveCharge = 0;
		}
	}

	/// <summary>
	/// Turns off the retrieve visuals and vibration, and clears the charge. Update calls this every
	/// frame when no retrieve is in progress.
	/// </summary>
	private void StopRetrieve()
	{
		if (retrievePFX.activeSelf)
		{
			character.anim.SetBool("IsRetrieving", false);
			retrievePFX.SetActive(false);
			controlledPFX.SetActive(false);
			playerInput.StopVibration();
		}

		if (retrieveCharge > 0)
		{
			character.anim.SetBool("IsRetrieving", false);
			playerInput.StopVibration();
			retrieveCharge = 0;
		}
	}

	/// <summary>
	/// Moves the player to one of their thrown discs when TeleportDisc is active. Returns true when
	/// the dash input was used for it.
	/// </summary>
	public bool Teleport()
	{
		if (thrownDiscs.Count == 0 || !EnumExt.HasPowerup(activePowerup, PowerupType.TeleportDisc))
			return false;

		// Get a random thrown disc                    
		Disc teleportHere = thrownDiscs[UnityEngine.Random.Range(0, thrownDiscs.Count)];

		// Exit if I have already teleported there
		if ((transform.position - teleportHere.transform.position).magnitude < physicsColliderRadius * 3f && IsInLineOfSight(teleportHere.transform.position))
		{
			// Already standing next to the chosen disc, within three collider radii and in line of
			// sight: counts as teleported without moving, so no dash happens.
			return true;
		}

		// Exit if teleport destination is on a hazard or disc is drilling
		if (IsPositionOverHazard(teleportHere.transform.position) || teleportHere.isDrilling)
		{
			// return if there are no other discs to try
			if (thrownDiscs.Count == 1)
				return false;

			// The random pick is on a hazard or drilling, so the first disc in the list that is
			// off hazards, not squished and not drilling is used. Without one, no teleport.
			bool safeDiscAvailable = false;
			for (int i = 0; i < thrownDiscs.Count; ++i)
			{
				if (!IsPositionOverHazard(thrownDiscs[i].transform.position) && thrownDiscs[i].movement != Projectile.Movement.Squished && !thrownDiscs[i].isDrilling)
				{
					teleportHere = thrownDiscs[i];
					safeDiscAvailable = true;
					break;
				}
			}

			// exit if no other disc is safe
			if (!safeDiscAvailable)
				return false;
		}

		// Check if teleporting me would kill another player, and kill them
		int overlaps = Physics2D.OverlapCircleNonAlloc(teleportHere.transform.position, physicsColliderRadius + 0.01f, teleportDestColliders, playerLayer);
		// Any other player overlapping the destination is telefragged. They are credited to this
		// player, as a golden disc kill if the disc is golden.
		for (int i = 0; i < overlaps; i++)
		{
			if (teleportDestColliders[i].gameObject != this.gameObject)
			{
				teleportDestColliders[i].GetComponent<Player>().SetKiller(this, teleportHere.IsGoldenDisc ? KillerType.GoldenDisc : KillerType.Push);
				teleportDestColliders[i].GetComponent<Player>().Die(Actor.DeathType.telefrag);
			}
		}

		// Activate or remove other effecting powerups
		if (!EnumExt.HasPowerup(teleportHere.discPowerup, PowerupType.ExplosiveDisc))
		{
			// A normal disc becomes pickable and is collected further down. An explosive disc
			// blows up instead.
			teleportHere.canCollideWithOwner = true;
			teleportHere.canBePickedUp = true;
		}
		else
		{
			// Detonating a mini disc with a pending respawn restarts the respawn: the slot is
			// released and one disc is scheduled again after 1.5 seconds.
			teleportHere.Explode(0.25f);
			if (teleportHere.isMiniDisc && pendingDiscs > 0)
			{
				StopCoroutine(respawnDiscRoutine);
				pendingDiscs--;
				RespawnDisc(1.5f, 1);
			}
		}

		dustTrail.Stop();
		if (moveFasterPFX.gameObject.activeSelf)
			moveFasterPFX.Stop();
		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Teleport, transform.position, character.Color);

		// Position Move
		transform.SetParent(null, true);
		// Interpolation history is cleared before and after the jump so the rendered player does
		// not slide across the map.
		interpolatedTransform.ForgetPreviousTransforms();
		transform.position = new Vector3(teleportHere.transform.position.x, teleportHere.transform.position.y, transform.position.z);
		interpolatedTransform.ForgetPreviousTransforms();

		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.TeleportExit, transform.position, character.Color);

		dustTrail.Play();
		if (moveFasterPFX.gameObject.activeSelf)
			moveFasterPFX.Play();

		if (EnumExt.HasPowerup(activePowerup, PowerupType.FireDisc))
		{
			Singleton<CellManager>.Instance.ExtinguishCellsAt(transform.position, CellManager.CellType.Fire, true, 10);
		}

		if (EnumExt.HasPowerup(activePowerup, PowerupType.SlimeDisc))
		{
			Singleton<CellManager>.Instance.ExtinguishCellsAt(transform.position, CellManager.CellType.Ice, true, 10);
		}

		// Mini discs are counted toward a full disc; other discs go straight into the hand.
		if (teleportHere.canBePickedUp)
		{
			if (teleportHere.isMiniDisc)
				PickUpMiniDisc(teleportHere.GetComponent<Collider2D>());
			else
				PickUpDisc(teleportHere.GetComponent<Collider2D>());
		}

		BreakDisguise();
		StopRetrieve();

		if (IsInManhole)
			FinishExitingManhole();

		character.anim.SetTrigger("Teleport");

		// A teleport during a dash ends the dash.
		if (IsDashing)
		{
			dashTrail.Stop();
			StopDash(true, false);
		}

		illuminatePFX.Play();
		attackCooldownTimer = 0;
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/teleport", transform.position);
		metadata.Teleports++;

		if (isWading)
			NotifyPlantsOfDeath();

		// Update uses this timestamp to leave the teleport jump out of fire-extinguish distance.
		lastTeleportTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;
		return true;
	}

	/// <summary>
	/// True if any thrown disc is not over a hazard; false when nothing is thrown.
	/// </summary>
	public bool IsItSafeToTeleport()
	{
		if (thrownDiscs.Count > 0)
		{
			for (int i = 0; i < thrownDiscs.Count; ++i)
			{
				if (!IsPositionOverHazard(thrownDiscs[i].transform.position))
					return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Entering a manhole breaks the disguise and puts out fire with a burst of steam.
	/// </summary>
	protected override void EnterManhole(Manhole manhole)
	{
		BreakDisguise();

		if (isOnFire)
		{
			ToggleFire(false);
			Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SteamBurst, transform.position);
		}

		base.EnterManhole(manhole);
	}

	/// <summary>
	/// The pickup collider, and the shield collider if shielded, come back when the player leaves
	/// the manhole.
	/// </summary>
	protected override void ExitManhole(Manhole manhole)
	{
		base.ExitManhole(manhole);

		pickupCollider.enabled = true;
		if (IsShielded)
			shieldCollider.enabled = true;

		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ExitManhole, (Vector2)transform.position, character.Color);
	}

	/// <summary>
	/// One button for everything: a hider cycles disguises, a frozen player chips out of the ice,
	/// an armed player does a melee swing and an unarmed player lunges to disarm. Returns whether
	/// an action happened.
	/// </summary>
	public override bool Attack()
	{
		// Hiders cannot attack; the button cycles their disguise and always reports success.
		if (IsHider)
		{
			SwitchDisguise();
			return true;
		}

		if (!IsStunned && !isShowingOff && !IsAiming && !IsInManhole && (attacksLeft > 0 || !HasWeapon() && CanDisarm()))
		{
			BreakDisguise();

			// While frozen, an attack chips at the ice and does nothing else.
			if (IsFrozen)
			{
				// Break away from Frozen block, a lot faster if having speed powerup
				ChipOutOfFrozen();
				return true;
			}
			else if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls) && Physics2D.OverlapCircle(transform.position, 0.3f, obstacleLayer))
			{
				// No swinging from inside a wall while dashing through walls.
				return false;
			}
			else if (HasWeapon())
			{
				// A seeker's melee also uses up a guess.
				if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && Singleton<SettingsManager>.Instance.limitSeekAttempts)
				{
					if (seekAttemptsRemaining > 0)
					{
						--seekAttemptsRemaining;
						Singleton<GameManager>.Instance.OnSeekAttempted(seekAttemptsRemaining);
					}
					else
						return false;
				}

				StopRetrieve();

				// The trail is scaled from the defaults taken in Start so it matches the player's
				// time scale.
				ParticleSystem.MainModule trailRightMain = meleeTrailRight.main;
				trailRightMain.startLifetime = meleeTrailDefaultLifetime * 1f / timeScaler;
				trailRightMain.startDelay = meleeTrailDefaultDelay * 1f / timeScaler;

				// One attack left plays the right trail, two play the left.
				if (attacksLeft == 1)
				{
					meleeTrailRight.Play();
				}
				else if (attacksLeft == 2)
				{
					meleeTrailLeft.Play();
				}
				
				// Reset disarm
				disarmsLeft = 0;

				//Attack!
				base.Attack();

				Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/melee", transform.position);
				return true;
			}
			else
			{
				// Disarm!
				if (!IsFrozen)
				{
					// Cooldown and variables
					base.Attack();
					// A disarm lunge shortens the lunge cooldown by 15% and uses up both the
					// disarm and the remaining attacks.
					lungeCooldownTimer *= 0.85f;					
					IsDisarming = true;
					disarmsLeft--;
					attacksLeft = 0;
					Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/disarm", transform.position);
					return true;
				}
				else
				{
					// Mod cooldowns with speed powerup
					if (EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster))
					{
						// A frozen player with MoveFaster who cannot disarm gets shorter cooldowns
						// and a faster attack animation, so chipping out goes quicker.
						attackCooldownTimer = attackCooldownDuration * 0.66f;
						lungeCooldownTimer = lungeCooldownDuration * 0.66f;
						character.anim.SetFloat("AttackSpeed", 1.5f);
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// In Hide and Seek only seekers in the seeking phase count as armed.
	/// </summary>
	protected override bool HasWeapon()
	{
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
				return false;
		}

		return HasDiscs > 0;
    }

	/// <summary>
	/// In Hide and Seek, disarming follows the same phase rule as weapons.
	/// </summary>
	protected override bool CanDisarm()
	{
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
				return false;
		}

		return disarmsLeft > 0;
    }

	/// <summary>
	/// A melee kill vibrates the controller and counts toward kill streaks.
	/// </summary>
	protected override void GetNotifiedOfSuccessfulMeleeKill()
	{
		playerInput.StartVibration(0.7f, 0.3f);
		base.GetNotifiedOfSuccessfulMeleeKill();
		RecordKill();
	}

	/// <summary>
	/// Checks every player on the same team, this one included, for a kill within the window.
	/// </summary>
	public bool HasTeammateKilledRecently(float withinSeconds)
	{
		foreach (Player player in Singleton<GameManager>.Instance.players)
		{
			if (player.team == team)
            {
				if (Singleton<TimeKeeper>.Instance.TimeSince(player.timeOfLastKill) <= withinSeconds)
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts kills in a streak and announces double, triple and multi kills. Hide and Seek kills
	/// are not counted.
	/// </summary>
	public void RecordKill()
	{
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
			return;

		// A gap over recentKillMaxTime since the last kill restarts the streak.
		if (Singleton<TimeKeeper>.Instance.TimeSince(timeOfLastKill) > recentKillMaxTime)
			numRecentKills = 0;

		timeOfLastKill = Singleton<TimeKeeper>.Instance.CurrentTime;
		numRecentKills++;

		// Only the best streak is kept: the third kill turns the double into a triple, and the
		// fourth turns the triple into a multi kill. Each kill past four adds another multi kill.
		if (numRecentKills == 2)
		{
			metadata.DoubleKills++;
			alertBar.ShowAlert(AlertBar.AlertType.DoubleKill, 1.5f, 0.1f);
		}
		else if (numRecentKills == 3)
		{
			// The double counted at two kills is taken back so the streak counts once.
			metadata.DoubleKills--;
			metadata.TripleKills++;
			alertBar.ShowAlert(AlertBar.AlertType.TripleKill, 1.5f, 0.1f);
			Singleton<TimeKeeper>.Instance.FreezeFrame(0.2f);
		}
		else if (numRecentKills > 3)
		{
			if (numRecentKills == 4)
				metadata.TripleKills--;
			metadata.MultiKills++;
			alertBar.ShowAlert(AlertBar.AlertType.MultiKill, 1.5f, 0.1f);
			Singleton<TimeKeeper>.Instance.FreezeFrame(0.2f);
		}
	}

	/// <summary>
	/// The disarm ends when the melee timer runs out.
	/// </summary>
	protected override void CooldownAttack()
	{
		base.CooldownAttack();

		if (meleeTimer <= 0f)
			IsDisarming = false;
	}

	protected override void InterruptAttack()
	{
		base.InterruptAttack();
		IsDisarming = false;
	}
	
	/// <summary>
	/// Being disarmed ends the melee trail and drops one disc away from the attacker. Slow motion
	/// plays if the victim was armed and this is not a golden disc match, or the victim holds the
	/// golden disc.
	/// </summary>
	public override void GetDisarmed(Vector3 disarmDirection)
	{
		base.GetDisarmed(disarmDirection);
		StopMeleeTrail();

		if (HasWeapon())
		{
			// In golden disc matches, only disarming the holder gets slow motion.
			if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || HasGoldenDisc == HoldingGoldenDisc.IsHolding)
			{
				Singleton<TimeKeeper>.Instance.SlowMoEffect(0.25f, 0.1f, 0.2f);
			}
		}

		// Drop the held disc
		if (HasWeapon() && !IsFrozen)
		{
			DropDisc(disarmDirection.normalized * 1.5f, false);
			metadata.DisarmedByPlayers++;
        }
	}

	/// <summary>
	/// Golden disc holders, and players whose golden disc is thrown, get a fixed 1.125 second stun
	/// when disarmed.
	/// </summary>
	protected override float GetDisarmedStunDuration()
	{
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
		{
			if (HasGoldenDisc == HoldingGoldenDisc.IsHolding || HasGoldenDisc == HoldingGoldenDisc.IsThrown)
				return 1.125f;
		}
		
		return base.GetDisarmedStunDuration();
	}

	/// <summary>
	/// Any stun breaks the disguise and vibrates the controller.
	/// </summary>
	protected override void GetStunned(Vector3 disarmDirection, float stunDuration = 0.66f)
	{
		base.GetStunned(disarmDirection, stunDuration);
		BreakDisguise();
		playerInput.StartVibration(0.5f, 0.5f);
	}

	/// <summary>
	/// Being touched while dashing counts as a dodge even when no damage follows. A shield blocks
	/// everything else.
	/// </summary>
	public override void OnDamageColliderTriggered(Collider2D collider)
	{
		if (IsDashing)
		{
			++metadata.Dodges;
		}

		if (IsShielded)
			return;

		base.OnDamageColliderTriggered(collider);
	}

	/// <summary>
	/// Dashing through explosions counts as dodges; shields block lasting damage.
	/// </summary>
	public override void OnDamageColliderStay(Collider2D collider)
	{
		if (IsDashing)
		{
			if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFreeze") || collider.CompareTag("ExplosionFire"))
			{
				++metadata.Dodges;
			}
		}

		if (IsShielded)
			return;

		base.OnDamageColliderStay(collider);
	}

	/// <summary>
	/// Melee swings that meet projectiles, other swings, shields or switches add block statistics
	/// and feedback, then the base handles the hit.
	/// </summary>
	public override void OnMeleeColliderTriggered(Collider2D collider)
	{
		if (actorState == ActorState.Dead)
			return;

		// See if we are blocking a projectile
		if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile") && !deflectedColliders.Contains(collider))
		{
			// Wind melee trail
			FastForwardMeleeTrail();

			var projRef = collider.GetComponent<Projectile>();

			// Only discs in flight count as blocks. Dropped discs, and ones that started out
			// dropped, do not. A fully charged disc vibrates the controller more.
			if (projRef.movement != Projectile.Movement.Dropped && !projRef.projectileStartedDropped)
			{
				++metadata.Blocks;
				Singleton<AudioManager>.Instance.PlaySting();
				Disc myDisc = projRef as Disc;
				if (myDisc != null && myDisc.aimPower >= 1f)
					playerInput.StartVibration(0.2f, 0.1f);
				else
					playerInput.StartVibration(0.1f, 0.05f);
			}
		}
		else if (collider.CompareTag("MeleeCollider"))
		{
			// Is there an obstacle between me and the person slashing
			if (Physics2D.Raycast(transform.position, (collider.transform.position - transform.position).normalized, (collider.transform.position - transform.position).magnitude, obstacleLayer))
				return;

			++metadata.Blocks;
			Singleton<AudioManager>.Instance.PlaySting();
			playerInput.StartVibration(0.4f, 0.15f);
			FastForwardMeleeTrail();

			// Both swings in a clash get this callback. Only the player with the higher playerID,
			// or the one clashing with a player-less actor, draws the impact line and shakes the
			// camera, so the effect happens once.
			if (((collider.transform.parent.GetComponent<Actor>()) as Player == null) || ((collider.transform.parent.GetComponent<Actor>()) as Player).playerID < playerID)
			{
				CreateImpactLine(collider.transform.position);
				Singleton<Camera3D>.Instance.Shake(0.5f, 0.4f);

				// The freeze frame only happens when fewer than three opponents are left standing.
				if (Singleton<GameManager>.Instance.OpponentsLeftStandingNow(true) < 3)
					Singleton<TimeKeeper>.Instance.FreezeFrame(0.2f);
			}
		}
		else if (collider.CompareTag("ShieldCollider"))
		{
			FastForwardMeleeTrail();
		}

		else if (collider.CompareTag("Switch"))
		{
			FlipSwitch(collider);
		}

		base.OnMeleeColliderTriggered(collider);
	}

	/// <summary>
	/// A block moves the melee trail forward to 0.125 seconds into its playback so it looks cut
	/// short. Only the right trail is checked when both play.
	/// </summary>
	private void FastForwardMeleeTrail()
	{
		if (meleeTrailRight.isPlaying)
		{
			ParticleSystem.MainModule trailRightMain = meleeTrailRight.main;
			if (meleeTrailRight.time < 0.125f)
			{
				meleeTrailRight.Simulate(0.125f);
				meleeTrailRight.Play();
			}
		}
		else if (meleeTrailLeft.isPlaying)
		{
			ParticleSystem.MainModule trailLeftMain = meleeTrailLeft.main;
			if (meleeTrailLeft.time < 0.125f)
			{
				meleeTrailLeft.Simulate(0.125f);
				meleeTrailLeft.Play();
			}
		}
	}

	protected void StopMeleeTrail()
	{
		meleeTrailLeft.Stop();
		meleeTrailRight.Stop();
	}

	/// <summary>
	/// A successful disarm on another player, not dashing, invulnerable or shielded, ends this
	/// player's attack after a delay, starts the full cooldown and halves their speed.
	/// </summary>
	public void OnDisarmColliderTriggered(Collider2D collider)
	{
		if (collider.CompareTag("Switch"))
		{
			FlipSwitch(collider);
		}
		else if (collider.CompareTag("Player"))
		{
			// Player is being disarmed
			if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
				return;

			Actor victimActor = collider.GetComponent<Actor>();
			if (victimActor != null && !victimActor.IsDashing && !victimActor.IsInvulnerable && actorState != ActorState.Dead)
			{
				Player victimPlayer = victimActor as Player;
				if (victimPlayer != null && victimPlayer.IsShielded)
					return;

				StartCoroutine(InterruptAttackDelayed());
				meleeTimer = 0;
				isCoolingAttack = true;
				attackCooldownTimer = attackCooldownDuration;

				velocity *= 0.5f;

				playerInput.StartVibration(0.5f, 0.3f);
				++metadata.PlayersDisarmed;
			}
		}
	}

	/// <summary>
	/// Hitting a switch cancels the lunge and adds a bounce: the velocity is reflected about the
	/// direction to the switch at 1.5× and scaled by slideFactor.
	/// </summary>
	private void FlipSwitch(Collider2D collider)
	{
		playerInput.StartVibration(0.4f, 0.15f);

		StopLunge(true);
		velocity += Vector2.Reflect(velocity * 1.5f, (collider.transform.position - transform.position).normalized) * slideFactor;
	}

	/// <summary>
	/// Handles hits on the shield bubble. Projectiles and melee pop it and push the player back
	/// harder when the attacker's time scale differs.
	/// </summary>
	public void OnShieldColliderTriggered(Collider2D collider)
	{
		if (IsDashing)
			return;

		// While swinging, a disc in front of the player was knocked away by the player's own
		// swing, so it is ignored.
		if (IsAttacking)
		{
			// If I am in this position because of my disc deflecting, then this is not a valid collision (because I am actually swinging outwards)
			if (Vector3.Dot((collider.transform.position - transform.position).normalized, transform.up) > 0)
			{
				Debug.Log("Disc must have been deflected by melee collider, rejecting collision");
				return;
			}
		}

		// shield was stabbed
		if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
		{
			// Read the projectiles attributes
			Projectile projRef = collider.GetComponent<Projectile>();

			// Only works with other players & Opponents & same discID signature
			if ((projRef.owner != this) && (Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire || Singleton<GameManager>.Instance.AreOpponents(projRef.owner, this)))
			{
				// Only projectiles of other players count, and only when friendly fire is on or
				// the owner is an opponent.
				Disc discRef = projRef as Disc;

				if (discRef != null)
				{
					SetKiller(discRef.owner, discRef.IsGoldenDisc ? KillerType.GoldenDisc : KillerType.Disc, 1.5f);
				}

				// Shield is lost
				ShieldTakesDamage();

				//Create effects 
				Vector2 normal = (collider.transform.position - transform.position).normalized;
				// The ricochet effect is placed 2.5 units out along the hit normal and turned so
				// its up axis points along it.
				float rot = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90.0f;
				Vector2 shieldPos = (Vector2)transform.position + normal * 2.5f;
				Singleton<GameManager>.Instance.newVFXRico = Singleton<GameManager>.Instance.VFXRico.Spawn(new Vector3(shieldPos.x, shieldPos.y, 0f), Quaternion.AngleAxis(rot, Vector3.forward));
				Singleton<GameManager>.Instance.newVFXRico.Emit(character.Color, 90f);

				// Stop aiming
				StopAiming();
				velocity = Vector3.zero;

				// Work out an interpolated time scale between our time frames and theirs
				float combinedTimeScale = Mathf.Max(1f / timeScaler * projRef.timeScaler, 1f / projRef.timeScaler * timeScaler);

				// Stabbed with disc
				if (discRef != null && discRef.aimPower >= 1f)
				{
					// Send out normal disc package					
					Singleton<Camera3D>.Instance.Shake(0.25f, 0.25f);
					// A fully charged disc bounces the player off the shield and pushes them away
					// by 1.2× the relative velocity, with a 0.75 second stun.
					velocity = Vector2.Reflect(velocityStored, (collider.transform.position - transform.position).normalized) * bounciness;
					Vector2 pushBack = -(velocityStored - projRef.velocityStored) * 1.2f * combinedTimeScale;
					StartPushback(pushBack, 0.2f, 0.75f);

					// Hit pause
					playerInput.StartVibration(0.4f, 0.15f);
					if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || HasGoldenDisc == HoldingGoldenDisc.IsHolding)
					{
						Singleton<TimeKeeper>.Instance.SlowMoEffect(0.25f, 0.1f, 0.2f);
					}
				}
				else
				{
					// Stabbed with other projectile
					StartPushback(projRef.velocityStored * combinedTimeScale, 0.4f, IsStunned ? 0f : 0.2f);
					playerInput.StartVibration(0.2f, 0.1f);
				}
			}
		}

		else if (collider.CompareTag("MeleeCollider"))
		{
			// Is there an obstacle between me and the person slashing
			if (Physics2D.Raycast(transform.position, (collider.transform.position - transform.position).normalized, (collider.transform.position - transform.position).magnitude, obstacleLayer))
				return;

			StopAiming();
			velocity = Vector3.zero;
			Actor colliderActor = collider.transform.parent.GetComponent<Actor>();
			// Takes the larger of the two time-scale ratios, so it is at least 1. Example: scales
			// 1 and 1.5 give 1.5 either way round, so any mismatch makes the push stronger.
			float combinedTimeScale = Mathf.Max(1f / timeScaler * colliderActor.timeScaler, 1f / colliderActor.timeScaler * timeScaler);
			Player colliderPlayer = colliderActor as Player;
			if (colliderPlayer != null)
			{
				SetKiller(colliderPlayer, KillerType.Melee, 1.5f);
			}
			ShieldTakesDamage();
			// Melee on the shield pushes the player 60 units away from the attacker, stunning for
			// 0.325 seconds unless already stunned.
			StartPushback((Vector2)((-(collider.transform.position - transform.position).normalized) * 60f * combinedTimeScale), 0.3f, IsStunned ? 0 : 0.325f);

			// Hit pause
			playerInput.StartVibration(0.2f, 0.1f);
		}
	}

	/// <summary>
	/// Explosions touching the shield push the player back 40 × timeScaler, pop the shield and
	/// blame the explosion's owner.
	/// </summary>
	public void OnShieldColliderStay(Collider2D collider)
	{
		if (!IsDashing && !IsInvulnerable && IsShielded)
		{
			if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFreeze") || collider.CompareTag("ExplosionFire"))
			{
				velocity = Vector2.zero;
				StartPushback(((Vector2)((transform.position - collider.transform.position).normalized * 40f * timeScaler)), 0.5f, 0.6f);
				ShieldTakesDamage();
				SetKiller(collider.GetComponent<Explosion>().owner, KillerType.Explosion, 1.5f);
			}
		}
	}

	/// <summary>
	/// Each hit gives 0.85 seconds of blinking invulnerability and uses a hit. At zero hits the
	/// shield is removed.
	/// </summary>
	public void ShieldTakesDamage()
	{
		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ShieldPop, transform.position, character.Color);
		StartCoroutine(TemporaryInvulnerability(0.85f));
		shieldHitsLeft--;
		if (shieldHitsLeft <= 0)
		{
			Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_off", gameObject);
			StopShield();
		}
	}

	private IEnumerator ShieldTakesDamageDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		ShieldTakesDamage();
	}

	/// <summary>
	/// Decides whether a touched disc is picked up. Own discs need a free hand, unless golden, and
	/// a disc that can hit its owner. A teammate's disc can be caught with knockback. A dropped
	/// opponent disc can be stolen.
	/// </summary>
	public override void OnPickupColliderTriggered(Collider2D collider)
	{
		base.OnPickupColliderTriggered(collider);
		if (collider.CompareTag("Disc"))
		{
			// A full player cannot pick up their own disc unless it is the golden disc; mini discs
			// go to PickUpMiniDisc.
			Disc pickedupDisc = collider.GetComponent<Disc>();

			// Pick up your own disc
			if (pickedupDisc.DiscOwner == this)
			{
				//No pick up if holding 2 discs, or if you cannot catch it yet
				if (HasDiscs + pendingDiscs > 1 && !pickedupDisc.IsGoldenDisc)
					return;

				else if (pickedupDisc.canCollideWithOwner == false)
					return;
                
                else if (pickedupDisc.isMiniDisc)
					PickUpMiniDisc(collider);
				else
				{
					PickUpDisc(collider);

					if (pickedupDisc.movement != Projectile.Movement.Dropped)
						++metadata.DiscsCaught;
				}
			}
			// Pick up a teammates disc
			else if (!Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire && Singleton<SettingsManager>.Instance.MatchSettings.canCatchTeammatesDiscs && Singleton<GameManager>.Instance.AreOpponents(pickedupDisc.DiscOwner, this) == false)
			{
				// Catching a teammate's moving disc pushes the catcher with the disc's velocity,
				// 50 units away from it if slower than 1, and blames the teammate for a short
				// time.
				if (pickedupDisc.DiscOwner != this && Singleton<SettingsManager>.Instance.MatchSettings.canCatchTeammatesDiscs && Singleton<GameManager>.Instance.AreOpponents(pickedupDisc.DiscOwner, this) == false)
				{
					if (pickedupDisc.movement != Projectile.Movement.Dropped && pickedupDisc.movement != Projectile.Movement.Squished)
					{
						float combinedTimeScale = Mathf.Max(1f / timeScaler * pickedupDisc.timeScaler, 1f / pickedupDisc.timeScaler * timeScaler);
						Vector2 pushBack = pickedupDisc.velocityStored * combinedTimeScale;
						if (pushBack.magnitude < 1f)
							pushBack = (Vector2)((transform.position - collider.transform.position).normalized * 50f);
						SetKiller(pickedupDisc.owner, KillerType.Disc, 1);
						StartPushback(pushBack, 0.2f, 0f);
					}

					// Am I already full? Don't pick up anything
					if (HasDiscs + pendingDiscs > 1 || pickedupDisc.isMiniDisc)
						return;

					// Particle colour is the player's colour darkened by 0.2. The hand is chosen
					// as in PickUpDisc: left when one disc is already held or pending.
					HSBColor discColor = HSBColor.FromColor(character.Color);

					discColor.b -= 0.2f;

					Color tempColor = HSBColor.ToColor(discColor);

					Transform discTransform;

					if (HasDiscs + pendingDiscs == 1)
						discTransform = character.leftDisc.transform;
					else
						discTransform = character.rightDisc.transform;

					Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, discTransform.position, tempColor, discTransform);

					PickUpDisc(collider);

					if (pickedupDisc.movement != Projectile.Movement.Dropped)
						++metadata.DiscsCaught;
				}
			}
			// Pick up a dropped disc thrown by another player
			else if (Singleton<SettingsManager>.Instance.MatchSettings.canStealOpponentDiscs || pickedupDisc.DiscOwner == null || (!Singleton<GameManager>.Instance.AreOpponents(pickedupDisc.DiscOwner, this) && Singleton<SettingsManager>.Instance.teamMatch))
			{
				// Only dropped full-size discs can be stolen.
				if (pickedupDisc.movement == Projectile.Movement.Dropped && pickedupDisc.isMiniDisc == false)
				{
					PickUpDisc(collider);
					metadata.DiscsStolen++;
				}
			}
		}
	}

	/// <summary>
	/// Powerups are collected while overlapping. Discs re-run the pickup rules every stay frame, so
	/// one that becomes catchable while touching is picked up.
	/// </summary>
	public void OnPickupColliderStay(Collider2D hit)
	{
		if (hit.CompareTag("Powerup"))
		{
			// Handle powerup clips                   
			if (actorState != ActorState.Dead)
			{
				Powerup collectedPowerup = hit.GetComponent<Powerup>();
				if (collectedPowerup.powerupState != Powerup.PowerupState.Collected)
					CollectPowerup(collectedPowerup);
			}
		}
		else if (hit.CompareTag("Disc"))
		{
			OnPickupColliderTriggered(hit);
		}
	}

	/// <summary>
	/// Puts a disc in hand. A null collider means a freshly spawned disc, used by respawns,
	/// ExtraDisc and swaps. Otherwise the disc on the collider is collected, with golden disc
	/// handling and knockback. The count is capped at two and pending discs are trimmed to fit.
	/// </summary>
	public void PickUpDisc(Collider2D collider)
	{
		// Dead players, and falling players past the grace period, pick up nothing.
		if (actorState == ActorState.Dead || (actorState == ActorState.Falling && fallTimer > fallAffordance))
			return;

		Disc pickedUpDisc = null;
		if(collider != null)
        {
			pickedUpDisc = collider.GetComponent<Disc>();

			JiggleDisguise();
		}

		if (pickedUpDisc != null)
		{
			if (pickedUpDisc.canBePickedUp == false)
				return;

			// Golden disc status
			if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
			{
				// Holding golden boomerang
				if (pickedUpDisc.IsGoldenDisc)
				{
					// Golden disc rules:
					// You can hold it as long as you want
					// Holding it doesnt increase your disc count. It is instead an additional weapon added onto a max of 2
					if (HasGoldenDisc == HoldingGoldenDisc.No || HasGoldenDisc == HoldingGoldenDisc.IsDropped)
						PushBackNearbyPlayersAndDiscs();

					// Only one player can hold the golden disc, so the others are set to No.
					for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
                    {
						if (Singleton<GameManager>.Instance.players[i] != this)
							Singleton<GameManager>.Instance.players[i].HasGoldenDisc = HoldingGoldenDisc.No;
					}

					// If I wasn't holding a disc just before, then I didn't have a disc reserve when I caught the golden disc
					if (pickedUpDisc.DiscOwner != this || HasDiscs > 1)
					{
						// The golden disc gives no extra hand slot. With the increment below: own
						// golden disc with 2 in hand gives 2→1→2, another player's golden disc
						// with 0 in hand gives 0→0→1, own golden disc with 1 in hand gives 1→2.
						HasDiscs = Mathf.Max(0, HasDiscs - 1);
					}
					HasGoldenDisc = HoldingGoldenDisc.IsHolding;
					character.SetFacialExpression(FacialExpression.happy, 0.7f);
				}
			}

			pickedUpDisc.GetPickedUp(false);
			Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/catch", transform.position);
		}

		// Start cooling down the attack, but before the animation is over let player have the option of throwing again
		isCoolingAttack = true;
		// The attack cooldown restarts briefly so a throw right after a catch is possible: 0.05
		// seconds with MoveFaster or discs in hand, else 0.1.
		attackCooldownTimer = EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster) || HasDiscs > 0 ? 0.05f : 0.1f;

		// If the projectile was just deflected, then it will have a temporary aim power bonus
		if (pickedUpDisc != null && pickedUpDisc.wasJustDeflected && pickedUpDisc.DiscOwner == this) 
        {
			// Catching your own disc just after it was deflected pushes the player back by 1.2×
			// the relative velocity, or 50 units away from the disc if that is under 1.
			float combinedTimeScale = Mathf.Max(1f / timeScaler * pickedUpDisc.timeScaler, 1f / pickedUpDisc.timeScaler * timeScaler);
			Vector2 pushBack = -(velocityStored - pickedUpDisc.velocityStored) * 1.2f * combinedTimeScale;
			if (pushBack.magnitude < 1f)
				pushBack = (Vector2)((transform.position - collider.transform.position).normalized * 50f);
			StartPushback(pushBack, 0.1f, 0.15f);
		}
		else if (Singleton<SettingsManager>.Instance.MatchSettings.discsHaveKnockback && pickedUpDisc != null && pickedUpDisc.aimPower > 0.15f && pickedUpDisc.DiscOwner == this)
		{
			float combinedTimeScale = Mathf.Max(1f / timeScaler * pickedUpDisc.timeScaler, 1f / pickedUpDisc.timeScaler * timeScaler);
			Vector2 pushBack = -(velocityStored - pickedUpDisc.velocityStored) * combinedTimeScale;
			if (pushBack.magnitude < 1f)
				pushBack = (Vector2)((transform.position - collider.transform.position).normalized * 50f);
			StartPushback(pushBack, 0.02f, 0f);
		}

		// Spawned discs darken the player's colour by 0.2 and play the spawn sound. Caught discs
		// use a fixed brightness of 0.2.
		HSBColor discColor = HSBColor.FromColor(character.Color);

		// A freshly spawned disc plays the spawn sound
		if (pickedUpDisc == null)
		{
			discColor.b -= 0.2f;
			Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/disc_spawn", transform.position);
		}
		else
			discColor.b = 0.2f;

		Color tempColor = HSBColor.ToColor(discColor);

		Transform discTransform;

		// Chosen before the count changes: with one disc held or pending, the new disc appears in
		// the left hand.
		if (HasDiscs + pendingDiscs == 1)
			discTransform = character.leftDisc.transform;
		else
			discTransform = character.rightDisc.transform;

		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, discTransform.position, tempColor, discTransform);

		// Never holds more than two. pendingDiscs is cut to the room left; example: 1 held and 1
		// pending becomes 2 held and 0 pending.
		if (HasDiscs < 2)
		{
			HasDiscs += 1;

			if (pendingDiscs > 0)
			{
				pendingDiscs = Mathf.Min(pendingDiscs, 2 - HasDiscs);
			}
		}

		CheckNumMiniDiscs();
        playerInput.StartVibration(0.7f, 0.1f);
    }
    
    /// <summary>
    /// Counts mini discs toward one full disc. Example with miniDiscsRequired 3: the first two
    /// raise the count to 1 and 2, and the third resets it and picks up a full disc. When the count
    /// is already at or past the requirement, only the display is cleared and the disc is not
    /// collected.
    /// </summary>
    public void PickUpMiniDisc(Collider2D disc)
	{
		if (!disc.GetComponent<Disc>().canBePickedUp)
			return;

		// Positioning, interpolation and collider
		if (miniDiscsCollected >= miniDiscsRequired)
		{
			character.SetMiniDiscs(0);
		}
		else if (miniDiscsCollected == miniDiscsRequired - 1)
		{
			miniDiscsCollected = 0;
			PickUpDisc(disc);

			// Particle from second disc
			Transform discTransform;
			if (HasDiscs == 2)
				discTransform = character.leftDisc.transform;
			else
				discTransform = character.rightDisc.transform;

			HSBColor discColor = HSBColor.FromColor(character.Color);

			discColor.b -= 0.2f;

			Color tempColor = HSBColor.ToColor(discColor);

			Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, discTransform.position, tempColor, discTransform);
		}
		else if (miniDiscsCollected < miniDiscsRequired - 1)
		{
			// The mini-disc display shows one past the held discs for the partial disc.
			character.SetMiniDiscs(_hasDiscs + 1);
			miniDiscsCollected++;

			disc.GetComponent<Disc>().GetPickedUp(false);
			playerInput.StartVibration(0.1f, 0.1f);
			Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/catch", transform.position);
		}
	}

	/// <summary>
	/// Shows the partial mini-disc slot only while collection has started and is not yet complete.
	/// </summary>
	private void CheckNumMiniDiscs()
	{
		if (miniDiscsCollected >= miniDiscsRequired || miniDiscsCollected == 0)
		{
			character.SetMiniDiscs(0);
			return;
		}        
		character.SetMiniDiscs(_hasDiscs + 1);
	}

	/// <summary>
	/// Moves one disc between teammates on contact: take from a teammate who has spare discs, or
	/// who is dead, or give to one with fewer. Returns true when a disc moved.
	/// </summary>
	public bool SwapDiscsWithOtherPlayer(Player otherPlayer)
	{
		if (Singleton<SettingsManager>.Instance.MatchSettings.canSwapDiscs == false || Singleton<SettingsManager>.Instance.teamMatch == false)
			return false;

		// Needs team matches with swapping on. Opponents, players inside the 0.5 second swap
		// lockout and invulnerable players cannot swap.
		if (Singleton<GameManager>.Instance.AreOpponents(otherPlayer, this) == true || HasJustSwappedDiscs || otherPlayer.HasJustSwappedDiscs || otherPlayer.IsInvulnerable || IsInvulnerable)
			return false;

		// Take discs if (I am in need of the discs && they have extra discs && they are not dead) OR if they are dead
		if (((otherPlayer.actorState == ActorState.Alive) && (otherPlayer.HasDiscs > HasDiscs) && (otherPlayer.HasDiscs > 1))
			|| ((otherPlayer.actorState == ActorState.Dead) && (HasDiscs + pendingDiscs < 2) && Singleton<SettingsManager>.Instance.MatchSettings.teamRevives)
			&& otherPlayer.HasDiscs == 2)
		{
			// Taking runs when the teammate is alive with more discs than this player and at least
			// two. It also runs when the teammate is dead, this player has room, team revives are
			// on and the teammate holds exactly two.
			HasJustSwappedDiscs = true;
			otherPlayer.HasJustSwappedDiscs = true;

			PickUpDisc(null);
			otherPlayer.HasDiscs--;

			otherPlayer.playerInput.StartVibration(0.7f, 0.1f);

			Debug.Log(character.name + " stole " + otherPlayer.character.name + "'s disc");
			return true;
		}
		//Donate discs if teammate needs it and you have spare ones
		else if ((otherPlayer.HasDiscs < HasDiscs) && (HasDiscs > 1) && (otherPlayer.actorState == ActorState.Alive))
		{
			// Giving runs when this player holds two or more and a living teammate holds fewer.
			Debug.Log(character.name + " donated disc to " + otherPlayer.character.name);
			HasJustSwappedDiscs = true;
			otherPlayer.HasJustSwappedDiscs = true;

			otherPlayer.PickUpDisc(null);
			HasDiscs--;

			playerInput.StartVibration(0.7f, 0.1f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears the swap lockout after the given time.
	/// </summary>
	private IEnumerator JustSwappedDiscsTimer(float duration = 0.5f)
	{
		yield return new WaitForSeconds(duration);
		HasJustSwappedDiscs = false;
	}

	/// <summary>
	/// Places one skull in the player's colour at the shadow, at most once every 0.3 seconds.
	/// </summary>
	public void EmitSkullParticle()
	{
		if (Singleton<TimeKeeper>.Instance.TimeSince(timeSinceLastSkullPFX) < skullPFXDelay)
			return;

		if (skullPFX != null)
		{
			skullPFX.Clear();
			skullPFX.transform.position = shadow.transform.position;
			var skullPFXMain = skullPFX.main;
			skullPFXMain.startColor = character.Color;
			skullPFX.Emit(1);
			timeSinceLastSkullPFX = Singleton<TimeKeeper>.Instance.CurrentTime;
		}
	}

	/// <summary>
	/// Used by Revive: players within 10 units with nothing blocking the line of sight are pushed
	/// away and blamed on this player. The strength falls off with distance; see
	/// PushBackNearbyPlayersAndDiscs.
	/// </summary>
	private void PushBackNearbyPlayers()
	{
		for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
		{
			if (Singleton<GameManager>.Instance.players[i] != this)
			{
				Vector2 pullVector = Singleton<GameManager>.Instance.players[i].transform.position - transform.position;

				if (pullVector.magnitude < goldenDiscPushbackRadius)
				{
					if (Physics2D.Raycast(transform.position, pullVector.normalized, pullVector.magnitude, obstacleLayer) == false)
					{
						// Strength is 25 × clamp01((10 - d/2)/10): 25 at the centre and about 12.5
						// at the edge.
						Singleton<GameManager>.Instance.players[i].StartPushback(pullVector.normalized * Mathf.Clamp01((goldenDiscPushbackRadius - pullVector.magnitude * 0.5f) / goldenDiscPushbackRadius) * 25, 0.2f);
						Singleton<GameManager>.Instance.players[i].SetKiller(this, KillerType.Push, 2);
					}
				}
			}
		}
	}

	/// <summary>
	/// Used on golden disc pickup and when a person takes over the player. Discs in range are
	/// knocked outward at 80, and players in range are pushed and stunned.
	/// </summary>
	private void PushBackNearbyPlayersAndDiscs()
	{
		for (int i = 0; i < Singleton<GameManager>.Instance.activeDiscs.Count; i++)
		{
			Vector2 pullVector = Singleton<GameManager>.Instance.activeDiscs[i].transform.position - transform.position;

			if (pullVector.magnitude < goldenDiscPushbackRadius)
			{
				if (Physics2D.Raycast(transform.position, pullVector.normalized, pullVector.magnitude, obstacleLayer) == false)
				{
					// Adds to the disc's velocity; it does not replace it.
					Singleton<GameManager>.Instance.activeDiscs[i].velocity += pullVector.normalized * 80;
				}
			}
		}

		for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
		{
			if (Singleton<GameManager>.Instance.players[i] != this)
			{
				Vector2 pullVector = Singleton<GameManager>.Instance.players[i].transform.position - transform.position;

				if (pullVector.magnitude < goldenDiscPushbackRadius)
				{
					if (Physics2D.Raycast(transform.position, pullVector.normalized, pullVector.magnitude, obstacleLayer) == false)
					{
						// Strength is 100 × clamp01((10 - d/2)/10). Example: a player 8 units away
						// gets 100 × 0.6 = 60. Players are blamed with the golden disc killer type
						// while this player holds it.
						Singleton<GameManager>.Instance.players[i].StartPushback(pullVector.normalized * Mathf.Clamp01((goldenDiscPushbackRadius - pullVector.magnitude * 0.5f) / goldenDiscPushbackRadius) * 100, 0.4f, 0.4f);
						Singleton<GameManager>.Instance.players[i].SetKiller(this, HasGoldenDisc == HoldingGoldenDisc.IsHolding ? KillerType.GoldenDisc : KillerType.Explosion, 1.5f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Called by a reviving teammate each physics step. The first call after zero shows the revive
	/// UI and starts its effects, and each call adds one fixed step of charge.
	/// </summary>
	public void AddReviveTime()
	{
		if (reviveTimer == 0 && actorState == ActorState.Dead)
		{
			reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
			revivingPFX.Play();
			reviveSFXInstance = Singleton<AudioManager>.Instance.PlayLooping("event:/combat/revive_charge", transform);
		}
		// The flag tells FixedUpdate that someone is still reviving, so the charge does not drain.
		reviveTimer += Time.fixedDeltaTime;
		gettingRevivedThisFrame = true;
		playerInput.StartVibration(reviveTimer / reviveDuration, 0.1f);
	}

	/// <summary>
	/// Brings a dead player back where their death collider lies, with at least one disc and
	/// powerups kept. Nearby players are pushed away.
	/// </summary>
	private void Revive()
	{
		playerInput.StartVibration(1f, 0.5f);

		transform.position = deathCollider.transform.position;

		// Revive calls Init as a respawn without new discs; the player keeps the disc count they
		// had, at least one.
		Init(Mathf.Max(HasDiscs, 1), false, true, false);

		if (GetComponent<PlayerAI>())
			GetComponent<PlayerAI>().Init();

		reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/revive", transform.position);

		// Emit a puff of smoke
		var revivingPFXShape = revivingPFX.shape;
		// Widens the shape cone just for the puff, then narrows it again.
		revivingPFXShape.angle = 30f;
		revivingPFX.Emit(15);
		revivingPFXShape.angle = 0f;
		revivingPFX.Stop();

		if (reviveSFXInstance.isValid())
		{
			reviveSFXInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			reviveSFXInstance.release();
		}

		// Push players away
		PushBackNearbyPlayers();
		// Puts the revived player back into the camera framing.
		Singleton<Camera3D>.Instance.AddCameraTarget(transform, 1f, 0f);
	}

	/// <summary>
	/// Plays a wave, or a hero pose when at most one opponent is left. Without forceWave it only
	/// runs for a free, living, non-hider player.
	/// </summary>
	public void Wave(bool forceWave = false)
	{
		if (!forceWave)
			if (actorState != ActorState.Alive || IsStunned || IsFrozen || isShowingOff || IsInManhole || IsDashing || isLunging || !canWalk || isSpawningIn || Singleton<GameManager>.Instance.IsInRevealPhase || IsHider)
				return;

		// Waves face the camera (down) unless the last input already points roughly down.
		if (Vector2.Dot(lastInputMove, new Vector2(0, -1)) < 0.2f)
			showOffDirection = new Vector2(0, -1);
		else
			showOffDirection = lastInputMove;

		if (Singleton<GameManager>.Instance.OpponentsLeftStandingNow(true) <= 1)
			if (AttemptHeroPose())
				return;

		character.anim.SetFloat("MoveSpeed", 0f);
		character.anim.ResetTrigger("Wave");
		character.anim.SetTrigger("Wave");

		showOffTimer = 0f;
		showOffDuration = 0.5f;
		isShowingOff = true;
		character.SetFacialExpression(FacialExpression.happy, 1.3f);
	}

	/// <summary>
	/// A team high five with a cooldown. Both players get this call, so the effect is only spawned
	/// by the one with the lower instance ID, halfway between them.
	/// </summary>
	public void HighFive(Player otherPlayer)
	{
		//If the character cannot perform a highfive
		if (actorState != ActorState.Alive || isShowingOff || IsStunned || IsFrozen || IsDashing)
			return;

		if (Singleton<TimeKeeper>.Instance.TimeSince(lastHighFiveTimestamp) < highFiveCooldown)
			return;

		lastHighFiveTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;

		character.anim.ResetTrigger("HighFive");
		character.anim.SetTrigger("HighFive");

		if (otherPlayer == null || GetInstanceID() < otherPlayer.GetInstanceID())
		{
			Vector3 PFXPosition = otherPlayer != null ? Vector3.Lerp(transform.position, otherPlayer.transform.position, 0.5f) : transform.position;
			Singleton<ParticleManager>.Instance.PlayPFX(PFXType.HighFive, PFXPosition, character.Color);
		}
		character.SetFacialExpression(FacialExpression.happy, 0.7f);
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/high_five", transform.position);
	}

	/// <summary>
	/// A two-second pose for a player who stands still, safe and in bounds. Returns false when the
	/// conditions fail, so Wave plays instead.
	/// </summary>
	public bool AttemptHeroPose()
	{
		if (actorState != ActorState.Alive || inputMove.magnitude > 0.4f || IsInManhole || IsStunned || IsFrozen || isShowingOff || IsDashing || !Singleton<LevelManager>.Instance.IsInBounds(transform.position) || IsPositionOverHazard(transform.position) || Singleton<LevelManager>.Instance.level.isFallingApart)
			return false;

		IsAiming = false;
		showOffDirection = new Vector2(0, -1);

		character.anim.SetFloat("MoveSpeed", 0f);
		character.anim.ResetTrigger("Hero");
		character.anim.SetTrigger("Hero");
		isShowingOff = true;
		showOffTimer = 0f;
		showOffDuration = 2.0f;
		return true;
	}

	/// <summary>
	/// Clears any alert, takes the powerup from the pickup and starts it.
	/// </summary>
	private void CollectPowerup(Powerup powerup)
	{
		if (alertBar != null && alertBar.currentAlert != AlertBar.AlertType.None)
			alertBar.HideAlert(0f);
		
		PowerupType collectedPowerup = powerup.GetCollected(this);

		Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/collect_power", gameObject);

		StartPowerup(collectedPowerup);

		playerInput.StartVibration(0.5f, 0.25f);

		metadata.PowerupsCollected++;
	}

	/// <summary>
	/// Applies a powerup. Lasting ones set a flag and join the history once. Fire and slime discs
	/// cancel each other. ReverseInputs, TimeImmune and ShrinkingBounds act at once and stay out of
	/// the history.
	/// </summary>
	public void StartPowerup(PowerupType newPowerup)
	{
		playerInput.StartVibration(0.2f, 0.1f);

		bool hasPowerupAlready = EnumExt.HasPowerup(activePowerup, newPowerup);

		// Picking up a lasting powerup you already have changes nothing.
		switch (newPowerup)
		{
			case PowerupType.MoveFaster:
			case PowerupType.DashThroughWalls:
			case PowerupType.ExplosiveDisc:
			case PowerupType.MultiDisc:
			case PowerupType.TeleportDisc:
			case PowerupType.Disguise:
			case PowerupType.ControlledDisc:
            case PowerupType.DrillDisc:
				if (!hasPowerupAlready)
				{
					activePowerup |= newPowerup;
					powerupHistory.Add(newPowerup);
				}
				break;

			case PowerupType.Decoy:
				if (!hasPowerupAlready)
				{
					activePowerup |= newPowerup;
					powerupHistory.Add(newPowerup);
				}

				// Marks the match as having decoys for the GameManager.
				if (Singleton<GameManager>.Instance.decoysInMatch == false)
					Singleton<GameManager>.Instance.decoysInMatch = true;

				playerInput.ConsiderShowingDecoyHint();
				break;

			case PowerupType.FireDisc:
				if (!hasPowerupAlready)
				{
					// The newest of Fire and Slime replaces the other, in both the flags and the
					// history.
					activePowerup |= newPowerup;
					powerupHistory.Add(newPowerup);

					// You can only possess one of these at a time. What you most recently picked up will overwrite the other state.
					if (EnumExt.HasPowerup(activePowerup, PowerupType.SlimeDisc))
					{
						powerupHistory.Remove(PowerupType.SlimeDisc);
						activePowerup &= ~PowerupType.SlimeDisc;
					}
				}
				break;

			case PowerupType.SlimeDisc:
				if (!hasPowerupAlready)
				{
					activePowerup |= newPowerup;

					if (EnumExt.HasPowerup(activePowerup, PowerupType.FireDisc))
					{
						powerupHistory.Remove(PowerupType.FireDisc);
						activePowerup &= ~PowerupType.FireDisc;
					}

					powerupHistory.Add(newPowerup);
				}
				break;

			// Reversed inputs always restart their timer, even when already active.
			case PowerupType.ReverseInputs:
				StartReverseInputsTimer();
				break;

			// The shield flag is set by StartShield, not here.
			case PowerupType.Shield:
				if (!hasPowerupAlready)
				{
					powerupHistory.Add(newPowerup);
					StartShield();
				}
				break;

			// An extra disc appears at once if there is room, even when the powerup is already
			// held.
			case PowerupType.ExtraDisc:
				if ((pendingDiscs + HasDiscs) < 2)
					PickUpDisc(null);

				if (!hasPowerupAlready)
				{
					activePowerup |= newPowerup;
					powerupHistory.Add(newPowerup);
				}
				break;

			// Time immunity gives the player 1.5 seconds and starts world slow motion.
			case PowerupType.TimeImmune:
				activePowerup |= newPowerup;
				timeImmuneTimer = timeImmuneDuration;
				timeImmunePFX.Play();
				Singleton<TimeKeeper>.Instance.SlowMoTimeWarp(6.3f, 0.2f, 1f, 0.4f);
				break;

			case PowerupType.ShrinkingBounds:
				Singleton<LevelManager>.Instance.StartShrinkingLevelBoundary(transform.position, true, this);
				break;
		}

		// Over three lasting powerups, the oldest is dropped. Example: Fire, Shield, Decoy, then
		// MoveFaster, and Fire is removed.
		if (!hasPowerupAlready)
		{
			// Powerup abilities are dropped when out of range
			if (powerupHistory.Count > maxActivePowerups)
			{
				activePowerup &= ~powerupHistory[0];
				powerupHistory.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Ends reversed inputs and time immunity, hides the slime and golden UI and breaks the
	/// disguise. Lasting powerups stay.
	/// </summary>
	private void StopTemporaryPowerups()
	{
		activePowerup &= ~PowerupType.ReverseInputs;
		activePowerup &= ~PowerupType.TimeImmune;
		powerupTimer = 0;
		if (IsSlimed || IsFrozen)
			slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
		goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
		BreakDisguise();
	}

	/// <summary>
	/// Removes every powerup and the history.
	/// </summary>
	public void ClearPowerups()
	{
		StopTemporaryPowerups();
		activePowerup = PowerupType.None;
		powerupHistory.Clear();
	}

	/// <summary>
	/// Starts or restarts the reversed-input timer, 6 seconds by default. A running timer replays
	/// its reset animation, a new one fades the UI in.
	/// </summary>
	private void StartReverseInputsTimer(float duration = 6f)
	{
		activePowerup |= PowerupType.ReverseInputs;
		bamboozledTimeUI.enabled = true;
		if (powerupTimer > 0)
		{
			bamboozledTimeUI.GetComponent<Animator>().SetTrigger("ResetTimer");
		}
		else
		{
			bamboozledTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
		}
		powerupTimeLimit = duration;
		powerupTimer = duration;
		isPowerupTimerOn = true;
	}

	/// <summary>
	/// Runs each Update. The clock shows the remaining fraction; at zero the UI hides and the flag
	/// clears.
	/// </summary>
	private void RunReverseInputsTimer()
	{
		if (isPowerupTimerOn)
		{
			// Run Timer
			if (powerupTimer > 0)
			{
				// Example: 3 seconds left of 6 shows a half-full clock.
				bamboozledTimeUIClock.fillAmount = powerupTimer / powerupTimeLimit;
				powerupTimer -= Time.deltaTime * timeScaler;
			}
			else
			{
				// Deactivate timer & Powerup state
				bamboozledTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
				bamboozledTimeUIClock.fillAmount = 0;
				powerupTimer = 0;
				isPowerupTimerOn = false;
				activePowerup &= ~PowerupType.ReverseInputs;
			}
		}
		else
		{
			bamboozledTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
			bamboozledTimeUIClock.fillAmount = 0;
			powerupTimer = 0;
		}
	}

	private void StartShieldHitCounter(int count)
	{
		shieldHitsLeft = count;
	}

	/// <summary>
	/// Gives a one-hit shield and puts out fire.
	/// </summary>
	public void StartShield(bool goldenShield = false)
	{
		activePowerup |= PowerupType.Shield;
		// One hit; ShieldTakesDamage removes the shield at zero.
		StartShieldHitCounter(1);

		IsShielded = true;
		Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_on", gameObject);

		// Extinguish Fire
		if (isOnFire)
		{
			ToggleFire(false, true);
			++metadata.FiresExtinguished;
		}
	}

	/// <summary>
	/// Removes the shield flag, its history entry and the bubble.
	/// </summary>
	private void StopShield()
	{
		activePowerup &= ~PowerupType.Shield;

		if (powerupHistory.Contains(PowerupType.Shield))
		{
			powerupHistory.Remove(PowerupType.Shield);
		}
		// The damage collider comes back unless the player is dead.
		shieldHitsLeft = 0;
		IsShielded = false;

		// Just in case this called accidentally on dead player
		if (actorState != ActorState.Dead)
			damageCollider.enabled = true;
	}

	/// <summary>
	/// Resets extinguish progress when fire starts or ends. Catching fire also ends a show-off and
	/// breaks the disguise.
	/// </summary>
	protected override void ToggleFire(bool onFire, bool extinguishPFX = false)
	{
		if (isOnFire && !onFire)
		{
			playerInput.StopVibration();
			extinguishAmount = 0f;
		}

		if (!isOnFire && onFire)
		{
			character.SetFacialExpression(FacialExpression.panic, 0.7f);
			isShowingOff = false;
			BreakDisguise();
			extinguishAmount = 0f;
		}

		base.ToggleFire(onFire, extinguishPFX);
	}

	/// <summary>
	/// Schedules numDiscs discs after waitTime; dead players get none. Only the latest routine is
	/// stored, so only that one can be stopped later.
	/// </summary>
	public void RespawnDisc(float waitTime, int numDiscs = 1)
	{
		if (actorState == ActorState.Dead)
			return;

		respawnDiscRoutine = RespawnDiscRoutine(waitTime, numDiscs);
		StartCoroutine(respawnDiscRoutine);
	}

	/// <summary>
	/// Reserves hand slots at once so other pickups see them. After the wait, reserved slots become
	/// discs through PickUpDisc(null).
	/// </summary>
	private IEnumerator RespawnDiscRoutine(float waitTime, int numDiscs = 1)
	{
		// Example: 1 held, asked for 2: only one slot is reserved, since 1 + 1 is already 2.
		if (HasDiscs + pendingDiscs < 2)
		{
			for (int i = 0; i < numDiscs; ++i)
			{
				if (HasDiscs + pendingDiscs < 2)
				{
					pendingDiscs++;
				}
			}

			yield return new WaitForSeconds(waitTime);
			// Dying, or falling past the grace period, during the wait cancels the spawn. Die and
			// Init clear the reserved slots.
			if (actorState == ActorState.Dead || (actorState == ActorState.Falling && fallTimer > fallAffordance))
				yield break;

			for (int i = 0; i < numDiscs; ++i)
			{
				if (pendingDiscs > 0 && HasDiscs < 2)
				{
					pendingDiscs--;
					PickUpDisc(null);
				}
			}
		}
	}

	/// <summary>
	/// Blinks the character and keeps the player invulnerable for duration in unscaled seconds.
	/// Paused time does not count. A player who stops being Alive ends it early.
	/// </summary>
	protected override IEnumerator TemporaryInvulnerability(float duration)
	{
		IsInvulnerable = true;
		float t = 0;
		while (t < duration)
		{
			// Show character appearance again if no longer alive
			if (actorState != ActorState.Alive)
			{
				character.IsVisible = true;
				character.SetMeleeDiscs(HasDiscs);
				IsInvulnerable = false;
				yield break;
			}
			else if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Paused)
			{
				t += Time.unscaledDeltaTime;
			}
			
			//Continue to be invulnerable
			if (Mathf.Round(t * 40f) % 2 == 1f)
			{
				// Blink: visible when round(t × 40) is odd, so the state flips every 0.025
				// seconds.
				character.IsVisible = true;
			}
			else
			{
				character.IsVisible = false;
			}
			// Disguises are not allowed while blinking.
			BreakDisguise();

			yield return null;
		}

		// Restore to normal
		character.IsVisible = true;
		character.SetMeleeDiscs(HasDiscs);
		IsInvulnerable = false;
		// Tells the base the invulnerability just ended.
		justBecomeVulernable = true;
	}
    
	public void Illuminate(float duration = 0.3f)
	{
	}

	private IEnumerator TemporaryIllumination(float duration = 0.16f)
	{
		if (Singleton<LevelManager>.Instance.level == null || Singleton<LevelManager>.Instance.level.isDarkLevel == false)
			yield break;

		// Animate
		if (actorState == ActorState.Alive)
		{
			illuminatePFX.Play();
		}

		yield return new WaitForSeconds(0.0333f * timeScaler);

		yield return new WaitForSeconds(duration * timeScaler);

		if (Singleton<GameManager>.Instance.OpponentsLeftStandingNow(true) <= 1)
			if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
				yield break;
	}

	/// <summary>
	/// Freezing pops the shield, and puts out fire for the statistics.
	/// </summary>
	protected override void Freeze()
	{
		base.Freeze();
		if (isOnFire)
			++metadata.FiresExtinguished;

		if (IsShielded)
		{
			Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_off", gameObject);
			StopShield();
		}

		character.SetFacialExpression(FacialExpression.retrieving, 0.7f);
	}

	protected override void Unfreeze()
	{
		base.Unfreeze();
	}
	
	/// <summary>
	/// Ends the disguise and resets both disguise timers.
	/// </summary>
	private void BreakDisguise()
	{
		IsDisguised = false;
		disguiseTimer = 0f;
		timeInCurrentDisguise = 0f;
	}

	/// <summary>
	/// Cycles a hider's disguise to the next prop available on the level.
	/// </summary>
	private void SwitchDisguise()
	{
		if (!IsDisguised)
			return;

		timeInCurrentDisguise = 0;

		int index = 0;
		for (int i = 0; i < disguises.Length; i++)
		{
			if (disguises[i].gameObject.activeSelf)
			{
				// Starts from the entry after the active one, wrapping round. Example: with 5
				// disguises, active index 4 gives 0.
				index = (i + 1) % disguises.Length;
				break;
			}
		}

		// Verify that this disguise is available
		for (int i = 0; i < disguises.Length; i++)
		{
			// Steps forward at most one full round until the prop type is available on the level.
			if (Singleton<LevelManager>.Instance.level.availableDisguiseTypes.Contains(disguises[index].type))
				break;
			
			index = (index + 1) % disguises.Length;
		}

		TurnOnDisguise(index);
	   
		if (disguiseAnimator.isActiveAndEnabled)
		{
			disguiseAnimator.ResetTrigger("Off");
			disguiseAnimator.SetTrigger("On");
		}
	}

	/// <summary>
	/// Reveals a caught hider: breaks the disguise, waves, plays effects and removes the seeker
	/// effect.
	/// </summary>
	public void RevealHider()
	{
		if (isWading)
			NotifyPlantsOfDeath();

		BreakDisguise();
		Wave();
		Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/decoy_die", transform.position);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/spawn_golden_boomerang", transform.position);
		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DecoyPuff, transform.position, character.Color);
		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.RevealHider, transform.position, character.Color);
		playerInput.StartVibration(0.3f, 0.1f);
		HideSeekerPFX();
	}

    /// <summary>
    /// A disguised player who picks something up makes the prop jiggle.
    /// </summary>
    private void JiggleDisguise()
    {
        if (IsDisguised)
            disguiseAnimator.SetTrigger("Jiggle");
    }

	/// <summary>
	/// Creates the single decoy for this life.
	/// </summary>
	private void CreateDecoy()
	{
		Singleton<GameManager>.Instance.CreateDecoy(this);
		hasCreatedDecoy = true;
		metadata.DecoysSpawned++;
	}

	/// <summary>
	/// Scores the golden disc while playing: Survival counts seconds held, LastToKill counts golden
	/// disc kills. The result goes to GameManager and the clock UI.
	/// </summary>
	private void RunGoldenDiscTimer()
	{
		if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
			return;

		// Holding the Golden Disc          
		if (HasGoldenDisc == HoldingGoldenDisc.IsHolding && actorState == ActorState.Alive)
		{
			// Holding gains time until the goal, a third as fast while out of bounds.
			if (goldenHoldTime < Singleton<GameManager>.Instance.goldenGoalScore)
			{
				if (isOutOfBounds)
					goldenHoldTime += Time.deltaTime * 0.333f;
				else
					goldenHoldTime += Time.deltaTime;
			}
			metadata.TimeHoldingGoldenDisc += Time.deltaTime;
		}
		else if (HasGoldenDisc != HoldingGoldenDisc.IsThrown || actorState != ActorState.Alive)
		{
			if (HasGoldenDisc == HoldingGoldenDisc.IsDropped || HasGoldenDisc == HoldingGoldenDisc.No)
			{
				// A dropped disc with a score below zero after the loss penalty is turned into No.
				if (HasGoldenDisc == HoldingGoldenDisc.IsDropped && goldenHoldTime < 0)
					HasGoldenDisc = HoldingGoldenDisc.No;
			}
		}

		// The charge sound tracks progress toward the goal and stops at the goal.
		if (goldenDiscAudioLoop.isValid())
		{
			if (goldenHoldTime < Singleton<GameManager>.Instance.goldenGoalScore)
			{
				Singleton<AudioManager>.Instance.SetEventInstanceParameter(goldenDiscAudioLoop, "retrieveCharge", goldenHoldTime / Singleton<GameManager>.Instance.goldenGoalScore);
			}
			else
			{
				Singleton<AudioManager>.Instance.StopLooping(goldenDiscAudioLoop, true);
			}
		}

		if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Survival)
		{
			Singleton<GameManager>.Instance.UpdateGoldenDiscScore(this, goldenHoldTime, HasGoldenDisc == HoldingGoldenDisc.IsHolding);
			goldenTimeUIClock.fillAmount = goldenHoldTime / Singleton<GameManager>.Instance.goldenGoalScore;
		}
		else if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.LastToKill)
		{
			Singleton<GameManager>.Instance.UpdateGoldenDiscScore(this, goldenDiscKills, HasGoldenDisc != HoldingGoldenDisc.No);
			goldenTimeUIClock.fillAmount = goldenDiscKills / Singleton<GameManager>.Instance.goldenGoalScore;
		}
	}
    
    /// <summary>
    /// Makes the winner invulnerable. In golden disc matches it also takes the disc and shows the
    /// win effect.
    /// </summary>
    public void WinMatch()
    {
        IsInvulnerable = true;

		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
		{
			HasGoldenDisc = HoldingGoldenDisc.No;
			goldenWinPFX.SetActive(true);
		}

		playerInput.StartVibration(1f, 0.5f);

		character.SetFacialExpression(FacialExpression.happy, 0.7f);
		NotifyPlantsOfDeath();
	}

	/// <summary>
	/// Settles a death: kill credit, lives, respawn, golden disc handling, powerups, visuals,
	/// statistics and camera. Repeated calls while dead, and deaths outside Playing or
	/// TransitionIn, are ignored.
	/// </summary>
	public override void Die(DeathType deathType)
	{
		// Don't keep dying if dead
		if (actorState == ActorState.Dead)
		{
			// Dying again while dead is ignored, even for a golden disc holder.
			if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
			{
				Debug.Log("Golden disc player just got killed, but is already dead, so we are not dropping the golden disc");
			}
			return;
		}

		// Only die while the game is being played
		if ((Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing) && (Singleton<GameManager>.Instance.gameState != GameManager.GameState.TransitionIn))
			return;

		// Invincible moment before dying
		if (!IsFrozen)
		{
			// Unless frozen, the death collider used by revives and swaps turns on after a delay
			// that depends on the death type. Falls and out-of-bounds deaths do not turn it on
			// here.
			if (deathType == DeathType.disc || deathType == DeathType.melee)
			{
				StartCoroutine(EnableDeathColliderAfterDelay());
				deathCollider.transform.localPosition = new Vector3(0, -1f, 0);
			}
			else if(deathType == DeathType.fire)
            {
				StartCoroutine(EnableDeathColliderAfterDelay());
				deathCollider.transform.localPosition = new Vector3(0, 1.25f, 0);
			}
			else if (deathType == DeathType.squished || deathType == DeathType.telefrag || deathType == DeathType.explosion)
			{
				// Squish, telefrag and explosion deaths enable it after only 0.5 seconds, centred
				// on the body.
				StartCoroutine(EnableDeathColliderAfterDelay(0.5f));
				deathCollider.transform.localPosition = Vector3.zero;
			}
		}

		base.Die(deathType);

		StopMeleeTrail();

		playerInput.StartVibration(1f, 0.5f);

		//Decide if it was golden disc death or not
		bool isGoldenKiller = HasGoldenDisc == HoldingGoldenDisc.IsHolding || HasGoldenDisc == HoldingGoldenDisc.IsThrown;

		// Kill credit, lives and golden disc scoring only happen when a Player is the killer,
		// including the player themselves.
		if (killer != null && killer is Player)
		{
			// If out of bounds, give score to the person to blame
			if (killer == this && Singleton<LevelManager>.Instance.levelBoundaryOwner != null)
				killer = Singleton<LevelManager>.Instance.levelBoundaryOwner;

			// Dying out of bounds with no one to blame credits whoever owns the shrinking
			// boundary.
			Player killerPlayer = killer as Player;
			if (killerPlayer != this)
			{
				// Kills of opponents count as kills; kills of teammates are passed as not
				// opponents.
				Singleton<GameManager>.Instance.AddPlayerKill(killerPlayer, Singleton<GameManager>.Instance.AreOpponents(killerPlayer, this));

				killerPlayer.metadata.TotalKills++;
				killerPlayer.killsThisRound++;
			}
			else
			{
				// Self-deaths from falls count as deaths, other self-deaths as suicides, except in
				// an unfinished tutorial.
				if (deathType == DeathType.fall)
					Singleton<GameManager>.Instance.AddPlayerDeath(this);
				else if (hasCompletedTutorial || !Singleton<LevelManager>.Instance.level.isTutorialLevel)
					Singleton<GameManager>.Instance.AddPlayerSuicide(this);
			}
			
			if (Singleton<SettingsManager>.Instance.PlayersHaveLives)
			{
				// Lives drop by one. With lives left the pips hide after a second, at zero right
				// away.
				numLivesLeft--;
				HealthBar playerHealthBar = Singleton<GameManager>.Instance.GetPlayerHealthBar(this);
				if (playerHealthBar != null)
				{
					if (numLivesLeft == 0)
						playerHealthBar.HidePips(0.2f);
                    else
                    {
						DOVirtual.DelayedCall(1f, () => {
							playerHealthBar.HidePips(0.2f);
						});                        
                    }

				}
			}

			//Golden disc death wins out over melee deaths
			if (killerType == KillerType.Melee && killerPlayer.HasGoldenDisc == HoldingGoldenDisc.IsHolding)
			{
				// A melee kill by a golden disc holder counts as a golden disc kill.
				killerType = KillerType.GoldenDisc;
			}

			// Meter golden disc gain
			if (killerType == KillerType.GoldenDisc)
				killerPlayer.goldenDiscKills++;

			// A death counts as golden when either the victim or the killer has the golden disc
			// held or thrown. This decides the slow motion below.
			if (!isGoldenKiller && killerPlayer != null)
			{
				if (killerPlayer.HasGoldenDisc == HoldingGoldenDisc.IsHolding || killerPlayer.HasGoldenDisc == HoldingGoldenDisc.IsThrown)
				{
					isGoldenKiller = true;
				}
			}
		}

		// Respawning
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
		{
			//Are you holding the golden disc? Respawn in longer and try to make it hard to kill you instantly
			if (HasGoldenDisc == HoldingGoldenDisc.IsHolding || HasGoldenDisc == HoldingGoldenDisc.IsThrown)
				Singleton<GameManager>.Instance.RespawnPlayer(this, 1f);
			else
				Singleton<GameManager>.Instance.RespawnPlayer(this, 0.5f);
		}

        // Respawn if the player has lives left after dying 
        else if (Singleton<SettingsManager>.Instance.PlayersHaveLives && numLivesLeft > 0)
        {
			// Respawn is tried in order: golden disc matches (1 second for the holder, 0.5
			// otherwise), lives left, an unfinished tutorial with the dash hint, then Hide and
			// Seek phases. Any other death leaves the player dead.
			Singleton<GameManager>.Instance.RespawnPlayer(this, 1f);
        }

		// If the player dies during the tutorial practice round, respawn them
		else if (!hasCompletedTutorial && Singleton<LevelManager>.Instance.level.isTutorialLevel)
		{
            Singleton<GameManager>.Instance.RespawnPlayer(this, 0.5f);

			// Prompt new respawn functionality
			playerInput.StartCoroutine(playerInput.ShowDashHint(1.5f, false));
		}

		// Or if player if dead during hiding phase or seeking phase
		else if (Singleton<GameManager>.Instance.IsInHidingPhase || (IsSeeker && !Singleton<GameManager>.Instance.IsInRevealPhase))
        {		
			Singleton<GameManager>.Instance.RespawnPlayer(this, 0.5f);
		}

        // All team members know where all my thrown discs are
		if (Singleton<SettingsManager>.Instance.MatchSettings.deadDiscsArePublic || Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
		{
			// Dead players' thrown discs are shown to everyone when the setting says so, and
			// always in golden disc matches.
			for (int i = 0; i < thrownDiscs.Count; ++i)
			{
				thrownDiscs[i].OwnerJustDied();
			}
		}

		// Check if dying Player has Golden Disc
		if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
		{
			// Combat deaths drop the golden disc at the body. Falls, squishes and out-of-bounds
			// deaths respawn it elsewhere after 0.4 seconds.
			if (deathType == DeathType.disc || deathType == DeathType.melee || deathType == DeathType.explosion || deathType == DeathType.teamkill || deathType == DeathType.telefrag || deathType == DeathType.fire)
			{
				// The most boring way to drop a disc
				DropDisc(velocityStored.normalized * 0.1f, false);
			}
			else if (deathType == DeathType.fall || deathType == DeathType.squished || deathType == DeathType.outofbounds)
			{
				// The randomish way to get away
				Singleton<GameManager>.Instance.SpawnGoldenDisc(0.4f);
			}
			HasGoldenDisc = HoldingGoldenDisc.No;
		}

		// Pending discs are cancelled and their slots freed.
		if (respawnDiscRoutine != null)
        {
			StopCoroutine(respawnDiscRoutine);
			pendingDiscs = 0;
		}

		// Check if the player had super time immune and if they are the last remaining player with this powerup 
		if (EnumExt.HasPowerup(activePowerup, PowerupType.TimeImmune) && Singleton<TimeKeeper>.Instance.slowMo)
		{
			// When the last time-immune player dies during slow motion, world time goes back to
			// normal.
			var numPlayersWithImmunity = 0;

			for (int numPlayer = 0; numPlayer < Singleton<GameManager>.Instance.players.Count; numPlayer++)
			{
				if (Singleton<GameManager>.Instance.players[numPlayer] != this)
				{
					if (EnumExt.HasPowerup(Singleton<GameManager>.Instance.players[numPlayer].GetComponent<Player>().activePowerup, PowerupType.TimeImmune))
						numPlayersWithImmunity++;
				}
			}

			if (numPlayersWithImmunity == 0)
			{
				Singleton<TimeKeeper>.Instance.ResetTimeScale();
			}
		}

		//Only make a slomo if it wasn't during a tutorial
		if (!Singleton<LevelManager>.Instance.level.isTutorialLevel || hasCompletedTutorial)
		{
			// Slow Mo if killer had the golden disc
			if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || isGoldenKiller)
				Singleton<TimeKeeper>.Instance.SlowMoEffect(0.5f, 0.5f, 0.2f);
		}

		// Temporary powerups end at death; lasting ones stay for respawns unless Init resets them.
		StopTemporaryPowerups();

		// Break shield
		if (IsShielded)
        {
			Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_off", gameObject);
		}
		// The shield is removed even if it was not up, which also clears its flag and history.
		StopShield();

		// Kill decoy too
		if (hasCreatedDecoy)
		{
			// The decoy dies with its owner.
			Singleton<GameManager>.Instance.KillDecoy(this);
		}

		// Show deathmark and update alert
		if (deathType == DeathType.disc || deathType == DeathType.melee)
		{
			// Disc and melee deaths keep the body visible with a short face timer and put out fire
			// silently.
			character.facialExpressionTimer = 0.2f;
			ToggleFire(false);
		}
		else if(deathType == DeathType.fire)
        {
			character.facialExpressionTimer = 0.2f;
			character.SetFacialExpression(FacialExpression.dead, 0.7f);
			ToggleFire(false);
		}
		else if (deathType != DeathType.squished && deathType != DeathType.explosion && deathType != DeathType.telefrag)
		{
			// Deaths other than disc, melee, fire, squish, explosion and telefrag, for example
			// falls and out of bounds, hide the body, its collider and pips.
			ToggleFire(false, true);
			physicsCollider.enabled = false;

			character.IsVisible = false;

			HealthBar playerHealthBar = Singleton<GameManager>.Instance.GetPlayerHealthBar(this);
			if (playerHealthBar != null)
				playerHealthBar.HidePips(0.2f);

			HealthBar playerDecoyHealthBar = Singleton<GameManager>.Instance.GetDecoyHealthBar(this);
			if (playerDecoyHealthBar != null)
				playerDecoyHealthBar.HidePips(0.2f);
		}
		else
		{
			// Squish, explosion and telefrag deaths leave a visible body with a dead face.
			ToggleFire(false);
			character.SetFacialExpression(FacialExpression.dead, 0.7f);
			character.IsVisible = true;
		}

		// Killed by a teammate
		if (killer != this && killer is Player && Singleton<GameManager>.Instance.AreOpponents(killer as Player, this) == false && Singleton<SettingsManager>.Instance.teamMatch)
			deathType = DeathType.teamkill;

		// AWARDS
		if (killer != null)
		{
			// Statistics are kept only when someone is recorded as killer.
			if (deathType == DeathType.squished)
				++metadata.SquishDeaths;

			// Count a death unless it was a suicide
			bool meHavingKilled = killer != this || (killer as Player == null);
			if (meHavingKilled)
				++metadata.Deaths;


			Player killerPlayer = killer as Player;
			if (killerPlayer != null)
			{
				// Each death type credits the killer's statistics and, for most types, streaks.
				// Melee streaks are recorded through GetNotifiedOfSuccessfulMeleeKill instead.
				switch (deathType)
				{
					case DeathType.disc:
						++killerPlayer.metadata.ThrowKills;
						killerPlayer.RecordKill();
						break;

					case DeathType.explosion:
						if (killerPlayer == this)
							++metadata.ExplosiveSuicides;
						else
						{
							++killerPlayer.metadata.ExplosiveKills;
							killerPlayer.RecordKill();
						}
						break;

					case DeathType.fall:
						if (killer == this)
						{
							++metadata.FallSuicides;
						}
						else
						{
							// Falls only count for the killer when the last blame came from a
							// push.
							if (killerType == KillerType.Push)
							{
								++killerPlayer.metadata.PushKills;
								killerPlayer.RecordKill();
							}

							if (killerPlayer.IsDisarmed)
								killerPlayer.metadata.KillsWhileDisarmed += 1f;
						}
						break;

					case DeathType.teamkill:
						++metadata.TeamDeaths;
						++killerPlayer.metadata.TeamKills;
						break;

					case DeathType.melee:
						++killerPlayer.metadata.MeleeKills;
						break;

					case DeathType.outofbounds:
						if (killer == this)
						{
							// Suicide by boundary only counts when nobody owns the shrinking
							// boundary.
							if (Singleton<LevelManager>.Instance.levelBoundaryOwner == null)
								++metadata.OutOfBoundsSuicides;
						}
						else
						{
							if (!IsFrozen)
								++killerPlayer.metadata.PushKills;
							
							if (killerPlayer.IsDisarmed)
								killerPlayer.metadata.KillsWhileDisarmed += 1f;
							
							killerPlayer.RecordKill();
						}

						character.anim.SetFloat("MoveSpeed", 0f);
						break;

					case DeathType.squished:
						if (killer != this)
						{
							++killerPlayer.metadata.SquishKills;
							killerPlayer.RecordKill();
						}
						break;
					
					case DeathType.telefrag:
						++metadata.TeleportDeaths;
						++killerPlayer.metadata.TeleportKills;
						killerPlayer.RecordKill();
						break;

					case DeathType.fire:
						// Fire kills count only when someone other than the victim lit the fire.
						if(fireOwner != null && fireOwner is Player && (fireOwner as Player) != this)
                        {
							++killerPlayer.metadata.FireKills;
						}
						break;
				}

				// Killing a frozen player counts as a frozen kill and unfreezes the body.
				if (IsFrozen)
				{
					++killerPlayer.metadata.FrozenKills;
					Unfreeze();
				}

				// Killer Bonuses                    
				if (killer != this)
				{
					if (deathType == DeathType.disc)
					{
						// Keeps the longest disc kill distance.
						if (killerPlayer.metadata.LongestKillDistance < (killerPlayer.transform.position - transform.position).magnitude)
							killerPlayer.metadata.LongestKillDistance = (killer.transform.position - transform.position).magnitude;
					}

					// Counts kills that land after the killer has died, such as from a disc still
					// in flight.
					if (killerPlayer.actorState == ActorState.Dead)
						++killerPlayer.metadata.KillsAfterDeath;

					if (EnumExt.HasPowerup(killerPlayer.activePowerup, PowerupType.ReverseInputs))
						++killerPlayer.metadata.KillsWhileBamboozled;

					if (EnumExt.HasPowerup(activePowerup, PowerupType.TimeImmune))
						++killerPlayer.metadata.TimeImmuneKills;

					if (EnumExt.HasPowerup(killerPlayer.activePowerup, PowerupType.TimeImmune))
						++killerPlayer.metadata.KillsWhileTimeImmune;
				}
			}
		}

		// Setup next skull trail
		timeSinceLastSkullPFX = Singleton<TimeKeeper>.Instance.CurrentTime;

		// Hit pause if dying&victim
		if (deathType == DeathType.disc || deathType == DeathType.melee || deathType == DeathType.explosion || deathType == DeathType.teamkill)
			Singleton<TimeKeeper>.Instance.FreezeFrame(0.1f);

		// The camera drops the dead player in golden disc or crowded deathmatch games, and zooms
		// in on the final kill.
		if (!Singleton<LevelManager>.Instance.level.isTutorialLevel || hasCompletedTutorial)
		{
			if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc || (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch && Singleton<GameManager>.Instance.OpponentsLeftStandingNow() > 1))
				Singleton<Camera3D>.Instance.RemoveCameraTarget(transform, 1.5f);
			else if (Singleton<GameManager>.Instance.OpponentsLeftStandingNow(true) == 1)
				Singleton<Camera3D>.Instance.ZoomInOnKill(transform);
        }

		// Without replays, the final kill saves a screenshot for the replay screen.
		if(!Singleton<SettingsManager>.Instance.GameOptions.recordReplays && Singleton<GameManager>.Instance.OpponentsLeftStandingNow(true) == 1)
			Singleton<UIManager>.Instance.SaveScreenshotToReplayScreen();
	}

	/// <summary>
	/// Blame fades: after killerTimer runs out (scaled by timeScaler) the killer goes back to the
	/// player themselves.
	/// </summary>
	protected override void RunKillerTimer()
	{
		if (killer != this)
		{
			if (killerTimer > 0)
				killerTimer -= Time.deltaTime * timeScaler;
			else
			{
				SetKiller(this, KillerType.Suicide);
				killerTimer = 0;
			}
		}
	}

	/// <summary>
	/// Turns on the death collider after the delay.
	/// </summary>
	private IEnumerator EnableDeathColliderAfterDelay(float delay = 1f)
	{
		yield return new WaitForSeconds(delay);
		deathCollider.enabled = true;
	}

	/// <summary>
	/// Also turns off pickup, disarm and shield colliders.
	/// </summary>
	public override void DisableColliders()
	{
		base.DisableColliders();

		pickupCollider.enabled = false;
		IsDisarming = false;
		shieldCollider.enabled = false;
	}

	/// <summary>
	/// Also turns off the death collider.
	/// </summary>
	public override void DisableActor()
	{
		base.DisableActor();

		deathCollider.enabled = false;
	}

	/// <summary>
	/// Falling cancels aiming and makes sure the falling body is visible.
	/// </summary>
	public override void StartFall()
	{
		base.StartFall();

		StopAiming();
		character.SetFacialExpression(FacialExpression.panic, 0.7f);

		character.IsVisible = true;
	}

	/// <summary>
	/// A saved fall resets the face and tells the character.
	/// </summary>
	protected override void FallSaved()
	{
		base.FallSaved();

		character.SetFacialExpression(FacialExpression.idle, 0.7f);

		character.FallSaved();
	}

	/// <summary>
	/// Colours the shield, trails and effects from the player colour. The shield rim is darker and
	/// more saturated (brightness -0.4, saturation +0.2), the inner shell very dark (brightness
	/// 0.1).
	/// </summary>
	private void SetAppearanceColors(Color targetColor)
	{
		Renderer tempShieldRender = shield.GetComponent<Renderer>();
		HSBColor shieldColor = HSBColor.FromColor(targetColor);
		shieldColor.b -= 0.4f;
		shieldColor.s += 0.2f;
		tempShieldRender.material.SetColor("_RimColor", HSBColor.ToColor(shieldColor));
		shieldColor.b = 0.1f;
		tempShieldRender.material.SetColor("_InnerColor", HSBColor.ToColor(shieldColor));

		(character as CharacterPlayer).SetTeam(team);

		var dashTrailMain = dashTrail.main;
		dashTrailMain.startColor = targetColor;

		var illuminatePFXMain = illuminatePFX.main;
		illuminatePFXMain.startColor = targetColor;

		var retrievePFXMain = retrievePFX.GetComponent<ParticleSystem>().main;
		retrievePFXMain.startColor = targetColor;

		// The speed and seeker effects use the player's hue at full brightness.
		HSBColor speedColor = HSBColor.FromColor(targetColor);
		speedColor.b = 1;
		var moveFasterPFXMain = moveFasterPFX.main;
		moveFasterPFXMain.startColor = HSBColor.ToColor(speedColor);

		var seekerPFXMain = seekerPFX.main;
		seekerPFXMain.startColor = HSBColor.ToColor(speedColor);

		ToggleGoldenDiscPFX();
	}

	/// <summary>
	/// Melee trails and retrieve effects turn gold while the golden disc is held, and use the
	/// player colour otherwise.
	/// </summary>
	private void ToggleGoldenDiscPFX()
	{
		character.IsHoldingGoldenDisc = HasGoldenDisc == HoldingGoldenDisc.IsHolding;
		Color discColor = HasGoldenDisc == HoldingGoldenDisc.IsHolding ? Singleton<GameManager>.Instance.goldenDiscColor : character.Color;

		var meleeTrailRightMain = meleeTrailRight.main;
		// Trail colours lose 0.2 alpha.
		meleeTrailRightMain.startColor = discColor - new Color(0, 0, 0, 0.2f);
		var meleeTrailLeftMain = meleeTrailLeft.main;
		meleeTrailLeftMain.startColor = discColor - new Color(0, 0, 0, 0.2f);

		var controlledPFXMain = controlledPFX.GetComponent<ParticleSystem>().main;
		controlledPFXMain.startColor = discColor;
		var retrievePFXMain = retrievePFX.GetComponent<ParticleSystem>().main;
		retrievePFXMain.startColor = discColor;
	}

	private void ResetOutOfBoundsEffect()
	{
	}

	/// <summary>
	/// Shows the out-of-bounds arrow.
	/// </summary>
	private void StartOutOfBoundsEffect()
	{
		outOfBoundsArrow.Enable();
	}

	/// <summary>
	/// Hides the arrow and clears the danger effect.
	/// </summary>
	private void StopOutOfBoundsEffect()
	{
		outOfBoundsArrow.Disable();
		character.DangerEffect = 0;
	}

	/// <summary>
	/// The leader state is only used in deathmatches with more than two participants.
	/// </summary>
	private void InitLeaderIcon()
	{
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch && (Singleton<SettingsManager>.Instance.numBots + Singleton<SettingsManager>.Instance.numPlayers > 2))
			isInTheLead = Singleton<GameManager>.Instance.IsLeadingPlayer(this);
		else
			isInTheLead = false;

		UpdateLeaderIcon();
	}

	private void UpdateLeaderIcon()
	{
	}

	/// <summary>
	/// Hands the player to an AI: destroys the controller, adds PlayerAI and moves one count from
	/// players to bots. Players without a controller are left alone.
	/// </summary>
	public void DropInAI()
	{
		if (playerInput.rewiredController == null)
			return;

		// Disable the controller
		Destroy(playerInput.rewiredController);

		// Cast a general AI over you
		PlayerAI generalAI = gameObject.AddComponent<PlayerAI>();

		generalAI.InitPathSettings();
		generalAI.Init();

		Singleton<SettingsManager>.Instance.numPlayers--;
		Singleton<SettingsManager>.Instance.numBots++;

		// Pathfinding is loaded when the first bot appears.
		if (Singleton<SettingsManager>.Instance.numBots == 1)
		{
			Singleton<LevelManager>.Instance.LoadPathfindingGraph();
		}

		Wave();

		// Announce drop in
		playerType = PlayerType.Bot;

		if(Singleton<SettingsManager>.Instance.GameOptions.xinput)
			alertBar.ShowAlert(AlertBar.AlertType.Disconnected, 2f, 0);
	}

	/// <summary>
	/// Gives control back to a person. A living player gets instructions in convention mode, a push
	/// of space around them, a wave and 1.5 seconds of blinking invulnerability.
	/// </summary>
	public void DropInPlayer()
	{
		// At the start just give them a boost
		if (actorState == ActorState.Alive)
		{
			if (Singleton<SettingsManager>.Instance.GameOptions.conventionMode)
			{
				UIMenuInstructions instructionPanel = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Instructions) as UIMenuInstructions;

				if (instructionPanel != null)
				{
					Singleton<UIManager>.Instance.PushMenu(instructionPanel, true);
					instructionPanel.ShowInstructionPanels(this);
				}
			}
			
			PushBackNearbyPlayersAndDiscs();
			Wave();
			StartCoroutine(TemporaryInvulnerability(1.5f));
		}

		// Controlled by a human again
		playerType = PlayerType.Human;

		// Ground slam particle effect
		Singleton<ParticleManager>.Instance.PlayPFX(PFXType.GroundSlam, transform.position, character.Color, transform);
		playerInput.StartVibration(0.5f, 0.25f);
		Singleton<TimeKeeper>.Instance.SlowMoEffect(0.25f, 0.1f, 0.2f);
		Singleton<CameraFX>.Instance.UpdateVignette(0.75f);

		// Announce drop in
		if(Singleton<SettingsManager>.Instance.GameOptions.xinput)
			alertBar.ShowAlert(AlertBar.AlertType.Joined, 3f, Singleton<SettingsManager>.Instance.GameOptions.conventionMode ? 0.5f: 0);
	}

	/// <summary>
	/// Also stops the revive and golden disc loops.
	/// </summary>
	protected override void StopAllSoundLoops()
	{
		base.StopAllSoundLoops();
		if (reviveSFXInstance.isValid())
		{
			Singleton<AudioManager>.Instance.StopLooping(reviveSFXInstance, true);
		}
        if (goldenDiscAudioLoop.isValid())
        {
			Singleton<AudioManager>.Instance.StopLooping(goldenDiscAudioLoop, true);
		}
	}

	/// <summary>
	/// Golden disc states: No, holding it in hand, IsThrown while it flies, and IsDropped after
	/// losing it.
	/// </summary>
	public enum HoldingGoldenDisc
	{
		No,
		IsHolding,
		IsThrown,
		IsDropped
	}

    /// <summary>
    /// Pairs a disguise type with the prop object that TurnOnDisguise enables.
    /// </summary>
    [Serializable]
	public class Disguise
	{
		public DisguiseType type;
		public GameObject gameObject;
	}

	/// <summary>
	/// Each type is its own bit; SwitchDisguise and IsDisguised compare them one at a time.
	/// </summary>
	public enum DisguiseType
	{
		None = 0,
		Rock = 1 << 0,
		StoneLantern = 1 << 1,
		Crate = 1 << 2,
		Pottery = 1 << 3,
		PotPlant = 1 << 4,
		Bamboo = 1 << 5,
		FlagMast = 1 << 6,
		PlinthBoomerang = 1 << 7,
		OnsenBucket = 1 << 8,
		OnsenStool = 1 << 9,
		TikiTorch = 1 << 10,

		// Level-specific disguises
		RockJungle = 1 << 12,
		ShrubGreen = 1 << 13,
		ShrubOrange = 1 << 14,
		ShrubRed = 1 << 15,
		TemplePillar = 1 << 16,
		Chair = 1 << 17,
		LampPost = 1 << 18,
		RubbishBin = 1 << 19,
		WhirlyBird = 1 << 20,
		PotPlantCity = 1 << 21,
		ParkBench = 1 << 22,
		Bicycle = 1 << 23,
		Parasol = 1 << 24,
		TemplePillarCity = 1 << 25,
		CrateCity = 1 << 26,
    }
}
