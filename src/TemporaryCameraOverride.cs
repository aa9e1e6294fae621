/*
 * While enabled, writes a CameraState built from its own transform into
 * MainCamera.overrideCameraState on every Update and again in LateUpdate. It adds an optional
 * shake offset in the camera's own up and right plane. A fov of zero or less defers to
 * MainCamera's desiredXFieldOfView. With snapOn, enabling the component zeroes a positive drag
 * until the end of the next LateUpdate.
 */
using UnityEngine;

public class TemporaryCameraOverride : MonoBehaviour {
	public float fov;

	/// <summary>
	/// Only a positive drag is replaced by 0 on a snap frame; the default of -1 passes through
	/// unchanged.
	/// </summary>
	public float drag = -1f;

	public float acceleration = 20f;

	public float shakeMagnitude;

	public float shakeChangeSpeed;

	public bool snapOn;

	private float currentCameraShakeTime;

	private Vector2 currentCameraShakeOffset = Vector2.zero;

	private bool makeNextFrameInstant;

	private void OnEnable() {
		currentCameraShakeOffset = Vector2.zero;
		// Starting the shake time at 1 makes the first Update that has shake draw a new offset
		// straight away.
		currentCameraShakeTime = 1f;
		if (snapOn) {
			makeNextFrameInstant = true;
		}
	}

	public void Update() {
		if (!(MainCamera.s_Instance != null)) {
			return;
		}
		CameraState cameraState = new CameraState();
		cameraState.pos = base.transform.position;
		cameraState.rot = base.transform.rotation;
		cameraState.drag = drag;
		cameraState.acceleration = acceleration;
		if (makeNextFrameInstant) {
			if (cameraState.drag > 0f) {
				cameraState.drag = 0f;
			}
		}
		if (shakeMagnitude > 0f) {
			// shakeChangeSpeed is the number of new offsets per second: at a speed of 10, a new
			// offset is drawn about every 0.1 s and held in between.
			currentCameraShakeTime += Time.deltaTime * shakeChangeSpeed;
			if (currentCameraShakeTime > 1f) {
				currentCameraShakeTime %= 1f;
				// insideUnitCircle scaled this way gives an offset whose length is at most
				// shakeMagnitude.
				currentCameraShakeOffset = UnityEngine.Random.insideUnitCircle * shakeMagnitude;
			}
		}
		else {
			currentCameraShakeOffset = Vector2.zero;
			currentCameraShakeTime = 0f;
		}
		cameraState.pos += cameraState.rot * Vector3.up * currentCameraShakeOffset.y + cameraState.rot * Vector3.right * currentCameraShakeOffset.x;
		if (fov > 0f) {
			cameraState.fov = fov;
		}
		else {
			cameraState.fov = MainCamera.s_Instance.fovSetter.desiredXFieldOfView;
		}
		MainCamera.overrideCameraState = cameraState;
	}

	/// <summary>
	/// Repeats the state Update builds but never advances the shake, so reading it changes nothing;
	/// when fov is zero or less, MainCamera.s_Instance has to exist.
	/// </summary>
	public CameraState cameraState {
		get {
			CameraState result = new CameraState();
			result.pos = base.transform.position;
			result.rot = base.transform.rotation;
			result.drag = makeNextFrameInstant && drag > 0f ? 0f : drag;
			result.acceleration = acceleration;
			result.pos += result.rot * Vector3.up * currentCameraShakeOffset.y + result.rot * Vector3.right * currentCameraShakeOffset.x;
			if (fov > 0f) {
				result.fov = fov;
			}
			else {
				result.fov = MainCamera.s_Instance.fovSetter.desiredXFieldOfView;
			}
			return result;
		}
	}

	/// <summary>
	/// Writes the override again after other Update calls, so this state is the one left in place
	/// for the frame; the snap's zero drag is kept through it.
	/// </summary>
	public void LateUpdate() {
		if (MainCamera.s_Instance != null) {
			MainCamera.overrideCameraState = cameraState;
		}
		makeNextFrameInstant = false;
	}
}
