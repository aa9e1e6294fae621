using System;
using UnityEngine;

/// <summary>
/// Data file of one obstacle kind (geyser, web...), Resources/Obstacles/&lt;name&gt;: the crack type it
/// makes, its visual and the firing stats an ObstacleObject runs on.
/// </summary>
[CreateAssetMenu]
public class Obstacle : ScriptableObject
{
	[Serializable]
	public class Stats
	{
		public float reloadTime;
		public float rateOfFire;
		public int clipSize;
		// Used by geysers as how long the flame blocks after each shot.
		public float projectileSpeed;

		/// <summary>
		/// One firing cycle: the quiet reload, then clipSize shots rateOfFire apart, the last of
		/// which is followed by the next cycle's reload. Reload 2, rate 0.5 and clip 3 give 3.
		/// </summary>
		public float CycleTime
		{
			get { return reloadTime + rateOfFire * (clipSize - 1); }
		}
	}

	public Crack.CrackType crackType;
	// Laid over the crack; its particle systems and audio sources come in the order of Child.
	public GameObject visual;
	// Picked at random per obstacle.
	public Stats[] stats;
	// Picked by a crack's obstacleIndexOverride.
	public Stats[] custom;

	public static Obstacle GetLoadInfo(string obstacle)
	{
		return Resources.Load("Obstacles/" + obstacle) as Obstacle;
	}
}
