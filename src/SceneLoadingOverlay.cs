/*
 * Shows or hides a loading canvas by toggling its active state.
 */
using UnityEngine;

public class SceneLoadingOverlay : MonoBehaviour
{
	public void Show()
	{
		this.CanvasGameObject.SetActive(true);
	}

	public void Hide()
	{
		this.CanvasGameObject.SetActive(false);
	}

	[SerializeField]
	private GameObject CanvasGameObject;
}
