/*
 * Rewrites a Text every frame. It shows the player's continent and country, the reported total of
 * online servers and the summed running-instance count from the lobby server data.
 */
using static JSON;
using Multiplayer.Lobby;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuLobbyServerStatistics : MonoBehaviour
{
    Text text;

    void Start()
    {
        text = GetComponent<Text>();
    }

    void Update()
    {
        textUpdate();
    }

    void textUpdate()
    {
        // The text is blank only when both the location and the server list are missing; either
        // one alone still fills it, with empty parts for the missing one.
        if (LobbyServerInitHttpRequest.location == null && LobbyServerInitHttpRequest.serverList == null)
        {
            text.text = "";
            return;
        }

        string s = "";
        s += LobbyServerInitHttpRequest.location?.continent + " - " + LobbyServerInitHttpRequest.location?.country;
        s += "\n\n";
        s += $"Online servers - {LobbyServerInitHttpRequest.serverList?.count?.total}\n";


        int total = 0;
        if (LobbyServerInitHttpRequest.serverList?.servers != null)
        foreach(var s1 in LobbyServerInitHttpRequest.serverList?.servers) {
            try
            {
                // A server whose count cannot be read is logged and skipped; counts of 2 and 3
                // give "Running instances - 5".
                total += s1.current.count;
            }catch(Exception e)
            {
                Debug.Log(e);
            }
            
        }

        s += $"Running instances - {total}";

        text.text = s;
        
        
    }
}
