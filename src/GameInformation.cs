/*
 * Shows a timed message on a canvas. Each Display call sets the text, stops the previous hide
 * timer and starts a new one that clears and hides the canvas after the given seconds. Reset hides
 * it at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameInformation : MonoBehaviour
{
    public GameObject CanvasGameObject;
    public Text Text;

    Coroutine currentCoroutine;

    [System.Serializable]
    public class Colors
    {
        public Color ERROR = new Color(1f, 0.25f, 0.25f);
    }

    public Colors COLORS = new Colors();

    public void Display(string text, float time, int fontSize = 16)
    {
        CanvasGameObject.SetActive(true);
        Text.text = text;
        Text.fontSize = fontSize;
        // Any exception from stopping the earlier timer is printed and ignored, so the new message
        // still shows.
        try
        {
            Networking.instance.StopCoroutine(currentCoroutine);
        }
        catch (System.Exception e)
        {
            print(e);
        }

        currentCoroutine = HelperFunction.Wait(time, () =>
         {
             Text.text = "";
             CanvasGameObject.SetActive(false);
             currentCoroutine = null;
         });

    }

    public void Display(string text, float time, Enumerators.TextAnimationType animationType)
    {
        Display(text, time, 16);
        BillboardFloating floating = Text.GetComponent<BillboardFloating>();
        if (floating != null)
        {
            // The floating motion is on only for the FLOATING type.
            floating.enabled = animationType == Enumerators.TextAnimationType.FLOATING;
        }
    }

    public void Display(string text, float time, Color color)
    {
        Display(text, time, 16);
        // Text.color is set only here, so a colour stays in place for later messages shown through
        // the other overloads.
        Text.color = color;
    }

    public void Reset()
    {
        Text.text = "";
        CanvasGameObject.SetActive(false);
        if (currentCoroutine != null)
        {
            Networking.instance.StopCoroutine(currentCoroutine);
        }
        currentCoroutine = null;
    }
}
