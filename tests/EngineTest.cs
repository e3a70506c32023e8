using System;
using System.IO;
using System.Reflection;
using LeftRight;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene with an unpaid store that is not yet initialised, and reads
/// what the console was told.
/// </summary>
public abstract class EngineTest : IDisposable
{
	private readonly StringWriter console = new StringWriter();
	private readonly TextWriter consoleOut = Console.Out;
	private readonly TextWriter consoleError = Console.Error;

	protected EngineTest()
	{
		foreach (GameObject gameObject in GameObject.scene.ToArray())
		{
			UnityEngine.Object.Destroy(gameObject);
		}
		foreach (string field in new string[] { "m_StoreController", "m_StoreExtensionProvider" })
		{
			typeof(InAppManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
		Application.platform = RuntimePlatform.LinuxPlayer;
		Time.timeScale = 1f;
		UnityPurchasing.paid = false;
		DataManager.currentStatus.isAdRemoved = false;
		Console.SetOut(console);
		Console.SetError(console);
	}

	protected string Output
	{
		get { return console.ToString(); }
	}

	public void Dispose()
	{
		Console.SetOut(consoleOut);
		Console.SetError(consoleError);
	}
}
