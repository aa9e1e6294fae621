/*
 * Plays a crate collision sound when a non-kinematic crate hits something, using an eased impact
 * strength taken from the relative speed between 1 and 6.5.
 */
using UnityEngine;
using SRF;


public class CrateCollisionSounds : MonoBehaviour
{
	void OnCollisionEnter( Collision col )
	{
		if( !GetComponent<Rigidbody>().isKinematic ){
			float impactStrength = Mathf.InverseLerp( 1.0f, 6.5f, col.relativeVelocity.magnitude );
			impactStrength = 1.0f - Utils.Squared(( 1.0f - impactStrength ));
			// For example, a speed of 2 gives 0.18, which the easing raises to about 0.33, so a
			// sound plays.
			if( impactStrength > 0.1f ){
				RandomSoundCollectionHelper.PlayNextSound(Game.Instance.mainButtons.deliveryTruck.crateCollisionSounds, AudioMixerType.Foley, 1.0f );
			}
		}
	}
}
