/*
 * Keeps the lobby's chosen minigame the same on every machine. The server holds the chosen index
 * in a synced variable, and clients ask for changes through a command. Each copy then maps the
 * index to a Minigame, publishes it and shows it in the lobby UI.
 */
using Mirror;
using Multiplayer.Lobby;
using Multiplayer.Minigames;
using UnityEngine;

public class LobbyMinigameSelectionHandler : NetworkBehaviour
{
    Minigame[] minigames;

    /// <summary>
    /// Static, so code such as the start button can read the current choice without holding a
    /// reference to this component.
    /// </summary>
    public static Minigame selectedMinigame { get; private set; }
    [SyncVar(hook = nameof(OnIndexChange))]
    int selectedMinigameIndex = -1;

    private void Awake()
    {
        minigames = FindObjectsOfType<Minigame>();
    }
    private void Start()
    {
        //INITIAL
        //dont wait for change, call it in start so its called right away
        if (isServer)
        {
            // -1 means nothing is chosen yet, so the server picks index 0 and every client
            // receives a valid index.
            if (selectedMinigameIndex == -1) {
                this.selectedMinigameIndex = 0;
                OnIndexChangeServer(this.selectedMinigameIndex);//call the server
            } 
        }
        //this is called onLoad and when the values have been changed, hence != -1
        if (this.selectedMinigameIndex != -1) { OnIndexChange(-1, this.selectedMinigameIndex); if (isServer) { OnIndexChangeServer(this.selectedMinigameIndex); } }
    }
    public void PreviousMinigame() { ChangeSelectedMinigameIndex(HelperFunction.GetPreviousIndexInArray(minigames, selectedMinigameIndex)); }
    public void NextMinigame() { ChangeSelectedMinigameIndex(HelperFunction.GetNextIndexInArray(minigames, selectedMinigameIndex)); }

    [Command(requiresAuthority = false)]
    void ChangeSelectedMinigameIndex(int index)
    {
        // Any client may call this because requiresAuthority is false, so out-of-range indices are
        // dropped here; for example, index 5 with three minigames leaves the choice unchanged.
        if (minigames == null || index < 0 || index >= minigames.Length) { return; }
        this.selectedMinigameIndex = index;
        OnIndexChangeServer(index);
    }
    void OnIndexChangeServer(int index) { OnIndexChange(-1, index); }
    void OnIndexChange(int oldV, int newV)
    {
        if (newV == -1) { return; }
        if (minigames == null || newV < 0 || newV >= minigames.Length) { return; }
        Minigame minigame = minigames[newV];
        selectedMinigame = minigame; //for the start button
        LobbyMinigameUI.instance.SetMinigameInfo(minigame); //for ui

        // Only the server clears ready states, so players must ready up again after each change.
        if (isServer) { FindObjectOfType<LobbyClient>()?.resetAllReadyUp(); }


    }
}
