/*
 * Collects objects assigned in the scene into static groups, so other code reaches them as
 * REFERENCE.Animator, Network, Characters and UI. Awake copies the serialized fields into those
 * statics unless DuplicateObjectCheck reports an earlier instance. The character methods parse a
 * JSON list into Characters.MyCharacters and load models by index or by asset name. They reuse
 * CachedModels entries before downloading. The file also adds an awaiter so that a
 * UnityWebRequestAsyncOperation can be awaited.
 */
using UnityEngine;
using Mirror;
using System.Net.Http;
using System;
using UnityEngine.Networking;
using static JSON;
using System.Runtime.CompilerServices;

public class REFERENCE : MonoBehaviour
{

    public struct _animator
    {
        public bool ApplyRootMotion;
        public RuntimeAnimatorController RuntimeAnimatorController;
        public Avatar Avatar;
        public _animator(bool applyRootMotion, RuntimeAnimatorController runtimeAnimatorController, Avatar avatar)
        {
            ApplyRootMotion = applyRootMotion;
            RuntimeAnimatorController = runtimeAnimatorController;
            Avatar = avatar;
        }
    }

    public static _animator Animator { get; private set; }

    [Header("Animator")]
    [SerializeField]
    private bool _ApplyRootMotion;
    [SerializeField]
    private RuntimeAnimatorController _RuntimeController;
    [SerializeField]
    private Avatar _Avatar;

    public class _network{
        public NetworkManager NetworkManager;
    }

    [Header("Network")]
    [SerializeField]
    private NetworkManager _NetworkManager;

    public static _network Network { get; set; }

    
    public struct _characters
    {
        public CachedModels CachedModels { get; private set; }

        public CharacterData[] MyCharacters { get; set; }

        public _characters(CachedModels cachedModels)
        {
            this.CachedModels = cachedModels;

            // Starts as an empty array, so Length checks elsewhere work before any list is loaded.
            MyCharacters = new CharacterData[0];
        }
    }


    [Header("Characters")]
    [SerializeField]
    private CachedModels _CachedModels;

    
    /// <summary>
    /// This is a field rather than a property, so Characters.MyCharacters = ... changes the stored
    /// struct itself; through a property that assignment would not compile.
    /// </summary>
    public static _characters Characters;

    
    public struct _ui
    {
        public CharacterDisplay CharacterDisplay { get; private set; }

        public GameInformation GameInformation { get; private set; }
        
        public SceneLoadingOverlay SceneLoadingOverlay { get; private set; }

        public _ui(CharacterDisplay characterDisplay, GameInformation gameInformation, SceneLoadingOverlay sceneLoadingOverlay)
        {
            this.CharacterDisplay = characterDisplay;
            this.GameInformation = gameInformation;
            this.SceneLoadingOverlay = sceneLoadingOverlay;
        }
    }

    [Header("UI")]
    [SerializeField]
    private CharacterDisplay _CharacterDisplay;

    [SerializeField]
    private GameInformation _GameInformation;

    [SerializeField]
    private SceneLoadingOverlay _SceneLoadingOverlay;

    public static _ui UI;

    private void Awake()
    {
        // When DuplicateObjectCheck.alreadyInstantiated is set, the statics keep their current
        // values.
        if (DuplicateObjectCheck.alreadyInstantiated)
        {
            return;
        }
        Animator = new _animator
        (
            _ApplyRootMotion,
            _RuntimeController,
            _Avatar
        );
        
        Network = new _network { NetworkManager = _NetworkManager };

        Characters = new _characters(_CachedModels);

        UI = new _ui(_CharacterDisplay, _GameInformation, _SceneLoadingOverlay);
    }

    /// <summary>
    /// An instance wrapper around the static loader that takes the JSON as one string.
    /// </summary>
    public void LoadAllCharactersFromWallet(string JsonString)
    {
        LoadAllCharactersFromWalletStatic(JsonString);
    }

    public static void LoadAllCharactersFromWalletStatic(string JsonString)
    {
        Debug.Log("Loading characters from wallet");

        Characters.MyCharacters = CharacterData.ParseCharacters(JsonString);

        // The count message shows for ten seconds at size 10; with no characters, the next Display
        // replaces it and restarts the timer.
        UI.GameInformation.Display($"Loaded {Characters.MyCharacters.Length} characters from Nami", 10, 10);

        if (Characters.MyCharacters.Length == 0)
        {
            UI.GameInformation.Display($"No polypeers found on your current nami account", 10, 16);
            return;
        }
            


        Debug.Log("Found " + Characters.MyCharacters.Length.ToString() + " characters.");

        // Preloads the first character's model once a non-empty list is loaded.
        PreloadCharacter();
    }

