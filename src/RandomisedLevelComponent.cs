/*
 * Gives each component a lazily fixed seed and a System.Random built from it. A nested component
 * hashes its nearest such ancestor's seed with its summed local offset, so children repeat under
 * one root; a component without one shares a clock-based static seed.
 */
using System;
using System.Security;
using UnityEngine;
using UnityEngine.Serialization;

public class RandomisedLevelComponent : MonoBehaviour
{
	public uint seed {
		get {
			if(!m_hasChosenSeed) {
				Transform t = transform.parent;
				Vector3 lPos = transform.localPosition;
				while(t != null) {
					RandomisedLevelComponent rlc = t.GetComponent<RandomisedLevelComponent>();
					if(rlc != null) {
						m_seed = rlc.seed;
						// Offsets are rounded to 1/128 units before hashing, so x 0.5 gives 64.
						m_seed = Utils.sdbm(m_seed, (uint)Mathf.RoundToInt(lPos.x*128));
						m_seed = Utils.sdbm(m_seed, (uint)Mathf.RoundToInt(lPos.y*128));
						m_seed = Utils.sdbm(m_seed, (uint)Mathf.RoundToInt(lPos.z*128));
						m_hasChosenSeed = true;
						break;
					}					
					lPos += t.localPosition;
					t = t.parent;
				}
				if(!m_hasChosenSeed) {
					if(!hasChosenTopLevelSeed) {
						// Keeping the low 16 bits of the ticks gives 0 to 65535.
						topLevelSeed = (uint)(DateTime.Now.Ticks & 0x0000FFFF); //on android it was too high a value '0xFFFFFFFF'
						hasChosenTopLevelSeed = true;
					}
						
					m_seed = topLevelSeed;
					m_hasChosenSeed = true;
				}
			}
			return m_seed;
		}
	}
	
	public static void ClearTopLevelSeed() {
		topLevelSeed = 0;
		hasChosenTopLevelSeed = false;
	}
	

	public System.Random random
	{
		get
		{
			if (m_rand == null)
			{
				m_rand = new System.Random((int)seed);
			}
			return m_rand;
		}
	}
	
	public void RecalcSeedForIndex(int index)
	{
		m_hasChosenSeed = true;
		// The seed now depends only on the index, and the generator is rebuilt on next use.
		m_seed = Utils.sdbm(1,(uint)index);
		m_rand = null;
	}
	
	System.Random m_rand;
	public uint m_seed;
	bool m_hasChosenSeed;
	static uint topLevelSeed;
	static bool hasChosenTopLevelSeed = false;
	
	/// <summary>
	/// Re-enabling derives the seed and generator again.
	/// </summary>
	public virtual void OnDisable() {
		m_rand = null;
		m_seed = 0;
		m_hasChosenSeed = false;
	}
}
