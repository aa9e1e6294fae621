/*
 * Swaps a renderer to cutout variants of its materials and sets their mask value. The mask turns
 * on while the object is at x > 0.25 and the shared static intersection time was stamped within
 * the last 3 unscaled seconds. The mask rises toward 0.5 at 4 per second and falls at 0.25 per
 * second. When it reaches zero, the original materials come back and the property block is
 * cleared.
 */
using UnityEngine;

public class CutHoleIfInFrontOfCamera : MonoBehaviour
{
	/// <summary>
	/// The starting value lies far in the past, so nothing cuts out until some caller sets a time.
	/// </summary>
	public static float lastIntersectionAtTime = -100.0f;
	public MeshRenderer m_renderer;
	[System.NonSerialized]
	public float onAmount;
	
	
	Material [] originalMaterials;
	Material [] newMaterials;

    MaterialPropertyBlock m_propertBlock;


	void Start()
	{
		if( m_renderer == null ){
			m_renderer = GetComponent<MeshRenderer>();
		}

		originalMaterials = m_renderer.sharedMaterials;
		newMaterials = new Material[originalMaterials.Length];

		for( int i = 0; i < newMaterials.Length; i++ ){
			newMaterials[i] = GlobalReferences.Instance.GetCuttoutVersionOfMaterial( originalMaterials[i] );
		}
	}
	
	void LateUpdate()
	{
        float delta = Game.unscaledTime - lastIntersectionAtTime;
        if ( transform.position.x > 0.25f && delta < 3.0f ){
			onAmount = Mathf.MoveTowards( onAmount, 0.5f, Game.unscaledDeltaTime * 4.0f );
		}else{
			// The slow rate means fading out from 0.5 takes 2 seconds.
			onAmount = Mathf.MoveTowards( onAmount, 0.0f, Game.unscaledDeltaTime * 0.25f );
		}

		if(onAmount > 0){
            if( m_propertBlock == null ){
                m_propertBlock = new MaterialPropertyBlock();
            }

            m_propertBlock.SetFloat("_CuttoutMaskScalar", onAmount);
            m_renderer.SetPropertyBlock(m_propertBlock);
            m_renderer.sharedMaterials = newMaterials;
		}else{
            m_renderer.SetPropertyBlock(null);
            m_renderer.sharedMaterials = originalMaterials;
		}
	}
}
