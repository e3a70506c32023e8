// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service: not rebuilt. Ads are ready
// once it is initialised with a game id; an ad plays until the next frame of the engine's loop and
// then ends as finished.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		private static string gameId;

		public static void Initialize(string gameId)
		{
			Advertisement.gameId = gameId;
			Debug.Log("Ads: initialised with game id " + gameId);
		}

		public static bool IsReady(string placementId)
		{
			return !string.IsNullOrEmpty(gameId);
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("Ads: playing " + placementId);
			EngineLoop.NextFrame(() => showOptions.resultCallback(ShowResult.Finished));
		}
	}
}
