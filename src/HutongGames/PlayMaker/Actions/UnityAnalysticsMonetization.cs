/*
 * A PlayMaker state action that reports one in-app transaction to Unity Analytics when its state
 * is entered, prices the product from its ID, then finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Custom JS")]
	[Tooltip("Send unity monetization")]
	public class UnityAnalysticsMonetization : FsmStateAction
	{
		public FsmString productID;
		public FsmString currency;
		public FsmString receipt;

		[Tooltip("Android Only")]
		public FsmString signature;
	
		public override void OnEnter()
		{
			decimal productPrice;

			// Matching uses Contains, so any ID that holds a pack name gets that pack's price; an
			// unmatched ID is reported at a price of zero.
			if(productID.Value.Contains("small_coin_pack"))
			{
				productPrice = 0.99m;
			}
			else if(productID.Value.Contains("medium_coin_pack"))
			{
				productPrice = 2.99m;
			}
			else if(productID.Value.Contains("big_coin_pack"))
			{
				productPrice = 8.99m;
			}
			else
			{
				productPrice = 0;
			}
			
			
			UnityEngine.Analytics.Analytics.Transaction(productID.Value, productPrice, currency.Value, receipt.Value, signature.Value);
			Finish();
		}
	}
}
