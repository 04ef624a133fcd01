// Stand-in for OpenIAB's (OnePF) data types: Options, Purchase, Inventory.
using System.Collections.Generic;
using System.Linq;

namespace OnePF
{
	/// <summary>
	/// The store's options: the caller sets none. (OptionsVerifyMode lives in the game's src/OnePF, out of this assembly's
	/// reach; the stand-in store signs nothing, so there is nothing to verify.)
	/// </summary>
	public class Options
	{
	}

	public class Purchase
	{
		public string Sku { get; internal set; }
		public string Token { get; internal set; }
		public string DeveloperPayload { get; internal set; }

		public override string ToString()
		{
			return string.Format("{0} (token {1}, payload {2})", Sku, Token, DeveloperPayload);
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
	}
}
