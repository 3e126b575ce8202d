using UnityEngine;

namespace Start
{
    /// <summary>
    /// The host's part: builds the scenes the engine would load and runs frames until the game
    /// quits. (The scene builders land once the game's scripts compile whole.)
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Debug.Log("The game's scripts do not compile whole yet; nothing to start.");
            return 0;
        }
    }
}
