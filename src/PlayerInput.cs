using System.Collections;
using UnityEngine;

/// <summary>
/// A human player's hands: reads the player's Rewired actions each frame and drives the Player
/// (move, dash, swipe, hold throw to aim or pull discs back and release to throw, wave), buffers a
/// dash or swipe pressed a moment too early, vibrates the player's gamepads and shows the button
/// hints over the player. Every player has one; a bot's has no RewiredController, reads nothing,
/// and its PlayerAI writes inputMove instead. Keyboard players aim with the move keys; gamepad
/// players may aim with the aim stick while holding throw.
/// </summary>
public class PlayerInput : MonoBehaviour
{
    private static float inputBufferDashDelay = 0.25f;
    private static float inputBufferAttackDelay = 0.35f;
    private static float aimDeadZone = 0.3f;

    public Vector2 inputMove = Vector2.zero;
    public bool inputThrowHeld = false;
    public bool inputThrowIsBlocked = false;
    public RewiredController rewiredController;
    public int roundsSinceLastInputReceived = 0;
    public float timeSinceLastInputReceived = 0f;

    private Player player;
    private Rewired.Player rewiredPlayer;
    private HintBar hintBar;
    private float failedDashTime = float.NegativeInfinity;
    private float failedAttackTime = float.NegativeInfinity;

    private void Awake()
    {
        player = GetComponent<Player>();
    }

    /// <summary>
    /// Gives this player to a human: input now comes from rewiredPlayer.
    /// </summary>
    public void Init(Rewired.Player rewiredPlayer)
    {
        this.rewiredPlayer = rewiredPlayer;
        rewiredController = GetComponent<RewiredController>();
        if (rewiredController == null)
            rewiredController = gameObject.AddComponent<RewiredController>();
        rewiredController.rewiredPlayer = rewiredPlayer;
        inputMove = Vector2.zero;
        inputThrowHeld = false;
        inputThrowIsBlocked = false;
        roundsSinceLastInputReceived = 0;
        timeSinceLastInputReceived = 0f;
    }

    private void Update()
    {
        if (rewiredController == null)
        {
            // A human whose player was handed to a bot takes it back with any button.
            if (rewiredPlayer != null && player.playerType == PlayerType.Bot && rewiredPlayer.GetAnyButtonDown())
                DropBackIn();
            return;
        }

        Rewired.Player rp = rewiredController.rewiredPlayer;
        GameManager.GameState gameState = Singleton<GameManager>.Instance.gameState;

        Vector2 move = Vector2.ClampMagnitude(rp.GetAxis2D("MoveHorizontal", "MoveVertical"), 1f);
        if (move.sqrMagnitude > 0.01f || rp.GetAnyButton())
        {
            roundsSinceLastInputReceived = 0;
            timeSinceLastInputReceived = 0f;
        }

        // Moving is read from the moment the round shows; acting only while it is played.
        inputMove = (gameState == GameManager.GameState.Playing || gameState == GameManager.GameState.TransitionIn) ? move : Vector2.zero;
        if (gameState != GameManager.GameState.Playing || player.actorState == Actor.ActorState.Dead)
        {
            inputThrowHeld = false;
            return;
        }

        // Throw: held aims (or pulls thrown discs back), released throws. A throw the player
        // blocked stays blocked until the button is let go.
        bool throwButton = rp.GetButton("Throw");
        if (!throwButton)
            inputThrowIsBlocked = false;
        if (throwButton && !inputThrowIsBlocked)
        {
            Vector2 aim = rp.GetAxis2D("AimHorizontal", "AimVertical");
            if (aim.sqrMagnitude > aimDeadZone * aimDeadZone)
                inputMove = aim.normalized;
            inputThrowHeld = true;
            player.Aim();
        }
        else if (inputThrowHeld)
        {
            inputThrowHeld = false;
            player.ThrowDisc();
            player.StopAiming();
        }

        player.inputMove = inputMove;

        // Dash and swipe, retried for a short while when they could not happen yet.
        if (rp.GetButtonDown("Dash"))
            failedDashTime = player.Dash() || player.IsFrozen ? float.NegativeInfinity : Singleton<TimeKeeper>.Instance.CurrentTime;
        else if (Singleton<TimeKeeper>.Instance.TimeSince(failedDashTime) <= inputBufferDashDelay && player.Dash())
            failedDashTime = float.NegativeInfinity;

        if (rp.GetButtonDown("Swipe"))
            failedAttackTime = player.Attack() ? float.NegativeInfinity : Singleton<TimeKeeper>.Instance.CurrentTime;
        else if (Singleton<TimeKeeper>.Instance.TimeSince(failedAttackTime) <= inputBufferAttackDelay && player.Attack())
            failedAttackTime = float.NegativeInfinity;

        if (rp.GetButtonDown("Wave"))
            player.Wave();
    }

