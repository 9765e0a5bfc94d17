using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's side of the app store. Products carry the metadata of the IAP database (sheet price,
/// dictionary title and description). The store here is a stand-in that answers every purchase
/// unpaid, so no purchase succeeds and "iapy" is never sent.
/// </summary>
public class IAPManager
{
	private static IAPManager s_Instance = null;

	private Dictionary<string, Product> m_Products = new Dictionary<string, Product>();

	private IAPManager()
	{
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
		return true;
	}

	/// <summary>
	/// Null for an id the IAP database does not have.
	/// </summary>
	public Product GetProductById(string productId)
	{
		if (m_Products.ContainsKey(productId))
		{
			return m_Products[productId];
		}

		IAPProductData data = IAPDatabase.Instance().GetProductData(productId);
		if (data == null)
		{
			return null;
		}

		Product product = new Product();
		product.id = productId;
		product.metadata.localizedPriceString = data.GetPrice();
		product.metadata.localizedTitle = data.GetTitle();
		product.metadata.localizedDescription = data.GetDescription();
		m_Products[productId] = product;
		return product;
	}

	/// <summary>
	/// The store declines; the player is told and the store menu stays open.
	/// </summary>
	public void PurchaseById(string productId)
	{
		Debug.Log("IAPManager: purchase of " + productId + " failed: the store did not take payment");

		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		popup.m_Title = "Purchase Failed";
		popup.m_Message = "The store could not complete the purchase.";
		popup.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
		MenuLayerGenericPopup.QueuePopup(popup);
	}

	/// <summary>
	/// Shows the bonus crate of a purchase the store completed. The stand-in store completes none, so
	/// there is never a crate to show.
	/// </summary>
	public void GenerateIAPCrate(bool queuePopup)
	{
	}
}
