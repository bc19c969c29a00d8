/*
 * Inspector-editable quality settings for one platform and its device sizes, with the quality
 * level limited to 0 through 5.
 */
using UnityEngine;
using System;

[Serializable]
public class DeviceSetting
{
    public DeviceManager.DevicePlatform platform;
    public DeviceManager.DeviceSize[] sizes;
    public bool qualityApplyExpensiveChanges = false;
    [Range(0,5)]
    public int qualityLevel = 3;
}
