using UnityEngine;
using System;
using System.Collections.Generic;

public class PositionInFrontOfCamera : MonoBehaviour
{
	[Serializable]
	public enum CameraType
	{
		Main,
		Menu,
		LauncherSelect,
		CharacterSelect,
		CharacterPieceUnlocked,
		Tutorial,
		CharacterSetsSelect,
		CheckpointStart,
		StartupCamera,
		PauseMenu,
		WorldSelect,
		StickerEditor,
		BadgeSelect
	}
	
	public CameraType cameraType;
	public TemporaryCameraOverride cameraStateFromOverride;
	public Vector3 offsetFromCamera;
	public bool useWorldPosForX;
	public bool useWorldPosForY;
	public bool scaleWithAspect = false;
	public float lookAtCameraAmount = 0f;
	bool lookAtCameraAmountHasEverBeenAboveZero = false;
	public bool keepUpwardDirection;
	
	Quaternion startingRotation = Quaternion.identity;
	Vector3? upDirection = null;
	
	bool started = false;
	

	void OnEnable()
	{
		Utils.AddUnique(Game.Instance.positionInFrontOfCameras, this);
		UpdateTransform();
	}

	void OnDisable()
	{
		if(Game.Instance != null)
			Game.Instance.positionInFrontOfCameras.Remove(this);
	}
	
	
	public static Vector3 GetWorldPosWithWorldXWorldYScreenX(float worldX, float worldY, float percentageAcrossTheScreen, Camera cam)
	{
		Plane plane = new Plane();
		Ray bottomRay = cam.ViewportPointToRay(new Vector3(percentageAcrossTheScreen, 0f, 0f));
		Ray middleRay = cam.ViewportPointToRay(new Vector3(percentageAcrossTheScreen, 0.5f, 0f));
		Ray topRay = cam.ViewportPointToRay(new Vector3(percentageAcrossTheScreen, 1f, 0f));
		Vector3 crossProd = Vector3.Cross((bottomRay.GetPoint(1) - topRay.GetPoint(1)).normalized, middleRay.direction);
		plane.SetNormalAndPosition(crossProd.normalized, middleRay.origin);
		Ray ray = new Ray(new Vector3(worldX, worldY, cam.transform.position.z - 100.0f), Vector3.forward);
		float distanceFromOrigin = 0;
		if(plane.Raycast(ray, out distanceFromOrigin))
		{
			return ray.GetPoint(distanceFromOrigin);
		}
		return Vector3.zero;
	}
	
	public static CameraState GetCameraStateForType(CameraType cameraType)
	{
		CameraState cameraState = new CameraState();
		
		Game game = Game.Instance;
		cameraState.fov = game.defaultFieldOfView;
		if(cameraType == CameraType.Menu)
		{
			cameraState.pos = game.mainMenuCameraPosition;
			cameraState.rot = Quaternion.LookRotation(game.mainMenuCameraLookat - cameraState.pos, Vector3.up);
		}
		else if(cameraType == CameraType.LauncherSelect)
		{
			Vector3 desiredLookAt = game.launcherMachine.defaultCameraLookat.position;
			cameraState.pos = game.launcherMachine.defaultCameraPosition.position;
			cameraState.rot = Quaternion.LookRotation(desiredLookAt - cameraState.pos, Vector3.up);
		}
		else if(cameraType == CameraType.CharacterPieceUnlocked)
		{
			Vector3 desiredLookAt = game.launcherMachine.finalCameraLookat.position;
			cameraState.pos = game.launcherMachine.finalCameraPosition.position;
			cameraState.rot = Quaternion.LookRotation(desiredLookAt - cameraState.pos, Vector3.up);
		}
		else if(cameraType == CameraType.CharacterSelect)
		{
			CharacterTurnTable turnTable = CharacterTurnTable.Instance;
			Vector3 desiredLookAt = turnTable.desiredCameraLookat;
			cameraState.pos = turnTable.slicesCameraPosition + turnTable.origin;
			cameraState.rot = Quaternion.LookRotation(desiredLookAt - cameraState.pos, Vector3.up);
		}
		else if(cameraType == CameraType.StickerEditor)
		{
			StickerEditorMenu editor = Game.Instance.stickerEditorMenu;
			Vector3 desiredLookAt = editor.desiredCameraLookat;
			cameraState.pos = editor.desiredCameraPosition;
			cameraState.rot = Quaternion.LookRotation(desiredLookAt - cameraState.pos, Vector3.up);
		}
		else if(cameraType == CameraType.BadgeSelect)
		{
			BadgeSelectMenu editor = Game.Instance.badgeSelectMenu;
			Vector3 desiredLookAt = editor.desiredCameraLookat;
			cameraState.pos = editor.desiredCameraPosition;
			cameraState.rot = Quaternion.LookRotation(desiredLookAt - cameraState.pos, Vector3.up);
		}
		else if(cameraType == CameraType.WorldSelect)
		{
			Vector3 desiredLookAt = game.worldSelectMenu.desiredCameraLookat;
			cameraState.pos = game.worldSelectMenu.desiredCameraPosition;
			cameraState.rot = Quaternion.LookRotation(desiredLookAt - cameraState.pos, Vector3.up);
		}
		else if(cameraType == CameraType.CharacterSetsSelect)
		{
		}
		else if(cameraType == CameraType.Tutorial)
		{
			cameraState.pos = game.tutorialCameraPosition;
			cameraState.rot = game.tutorialCameraRotation;
		}
		else if(cameraType == CameraType.CheckpointStart)
		{
			cameraState.pos = game.checkpointStartCameraPosition;
			cameraState.rot = game.checkpointStartCameraRotation;
		}
		else if(cameraType == CameraType.StartupCamera)
		{
			cameraState.pos = game.startupCameraPosition;
			cameraState.rot = game.startupCameraRotation;
		}
		else if(cameraType == CameraType.PauseMenu)
		{
			cameraState = Game.Instance.pauseMenuCameraState;
		}
		else
		{
			Camera cam = MainCamera.Instance;
			cameraState.pos = MainCamera.InstancePos;
			cameraState.rot = MainCamera.InstanceRot;
			if(cam != null)
			{
				cameraState.fov = cam.fieldOfView;
			}
		}
		
		return cameraState;
	}
	
