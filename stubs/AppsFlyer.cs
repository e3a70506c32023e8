// Stand-in for the AppsFlyer attribution SDK: it prints what it is given.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
	public static void setAppsFlyerKey(string key)
	{
		Debug.Log("AppsFlyer: key " + key);
	}

	public static void setAppID(string appID)
	{
		Debug.Log("AppsFlyer: app id " + appID);
	}

	public static void init(string devKey, string callbackObject)
	{
		Debug.Log("AppsFlyer: init " + devKey + ", callbacks to " + callbackObject);
	}

	/// <summary>
	/// Only logs here; the real SDK sends the event to AppsFlyer's servers.
	/// </summary>
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		List<string> values = new List<string>();
		foreach (KeyValuePair<string, string> value in eventValues)
		{
			values.Add(value.Key + "=" + value.Value);
		}
		Debug.Log("AppsFlyer: event " + eventName + " " + string.Join(", ", values));
	}
}
