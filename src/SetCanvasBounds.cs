/*
 * Keeps a panel's anchors matched to the screen safe area. Update polls Utils.GetRelativeSafeArea
 * every frame and reapplies only when the rect changes.
 */
using UnityEngine;

public class SetCanvasBounds : MonoBehaviour
{
	private void Start()
	{
	}

	/// <summary>
	/// Relative units: a rect at (0,0.05) sized (1,0.9) gives anchors (0,0.05) to (1,0.95).
	/// </summary>
	private void ApplySafeArea(Rect area)
	{
		Vector2 anchorMin = area.position;
		Vector2 anchorMax = area.position + area.size;
		this.panel.anchorMin = anchorMin;
		this.panel.anchorMax = anchorMax;
		this.lastSafeArea = area;
	}

	private void Update()
	{
		Rect relativeSafeArea = Utils.GetRelativeSafeArea();
		if (relativeSafeArea != this.lastSafeArea)
		{
			this.ApplySafeArea(relativeSafeArea);
		}
	}

	public RectTransform panel;

	private Rect lastSafeArea = new Rect(0f, 0f, 0f, 0f);
}
