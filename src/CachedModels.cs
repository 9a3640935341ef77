using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CachedModels : MonoBehaviour
{
    //holds the character retrieved from ipfs, if we will need that model again
    //no need to download it again
    //store it and use it
    public Dictionary<string, GameObject> MODELS = new Dictionary<string, GameObject>();
    public void AddModel(string ipfsHash, GameObject gameObject)
    {
        if (MODELS.ContainsKey(ipfsHash)) { Destroy(gameObject); return; }

        gameObject.GetComponent<TriLibCore.AssetUnloader>().DontDeleteAllocationsOnDestroy();

        //make it persistent
        DontDestroyOnLoad(gameObject);

        //turn it off till we know we wanna use it
        gameObject.SetActive(false);

        //keep it under this object
        gameObject.transform.parent = this.gameObject.transform;


        //add it to the dictionary
        MODELS.Add(ipfsHash, gameObject);
    }
    public GameObject GetModel(string ipfsHash)
    {
        if (!MODELS.ContainsKey(ipfsHash))
        {
            return null;
        }

        return MODELS[ipfsHash];
    }

    public void RemoveModel(string ipfsHash)
    {
        if (!MODELS.ContainsKey(ipfsHash)) { return; }

        MODELS[ipfsHash].GetComponent<TriLibCore.AssetUnloader>().DeleteAllocationsOnDestroy();
        //make sure it has been removed
        Destroy(MODELS[ipfsHash]);
        MODELS.Remove(ipfsHash);

    }
    public int Size()
    {
        return MODELS.Count;
    }
}
