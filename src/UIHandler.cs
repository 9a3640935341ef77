/*
 * Each frame, shows the UI object and spins the loading icon while Loading is set, and hides the
 * UI once it clears.
 */
using System;
using UnityEngine;

public class UIHandler : MonoBehaviour
{
	public void SetLoading(bool loading)
	{
		this.Loading = loading;
	}

	private void _Loading()
	{
		if (this.Loading)
		{
			if (!this.SceneActive)
			{
				this.SetUiActive(true);
			}
			this.loadingAnimation.Loading(this.timeStep, this.angleStep);
			return;
		}
		if (this.SceneActive)
		{
			this.SetUiActive(false);
		}
	}

	public void SetUiActive(bool active)
	{
		// SceneActive mirrors the UI's active state, so repeated calls with the same value skip
		// SetActive.
		if (this.SceneActive == active)
		{
			return;
		}
		this.SceneActive = active;
		this.UI.gameObject.SetActive(active);
	}

	private void Update()
	{
		this._Loading();
	}

	[Header("UI Object")]
	public GameObject UI;

	[Space(10f)]
	[Header("Loading Animation")]
	public LoadingAnimation loadingAnimation;

	public float timeStep;

	public float angleStep;

	private bool Loading;

	private bool SceneActive;
}
