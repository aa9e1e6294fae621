/*
 * On enable, when a TVOSInputModule is active, selects this GameObject and can block input for
 * disableInputForTime.
 */
using UnityEngine;

internal class StealFocusWhenEnabled : MonoBehaviour
{
	public void OnEnable()
	{
		if (TVOSInputModule.current != null)
		{
			TVOSInputModule.current.SetSelectedGameObject(base.gameObject);
			// Zero or negative values skip the input block.
			if (this.disableInputForTime > 0f)
			{
				Game.Instance.DisableInputForTime(this.disableInputForTime);
			}
		}
	}

	public float disableInputForTime;
}
