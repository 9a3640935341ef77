/*
 * Spins this object's RectTransform stepwise around z when Loading is called each frame.
 */
using Mirror;
using UnityEngine;

public class LoadingAnimation : MonoBehaviour
{
	public void Loading(float timeStep, float angleStep)
	{
		RectTransform rectTransform = base.GetComponent<RectTransform>();
		// With timeStep 0.1 and angleStep 30, it turns 30 degrees per 0.1 seconds, then startTime
		// resets.
		if (Time.time - this.startTime >= timeStep)
		{
			Vector3 localEulerAngles = rectTransform.localEulerAngles;
			localEulerAngles.z += angleStep;
			rectTransform.localEulerAngles = localEulerAngles;
			this.startTime = Time.time;
		}
	}

	private void Start()
	{
		this.startTime = Time.time;
	}

	private float startTime;
}
