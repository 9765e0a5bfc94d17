// Stand-in for Unity IAP: Product, a holder of the store product's metadata, and AppStore, the app store behind
// it (billing is not rebuilt). The store keeps the products the game hands it and answers each purchase unpaid:
// no purchase succeeds unless a test's own call (the stand-in-only AppStore.SetAnswersPaid) says it is paid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		public string localizedPriceString = string.Empty;
		public string localizedTitle = string.Empty;
		public string localizedDescription = string.Empty;
	}

	public class Product
	{
		public string id = string.Empty;
		public ProductMetadata metadata = new ProductMetadata();
	}

	/// <summary>
	/// The store's answer to a purchase: paid, or the reason it failed.
	/// </summary>
	public delegate void PurchaseAnswer(Product product, bool paid, string failureReason);

	public static class AppStore
	{
		static readonly Dictionary<string, Product> s_Products = new Dictionary<string, Product>();
		static bool s_AnswersPaid = false;

		public static void AddProducts(IEnumerable<Product> products)
		{
			foreach (Product product in products)
			{
				s_Products[product.id] = product;
			}
		}

		/// <summary>
		/// Null for a product the store was not handed.
		/// </summary>
		public static Product GetProduct(string id)
		{
			Product product;
			return s_Products.TryGetValue(id, out product) ? product : null;
		}

		public static void Purchase(string id, PurchaseAnswer answer)
		{
			Product product = GetProduct(id);
			if (product == null)
			{
				answer(null, false, "ProductUnavailable");
			}
			else if (!s_AnswersPaid)
			{
				answer(product, false, "PaymentDeclined");
			}
			else
			{
				answer(product, true, null);
			}
		}

		/// <summary>
		/// Stand-in only, for a test's own call: whether the store answers purchases paid.
		/// </summary>
		public static void SetAnswersPaid(bool paid)
		{
			s_AnswersPaid = paid;
		}
	}
}
