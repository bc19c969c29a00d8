/*
 * Applies a position, rotation and scale chosen by device size to this object's transform. Awake
 * resolves the entry for DeviceManager's current size during play, and viewSettings does the same
 * for any size while the editor is not playing. getDeviceSizeSettings scans every entry and
 * returns the last one listing that size, or null, in which case nothing changes.
 */
using System;
using UnityEngine;

[Serializable]
public class TransformSettings
{
	public DeviceManager.DeviceSize[] deviceSizes;
	public bool changePosition = false;
	public bool useLocalPosition = false;
	public bool changeRotation = false;
	public bool changeScale = false;
	public Vector3 position = Vector3.zero;
	public Vector3 rotation = Vector3.zero;
	/// <summary>
	/// Scale defaults to zero, so turning on changeScale without setting a scale collapses the
	/// object.
	/// </summary>
	public Vector3 scale = Vector3.zero;
}

public class ScreenSizeTransformSettings : MonoBehaviour 
{
	public TransformSettings[] transformSettings;

	// Use this for initialization
	void Awake () 
	{
		if(Application.isPlaying)
		{
			applySettings(getDeviceSizeSettings(DeviceManager.instance.CurrentDeviceSize));
		}
	}
	
	public void viewSettings(DeviceManager.DeviceSize deviceSize)
	{
		if(!Application.isPlaying && Application.isEditor)
		{
			applySettings(getDeviceSizeSettings(deviceSize));
		}
	}
	
	private void applySettings(TransformSettings usedSettings)
	{
		if(usedSettings != null)
		{
			if(usedSettings.changePosition)
			{
				// A local position is relative to the parent; otherwise the value is taken as a
				// world-space position.
				if(usedSettings.useLocalPosition)
				{
					transform.localPosition = usedSettings.position;
				}
				else
				{
					transform.position = usedSettings.position;
				}
			}
			if(usedSettings.changeRotation)
			{
				// Sets the rotation, so applying the settings again gives the same orientation.
				transform.localRotation = Quaternion.Euler(usedSettings.rotation);
			}
			if(usedSettings.changeScale)
			{
				transform.localScale = usedSettings.scale;
			}
		}
	}
	
	private TransformSettings getDeviceSizeSettings(DeviceManager.DeviceSize getDeviceSize)
	{
		TransformSettings usedSettings = null;
		foreach(TransformSettings settings in transformSettings)
		{
			foreach(DeviceManager.DeviceSize deviceSize in settings.deviceSizes)
			{
				if(deviceSize == getDeviceSize)
				{
					usedSettings = settings;
				}
			}
		}
		return usedSettings;
	}
}
