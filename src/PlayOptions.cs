/*
 * Holds a reference to a canvas object set in the Unity inspector.
 */
using UnityEngine;

public class PlayOptions : MonoBehaviour
{
	public GameObject CanvasGameObject;
}
