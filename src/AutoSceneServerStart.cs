/*
 * Loads the server scene at startup on the platforms in StartServerClient.AutoServerStartList and
 * does nothing on other platforms. The scene comes from the serialized field unless a command line
 * argument overrides it, and the chosen name is kept in the static SwitchScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AutoSceneServerStart : MonoBehaviour
{
    [SerializeField] private string switchScene;

    public static string SwitchScene;

    // Start is called before the first frame update
    private void Start()
    {
        SwitchScene = switchScene;
        ApplyCommandLineArguments();

        foreach (RuntimePlatform os in StartServerClient.AutoServerStartList)
        {
            if (Application.platform == os)
            {
                Debug.Log("Switching to scene " + SwitchScene);
                SceneManager.LoadScene(SwitchScene);
                return;
            }
        }
    }

    private void ApplyCommandLineArguments()
    {
        string[] args = System.Environment.GetCommandLineArgs();

        int argumentIndex = System.Array.FindIndex(args, element => element == CommandLineArguments.ServerSceneSwitch);

        if (argumentIndex != -1)
        {
            // Takes the argument right after the ServerSceneSwitch flag, so arguments ending in
            // that flag followed by LaserJumping select the LaserJumping scene.
            SwitchScene = args[argumentIndex + 1];
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
