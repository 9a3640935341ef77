/*
 * Serializable shapes for the server list, lobbies, server status and the mint and
 * transaction-submit responses, plus thin wrappers around Unity's JsonUtility for reading and
 * writing them. JsonUtility cannot write a bare array, so the array overload of stringify wraps
 * the array in an object and then cuts the array text back out. Fields absent from parsed JSON
 * keep their default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mirror;
using UnityEngine;

public static class JSON
{
    /// <summary>
    /// Gives JsonUtility an object with a single array field, since it won't serialize a top-level
    /// array.
    /// </summary>
    [Serializable]
    private class Wrapper<T>
    {
        public T[] array;
    }

    [Serializable]
    public class LobbyServer
    {
        public string error;
        public int pid;
        public ushort port;
        public string host;
        public bool useWss;
        public string started;
        public string code;
        public bool isTournament;
        public Location location;
    }

    [Serializable]
    public class Location
    {
        public string country;
        public string timezone;
        public string city;
        public string continent;
        public string continentCode;
    }

    [Serializable]
    public class ServerList
    {
        [Serializable]
        public class Server
        {
            [Serializable]
            public class _Server
            {
                public string host; // domain (null if ip only)
                public string url; // can be used to connect (ip/domain may change, url will not)
                public string ip; // can be used to connect (ip can change, but the host will not)
                public ushort port;
                public ushort maxServers;
                public Location location;
            }

            public _Server server;
            public Current current;
            public ServerStatus status; // only if full
            public string[] ingame; // only if full
        }

        [Serializable]
        public class Count
        {
            public int total;
            public int nonPrivate;
        }

        [Serializable]
        public class Current
        {
            public int count;
            public LobbyServer[] activeLobbies;
        }


        public Count count;
        public Server[] servers;
    }

    [Serializable]
    public class ServerStatus
    {
        [Serializable]
        public class Cpu
        {
            public int cores;
            public float usage;
            public float free;
        }

        [Serializable]
        public class Memory
        {
            public float totalMemMb;
            public float usedMemMb;
            public float freeMemMb;
            public float usedMemPercentage;
            public float freeMemPercentage;
        }

        [Serializable]
        public class Network
        {
            public string inputHost; // Url the ServerStatus server was started with (eg allow both ip and domains)
            public string ping; // ping server -> client (this server)
            public string loss; // loss server -> client (this server)
        }

        [Serializable]
        public class Os
        {
            public string platform; // (eg "Linux")
            public string architecture; // (eg "x64")
            public string type; // (eg "Linux")
            public string serverStarted; // If the OS server is running on (ServerStatus server)
            public float uptime; // Uptime of the OperatingSystem that runs the ServerStatus server
        }

        public Cpu cpu;
        public Memory memory;
        public Network network;
        public Os os;
        public Location location;
    }

    [Serializable]
    public class LobbyPriority
    {
        public string type;
        public string value;

        public LobbyPriority(string type, string value = "")
        {
            this.type = type;
            this.value = value;
        }
    }

    [Serializable]
    public struct AlreadyMintedResponse
    {
        public bool alreadyMinted;
    }

    [Serializable]
    public struct SubmitResponse
    {
        public string error;
        public string txHash;
    }

    /// <summary>
    /// JsonUtility only fills public or SerializeField fields of a serializable type T, and it
    /// throws an ArgumentException on invalid JSON.
    /// </summary>
    public static T parse<T>(string jsonString)
    {
        return JsonUtility.FromJson<T>(jsonString);
    }

    public static string stringify(object obj)
    {
        return JsonUtility.ToJson(obj);
    }


    /// <summary>
    /// Joins the entries without quotes or escaping, so a list holding a and b becomes [a, b].
    /// </summary>
    public static string stringify(List<string> list)
    {
        return "[" + string.Join(", ", list.ToArray()) + "]";
    }

    /// <summary>
    /// Gives the same output form for Mirror's synchronized string list.
    /// </summary>
    public static string stringify(SyncList<string> list)
    {
        return "[" + string.Join(", ", list.ToArray()) + "]";
    }

    /// <summary>
    /// With cutOff set, returns only the array text: for {"array":[1,2]}, startArray is 9 and
    /// endArray is 13, so the substring of length 13 - 8 = 5 is [1,2]. An empty array gives [].
    /// </summary>
    public static string stringify<T>(T[] objs, bool cutOff = true)
    {
        string json = JsonUtility.ToJson(new Wrapper<T>
        {
            array = objs
        });

        if (!cutOff)
        {
            return json;
        }

        int startArray = -1;
        int endArray = -1;

        for (int i = 0; i < json.Length; i++)
        {
            // The first '[' always belongs to the wrapper's array, since only the array key comes
            // before it.
            if (json[i] == '[' && startArray == -1)
            {
                startArray = i;
            }

            // Keeps the last ']', which closes the wrapper's array, so brackets inside the
            // elements stay in the result.
            if (json[i] == ']')
            {
                endArray = i;
            }
        }

        return json.Substring(startArray, endArray - (startArray - 1));
    }

    /// <summary>
    /// Fills obj in place; fields missing from jsonString keep their current values.
    /// </summary>
    public static void parseOverwrite(string jsonString, object obj)
    {
        JsonUtility.FromJsonOverwrite(jsonString, obj);
    }
}
