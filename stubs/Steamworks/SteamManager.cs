// Stands in for Steamworks.NET's SteamManager script (global namespace): the Steam client is
// always there, so Initialized is true. Written for this project.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => true;
}
