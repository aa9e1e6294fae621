/*
 * Moves its object toward a target pose with a damped spring, stepping at a fixed 120 steps per
 * second and blending between the last two steps for smooth output. Each frame, UpdateInternal
 * first absorbs any outside change to the transform. It then runs whole steps that take the target
 * from the callback or from DesiredTransform by mode, and finally writes the blended pose and
 * field of view and fires onTransformChanged. ClearVelocities, RotateAroundPoint and InstantUpdate
 * adjust the shared prev, curr and last-set state so later steps continue from a consistent pose.
 */
using UnityEngine;

public class LagToTransform : MonoBehaviour
{
	public delegate void OnTransformUpdatedEvent();

	public OnTransformUpdatedEvent onTransformChanged;
	
	public enum Mode
	{
		PositionAndRotation,
		PositionOnly,
		PositionAndLookAt
	}

	public Quaternion RotationOffset = Quaternion.identity;

	/// <summary>
	/// Supplies the target pose; the last out parameter can request a snap for this step.
	/// </summary>
	public delegate void DesiredTransformsCallback(LagToTransform lagger, out Vector3 position, out Quaternion rotation, out float fliedOfView, out bool instantThisFrame);

	public DesiredTransformsCallback callback;
	
	/// <summary>
	/// Applied per step: the spring adds offset times step length times acceleration/2 to the
	/// velocity, and the velocity is then multiplied by the square root of drag, so 0.9 gives about
	/// 0.949 per step.
	/// </summary>
	public float m_drag = 0.9f;
	public float m_acceleration = 1f;
	/// <summary>
	/// While above 0, each step snaps straight to the target and decrements this, so by default the
	/// first 10 steps snap.
	/// </summary>
	public int setToFinalForNextNFrames = 10;
	
	public Mode mode;
	[System.NonSerialized]
	public Vector3 m_positionVel = Vector3.zero;
	[System.NonSerialized]
	public Vector3 m_angularVelocity = Vector3.zero;
	[System.NonSerialized]
	public FieldOfViewSetter fieldOfViewSetter;
	[System.NonSerialized]
	public float m_fieldOfViewVelocity;

	public float desiredFieldOfView;

	// Aliasing for convenience
    public Vector3 currPosition
    {
        get { return m_currPosition; }
    }
    
	public Transform DesiredTransform;
	
	public Transform DesiredLookAt;
	public Vector3 LookAtOffset;
	/// <summary>
	/// Blend weight pulling the target rotation toward identity before RotationOffset is applied; 0
	/// keeps the rotation, 1 removes it.
	/// </summary>
	public float muteRotation;

	private Vector3 m_prevPosition;
	private Vector3 m_currPosition;
	/// <summary>
	/// Pose written last frame; any difference from the transform at the next update is treated as
	/// an outside move.
	/// </summary>
	private Vector3 m_lastSetPosition;
	private Quaternion m_lastSetRotation;

	private Quaternion m_prevRotation;
	private Quaternion m_currRotation;
	
	private float m_prevFieldOfView;
	private float m_currFieldOfView;
	
	private int frame;
	private float frameProgress;

	void Start()
	{
		fieldOfViewSetter = GetComponent<FieldOfViewSetter>();
		if(fieldOfViewSetter != null)
		{
			desiredFieldOfView = fieldOfViewSetter.desiredXFieldOfView;
		}
		
		frameProgress = 0;
		ClearVelocities();
	}

	/// <summary>
	/// Makes the current transform both the previous and the current step and drops all velocity,
	/// so the next update starts at rest where the object stands.
	/// </summary>
	public void ClearVelocities()
	{
		m_positionVel = Vector3.zero;
		m_angularVelocity = Vector3.zero;
		m_fieldOfViewVelocity = 0;
		frameProgress = 0;

		m_prevPosition = transform.position;
		m_prevRotation = transform.rotation;
		m_prevFieldOfView = desiredFieldOfView;

		m_currPosition = m_prevPosition;
		m_currRotation = m_prevRotation;
		m_currFieldOfView = m_prevFieldOfView;

		m_lastSetPosition = m_currPosition;
		m_lastSetRotation = m_currRotation;
	}
	
	/// <summary>
	/// Rotates every stored pose and the velocities about the point together, so the spring keeps
	/// its state in the moved frame instead of reacting to the jump.
	/// </summary>
	public void RotateAroundPoint(Quaternion rotation, Vector3 point)
	{
		m_lastSetPosition = Utils.RotateAroundPoint(m_lastSetPosition, rotation, point);
		m_prevPosition = Utils.RotateAroundPoint(m_prevPosition, rotation, point);
		m_currPosition = Utils.RotateAroundPoint(m_currPosition, rotation, point);
		transform.position = Utils.RotateAroundPoint(transform.position, rotation, point);
		m_positionVel = rotation * m_positionVel;
		
		m_lastSetRotation = rotation * m_lastSetRotation;
		m_currRotation = rotation * m_currRotation;
		m_prevRotation = rotation * m_prevRotation;
		transform.rotation = rotation * transform.rotation;

		m_angularVelocity = rotation * m_angularVelocity;
	}
	
    public void InstantUpdate()
    {
		// A progress of 1 with no time passing gives exactly one step, and the extra forced snap
		// makes that step jump to the target.
		frameProgress = 1;
		setToFinalForNextNFrames++;
	    UpdateInternal(0);
    }
    
	void Update()
	{
	    UpdateInternal(Game.unscaledDeltaTime);
    }
    
