/*
 * Adjusts one camera's field of view, orthographic size and viewport rectangle to match the
 * current device size and screen orientation. Each CameraOrientationSettings entry lists the
 * device sizes it covers and holds one CameraSettings block per orientation. getDeviceSizeSettings
 * picks the entry, and applySettings writes the chosen block's flagged values to adjustCamera.
 * Settings are applied in Awake during play, again from LateUpdate whenever the screen turns
 * between landscape and portrait, and through viewSettings when previewing in the editor outside
 * play mode.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraSettings
{
	/// <summary>
	/// Each value below is written to the camera only when its paired flag is true, so unflagged
	/// properties keep whatever the camera already had.
	/// </summary>
	public bool changePerspectiveFOV = false;
	public float perspectiveFOV = 0;
	public bool changeOrthographicSize = false;
	public float orthographicSize = 0;
	public bool changeViewPortRec = false;
	public Rect viewPortRec = new Rect(0,0,0,0);
}

[Serializable]
public class CameraOrientationSettings
{
	public DeviceManager.DeviceSize[] deviceSizes;
	public CameraSettings landscapeSettings;
	public CameraSettings portraitSettings;
}

public class ScreenSizeCameraSettings : MonoBehaviour 
{
	public Camera adjustCamera;
	public CameraOrientationSettings[] cameraSettings;
	public bool updateOnOrientationChange = true;

	/// <summary>
	/// Landscape means width strictly greater than height, so a square screen counts as portrait.
	/// </summary>
	private bool _isLandscape = false;
	
	// Use this for initialization
	void Awake () 
	{
		_isLandscape = Screen.width > Screen.height ? true : false;
		if(Application.isPlaying && DeviceManager.instance)
		{
			applySettings(getDeviceSizeSettings(DeviceManager.instance.CurrentDeviceSize));
		}
	}
	
	public void viewSettings(DeviceManager.DeviceSize deviceSize)
	{
		if(!Application.isPlaying && Application.isEditor)
		{
			_isLandscape = Screen.width > Screen.height ? true : false;
			applySettings(getDeviceSizeSettings(deviceSize));
		}
	}

	void LateUpdate()
	{
		if(updateOnOrientationChange && DeviceManager.instance)
		{
			bool isLandscape = Screen.width > Screen.height ? true : false;
			// Settings are reapplied only when the orientation flips, not on every frame.
			if(isLandscape != _isLandscape)
			{
				_isLandscape = isLandscape;
				applySettings(getDeviceSizeSettings(DeviceManager.instance.CurrentDeviceSize));
			}
		}
	}
	
	private void applySettings(CameraOrientationSettings orientationSettings)
	{
		if(orientationSettings != null)
		{
			if(adjustCamera != null)
			{
				CameraSettings settingsToUse = _isLandscape ? orientationSettings.landscapeSettings : orientationSettings.portraitSettings;
				if(settingsToUse.changePerspectiveFOV)
				{
					adjustCamera.fieldOfView = settingsToUse.perspectiveFOV;
				}
				if(settingsToUse.changeOrthographicSize)
				{
					adjustCamera.orthographicSize = settingsToUse.orthographicSize;
				}
				if(settingsToUse.changeViewPortRec)
				{
					adjustCamera.rect = settingsToUse.viewPortRec;
				}
			}
			else
			{
				Debug.LogWarning(gameObject.name + " : adjustCamera:Camera not defined!");
			}
		}
	}
	
	private CameraOrientationSettings getDeviceSizeSettings(DeviceManager.DeviceSize getDeviceSize)
	{
		CameraOrientationSettings usedSettings = null;
		foreach(CameraOrientationSettings settings in cameraSettings)
		{
			foreach(DeviceManager.DeviceSize deviceSize in settings.deviceSizes)
			{
				// Matching does not stop at the first hit, so if entries 0 and 2 both list this
				// size, entry 2 is used.
				if(deviceSize == getDeviceSize)
				{
					usedSettings = settings;
				}
			}
		}
		return usedSettings;
	}
}
