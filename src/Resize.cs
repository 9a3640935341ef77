/*
 * Keeps this RectTransform sized as a fraction of a canvas RectTransform, recomputing only when
 * the canvas size changes.
 */
using UnityEngine;

public class Resize : MonoBehaviour
{
	private void Start()
	{
		this.rectTransform = base.gameObject.GetComponent<RectTransform>();
		this.size = this.canvas.sizeDelta;
		this.rectTransform.sizeDelta = this.GetNewSize(this.size);
	}

	private void Update()
	{
		Vector2 sizeDelta = this.canvas.sizeDelta;
		if (sizeDelta != this.size)
		{
			this.rectTransform.sizeDelta = this.GetNewSize(sizeDelta);
			this.size = sizeDelta;
		}
	}

	private Vector2 GetNewSize(Vector2 newSize)
	{
		float width = newSize.x * this.PercentageSize.x;
		float height = newSize.y * this.PercentageSize.y;
		// Each axis is floored at MinSize: canvas 800 wide with PercentageSize.x 0.5 and MinSize.x
		// 500 gives 500, not 400.
		return new Vector2((width > this.MinSize.x) ? width : this.MinSize.x, (height > this.MinSize.y) ? height : this.MinSize.y);
	}

	public Vector2 MinSize;

	public Vector2 MaxSize;

	public Vector2 PercentageSize;

	private RectTransform rectTransform;

	private Vector2 size;

	public RectTransform canvas;
}
