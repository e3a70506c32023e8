// Stand-ins for the devices' native dialogs on iPhone (IOSNativePopUpManager) and Android
// (AN_PoupsProxy): they print the title and the message.
using UnityEngine;

public static class IOSNativePopUpManager
{
	public static void showMessage(string title, string message)
	{
		Debug.Log("iOS popup: " + title + " - " + message);
	}
}

public static class AN_PoupsProxy
{
	public static void showMessage(string title, string message)
	{
		Debug.Log("Android popup: " + title + " - " + message);
	}
}
