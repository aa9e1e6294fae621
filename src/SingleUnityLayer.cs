/*
 * Serializable holder for one Unity layer index, also exposed as a single-bit mask.
 */
using System;
using UnityEngine;

[Serializable]
public class SingleUnityLayer
{
	public int LayerIndex
	{
		get
		{
			return this.m_LayerIndex;
		}
	}

	/// <summary>
	/// Values outside 1..31 are ignored. Layer 0 can only come from the default, and Mask for index
	/// 5 is 32.
	/// </summary>
	public void Set(int _layerIndex)
	{
		if (_layerIndex > 0 && _layerIndex < 32)
		{
			this.m_LayerIndex = _layerIndex;
		}
	}

	public int Mask
	{
		get
		{
			return 1 << this.m_LayerIndex;
		}
	}

	[SerializeField]
	private int m_LayerIndex;
}
