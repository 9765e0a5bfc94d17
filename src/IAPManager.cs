using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's side of the app store. The store is handed the IAP database's products with their
/// metadata (sheet price, dictionary title and description) and buys through them; a purchase it
/// completes is queued for the economy, which awards it and sends "iapy". The store here is a
/// stand-in that answers unpaid unless a test says otherwise.
/// </summary>
public class IAPManager
{
	private static IAPManager s_Instance = null;

	private bool m_Initialized = false;

	private IAPManager()
	{
		List<Product> products = new List<Product>();
		foreach (string productId in IAPDatabase.Instance().GetProductIds())
		{
			IAPProductData data = IAPDatabase.Instance().GetProductData(productId);
			Product product = new Product();
			product.id = productId;
			product.metadata.localizedPriceString = data.GetPrice();
			product.metadata.localizedTitle = data.GetTitle();
			product.metadata.localizedDescription = data.GetDescription();
			products.Add(product);
		}
		AppStore.AddProducts(products);
		m_Initialized = true;
	}

	public static IAPManager Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new IAPManager();
		}
		return s_Instance;
	}

	public bool IsInitialized()
	{
		return m_Initialized;
	}

	/// <summary>
	/// Null for an id the store was not handed.
	/// </summary>
	public Product GetProductById(string productId)
	{
		return AppStore.GetProduct(productId);
	}

	public void PurchaseById(string productId)
	{
		AppStore.Purchase(productId, OnPurchaseAnswered);
	}

	/// <summary>
	/// A paid purchase is awarded by the economy on the world's next update; a failed one is told to
	/// the player and the store menu stays open.
	/// </summary>
	private void OnPurchaseAnswered(Product product, bool paid, string failureReason)
	{
		if (paid)
		{
			Debug.Log("IAPManager: purchase of " + product.id + " completed");
			Economy.Instance().AddUnclaimedPurchase(product.id);
			return;
		}

		Debug.Log("IAPManager: purchase of " + (product != null ? product.id : "an unknown product") + " failed: " + failureReason);

		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		popup.m_Title = "Purchase Failed";
		popup.m_Message = "The store could not complete the purchase.";
		popup.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
		MenuLayerGenericPopup.QueuePopup(popup);
	}

	/// <summary>
	/// Shows the bonus crate of a purchase the store completed. No product of the IAP database holds
	/// a crate, so there is never one to show.
	/// </summary>
	public void GenerateIAPCrate(bool queuePopup)
	{
	}
}
