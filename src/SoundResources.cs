/*
 * ScriptableObject asset loaded from Resources by the name "SoundResources" on first Instance
 * access, then cached. It holds collections that describe numbered clips by path and count.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class SoundResources : ScriptableObject
{
	public static SoundResources Instance
	{
		get
		{
			if (SoundResources._Instance == null)
			{
				SoundResources._Instance = (Resources.Load("SoundResources") as SoundResources);
			}
			return SoundResources._Instance;
		}
	}

	public SoundResources.SoundCollection GetSoundCollection(int soundCollection)
	{
		return this.sounds.GetElementOrDefault(soundCollection);
	}

	private static SoundResources _Instance;

	public SoundResources.SoundCollection[] sounds;

	[Serializable]
	public class SoundCollection
	{
		/// <summary>
		/// The array is rebuilt whenever count differs from its length. Each entry gets index
		/// 0..count-1 and chance 1, and rebuilt entries start fresh load requests. A count of 0
		/// gives an empty array.
		/// </summary>
		public SoundResource[] sounds
		{
			get
			{
				if (this._sounds == null || this._sounds.Length != this.count)
				{
					this._sounds = new SoundResource[this.count];
					for (int i = 0; i < this.count; i++)
					{
						this._sounds[i] = new SoundResource
						{
							path = this.path,
							index = i,
							chance = 1f
						};
					}
				}
				return this._sounds;
			}
		}

		public string path;

		public int count;

		private SoundResource[] _sounds;
	}
}