    /// <summary>
    /// Hands a player that a bot took over back to its human.
    /// </summary>
    private void DropBackIn()
    {
        Destroy(GetComponent<PlayerAI>());
        Init(rewiredPlayer);
        Singleton<SettingsManager>.Instance.numPlayers++;
        Singleton<SettingsManager>.Instance.numBots--;
        player.DropInPlayer();
    }

    #region Vibration

    /// <summary>
    /// Runs both motors of the player's gamepads at strength for duration seconds (0: until
    /// StopVibration), when vibration is switched on in the options.
    /// </summary>
    public void StartVibration(float strength, float duration)
    {
        if (rewiredController == null || !Singleton<SettingsManager>.Instance.GameOptions.vibrationEnabled)
            return;
        rewiredController.rewiredPlayer.SetVibration(0, strength, duration);
        rewiredController.rewiredPlayer.SetVibration(1, strength, duration);
    }

    public void StopVibration()
    {
        if (rewiredController != null)
            rewiredController.rewiredPlayer.StopVibration();
    }

    #endregion

    #region Hints

    /// <summary>
    /// After delay, shows the dash hint; with onlyIfNeverDashed, only to a player who still has
    /// not dashed.
    /// </summary>
    public IEnumerator ShowDashHint(float delay, bool onlyIfNeverDashed)
    {
        yield return new WaitForSeconds(delay);
        if (!onlyIfNeverDashed || player.metadata.Dashes == 0)
            ShowHint(HintBar.HintType.Dash);
    }

    /// <summary>
    /// Disarmed with discs out and the teleport power: dash to jump to a disc.
    /// </summary>
    public void ConsiderShowingTeleportHint()
    {
        if (player.activePowerup.HasPowerup(PowerupType.TeleportDisc) && player.thrownDiscs.Count > 0)
            ShowHint(HintBar.HintType.Teleport);
    }

    public void ConsiderHidingTeleportHint()
    {
        HideHint(HintBar.HintType.Teleport);
    }

    /// <summary>
    /// Frozen: swipe to chip out.
    /// </summary>
    public void ConsiderShowingChipOutHint()
    {
        ShowHint(HintBar.HintType.ChipOut);
    }

    public void ConsiderHidingChipOutHint()
    {
        HideHint(HintBar.HintType.ChipOut);
    }

    /// <summary>
    /// Holding the decoy power: the next dash leaves a decoy behind.
    /// </summary>
    public void ConsiderShowingDecoyHint()
    {
        if (!player.hasCreatedDecoy)
            ShowHint(HintBar.HintType.Decoy);
    }

    /// <summary>
    /// The player's last disc came to rest away from them: hold throw to pull it back.
    /// </summary>
    public void ConsiderShowingTelekinesisHint(Disc disc)
    {
        if (Singleton<SettingsManager>.Instance.MatchSettings.canRetrieveDiscs)
            ShowHint(HintBar.HintType.Telekinesis);
    }

    /// <summary>
    /// A controllable disc is in flight: hold throw to steer it.
    /// </summary>
    public void ConsiderShowingControlledDiscHint(Disc disc)
    {
        ShowHint(HintBar.HintType.ControlledDisc);
    }

    public void ConsiderHidingControlledDiscHint()
    {
        HideHint(HintBar.HintType.ControlledDisc);
    }

    private void ShowHint(HintBar.HintType hintType)
    {
        if (rewiredController != null && Singleton<SettingsManager>.Instance.GameOptions.showButtonHints && GetHintBar() != null)
            hintBar.ShowHint(hintType);
    }

    private void HideHint(HintBar.HintType hintType)
    {
        if (GetHintBar() != null && hintBar.currentHint == hintType)
            hintBar.HideHint();
    }

    /// <summary>
    /// The hint bar the GameManager made for this player, found once.
    /// </summary>
    private HintBar GetHintBar()
    {
        if (hintBar == null || hintBar.player != player)
        {
            hintBar = null;
            foreach (HintBar bar in FindObjectsOfType<HintBar>())
                if (bar.player == player)
                    hintBar = bar;
        }
        return hintBar;
    }

    #endregion
}
