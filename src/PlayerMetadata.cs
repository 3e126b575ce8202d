/*
 * Holds one player's statistics as public fields, grouped under attacks, kills, defense, deaths
 * and other. Being Serializable, it can be saved or shown in the Unity inspector as a plain value
 * bag. It has no methods, so whatever tracks play writes each field directly and nothing here
 * derives one field from another. Most tallies are ints, while times, distances and the spin angle
 * are floats, as are three of the kill tallies.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

[Serializable]
public class PlayerMetadata
{
    // Attacks
    public float MoveDistance;
    public int Dashes;
    public int Attacks;
    public int Throws;
    public int Pushes;
    public float TimeAiming;
    public float TimeRetrieving;
    public float TimeControllingDisc;
    public float SpinAngle;
    public int OrbitalThrows;
    public int FlippedSwitches;
    public int Teleports;

    // Kills
    public int MeleeKills;
    public int ThrowKills;
    public int ExplosiveKills;
    public int PushKills;
    public int TeleportKills;
    public int FireKills;
    public int TeamKills;
    public int DoubleKills;
    public int TripleKills;
    public int MultiKills;
    public int SquishKills;
    public int FrozenKills;
    public int TimeImmuneKills;
    public int ControlledKills;
    public float LongestKillDistance;
    public float KillsAfterDeath;
    public float KillsWhileBamboozled;
    public float KillsWhileDisarmed;
    public int KillsWhileTimeImmune;
    /// <summary>
    /// Not computed from the per-cause kill fields above; it has to be updated alongside them to
    /// stay consistent.
    /// </summary>
    public int TotalKills;
    public int FinalScore;

    // Defense
    public int Blocks;
    public int Deflections;
    public int SelfDeflections;
    public int Dodges;
    public int DashesOverHazards;
    public int FiresExtinguished;

    // Deaths
    public int Deaths;
    public int TeleportDeaths;
    public int SquishDeaths;
    public int FallSuicides;
    public int ExplosiveSuicides;
    public int OutOfBoundsSuicides;
    public float TimeInPlants;
    public float TimeOutOfBounds;
    public float TimeDisguised;

    // Other
    public int LastPlayerStanding;
    public int TeamDeaths;
    public int DiscsCaught;
    public int PowerupsCollected;
    public int DiscsStolen;
    public float TimeDisarmed;
    public float TimeBamboozled;
    public float TimeSlimed;
    public float TimeOnFire;
    public float TimeHoldingGoldenDisc;
    public int PlayersDisarmed;
    public int DisarmedByPlayers;
    public int DecoysSpawned;
    public int EnemyDecoysKilled;
    public int MyDecoysKilled;
}
