// Stand-in for Unity IAP's Product: a holder of the store product's metadata; the store itself
// (billing) is not rebuilt, and no purchase succeeds.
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
}
