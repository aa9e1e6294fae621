/*
 * Spins this object speed full turns per unscaled second and sets the dark backing's alpha to
 * three quarters of the processing visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProcessingIcon : MonoBehaviour
{
	public Image darkBacking;
	public float speed = 1;
	
	private void LateUpdate()
	{
		transform.localEulerAngles = new Vector3(0, 0, speed * Game.unscaledTime * 360f);
		var color = darkBacking.color;
		color.a = MainButtons.Instance.ProcessingState.visibility * 0.75f;
		darkBacking.color = color;
	}
}
