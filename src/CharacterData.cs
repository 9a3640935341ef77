/*
 * One character of the player's wallet, as the browser hands them to
 * REFERENCE.LoadAllCharactersFromWallet: a JSON array of these objects. The model is a zip on IPFS
 * under ZipHash, its picture an image under ImageHash, fetched on demand and kept in ImageTexture.
 * _CharacterDataLight is the part that the lobby's players share to load each other's models.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterData
{
    public string AssetName;
    public string FullAsset;
    public string ZipHash;
    public string ImageHash;
    public int number;

    public Texture2D ImageTexture;

    public static _CharacterDataLight currentSelectedCharacter;

    [Serializable]
    private class Wallet
    {
        public CharacterData[] characters;
    }

    /// <summary>
    /// JsonUtility can't read a bare array, so the array is wrapped in an object first, the way
    /// JSON.stringify cuts one out.
    /// </summary>
    public static CharacterData[] ParseCharacters(string json)
    {
        return JSON.parse<Wallet>("{\"characters\":" + json + "}").characters;
    }

    public void LoadImageTexture(Action<Texture2D> OnLoaded)
    {
        Networking.FetchTexture(Networking.InfuraGateway + ImageHash, (texture) =>
        {
            ImageTexture = texture;
            OnLoaded(texture);
        }, (error) =>
        {
            Debug.LogError(error);
        });
    }

    [Serializable]
    public class _CharacterDataLight
    {
        public string ZipHash;
        public string FullAsset;
        public int number;
        [NonSerialized] public GameObject thisPolypeer;

        public _CharacterDataLight(CharacterData characterData)
        {
            ZipHash = characterData.ZipHash;
            FullAsset = characterData.FullAsset;
            number = characterData.number;
        }
    }
}
