using UnityEngine;

namespace LeftRight
{
	/// <summary>
	/// Holds the player's status. It is loaded from PlayerPrefs when the game first touches it, and
	/// SaveStatus writes it back.
	/// </summary>
	public static class DataManager
	{
		public static GameStatus currentStatus = new GameStatus
		{
			currentCoin = PlayerPrefs.GetInt("currentCoin", 0),
			isAdRemoved = PlayerPrefs.GetInt("isAdRemoved", 0) == 1,
		};

		public static void SaveStatus()
		{
			PlayerPrefs.SetInt("currentCoin", currentStatus.currentCoin);
			PlayerPrefs.SetInt("isAdRemoved", currentStatus.isAdRemoved ? 1 : 0);
		}
	}

	public class GameStatus
	{
		public int currentCoin;
		public bool isAdRemoved;
	}
}
