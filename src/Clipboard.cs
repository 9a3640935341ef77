/*
 * Keeps one shared Clipboard instance, the first one to wake. WriteClipboard forwards the text to
 * the browser through ExternStaticFunctions and, like SetClipboard, also stores it in text, which
 * ReadClipboard returns.
 */
using UnityEngine;
public class Clipboard : MonoBehaviour
{
    public static Clipboard instance;
    private string text;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    public void SetClipboard(string s)
    {
        text = s;
    }

    public string ReadClipboard()
    {
        return text;
    }

    public void WriteClipboard(string s)
    {
        ExternStaticFunctions.WebGLMethod(() =>
        {
            ExternStaticFunctions.WriteClipboard(s);
        });
        text = s;
    }
}
