/*
 * Fills an InputField from the clipboard. This happens on Ctrl+V, when the field is focused or
 * focus is not required. When focus is not required and a pattern is set, it also happens every
 * frame the clipboard holds matching text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class InputFieldCopyPaste : MonoBehaviour
{
    InputField inputField;

    [SerializeField]
    public string regexMatch;

    Clipboard clipboard;

    [SerializeField]
    bool focusRequired = true;

    

    void Start()
    {
        inputField = GetComponent<InputField>();

        clipboard = Clipboard.instance;
    }

    void Update()
    {
        if (!focusRequired && !string.IsNullOrEmpty(regexMatch))
        {
            Regex r = new Regex(regexMatch);
            var value = clipboard.ReadClipboard();
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                return;
            if (r.Match(value).Success)
            {
                inputField.text = clipboard.ReadClipboard();
                // Clears the clipboard after taking a match, so the same value is not pasted again
                // next frame.
                clipboard.WriteClipboard("");
            }
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.V))
        {
            if(focusRequired && !inputField.isFocused)
                return;

            // Reads the clipboard a tenth of a second later and replaces the whole field text.
            HelperFunction.Wait(0.1f, () =>
            {
                inputField.text = clipboard.ReadClipboard();
            });
        }
    }

    
}
