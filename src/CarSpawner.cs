using UnityEngine;

/// <summary>
/// At a side road's crossing: sends a car there once the player comes within the car's
/// dontMoveUntillPlayerIsWithinZDistance. Cars live under Game.carsRoot, where each looks for the
/// others (Car.FixedUpdate) and the game clears them.
/// </summary>
public class CarSpawner : MonoBehaviour
{
	public Car carPrefab;

	void Update()
	{
		if (Mathf.Abs(transform.position.z - BiPed.InstancePos.z) < carPrefab.dontMoveUntillPlayerIsWithinZDistance)
		{
			Instantiate(carPrefab, transform.position, transform.rotation, Game.Instance.carsRoot);
			enabled = false;
		}
	}
}
