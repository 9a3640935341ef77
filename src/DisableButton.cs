/*
 * Makes the Button on this object non-interactable once at start.
 */
using UnityEngine;
using UnityEngine.UI;
public class DisableButton : MonoBehaviour
{
    void Start()
    {
        GetComponent<Button>().interactable = false;
    }
}
