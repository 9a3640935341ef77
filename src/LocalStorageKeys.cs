/*
 * Fixed key strings; changing one makes values saved under the old key unreachable.
 */
using UnityEngine;

public static class LocalStorageKeys
{
    public static string LobbyClientPlayerName = "lobbyClientPlayerName";
    public static string GlobalAudioVolume = "globalAudioVolume";
}