	public static Vector3 GetPositionInFrontOfCamera(CameraState cameraState, Vector3 offsetFromCamera, bool useWorldPosForX, bool useWorldPosForY, bool scaleWithAspect)
	{
		Transform camTransform = MainCamera.InstanceTransform;
		Camera camera = MainCamera.Instance;
		if(camTransform != null)
		{
			float oldfov = camera.fieldOfView;
			Vector3 oldPos = camTransform.position;
			Quaternion oldRot = camTransform.rotation;
			camTransform.position = cameraState.pos;
			camTransform.rotation = cameraState.rot;
			camera.fieldOfView = FieldOfViewSetter.GetCorrectFovForXFov(cameraState.fov);
			
			Vector3 positionInFrontOfCamera = camTransform.position;
#if(true)
			var widthAcrossTheFrontOfCamera = offsetFromCamera.x;
			var aspect = camera.aspect;
			if(useWorldPosForX && useWorldPosForY) {
				var percentageAcrossTheScreen = Mathf.InverseLerp(-1, 1, offsetFromCamera.z);
				if(scaleWithAspect == false && aspect > 1) {
					var percentageConstrainAmount = (0.5f * (aspect - 1.0f)) / aspect;
					percentageAcrossTheScreen = Mathf.Lerp(percentageConstrainAmount, 1.0f - percentageConstrainAmount, percentageAcrossTheScreen);
				}
				positionInFrontOfCamera = GetWorldPosWithWorldXWorldYScreenX(offsetFromCamera.x, offsetFromCamera.y, percentageAcrossTheScreen, camera);
			}
			else if(useWorldPosForX) {
				var horizontalPercentageAcrossTheScreen = Mathf.InverseLerp(-1, 1, offsetFromCamera.z);
				var verticalPercentageAcrossTheScreen = Mathf.InverseLerp(-1, 1, offsetFromCamera.y);
				if(scaleWithAspect == false) {
					if(aspect > 1) {
						var percentageConstrainAmount = (0.5f * (aspect - 1.0f)) / aspect;
						horizontalPercentageAcrossTheScreen = Mathf.Lerp(percentageConstrainAmount, 1.0f - percentageConstrainAmount, horizontalPercentageAcrossTheScreen);
					}
					else {
						aspect = 1.0f/aspect;
						var percentageConstrainAmount = (0.5f * (aspect - 1.0f)) / aspect;
						verticalPercentageAcrossTheScreen = Mathf.Lerp(percentageConstrainAmount, 1.0f - percentageConstrainAmount, verticalPercentageAcrossTheScreen);
					}
				}
			
				Ray ray = camera.ViewportPointToRay(new Vector3(horizontalPercentageAcrossTheScreen, verticalPercentageAcrossTheScreen, 0));
				Plane plane = new Plane(Vector3.left, widthAcrossTheFrontOfCamera);
				if(ray.origin.x < widthAcrossTheFrontOfCamera) {
					ray.direction = -ray.direction;
				}
				
				float distanceFromOrigin = 0;
				if(plane.Raycast(ray, out distanceFromOrigin)) {
					positionInFrontOfCamera = ray.GetPoint(distanceFromOrigin);
				}
			}
			else {
				Vector3 normalizedOffset = offsetFromCamera;
				if (aspect > 1)
					normalizedOffset.x *= aspect;
				else
					normalizedOffset.y /= aspect;
				positionInFrontOfCamera = camTransform.TransformPoint(normalizedOffset);
			}
#endif
			camTransform.position = oldPos;
			camTransform.rotation = oldRot;
			camera.fieldOfView = oldfov;
			return positionInFrontOfCamera;
		}
		return Vector3.zero;
	}
	
	public void UpdateTransform()
	{
		if(!started) {
			started = true;
			startingRotation = transform.rotation;
			upDirection = transform.up;
		}
		CameraState cameraState = new CameraState();
		if(cameraStateFromOverride != null)
			cameraState = cameraStateFromOverride.cameraState;
		else
			cameraState = GetCameraStateForType(cameraType);

		transform.position = GetPositionInFrontOfCamera(cameraState, offsetFromCamera, useWorldPosForX, useWorldPosForY, scaleWithAspect);
		
		if(lookAtCameraAmount > 0f)
			lookAtCameraAmountHasEverBeenAboveZero = true;

		if(lookAtCameraAmountHasEverBeenAboveZero)
		{
			Quaternion targetRot = Quaternion.LookRotation(transform.position - cameraState.pos, cameraState.rot * Vector3.up);

			transform.rotation = Quaternion.Slerp(startingRotation, targetRot, lookAtCameraAmount);
		}
	}
	
}
