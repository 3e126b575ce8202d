using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Random helpers over UnityEngine.Random, so a fixed seed repeats a match.
/// </summary>
public static class Chance
{
    /// <summary>
    /// True with the given chance in percent (0 never, 100 always).
    /// </summary>
    public static bool PercentageTrue(float percentage)
    {
        return Random.value * 100f < percentage;
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }
}
