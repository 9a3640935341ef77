/*
 * Downloads 3D models by IPFS hash and sends web requests. A hidden helper GameObject, created on
 * first use, hosts the coroutines for Fetch and FetchTexture as well as HelperFunction's timers.
 * DownloadModel starts at InfuraGateway and, on each load error, retries the same hash through the
 * next gateway in a fixed chain until the chain ends. Fetch and FetchTexture report through
 * callbacks, while FetchAsync returns the response handler to a caller that awaits it.
 */
#nullable enable
using System.Collections;
using System.Threading.Tasks;
using TriLibCore;
using UnityEngine;
using UnityEngine.Networking;

public class Networking
{
    public class _Networking : MonoBehaviour
    {
    }

    /// <summary>
    /// Null until Init runs; Fetch, FetchTexture and HelperFunction's Wait and Interval call Init
    /// when it is null.
    /// </summary>
    public static _Networking instance;
    public const string InfuraGateway = "https://ipfs.infura.io/ipfs/";
    public const string GatewayIpfsGateway = "https://gateway.ipfs.io/ipfs/";
    public const string PinataGateway = "https://gateway.pinata.cloud/ipfs/";
    public const string BlockfrostGateway = "https://ipfs.blockfrost.dev/ipfs/";
    public const string IpfsIoGateway = "https://ipfs.io/ipfs/";
    public const string Ipfs2ReadGateway = "https://ipfs.2read.net/ipfs/";

    /// <summary>
    /// Each call makes a new helper object and replaces instance, so callers only call it while
    /// instance is null.
    /// </summary>
    public static void Init()
    {
        instance = new GameObject("NetworkingHelper").AddComponent<_Networking>();
        instance.gameObject.AddComponent<DontDestroyOnLoad>();
    }

    /// <summary>
    /// The model reaches OnLoaded still inactive and named after the hash, so the caller must
    /// activate it. isZip is passed on unchanged to TriLib on every retry.
    /// </summary>
    public static void DownloadModel(string IpfsHash, System.Action<GameObject> OnLoaded, bool? isZip = true, string? gateway = null)
    {
        AssetLoaderOptions assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions();
        if (gateway == null)
        {
            gateway = InfuraGateway;
        }

        AssetDownloader.LoadModelFromUri(AssetDownloader.CreateWebRequest(gateway + IpfsHash),
        (assetLoaderContext) =>
        {
            Debug.Log("loaded");
            // Hides the model as soon as its objects exist, before its materials are loaded.
            assetLoaderContext.RootGameObject.SetActive(false);
        },
        (assetLoaderContext) =>
        {
            GameObject obj = assetLoaderContext.RootGameObject;
            obj.name = IpfsHash;
            // Runs in TriLib's materials callback, so the object is handed over with its materials
            // applied.
            OnLoaded(obj);
        },
        (assetLoaderContext, percentage) =>
        {
        },
        (contextualizedError) =>
        {
            // The chain runs InfuraGateway, GatewayIpfsGateway, PinataGateway, BlockfrostGateway,
            // IpfsIoGateway, Ipfs2ReadGateway. After the last one, selectNewGateway returns "-"
            // and retries stop without OnLoaded ever being called.
            Debug.Log(contextualizedError);
            string newGateway = selectNewGateway(gateway);
            Debug.Log("error in gateway " + gateway + " - trying new gateway " + newGateway);
            if (newGateway != "-")
            {
                DownloadModel(IpfsHash, OnLoaded, isZip, newGateway);
            }
        }, null, assetLoaderOptions, null, null, isZip);
    }

    /// <summary>
    /// Matches by string value, so a gateway passed to DownloadModel joins the chain only if it
    /// equals one of the constants exactly; any other gateway gets "-" and no retry.
    /// </summary>
    private static string selectNewGateway(string s)
    {
        switch (s)
        {
            case InfuraGateway:
                return GatewayIpfsGateway;

            case GatewayIpfsGateway:
                return PinataGateway;

            case PinataGateway:
                return BlockfrostGateway;

            case BlockfrostGateway:
                return IpfsIoGateway;

            case IpfsIoGateway:
                return Ipfs2ReadGateway;
        }
        return "-";
    }

    public static void Fetch(string URI, System.Action<string> OnFetched, System.Action<string> OnError, string method = "GET", string? json = null)
    {
        if (instance == null)
        {
            Init();
        }

        instance.StartCoroutine(_Fetch(URI, OnFetched, OnError, method, json));
    }

    private static IEnumerator _Fetch(string URI, System.Action<string> OnFetched, System.Action<string> OnError, string method = "GET", string? json = null)
    {
        using (UnityWebRequest request = new UnityWebRequest(URI, method))
        {
            request.downloadHandler = new DownloadHandlerBuffer();

            // Only the exact string "POST" attaches json as a UTF-8 body with a JSON content type;
            // any other method sends no body.
            if (method == "POST")
            {
                byte[] body = new System.Text.UTF8Encoding().GetBytes(json ?? "");
                request.uploadHandler = new UploadHandlerRaw(body);
                request.SetRequestHeader("Content-Type", "application/json");
            }

            yield return request.SendWebRequest();

            // Only connection failures reach OnError; HTTP error statuses such as 404 reach
            // OnFetched along with the response body.
            if (request.result == UnityWebRequest.Result.ConnectionError)
            {
                OnError(request.error);
            }
            else
            {
                OnFetched(request.downloadHandler.text);
            }
        }
    }

    public static void FetchTexture(string URI, System.Action<Texture2D> OnFetched, System.Action<string> OnError)
    {
        if (instance == null)
        {
            Init();
        }

        instance.StartCoroutine(_FetchTexture(URI, OnFetched, OnError));
    }

    public static IEnumerator _FetchTexture(string URI, System.Action<Texture2D> OnFetched, System.Action<string> OnError)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(URI))
        {
            yield return request.SendWebRequest();

            // Unlike _Fetch, any result other than success, including HTTP error statuses, goes to
            // OnError.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("error");
                OnError(request.error);
            }
            else
            {
                DownloadHandlerTexture handler = request.downloadHandler as DownloadHandlerTexture;
                OnFetched(handler.texture);
            }
        }
    }

    public static async Task<DownloadHandler> FetchAsync(string URI, string method = "GET", string json = "{}")
    {
        UnityWebRequest webRequest = method == "GET"
            ? UnityWebRequest.Get(URI)
            : new UnityWebRequest(URI, method) { downloadHandler = new DownloadHandlerBuffer() };

        if (method == "POST")
        {
            webRequest.uploadHandler = new UploadHandlerRaw(new System.Text.UTF8Encoding().GetBytes(json));
            webRequest.SetRequestHeader("Content-Type", "application/json");
        }

        await webRequest.SendWebRequest();

        // As in _Fetch, only connection failures throw, so the caller has to check the returned
        // handler's text for HTTP errors.
        if (webRequest.result == UnityWebRequest.Result.ConnectionError)
        {
            throw new System.Exception(webRequest.error);
        }

        return webRequest.downloadHandler;
    }
}
