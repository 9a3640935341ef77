using System;
using Mirror;
using UnityEngine;

public class GroupPlayer : MonoBehaviour
{
    private static GameObject groupedPlayers;

    private void Start()
    {
        //get from course to course - clear groupPlayers off when going to hub
        GameObject parentPlayers = GameObject.Find("PLAYERS");
        gameObject.transform.SetParent(parentPlayers.transform);

        groupedPlayers = parentPlayers;
    }

    public static void RemovePlayersByNotContainingTag(String tag)
    {
        if(groupedPlayers == null) { return; }
        foreach (Transform child in groupedPlayers.transform)
        {
            //if the tag doesnt include the tag
            //remove
            if (!child.gameObject.tag.Contains(tag))
            {
                Destroy(child.gameObject);
            }
        }
    }

    public static void RemovePlayersByTag(String tag)
    {
        if (groupedPlayers == null) { return; }
        foreach (Transform child in groupedPlayers.transform)
        {
            //if the tag includes the tag
            //remove
            if (child.gameObject.tag.Contains(tag))
            {
                Destroy(child.gameObject);
            }
        }
    }

}
