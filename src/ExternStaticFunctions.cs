/*
 * Declares browser-side functions for a WebGL build, bound through the __Internal library name
 * that Unity links against JavaScript plugins. They cover transactions, local storage, clipboard
 * writes, purchases and wallet lookups, and most of them also pass a game object name and a method
 * name with the request. WebGLMethod wraps such calls and takes a fallback action for builds
 * outside WebGL.
 */
using System.Runtime.InteropServices;

using UnityEngine;

// WARNING!!!!
// COULD END IN EXECUTING CODE ON BROWSER OF PLAYER
#nullable enable
public class ExternStaticFunctions : MonoBehaviour
{
    [DllImport("__Internal", EntryPoint = "TriggerTransaction")]
    public static extern void TriggerTransaction(string gameObjectName, int number, string achievement);

    [DllImport("__Internal", EntryPoint = "SaveToLocalStorage")]
    public static extern void SaveToLocalStorage(string key, string value);

    [DllImport("__Internal", EntryPoint = "GetFromLocalStorage")]
    public static extern void GetFromLocalStorage(string key, string gameObjectName, string functionName);

    [DllImport("__Internal", EntryPoint = "WriteClipboard")]
    public static extern void WriteClipboard(string text);

    [DllImport("__Internal", EntryPoint = "BuyCybeLor")]
    public static extern void BuyCybeLor(int budId, string gameObjectName, string functionName);

    [DllImport("__Internal", EntryPoint = "GetWalletAddress")]
    public static extern void GetWalletAddress(int networkId, string gameObjectName, string functionName);

    [DllImport("__Internal", EntryPoint = "SubmitTx")]
    public static extern void SubmitTx(string txHex, string gameObjectName, string functionName);

    /// <summary>
    /// Supplies a fallback that only logs a warning, for callers with nothing else to do outside
    /// WebGL.
    /// </summary>
    public static void WebGLMethod(System.Action inWebGL)
    {
        WebGLMethod(inWebGL, () =>
        {
            Debug.LogWarning("Cannot trigger extern function in non WEBGL builds");
        });
    }

    public static void WebGLMethod(System.Action inWebGL, System.Action nonWebGL)
    {
#if UNITY_WEBGL && !UNITY_EDITOR
        inWebGL();
#else
        nonWebGL();
#endif
    }
}
