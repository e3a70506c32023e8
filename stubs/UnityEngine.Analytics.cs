// Stand-in for Unity's analytics service (UnityEngine.Analytics): it prints the transaction that it
// is given.
using System.Globalization;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Debug.Log(string.Format(CultureInfo.InvariantCulture, "Analytics: transaction {0} {1} {2} (receipt {3}, signature {4})",
				productId, amount, currency, receiptPurchaseData, signature));
		}
	}
}
