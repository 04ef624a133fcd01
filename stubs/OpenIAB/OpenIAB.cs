// Stand-in for OpenIAB (OnePF.OpenIAB and OpenIABEventManager): an app store that answers unpaid; answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OnePF
{
	public static class OpenIABEventManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
		public static event Action<Purchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void QueryInventorySucceeded(Inventory inventory) { queryInventorySucceededEvent?.Invoke(inventory); }
		internal static void QueryInventoryFailed(string error) { queryInventoryFailedEvent?.Invoke(error); }
		internal static void PurchaseSucceeded(Purchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
		// The caller reads only the message, not the store's code.
		internal static void PurchaseFailed(string error) { purchaseFailedEvent?.Invoke(0, error); }
		internal static void ConsumePurchaseSucceeded(Purchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
		internal static void ConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
	}

	public static class OpenIAB
	{
		public const string TestPurchased = nameof(TestPurchased);
		public const string TestCanceled = nameof(TestCanceled);
		public const string TestItemUnavailable = nameof(TestItemUnavailable);

		private static readonly Dictionary<string, Purchase> owned = new Dictionary<string, Purchase>();
		private static bool answerPaid;
		private static bool initialized;

		/// <summary>
		/// For tests only: makes the store take payment (true) or decline it (false, the default).
		/// </summary>
		public static void StandInAnswerPaid(bool paid)
		{
			answerPaid = paid;
		}

		/// <summary>
		/// For tests only: a fresh store account, owning nothing and declining payment.
		/// </summary>
		public static void StandInReset()
		{
			owned.Clear();
			answerPaid = false;
		}

		public static void init(Options options)
		{
			// The options are ignored and billing is always reported as supported, on a later
			// frame. OpenIAB instead raises billingNotSupportedEvent when no store can be
			// connected.
			initialized = true;
			PluginFrameQueue.Post(OpenIABEventManager.BillingSupported);
		}

		/// <summary>
		/// The owned (bought, not yet consumed) purchases, of the given SKUs or all.
		/// </summary>
		public static void queryInventory(string[] skus = null)
		{
			if (!initialized)
			{
				PluginFrameQueue.Post(() => OpenIABEventManager.QueryInventoryFailed("Billing service is not connected"));
				return;
			}
			var purchases = owned.Values.Where(p => skus == null || skus.Contains(p.Sku)).ToList();
			// The inventory holds only the owned purchases. OpenIAB's Inventory also holds the
			// product details (SkuDetails) of the store's SKUs, and this stub has none of them.
			PluginFrameQueue.Post(() => OpenIABEventManager.QueryInventorySucceeded(new Inventory(purchases)));
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			Action answer;
			if (!initialized)
			{
				answer = () => OpenIABEventManager.PurchaseFailed("Billing service is not connected");
			}
			else if (owned.ContainsKey(sku))
			{
				answer = () => OpenIABEventManager.PurchaseFailed("Item already owned");
			}
			else if (!answerPaid)
			{
				answer = () => OpenIABEventManager.PurchaseFailed("Payment declined");
			}
			else
			{
				var purchase = new Purchase
				{
					Sku = sku,
					Token = Guid.NewGuid().ToString("N"),
					DeveloperPayload = developerPayload ?? string.Empty
				};
				owned[sku] = purchase;
				answer = () => OpenIABEventManager.PurchaseSucceeded(purchase);
			}
			PluginFrameQueue.Post(answer);
		}

		public static void consumeProduct(Purchase purchase)
		{
			Purchase held;
			if (initialized && purchase != null && owned.TryGetValue(purchase.Sku, out held) && held.Token == purchase.Token)
			{
				owned.Remove(purchase.Sku);
				PluginFrameQueue.Post(() => OpenIABEventManager.ConsumePurchaseSucceeded(purchase));
			}
			else
			{
				PluginFrameQueue.Post(() => OpenIABEventManager.ConsumePurchaseFailed("Item not owned"));
			}
		}
	}
}
