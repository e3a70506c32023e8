/*
 * Keeps one persistent ad manager that initialises Unity Ads for the running platform and the
 * attribution tracker, then gates and shows video ads. IsUnityRewardAdReady refuses every ad once
 * ads have been bought off and holds placements other than the rewarded one to a 120-second
 * cooldown. ShowUnityAds stops game time while an ad plays, and its result callback restarts both
 * game time and the cooldown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.Advertisements;

namespace LeftRight
{
	public class AdManager : Singleton<AdManager>
	{
		public string AndroidGameID;
		public string IOSGameID;
		
		/// <summary>
		/// Placement IDs for the ad calls; only PerSuccessStage skips the cooldown.
		/// </summary>
		public const string PerDie = "video";
		public const string PerSuccessStage = "rewardedVideo";
		
		private float lastAdViewTime;

		protected override void Awake()
		{
			DontDestroyOnLoad(this);
			base.Awake();
			this.name = "Ad Manager";
			
			UnityAdsInitialize();
			
			AppsFlyer.setAppsFlyerKey( "YOUR_APPSFLYER_DEV_KEY");
			AppsFlyer.setAppID("YOUR_APP_ID");
			AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY","AppsFlyerTrackerCallbacks");
			
			
		}

		private void UnityAdsInitialize()
		{
			// iOS and macOS players use the iOS ID, and platforms other than Android initialise no
			// ads.
			if( Application.platform == RuntimePlatform.IPhonePlayer 
				|| Application.platform == RuntimePlatform.OSXPlayer)
			{
				Advertisement.Initialize(IOSGameID);
			}
			else if(Application.platform == RuntimePlatform.Android)
			{
				Advertisement.Initialize(AndroidGameID);
			}
			
			// The cooldown clock starts at initialisation. The manager outlives level loads, so the
			// cooldown is measured in game time, which a level load does not reset.
			lastAdViewTime = Time.time;
		}


		public bool IsUnityRewardAdReady(string adkey)
		{
			if(DataManager.currentStatus.isAdRemoved)
			{
				return false;
			}
			
			if(adkey == PerSuccessStage)
			{
				return Advertisement.IsReady(adkey);
			}
			else
			{
				// Example: an ad closed at game time 300 makes this placement ready again from
				// 420.
				if(lastAdViewTime + 120f <= Time.time)
				{
					return Advertisement.IsReady(adkey);
				}
			}
			
			return false;
		}


		public void ShowUnityAds(string adkey)
		{
			ShowUnityAds(adkey,(result)=>{});
		}


		public void ShowUnityAds(string adkey, Action<ShowResult> resultHandler)
		{
			if (IsUnityRewardAdReady(adkey))
			{
				// The callback restores a time scale of 1 whatever the result.
				Time.timeScale = 0.0f;

				ShowOptions show_option = null;
				show_option = new ShowOptions
				{
					resultCallback = result =>
					{
						Time.timeScale = 1.0f;
						lastAdViewTime = Time.time;
						resultHandler(result);
						
						// Only a finished ad is tracked as complete.
						if(result == ShowResult.Finished)
						{
							Dictionary<string, string> dictRequired = new Dictionary<string, string>();
							dictRequired.Add("Type", "Complete");
							AppsFlyer.trackRichEvent(adkey, dictRequired );
						}
						
					}
				};
				Advertisement.Show(adkey, show_option);
			}
		}
	}


}
