/*
 * Loads the achievement secret key at startup from the first line of achievementkey.txt, which
 * sits in the folder that contains the build's data folder, and logs errors if the file is absent.
 * The other two keys keep their initial values.
 */
using System.IO;
using UnityEngine;

public class ServerSecrets : MonoBehaviour
{
    public static string JumpAndRunSecretKey = "invalid_key";
    public static string AchievementSecretKey = "invalid_key";
    public static string TournamentSecretKey = "YOUR_TOURNAMENT_SECRET_KEY";

    private void Awake()
    {
        DirectoryInfo parent = Directory.GetParent(Application.dataPath);
        // Rebuilds the parent folder's path from its own parent and its name; for example, a data
        // path of /srv/game/Game_Data gives /srv/game.
        string folderPath = Path.Combine(parent.Parent.FullName, parent.Name);

        string fullPath = Path.Combine(folderPath, "achievementkey.txt");
        Debug.Log("\nFinalPath\n" + fullPath + "\n\n");

        if (File.Exists(fullPath))
        {
            using (StreamReader sr = File.OpenText(fullPath))
            {
                AchievementSecretKey = sr.ReadLine();
                Debug.Log("KeySecret loaded");
            }
        }
        else
        {
            Debug.LogError("Secret not found");
            Debug.LogError("achievementkey.txt not found");
            Debug.LogError("achievementkey.txt not found");
            Debug.LogError("achievementkey.txt not found");
        }
    }
}
