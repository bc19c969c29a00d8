using System;
using UnityEngine;

[Serializable]
public class StoreItem
{
	public string iOS_ID = string.Empty;
	public string Android_ID = string.Empty;
	public float Currency;
	public Reign.InAppPurchaseTypes Type;
	public int ResourceAmount;
	public bool NoAds;
	public Sprite Icon;
}

// A link for one platform, as StoreManager's more games list holds it.
[Serializable]
public class DeviceLink
{
	public DeviceManager.DevicePlatform Platform;
	public string ID = string.Empty;
}
