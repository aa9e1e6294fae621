/*
 * Builds a bystander from head, body and legs slices taken from characterToCreate and drives them
 * from this transform. Update rebuilds all three when the head is missing or the character or
 * gender changed. It then positions them and runs their property and frame updates in legs, body,
 * head order, and FixedUpdate forwards the same way. Disabling destroys all three slices.
 */
using UnityEngine;

public class SpawnBystanderBiPed : MonoBehaviour
{
	public BiPed GetBiPed()
	{
		return this.legs;
	}

	/// <summary>
	/// Each slice is destroyed and nulled, so repeated calls do nothing.
	/// </summary>
	public void DestoryCharacter()
	{
		if (this.head != null)
		{
			this.head.Destroy();
			this.head = null;
		}
		if (this.body != null)
		{
			this.body.Destroy();
			this.body = null;
		}
		if (this.legs != null)
		{
			this.legs.Destroy();
			this.legs = null;
		}
	}

	private void OnDisable()
	{
		this.DestoryCharacter();
	}

	private void Update()
	{
		// The head stands for the whole set, and body and legs are assumed present whenever it is.
		// With no characterToCreate this branch runs every frame but creates nothing.
		if (this.head == null || this.head.properties.characterProperties != this.characterToCreate || this.head.beFemale != this.beFemale)
		{
			this.DestoryCharacter();
			if (this.characterToCreate != null)
			{
				this.head = (CharacterSlice.CreateSlice(this.characterToCreate.head, this.beFemale) as HeadSlice);
				this.body = (CharacterSlice.CreateSlice(this.characterToCreate.body, this.beFemale) as BodySlice);
				this.legs = (CharacterSlice.CreateSlice(this.characterToCreate.legs, this.beFemale) as BiPed);
				// Every slice renders on this GameObject's layer instead of its own.
				if (this.useCustomLayer)
				{
					this.head.overrideLayer = base.gameObject.layer;
					this.body.overrideLayer = base.gameObject.layer;
					this.legs.overrideLayer = base.gameObject.layer;
				}
				// Links head and body to the legs and back, so the slices connect to each other.
				this.legs.forcedHeadSlice = this.head;
				this.head.forcedBiPedConnection = this.legs;
				this.legs.forcedBodySlice = this.body;
				this.body.forcedBiPedConnection = this.legs;
				this.head.zoomedInAmount = 1f;
				this.body.zoomedInAmount = 1f;
				this.legs.zoomedInAmount = 1f;
				this.head.characterType = CharacterType.Bystander;
				this.body.characterType = CharacterType.Bystander;
				this.legs.characterType = CharacterType.Bystander;
			}
		}
		if (this.head != null)
		{
			this.head.lookAtCamera = this.lookAtCamera;
			this.legs.dancingTimerOffset = this.dancingTimerOffset;
			// Position, rotation and world scale are passed every frame, so moving this object
			// moves the character.
			this.legs.AttemptCreation(base.transform.position, base.transform.rotation, base.transform.lossyScale);
			this.body.AttemptCreation(base.transform.position, base.transform.rotation, base.transform.lossyScale);
			this.head.AttemptCreation(base.transform.position, base.transform.rotation, base.transform.lossyScale);
			this.legs.UpdateBodyProperties();
			this.body.UpdateBodyProperties();
			this.head.UpdateBodyProperties();
			this.legs.Update();
			this.body.Update();
			this.head.Update();
		}
	}

	private void FixedUpdate()
	{
		if (this.head != null)
		{
			this.legs.FixedUpdate();
			this.body.FixedUpdate();
			this.head.FixedUpdate();
		}
	}

	/// <summary>
	/// Assigning a different character triggers a rebuild on the next Update.
	/// </summary>
	public CharacterProperties characterToCreate;

	public float dancingTimerOffset;

	public bool beFemale;

	public bool useCustomLayer;

	private HeadSlice head;

	private BodySlice body;

	private BiPed legs;

	public bool lookAtCamera = true;
}
