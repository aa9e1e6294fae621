using UnityEngine;
using SRF;


public class CrateCollisionSounds : MonoBehaviour
{
	void OnCollisionEnter( Collision col )
	{
		if( !GetComponent<Rigidbody>().isKinematic ){
			float amt = Mathf.InverseLerp( 1.0f, 6.5f, col.relativeVelocity.magnitude );
			amt = 1.0f - Utils.Squared(( 1.0f - amt ));
			if( amt > 0.1f ){
				RandomSoundCollectionHelper.PlayNextSound(Game.Instance.mainButtons.deliveryTruck.crateCollisionSounds, AudioMixerType.Foley, 1.0f );
			}
		}
	}
}