    void UpdateInternal(float timePassed)
	{
    	float SECONDS_PER_UPDATE = 1f/120f;

		// Frame time is capped at 1/16 s, so a frame adds at most 7.5 steps of progress; for
		// example, a 1/60 s frame at time scale 1 adds 2 steps.
		float changeAmount = Mathf.Min(timePassed, (1f/16f))/SECONDS_PER_UPDATE;

		changeAmount *= Game.Instance.gameplayTimeScale;

		frameProgress += changeAmount;
		
		//if we exited and entered the scene, slow down our catchup 
   		Vector3 correctionAmount = transform.position - m_lastSetPosition;
		// Shifting prev and curr by the outside move keeps the blend continuous instead of pulling
		// the object back.
		Quaternion correctionalRotation = Utils.RotationBetween(m_lastSetRotation, transform.rotation);
		m_currPosition += correctionAmount;
		m_prevPosition += correctionAmount;
		
		m_currRotation *= correctionalRotation;
		m_prevRotation *= correctionalRotation;

		bool calledInstantUpdate = false;

		while(frameProgress >= 1)
		{
			m_prevPosition = m_currPosition;
			m_prevRotation = m_currRotation;
    		m_prevFieldOfView = m_currFieldOfView;

			frameProgress--;

			Vector3 desiredPos;
			Quaternion desiredRotation;
			float desiredFOV;

    		if(callback != null)
    		{
    			callback(this, out desiredPos, out desiredRotation, out desiredFOV, out calledInstantUpdate);
    		}
    		else
    		{
    			desiredPos = DesiredTransform.position;

	    		if(mode == Mode.PositionAndRotation)
	    		{
	    			desiredRotation = DesiredTransform.rotation;
	    		}
	    		else if(mode == Mode.PositionAndLookAt && DesiredLookAt)
	    		{
		    		desiredRotation = Quaternion.LookRotation((DesiredLookAt.position + LookAtOffset) - DesiredTransform.position, Vector3.up);
		    	}
		    	else
		    		desiredRotation = Quaternion.identity;

    			desiredRotation = Quaternion.Slerp(desiredRotation, Quaternion.identity, muteRotation);
    			desiredRotation = RotationOffset * desiredRotation;

    			desiredFOV = desiredFieldOfView;
    		}
	    	
	    	if(setToFinalForNextNFrames > 0)
	    	{
	    		setToFinalForNextNFrames--;
	    		calledInstantUpdate = true;
	    	}
	    		
			// Invalid targets fall back to the previous pose, and an invalid previous pose forces
			// a snap.
			if(!Utils.IsValidVector(desiredPos))
	    	{
	    		desiredPos = m_prevPosition;
	    	}
			
			if(!Utils.IsValidQuaternion(desiredRotation))
	    	{
	    		desiredRotation = m_prevRotation;
	    	}
	    	
    		if(!Utils.IsValidQuaternion(m_prevRotation) || !Utils.IsValidVector(m_prevPosition))
    		{
	    		calledInstantUpdate = true;
	    	}
	    	
    		// A snap makes prev equal curr, clears velocities and leftover progress, and ends the
    		// loop for this frame.
    		if(calledInstantUpdate)
			{
				m_prevPosition = m_currPosition = desiredPos;
				m_prevRotation = m_currRotation = desiredRotation;
				m_prevFieldOfView = m_currFieldOfView = desiredFOV;
	    		m_positionVel = Vector3.zero;
	    		m_angularVelocity = Vector3.zero;
	    		m_fieldOfViewVelocity = 0;
				frameProgress = 0;
	    		break;
				
	    	}

	    	Vector3 diffPos = desiredPos - m_currPosition;
	    	m_positionVel += diffPos * SECONDS_PER_UPDATE * (m_acceleration/2.0f);
	    	m_positionVel *= Mathf.Pow(m_drag, 0.5f);
		    m_currPosition += m_positionVel;

			m_angularVelocity += Utils.TorqueVectorFromToRotation(m_currRotation, desiredRotation) * SECONDS_PER_UPDATE * (m_acceleration/2.0f);
			m_angularVelocity *= Mathf.Pow(m_drag, 0.5f);


			float angle = m_angularVelocity.magnitude;
			if(angle > 0)
				m_currRotation = m_currRotation * Quaternion.AngleAxis(angle, m_angularVelocity/angle);

			float diffFieldOfView = desiredFOV - m_currFieldOfView;
	    	m_fieldOfViewVelocity += diffFieldOfView * SECONDS_PER_UPDATE * (m_acceleration/2.0f);
	    	m_fieldOfViewVelocity *= Mathf.Pow(m_drag, 0.5f);
    		m_currFieldOfView += m_fieldOfViewVelocity;

			if(!Utils.IsValidVector(m_currPosition))
			{
				Debug.Log("This is weird");
			}
		}
		// The leftover frameProgress, between 0 and 1, blends the last two steps.
		transform.position = Vector3.Lerp(m_prevPosition, m_currPosition, frameProgress);
		transform.rotation = Quaternion.Slerp(m_prevRotation, m_currRotation, frameProgress);
		m_lastSetPosition = transform.position;
		m_lastSetRotation = transform.rotation;

		if(fieldOfViewSetter != null)
		{
    		fieldOfViewSetter.desiredXFieldOfView = Mathf.Lerp(m_prevFieldOfView, m_currFieldOfView, frameProgress);
    		fieldOfViewSetter.UpdateFeildOfView();
		}
		
    	if(onTransformChanged != null)
    	{
    		onTransformChanged();
    	}
	}
    
}