    public void PreloadCharacter(string FullAsset)
    {
        // A string that parses as an integer is treated as a list index, so "3" loads the fourth
        // character; anything else is matched against FullAsset.
        if (int.TryParse(FullAsset, out int result))
        {
            PreloadCharacterStatic(result, (obj) =>
            {
                Debug.Log("Preloaded " + obj.name);
            });
        }
        else
        {
            PreloadCharacterStatic(FullAsset, (obj) =>
            {
                Debug.Log("Preloaded " + obj.name);
            });
        }

    }

    public static void PreloadCharacter()
    {
        PreloadCharacterStatic(0, (obj) =>
        {
            Debug.Log("Preloaded " + obj.name);
        });
    }

    public static void PreloadCharacterStatic(string FullAsset)
    {
        PreloadCharacterStatic(FullAsset, (obj) =>
        {

        });
    }

    /// <summary>
    /// Uses the first character whose FullAsset equals the argument. A cached model is handed back
    /// at once; otherwise the downloaded model is cached under its ZipHash before the callback
    /// runs. If no character matches, only a log line is written and OnLoaded is never called.
    /// </summary>
    public static void PreloadCharacterStatic(string FullAsset, Action<GameObject> OnLoaded)
    {
        foreach (var Character in Characters.MyCharacters)
        {
            if (Character.FullAsset.Equals(FullAsset))
            {
                var preLoaded = Characters.CachedModels.GetModel(Character.ZipHash);

                if (preLoaded != null)
                {
                    Debug.LogWarning(Character.ZipHash + " model already preloaded");
                    OnLoaded(preLoaded);
                    return;
                }
                Debug.Log("Preloading character " + FullAsset);

                Networking.DownloadModel(Character.ZipHash, (obj) =>
                {
                    Characters.CachedModels.AddModel(Character.ZipHash, obj);
                    OnLoaded(obj);

                }, true);
                return;
            }
        }
        Debug.Log(FullAsset + " not found");
    }

    public static void PreloadCharacterStatic(int index)
    {
        PreloadCharacterStatic(index, (obj) =>
        {
            Debug.Log("Preloaded " + obj.name);
        });
    }

    public static void PreloadCharacterStatic(int index, Action<GameObject> OnLoaded)
    {
        // Valid indexes run from 0 to Length - 1; with two characters, index 2 logs an error and
        // the callback never runs.
        if (index > Characters.MyCharacters.Length - 1 || index < 0)
        {
            Debug.LogError("Model index " + index.ToString() + " out of array range " + Characters.MyCharacters.Length.ToString());
            return;
        }

        var Character = Characters.MyCharacters[index];
        var preLoaded = Characters.CachedModels.GetModel(Character.ZipHash);
        if (preLoaded != null)
        {
            Debug.LogWarning(Character.ZipHash + " model already preloaded");
            OnLoaded(preLoaded);
            return;
        }
        Debug.Log("Preloading character " + Character.FullAsset);

        Networking.DownloadModel(Character.ZipHash, (obj) =>
        {
            Characters.CachedModels.AddModel(Character.ZipHash, obj);
            OnLoaded(obj);

        }, true);

    }
}


/// <summary>
/// Lets a UnityWebRequestAsyncOperation be awaited: await checks IsCompleted and, if the request is
/// still running, registers the continuation to run from the operation's completed event.
/// </summary>
public class UnityWebRequestAwaiter : INotifyCompletion
{
    private UnityWebRequestAsyncOperation asyncOp;
    private Action continuation;
    public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOp)
    {
        this.asyncOp = asyncOp;
    }

    public bool IsCompleted { get { return asyncOp.isDone; } }

    /// <summary>
    /// Returns nothing, so the result of an await is read from the request itself.
    /// </summary>
    public void GetResult() { }

    public void OnCompleted(Action continuation)
    {
        this.continuation = continuation;
        asyncOp.completed += OnRequestCompleted;
    }

    private void OnRequestCompleted(AsyncOperation obj)
    {
        continuation();
    }
}
public static class ExtensionMethods
{
    /// <summary>
    /// Supplies the GetAwaiter method that the await pattern looks for, which enables await on a
    /// UnityWebRequestAsyncOperation such as the one SendWebRequest returns.
    /// </summary>
    public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOp)
    {
        return new UnityWebRequestAwaiter(asyncOp);
    }
}
