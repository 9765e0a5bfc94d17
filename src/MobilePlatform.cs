using UnityEngine;

/// <summary>
/// Which store and social platform the game runs on. Android builds go to Google Play. Anything that
/// is neither a device nor the editor is eUnknown, which takes no store or social platform path.
/// </summary>
public class MobilePlatform
{
	public enum Vendor
	{
		eUnknown,
		eApple,
		eGoogle,
		eAmazon,
		eUnityEditor
	}

	public static Vendor GetCurrentVendor()
	{
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
			return Vendor.eApple;
		case RuntimePlatform.Android:
			return Vendor.eGoogle;
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.LinuxEditor:
			return Vendor.eUnityEditor;
		}
		return Vendor.eUnknown;
	}
}
