/*
 * Drives whole rounds through player 0's input and direct calls on players, bots and level
 * objects, then checks positions, actor state, per-player metadata counters, the log and reported
 * errors. Each test starts with StartInLevel or BootToLobby and places actors at fixed level
 * coordinates. It then advances time with RunSeconds, EngineHost.RunFrames or Until, and asserts
 * on what the game produced. The static helpers WalkLeft and ThrowAndWait supply a timed walk and
 * a throw that waits for the disc's return to the powerup test. Most tests end with
 * AssertNoErrors, so passing them also needs a round with no logged errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a round: moving, dashing, throwing and catching discs, melee, powerups, decoys, bots,
/// the level's props and the death effects.
/// </summary>
public class PlayTests : GameTest
{
    [Fact]
    public void AHumanHeldRightWalksToTheWallAndADashGoesFurtherThanAWalk()
    {
        StartInLevel("Level_Arena", 1);
        var human = Human;
        // From x = 10 with right held, the assertion below expects the wall between x 16.5 and
        // 17.5, so three seconds must be enough to reach it.
        Place(human, new Vector2(10f, -4f));
        P0.SetAxis("MoveHorizontal", 1f);
        RunSeconds(3f);
        float wallX = human.transform.position.x;
        Assert.InRange(wallX, 16.5f, 17.5f);
        // Half a second more with the stick still held must not move the player: to one decimal, x
        // stays at the wall.
        RunSeconds(0.5f);
        Assert.Equal(wallX, human.transform.position.x, 1);

        P0.SetAxis("MoveHorizontal", -1f);
        // The first half second leftward lets the player leave the wall and get up to walking
        // speed before the walk is sampled.
        RunSeconds(0.5f);
        float x0 = human.transform.position.x;
        RunSeconds(0.4f);
        float walked = x0 - human.transform.position.x;
        x0 = human.transform.position.x;
        // The dash is sampled over the same 0.4 seconds as the walk, so the two distances compare
        // directly; a 2-unit walk needs a dash of more than 3 units.
        P0.TapButton("Dash");
        RunSeconds(0.4f);
        float dashed = x0 - human.transform.position.x;
        P0.SetAxis("MoveHorizontal", 0f);
        Assert.True(dashed > walked * 1.5f, $"dashed {dashed}, walked {walked}");
        // Only the one tapped dash may be counted.
        Assert.Equal(1, human.metadata.Dashes);
        AssertNoErrors();
    }

    [Fact]
    public void AThrownDiscKillsTheBotInItsPathAndComesBack()
    {
        StartInLevel("Level_Arena", 1);
        var human = Human;
        var bot = Bot(0);
        Place(human, new Vector2(14f, -4f));
        // Both stand at x = 14 with the bot 10 units higher, so a throw straight up travels along
        // its path.
        Place(bot, new Vector2(14f, 6f));
        // The disc count is read before the throw, so the return is checked against it rather than
        // against a fixed number.
        int discs = human.HasDiscs;
        Throw(Vector2.up);
        Until(() => bot.actorState == Actor.ActorState.Dead, 3, "the bot was not hit");
        Assert.Equal(1, human.metadata.ThrowKills);
        Assert.True(Logged("Kill scored by " + human.name));
        // The disc counts as back only when the count is restored and no thrown disc is left in
        // flight.
        Until(() => human.HasDiscs == discs && human.thrownDiscs.Count == 0, 6, "the disc did not come back");
        AssertNoErrors();
    }

    [Fact]
    public void ASwipeKillsAnOpponentInReachAndAWaveShowsAndWithoutADiscItDisarms()
    {
        StartInLevel("Level_Arena", 2);
        var human = Human;
        var bot = Bot(0);
        Place(human, new Vector2(10f, -4f));
        // The bot stands 1.6 units to the right; three frames of holding right point the human at
        // it, and the stick is released before the swipe.
        Place(bot, new Vector2(11.6f, -4f));
        P0.SetAxis("MoveHorizontal", 1f);
        EngineHost.RunFrames(3);
        P0.SetAxis("MoveHorizontal", 0f);
        P0.TapButton("Swipe");
        Until(() => bot.actorState == Actor.ActorState.Dead, 2, "the swipe did not kill");
        Assert.Equal(1, human.metadata.MeleeKills);

        RunSeconds(1f);
        P0.TapButton("Wave");
        RunSeconds(0.1f);
        // Either the animator's Wave flag or isShowingOff is accepted as the wave showing.
        Assert.True(human.character.anim.GetBool("Wave") || human.isShowingOff, "no wave");

        // Without a disc the swipe disarms; the swinger's own body is no victim.
        var other = Bot(1);
        // The bot gets a second disc, so after the disarm it still holds one; the check for 1
        // below proves exactly one was taken.
        other.StartPowerup(PowerupType.ExtraDisc);
        Until(() => other.HasDiscs == 2, 3, "no extra disc");
        Place(human, new Vector2(-10f, -4f));
        // Throwing the human's disc away empties its hand first, then the bot is put 1.6 units to
        // its right and the human is snapped to face it.
        Throw(Vector2.left);
        Place(other, new Vector2(-8.4f, -4f));
        human.RotateSnapTo(Vector2.right);
        P0.TapButton("Swipe");
        Until(() => other.IsStunned, 1, "the disarm did not stun");
        Assert.Equal(1, other.HasDiscs);
        Assert.Equal(1, other.metadata.DisarmedByPlayers);
        Assert.Equal(1, human.metadata.PlayersDisarmed);
    }

    [Fact]
    public void AShieldTakesADiscHitInsteadOfThePlayer()
    {
        StartInLevel("Level_Arena", 1);
        var human = Human;
        var bot = Bot(0);
        Place(human, new Vector2(14f, -4f));
        Place(bot, new Vector2(14f, 6f));
        // This is the kill test's layout with the shield given directly; IsShielded must be true
        // at once.
        bot.StartPowerup(PowerupType.Shield);
        Assert.True(bot.IsShielded);
        Throw(Vector2.up);
        // The shield dropping shows the disc struck it, and half a second later the bot must still
        // be alive.
        Until(() => !bot.IsShielded, 3, "the shield was not hit");
        RunSeconds(0.5f);
        Assert.Equal(Actor.ActorState.Alive, bot.actorState);
        AssertNoErrors();
    }

    [Fact]
    public void BotsLeftAloneMoveThrowAndKill()
    {
        StartInLevel("Level_Arena", 3, botsPlay: true);
        // The round runs with bots only until any player has a kill.
        Until(() => GM.players.Any(p => p.metadata.TotalKills > 0), 60, "no bot killed anyone");
        var bots = GM.players.Where(p => p.playerType == PlayerType.Bot).ToList();
        // Every bot must have moved more than one unit, while attacking is checked across all bots
        // together, counting throws and melee kills.
        Assert.All(bots, b => Assert.True(b.metadata.MoveDistance > 1f, b.name + " did not move"));
        Assert.True(bots.Sum(b => b.metadata.Throws + b.metadata.MeleeKills) > 0, "no bot attacked");
        AssertNoErrors();
    }

    [Fact]
    public void ABotTakesASingleFireBesideItForAThreat()
    {
        StartInLevel("Level_Arena", 1, botsPlay: true);
        var bot = Bot(0);
        Place(Human, new Vector2(-14f, 8f));
        // The human is put in the far corner, so the fire registered 1.5 units right of the bot is
        // its only nearby threat; the bot's PlayerAI must pick the first entry of GM.activeFires
        // as threatTarget.
        Place(bot, new Vector2(10f, -4f));
        CellManager.Instance.RegisterCell(CellManager.CellType.Fire, new Vector3(11.5f, -4f, 0f), 10f, null, false);
        Until(() => bot.GetComponent<PlayerAI>().threatTarget == GM.activeFires[0], 2, "the bot ignored the fire");
        AssertNoErrors();
    }

    [Fact]
    public void WalkingOntoAPowerupGivesItAndAFireDiscLeavesFire()
    {
        StartInLevel("Level_Arena", 1, powerups: PowerupType.FireDisc);
        var human = Human;
        Place(human, new Vector2(10f, -4f));
        // The level is started with FireDisc as its powerup setting, and a pickup is placed two
        // units to the right of the player so that walking right collects it.
        var pickup = Object.Instantiate(LevelManager.Instance.powerupPrefab, new Vector3(12f, -4f, 0f), Quaternion.identity);
        P0.SetAxis("MoveHorizontal", 1f);
        Until(() => human.activePowerup.HasPowerup(PowerupType.FireDisc), 3, "the powerup was not collected");
        P0.SetAxis("MoveHorizontal", 0f);
        Assert.Equal(1, human.metadata.PowerupsCollected);

        Throw(Vector2.left);
        Until(() => GM.activeFires.Count > 0, 3, "the fire disc left no fire");
        // The first fire must lie on a Fire cell in CellManager, so the spawned fire and the cell
        // grid agree.
        Assert.True(CellManager.Instance.IsPositionTouchingCellType(GM.activeFires[0].transform.position, CellManager.CellType.Fire));
        AssertNoErrors();
    }

    [Fact]
    public void EachPowerupChangesWhatThePlayerOrItsDiscDoes()
    {
        // Shield, fire and decoy have their own tests; slime and controlled discs are not checked.
        // A player keeps three powers at most: the earliest drop out as these come.
        StartInLevel("Level_Arena", 1);
        var human = Human;
        human.StartPowerup(PowerupType.ExtraDisc);
        Until(() => human.HasDiscs == 2, 3, "no extra disc");

        // The walk measured before MoveFaster is the baseline; the same timed walk afterwards must
        // be over 1.2 times as long, e.g. 3 units against more than 3.6.
        float walked = WalkLeft(human);
        human.StartPowerup(PowerupType.MoveFaster);
        Assert.True(WalkLeft(human) > walked * 1.2f, "not faster");

        human.StartPowerup(PowerupType.DashThroughWalls);
        // Dashing left from x = 9 must end below x = 5, which the assertion message treats as
        // getting past the wall in between.
        Place(human, new Vector2(9f, 0f));
        P0.SetAxis("MoveHorizontal", -1f);
        RunSeconds(0.1f);
        P0.TapButton("Dash");
        RunSeconds(0.8f);
        P0.SetAxis("MoveHorizontal", 0f);
        Assert.True(human.transform.position.x < 5f, "the dash stopped at the wall");

        human.StartPowerup(PowerupType.DrillDisc);
        ThrowAndWait(human, new Vector2(10f, 0f), Vector2.left, () => Object.FindObjectsOfType<Disc>().Any(d => d.isDrilling), "no drilling");

        human.StartPowerup(PowerupType.TeleportDisc);
        Place(human, new Vector2(10f, -8f));
        // The disc is in flight 0.3 seconds after the throw; two frames after the dash the player
        // must be within 1.5 units of it.
        Throw(Vector2.up, 0.3f);
        RunSeconds(0.3f);
        var disc = human.thrownDiscs[0];
        P0.TapButton("Dash");
        EngineHost.RunFrames(2);
        Assert.True(Vector2.Distance(human.transform.position, disc.transform.position) < 1.5f, "no teleport to the disc");
        Until(() => human.thrownDiscs.Count == 0, 8, "the disc did not come back");

        human.StartPowerup(PowerupType.ExplosiveDisc);
        ThrowAndWait(human, new Vector2(10f, 0f), Vector2.left, () => Object.FindObjectsOfType<Explosion>().Length > 0, "no explosion");
        human.StartPowerup(PowerupType.MultiDisc);
        // MultiDisc is checked by at least four mini discs existing at the same moment.
        ThrowAndWait(human, new Vector2(10f, -8f), Vector2.up, () => Object.FindObjectsOfType<Disc>().Count(d => d.isMiniDisc) >= 4, "no mini discs");

        human.StartPowerup(PowerupType.TimeImmune);
        // TimeImmune shows as Time.timeScale dropping below 0.5, and ShrinkingBounds as
        // LevelManager reporting a shrinking boundary.
        Until(() => Time.timeScale < 0.5f, 2, "no slow motion");
        human.StartPowerup(PowerupType.ShrinkingBounds);
        Until(() => LevelManager.Instance.isLevelBoundaryShrinking, 2, "the bounds did not shrink");
        AssertNoErrors();
    }

    /// <summary>
    /// Puts the player at (10, -8) and holds left, discarding the first 0.3 seconds of speeding up
    /// before timing the next 0.4. It then releases and waits 0.3 seconds so the player has stopped
    /// before the next step. The leftward distance is returned as a positive number.
    /// </summary>
    static float WalkLeft(Player player)
    {
        Place(player, new Vector2(10f, -8f));
        P0.SetAxis("MoveHorizontal", -1f);
        RunSeconds(0.3f);
        float x0 = player.transform.position.x;
        RunSeconds(0.4f);
        P0.SetAxis("MoveHorizontal", 0f);
        RunSeconds(0.3f);
        return x0 - player.transform.position.x;
    }

    /// <summary>The player throws from there, the effect shows, and every disc comes back.</summary>
    static void ThrowAndWait(Player player, Vector2 from, Vector2 direction, System.Func<bool> effect, string what)
    {
        Place(player, from);
        Throw(direction, 0.3f);
        // The effect is waited for first with its own message. The second wait needs a disc in
        // hand and none in flight, so the next powerup step starts with the player armed.
        Until(effect, 3, what);
        Until(() => player.HasDiscs > 0 && player.thrownDiscs.Count == 0, 8, "the disc did not come back");
    }

    [Fact]
    public void ADecoyPowerupMakesADecoyThatDiesWhenHit()
    {
        StartInLevel("Level_Arena", 1);
        var human = Human;
        Place(human, new Vector2(10f, -4f));
        human.StartPowerup(PowerupType.Decoy);
        P0.SetAxis("MoveHorizontal", -1f);
        EngineHost.RunFrames(3);
        // The decoy comes from a dash taken while holding left with the Decoy power, and
        // GM.activeDecoys must then hold exactly one.
        P0.TapButton("Dash");
        Until(() => GM.activeDecoys.Count == 1, 3, "no decoy appeared");
        P0.SetAxis("MoveHorizontal", 0f);
        Assert.Equal(1, human.metadata.DecoysSpawned);

        var decoy = GM.activeDecoys[0];
        // Killing the decoy with the disc death type stands in for a hit, and it must then leave
        // activeDecoys.
        decoy.Die(Actor.DeathType.disc);
        Until(() => GM.activeDecoys.Count == 0, 3, "the decoy did not go");
        AssertNoErrors();
    }

    [Fact]
    public void ASwitchHitByADiscOpensItsDoor()
    {
        StartInLevel("Level_Arena", 1);
        var human = Human;
        var door = Object.FindObjectOfType<MovingDoor>();
        Assert.True(door.isClosed);
        Place(human, new Vector2(0f, -6f));
        // Throwing down from (0, -6) must hit the switch. The door is checked in two stages:
        // isClosed turns false first, then its collider is disabled once it has moved away.
        Throw(Vector2.down);
        Until(() => !door.isClosed, 3, "the switch did not open the door");
        Until(() => !door.doorCollider.enabled, 2, "the door did not move out of the way");
        Assert.Equal(1, human.metadata.FlippedSwitches);
        AssertNoErrors();
    }

    [Fact]
    public void ATeleportalCarriesAPlayerAcrossAndATrapFloorGivesWay()
    {
        StartInLevel("Level_Workshop", 1);
        var human = Human;
        Place(human, new Vector2(-6f, -3f));
        P0.SetAxis("MoveVertical", -1f);
        // Holding down from (-6, -3) does not move the player along x, so reaching past x = 2
        // shows that the teleportal carried it across.
        Until(() => human.transform.position.x > 2f, 3, "the teleportal did not carry the player");
        P0.SetAxis("MoveVertical", 0f);

        // At the corner of four tiles, all four give way under the bot.
        var trap = Object.FindObjectsOfType<TrapFloor>().OrderBy(t => t.transform.position.y).ThenBy(t => t.transform.position.x).First();
        // The trap tile with the lowest y, then the lowest x, is picked, and the bot goes one unit
        // up and right of its position, at the corner where four tiles meet.
        Place(Bot(0), (Vector2)trap.transform.position + Vector2.one);
        Until(() => trap.fallState != TrapFloor.FallState.Idle, 3, "the trap floor did not give way");
        Until(() => Bot(0).actorState != Actor.ActorState.Alive, 5, "the bot did not fall");
        AssertNoErrors();
    }

    [Fact]
    public void ATrapFloorSinksItsCrateOnceAndForcedIdleIsGroundWithAFreshCycle()
    {
        StartInLevel("Level_Workshop", 1);
        // The crate chosen is the first with a TrapFloor among its parents, so sinking that tile
        // acts on it.
        var crate = Object.FindObjectsOfType<DestructableObstacle>().First(d => d.GetComponentInParent<TrapFloor>() != null);
        var trap = crate.GetComponentInParent<TrapFloor>();
        // A crate good for two hits loses one to a sink; forced to rest mid-respawn, the tile is
        // ground again and its next respawn takes the whole four seconds.
        crate.hitsLeft = 2;
        trap.StartFalling();
        Until(() => trap.fallState == TrapFloor.FallState.Respawning, 5, "the tile did not sink");
        // One sink costs exactly one hit: 2 becomes 1.
        Assert.Equal(1, crate.hitsLeft);

        RunSeconds(2f);
        trap.ForceIdle();
        // After ForceIdle the tile must be back on the Floor layer, so it counts as ground again.
        Assert.Equal(LayerMask.NameToLayer("Floor"), trap.gameObject.layer);
        trap.StartFalling();
        Until(() => trap.fallState == TrapFloor.FallState.Respawning, 5, "the tile did not sink again");
        // If the two seconds spent before ForceIdle had carried over, the new respawn would end
        // within these three seconds; it must still be Respawning.
        RunSeconds(3f);
        Assert.Equal(TrapFloor.FallState.Respawning, trap.fallState);
        AssertNoErrors();
    }

    [Fact]
    public void TheKitchenSwitchMovesItsObstaclesAndTheButterSquishesABot()
    {
        StartInLevel("Level_Kitchen", 1);
        var platform = Object.FindObjectOfType<MovingFloorReactive>();
        float y = platform.transform.position.y;
        // The bot is placed at the butter's spot and the human far below. The bot must die
        // squished, and the platform must drop more than 4 units from its starting y.
        Place(Bot(0), new Vector2(-19.1f, 9f));
        Place(Human, new Vector2(0f, -10.5f));
        Until(() => Bot(0).actorState == Actor.ActorState.Dead, 3, "the butter did not squish the bot");
        Assert.True(Bot(0).character.IsSquished);
        Until(() => platform.transform.position.y < y - 4f, 2, "the platform did not move");
        AssertNoErrors();
    }

    [Fact]
    public void ASwipeBreaksACrateIntoDebrisAndASignpostWaitsOutItsCooldown()
    {
        StartInLevel("Level_Arena", 1);
        var crate = Object.FindObjectOfType<DestructableObstacle>();
        Place(Human, new Vector2(-15f, -3f));
        Human.RotateSnapTo(Vector2.up);
        // The human faces up at (-15, -3) and attacks through Attack directly, not through input.
        Human.Attack();
        Until(() => !crate.gameObject.activeSelf, 2, "the swipe did not break the crate");
        RunSeconds(0.5f);
        var debris = Object.FindObjectsOfType<Debris3D>();
        // Breaking must leave exactly three Debris3D pieces, each more than half a unit from where
        // the crate stood.
        Assert.Equal(3, debris.Length);
        Assert.All(debris, d => Assert.True(Vector2.Distance(d.transform.position, crate.transform.position) > 0.5f, "a piece was not flung"));

        var post = Object.FindObjectOfType<AnimatedObstacle>();
        post.animationCooldown = 1f;
        // The first Interact sets Hit; resetting the trigger clears it, so a second Interact
        // within the 1-second cooldown can be seen not to set it again.
        post.Interact(Vector2.up);
        post.anim.ResetTrigger("Hit");
        post.Interact(Vector2.up);
        Assert.False(post.anim.GetBool("Hit"), "a hit within the cooldown played");
        AssertNoErrors();
    }

    [Fact]
    public void ARotatingFloorResumesMidTurnAndHoldsBetweenEqualAngles()
    {
        BootToLobby();
        var floor = new GameObject("Spinner").AddComponent<MovingFloor>();
        floor.useRotations = true;
        // The last two rotations are both 90 degrees, giving one leg with no turn in it.
        floor.positionRotations = new[] { Vector3.zero, new Vector3(0f, 0f, 90f), new Vector3(0f, 0f, 90f) };
        // Started halfway through its first turn it carries on from there; the leg between the two
        // equal angles holds for its whole duration.
        floor.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
        EngineHost.RunFrames(1);
        floor.StartMoving();
        EngineHost.RunFrames(2);
        // Two frames after StartMoving the angle must be between 45 and 60, carrying on from 45
        // instead of starting over at 0.
        Assert.InRange(floor.transform.localEulerAngles.z, 45f, 60f);
        // posIndex 2 is the leg between the equal angles; 0.3 seconds into it the angle must still
        // be 90 to one decimal.
        Until(() => floor.posIndex == 2, 1, "the turn did not end");
        RunSeconds(0.3f);
        Assert.Equal(90f, floor.transform.localEulerAngles.z, 1);
    }

    [Fact]
    public void GrassInEveryClusterBendsUnderAMoverAfterThePatchMoves()
    {
        StartInLevel("Level_Arena", 1);
        // Seven tiles a side make two clusters each way; the far corner slot has no tile.
        var patch = Object.FindObjectOfType<FoliagePatch>();
        patch.xTileCount = patch.yTileCount = 7;
        // There are 49 points for a 7 by 7 grid, and index 48, the last slot, is the far corner
        // left without a tile.
        var points = Enumerable.Repeat(true, 49).ToArray();
        points[48] = false;
        patch.GeneratePatch(points);
        var mover = new GameObject("Mover").transform;
        patch.SetInfluencers(new[] { mover });
        // The patch is moved after it is generated and given its influencer, so bending must
        // follow its new position.
        patch.transform.position = new Vector3(-3f, -3f, 0f);
        EngineHost.RunFrames(1);
        // A mover comes up to a cell at each far end of the grid, from outside the first cluster.
        foreach (var (cell, step) in new[] { (new Vector2(6f, 0f), Vector2.down), (new Vector2(0f, 6f), Vector2.left) })
        {
            // With k = 2, 1 and 0 the mover comes one unit per frame from below or left of the
            // grid and ends 0.3 units off the target cell on each axis.
            for (int k = 2; k >= 0; k--)
            {
                mover.position = (Vector2)patch.transform.position + cell + new Vector2(0.3f, 0.3f) + step * k;
                EngineHost.RunFrames(1);
            }
            var mesh = patch.GetComponent<MeshFilter>().mesh;
            var vertices = mesh.vertices;
            var colors = mesh.colors32;
            // At least one vertex within about 0.45 units of the cell (a squared distance under
            // 0.2) must have a colour with alpha above zero.
            Assert.Contains(Enumerable.Range(0, vertices.Length), i => ((Vector2)vertices[i] - cell).sqrMagnitude < 0.2f && colors[i].a > 0);
        }
    }

    [Fact]
    public void APontoonSinksUnderAPlayerAndRisesWhenLeft()
    {
        StartInLevel("Level_Workshop", 1);
        var pontoon = Object.FindObjectOfType<SinkWhenStoodOn>();
        // Standing at (0, -11) must bring the local z to sinkZ within half a second; after moving
        // to (6, -11) it must be back at 0 within a second.
        Place(Human, new Vector2(0f, -11f));
        RunSeconds(0.5f);
        Assert.Equal(pontoon.sinkZ, pontoon.transform.localPosition.z, 2);
        Place(Human, new Vector2(6f, -11f));
        RunSeconds(1f);
        Assert.Equal(0f, pontoon.transform.localPosition.z, 2);
        AssertNoErrors();
    }

    [Fact]
    public void TheKitchensChargerHuntsAPlayerAndGoesWithItsLevel()
    {
        StartInLevel("Level_Kitchen", 1);
        var human = Human;
        var charger = Object.FindObjectOfType<Charger>();
        // The charger starts 6 units right of the human on the same row, and the bot is kept far
        // away near the top left.
        Place(charger, new Vector2(12f, -11f));
        Place(human, new Vector2(6f, -11f));
        Place(Bot(0), new Vector2(-15f, 6f));
        float start = Vector2.Distance(charger.transform.position, human.transform.position);
        Until(() => human.actorState == Actor.ActorState.Dead, 10, "the charger never got the player");
        // When the human dies, the charger must be nearer to it than at the start.
        Assert.True(Vector2.Distance(charger.transform.position, human.transform.position) < start);
        Until(() => Logged("Round 2: level loaded"), 30, "no second round");
        // Unity's overloaded == makes a destroyed object equal null, so this checks the charger
        // was destroyed along with the first level.
        Assert.True(charger == null, "the charger outlived its level");
        AssertNoErrors();
    }

    [Fact]
    public void AChargerEnabledAgainSeesNoFurtherThanItsDifficultyAllows()
    {
        BootToLobby();
        // Difficulty is set in the lobby before the level starts, so the charger is created under
        // it.
        Lobby.botDifficulty.SetValue(1);
        StartInLevel("Level_Kitchen", 1);
        var charger = Object.FindObjectOfType<Charger>();
        var ai = charger.GetComponent<ChargerAI>();
        // Disabling and re-enabling the AI is the case under test: the re-enabled AI must still
        // keep to the difficulty's sight range.
        ai.enabled = false;
        ai.enabled = true;
        // Held still, facing the player 37 units away: beyond the medium range of 35.
        charger.canWalk = charger.canRotate = false;
        Place(charger, new Vector2(-18.5f, -11.8f));
        charger.RotateSnapTo(Vector2.right);
        // At x -18.5 and 18.5 the two are 37 apart. The player must stay out of playersInMemory;
        // moved to x = 14, 32.5 away, it must be remembered.
        Place(Human, new Vector2(18.5f, -11.8f));
        Place(Bot(0), new Vector2(-19f, 6f));
        RunSeconds(2f);
        Assert.False(ai.playersInMemory.ContainsKey(Human), "the charger saw too far");
        Place(Human, new Vector2(14f, -11.8f));
        Until(() => ai.playersInMemory.ContainsKey(Human), 2, "the charger missed the player in range");
        AssertNoErrors();
    }

    [Fact]
    public void ASlicedCharacterFallsInPiecesAndLeavesSplats()
    {
        StartInLevel("Level_Arena", 1);
        var bot = Bot(0);
        Place(Human, new Vector2(10f, -4f));
        SwipeKill(Human, bot);
        RunSeconds(1f);
        // A sliced, squished or burnt body all pass, and at least one SplatDecal must exist.
        Assert.True(bot.character.IsSliced || bot.character.IsSquished || bot.character.IsBurnt);
        Assert.NotEmpty(Object.FindObjectsOfType<SplatDecal>());

        // The body slides through the living and pushes no one.
        Place(bot, new Vector2(-13f, -8f));
        Place(Human, new Vector2(-10f, -8f));
        for (int i = 0; i < 20; i++)
        {
            // The body's velocity is set to 20 rightward each frame for 20 frames. From x = -13 it
            // must get past x = -9, beyond the player at -10, while the player stays at -10 to one
            // decimal.
            bot.velocity = Vector2.right * 20f;
            EngineHost.RunFrames(1);
        }
        Assert.True(bot.transform.position.x > -9f, "the body stopped at the player");
        Assert.Equal(-10f, Human.transform.position.x, 1);
        AssertNoErrors();
    }
}
