/*
 * Removes from an InputField every character of each class that is not enabled, each time
 * OnValueChange runs.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Multiplayer.Lobby;

public class InputFieldValidation : MonoBehaviour
{
    InputField inputField;

    [SerializeField]
    bool numbers = false;
    [SerializeField]
    bool lowerCase = false;
    [SerializeField]
    bool UpperCase = false;
    [SerializeField]
    bool specialCharacters = false;

    void Start()
    {
        inputField = GetComponent<InputField>();
    }

    public void OnValueChange()
    {
        var text = inputField.text;


        if (!numbers)
            text = Regex.Replace(text, "[0-9\\-]", string.Empty);

        if (!lowerCase)
            text = Regex.Replace(text, "[a-z]", string.Empty);

        if (!UpperCase)
            text = Regex.Replace(text, "[A-Z]", string.Empty);

        // This removes everything other than ASCII letters and digits, including spaces and the
        // hyphen that numbers allows; with only numbers enabled, "a1-b2!" becomes "12".
        if (!specialCharacters)
            text = Regex.Replace(text, "[^0-9a-zA-Z]", string.Empty);

        inputField.text = text;

    }
}
