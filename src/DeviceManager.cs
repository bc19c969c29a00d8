using UnityEngine;

public class DeviceManager : MonoBehaviour
{
	public enum DevicePlatform
	{
		Mobile_iOS,
		Mobile_Android,
		Other
	}

	// Screen classes by the short side over the long side, e.g. 1080 x 1920 is Ratio_9x16.
	public enum DeviceSize
	{
		Ratio_3x4,
		Ratio_2x3,
		Ratio_10x16,
		Ratio_9x16
	}

	private static readonly float[] _sizeRatios = { 3f / 4f, 2f / 3f, 10f / 16f, 9f / 16f };

	[HideInInspector] public static bool createdInstance = false;
	public static DeviceManager instance = null;

	public DeviceSetting[] deviceSettings = new DeviceSetting[0];

	public DevicePlatform CurrentDevicePlatform
	{
		get
		{
			switch(Application.platform)
			{
				case RuntimePlatform.Android: return DevicePlatform.Mobile_Android;
				case RuntimePlatform.IPhonePlayer: return DevicePlatform.Mobile_iOS;
				default: return DevicePlatform.Other;
			}
		}
	}

	// The class whose ratio is nearest the screen's, in either orientation.
	public DeviceSize CurrentDeviceSize
	{
		get
		{
			float ratio = (float)Mathf.Min(Screen.width, Screen.height) / Mathf.Max(Screen.width, Screen.height);
			int nearest = 0;
			for(int i = 1; i < _sizeRatios.Length; i++)
			{
				if(Mathf.Abs(_sizeRatios[i] - ratio) < Mathf.Abs(_sizeRatios[nearest] - ratio))
				{
					nearest = i;
				}
			}
			return (DeviceSize)nearest;
		}
	}

	public virtual void Awake()
	{
		if(!createdInstance)
		{
			DontDestroyOnLoad(this);
			instance = this;
			createdInstance = true;
			ApplyDeviceSettings();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	// Applies the quality of the first setting for this platform that lists this screen size.
	private void ApplyDeviceSettings()
	{
		foreach(DeviceSetting setting in deviceSettings)
		{
			if(setting.platform == CurrentDevicePlatform && System.Array.IndexOf(setting.sizes, CurrentDeviceSize) >= 0)
			{
				QualitySettings.SetQualityLevel(setting.qualityLevel, setting.qualityApplyExpensiveChanges);
				return;
			}
		}
	}
}
