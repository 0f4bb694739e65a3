/*
 * Reports whether an Android package is installed by asking the current activity's PackageManager
 * for its package info through Unity's Java bridge; any exception, including the lookup failing
 * for an absent package, yields false and is logged.
 */
using System;
using UnityEngine;

public class AndroidAppDetector
{
	public static bool IsAppInstalled(string packageName)
	{
		Debug.Log("Android detector - try find app = " + packageName);
		bool result = false;
		try
		{
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
					
					Debug.Log("Package Manager" + packageManager);
					
					// Value of Android's PackageManager.GET_ACTIVITIES flag; only whether the call
					// succeeds is used.
					int GET_ACTIVITIES = 1;
					AndroidJavaObject launchIntent = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_ACTIVITIES);
					result = true;
				}
			}
		}
		catch(Exception ex)
		{
			result = false;
			Debug.LogException(ex);
		}
		
		Debug.Log(string.Format("Android detector - app[{0}] found = {1}", packageName, result));
		return result;
	}
}
