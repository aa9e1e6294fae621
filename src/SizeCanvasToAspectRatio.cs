/*
 * Sizes this RectTransform to the screen's aspect ratio, applies its scale, and reapplies both
 * each frame and on screen-change callbacks. In Awake it can also move all existing children under
 * a new full-size "CanvasSafeArea" object driven by SetCanvasBounds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SizeCanvasToAspectRatio : MonoBehaviour
{
	private void Awake()
	{
		this.rt = base.GetComponent<RectTransform>();
		this.reciever.Register(new ScreenChangeReciever.ChangedCallback(this.Update));
		if (this.insertIntermediateCanvasBoundsSetter)
		{
			// Children are gathered first because reparenting while indexing would shift the child
			// indices. If any child already has SetCanvasBounds, the array is nulled and no
			// wrapper is added, which avoids nesting. No children gives an empty array, which is
			// skipped too.
			Transform[] children = new Transform[base.transform.childCount];
			for (int i = 0; i < base.transform.childCount; i++)
			{
				Transform child = base.transform.GetChild(i);
				if (child.HasComponent<SetCanvasBounds>())
				{
					children = null;
					break;
				}
				children[i] = child;
			}
			if (!children.IsNullOrEmpty<Transform>())
			{
				GameObject safeArea = new GameObject("CanvasSafeArea", new Type[]
				{
					typeof(RectTransform)
				});
				safeArea.transform.SetParent(base.transform, false);
				RectTransform safeAreaRect = safeArea.GetComponent<RectTransform>();
				safeAreaRect.anchorMin = Vector2.zero;
				safeAreaRect.anchorMax = Vector2.one;
				safeAreaRect.offsetMin = Vector2.zero;
				safeAreaRect.offsetMax = Vector2.zero;
				safeAreaRect.pivot = Vector2.one * 0.5f;
				safeArea.GetOrCreateComponent<SetCanvasBounds>().panel = safeAreaRect;
				foreach (Transform child in children)
				{
					child.SetParent(safeArea.transform, false);
				}
			}
		}
	}

	private void OnDestroy()
	{
		// Unregisters so the screen-change callback stops after destruction.
		this.reciever.UnRegister();
	}

	/// <summary>
	/// With baseSize 100 on phone-sized screens, aspect 16/9 gives a size of (177.8,100) and aspect
	/// 0.5 gives (100,200). Tablet or TV scale is applied before the aspect stretch.
	/// </summary>
	private void Update()
	{
		float aspectRatio = Game.aspectRatio;
		Vector2 size = Vector2.one * this.baseSize;
		if (Game.isTablet)
		{
			size *= GlobalReferences.Instance.tabletUIScale;
		}
		else if (Game.isTV)
		{
			size *= GlobalReferences.Instance.tvUIScale;
		}
		if (aspectRatio > 1f)
		{
			size.x *= aspectRatio;
		}
		else
		{
			size.y /= aspectRatio;
		}
		this.rt.localScale = Vector3.one * this.scale;
		this.rt.sizeDelta = size;
	}

	public float baseSize;

	private RectTransform rt;

	public float scale = 0.1f;

	public bool insertIntermediateCanvasBoundsSetter = true;

	public ScreenChangeReciever reciever = new ScreenChangeReciever();
}
