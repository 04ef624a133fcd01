// Stand-in for OpenIAB's (OnePF) data types: Options, Purchase, Inventory.
using System.Collections.Generic;
using System.Linq;

namespace OnePF
{
	/// <summary>
	/// Store public keys by store name. (OptionsVerifyMode lives in the game's src/OnePF, out of this assembly's reach;
	/// the stand-in store signs nothing, so there is nothing to verify.)
	/// </summary>
	public class Options
	{
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}

	public class Purchase
	{
		public string Sku { get; internal set; }
		public string OrderId { get; internal set; }
		public string Token { get; internal set; }
		public string DeveloperPayload { get; internal set; }
		public long PurchaseTime { get; internal set; }
		public string AppstoreName { get; internal set; }

		public override string ToString()
		{
			return string.Format("SKU:{0};orderId:{1};token:{2};payload:{3}", Sku, OrderId, Token, DeveloperPayload);
		}
	}

	public class Inventory
	{
		private readonly Dictionary<string, Purchase> purchases;

		internal Inventory(IEnumerable<Purchase> purchases)
		{
			this.purchases = purchases.ToDictionary(p => p.Sku);
		}

		public List<Purchase> GetAllPurchases()
		{
			return purchases.Values.ToList();
		}

		public Purchase GetPurchase(string sku)
		{
			Purchase purchase;
			return sku != null && purchases.TryGetValue(sku, out purchase) ? purchase : null;
		}

		public bool HasPurchase(string sku)
		{
			return GetPurchase(sku) != null;
		}
	}
}
