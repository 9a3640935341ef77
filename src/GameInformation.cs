using UnityEngine;
using UnityEngine.UI;

public class GameInformation : MonoBehaviour
{
    public GameObject CanvasGameObject;
    public Text Text;

    Coroutine currentCoroutine;

    public void Display(string text, float time, int fontSize = 16)
    {
        CanvasGameObject.SetActive(true);
        Text.text = text;
        Text.fontSize = fontSize;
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

    public void Reset()
    {
        Text.text = "";
        CanvasGameObject.SetActive(false);
        currentCoroutine = null;
    }
}
