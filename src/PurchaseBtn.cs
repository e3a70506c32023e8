/*
 * A buy or restore button for one store product, where a click forwards to InAppManager's BuyItem
 * or RestorePurchases. Each frame until it is stopped, it shows the store's localised price. Once
 * ad removal is owned, the no_ad button unhooks its click handler and shows Purchased.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

using UnityEngine.Purchasing;
using LeftRight;

public class PurchaseBtn : MonoBehaviour
{
    public string productId;

    public Text priceText;
    public Button buyBtn;

	public bool isRestoreBtn;

	private bool isActive;


    void Start()
    {
		// Restore works only on Apple platforms in InAppManager, so the button is hidden on
		// Android.
		if(isRestoreBtn && Application.platform == RuntimePlatform.Android)
		{
			gameObject.SetActive(false);
		}
		
        buyBtn.onClick.AddListener(OnClickBuy);
		isActive = true;
    }

    void OnDestroy()
    {
        buyBtn.onClick.RemoveListener(OnClickBuy);
    }

    void OnClickBuy()
    {
		if(isRestoreBtn)
		{
			Singleton<InAppManager>.Instance.RestorePurchases();
		}
		else
		{
			Singleton<InAppManager>.Instance.BuyItem(productId);
		}
    }





	public void Update()
	{
		// isActive is false before Start and after the no_ad button has been marked as purchased.
		if(!isActive || isRestoreBtn)
		{
			return;
		}

		Product tProduct = Singleton<InAppManager>.Instance.FindBillingProductByID (productId);
		if (tProduct != null)
		{
			priceText.text = tProduct.metadata.localizedPriceString;

			if(DataManager.currentStatus != null && DataManager.currentStatus.isAdRemoved == true)
			{
				if(tProduct.definition.id == INAppPurchaseData.no_ad)
				{
					buyBtn.onClick.RemoveListener(OnClickBuy);
					priceText.text = "Purchased";
					isActive = false;
				}
			}
		}
	}

}
