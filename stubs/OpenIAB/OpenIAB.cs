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
		internal static void PurchaseFailed(int code, string error) { purchaseFailedEvent?.Invoke(code, error); }
		internal static void ConsumePurchaseSucceeded(Purchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
		internal static void ConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
	}

	public static class OpenIAB
	{
		public const int ResultUserCanceled = 1;
		public const int ResultItemUnavailable = 4;
		public const int ResultError = 6;
		public const string TestPurchased = "android.test.purchased";
		public const string TestCanceled = "android.test.canceled";
		public const string TestItemUnavailable = "android.test.item_unavailable";

		private static readonly Dictionary<string, Purchase> owned = new Dictionary<string, Purchase>();
		private static bool answerPaid;
		private static bool initialized;
		private static int orders;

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
			PluginFrameQueue.Post(() => OpenIABEventManager.QueryInventorySucceeded(new Inventory(purchases)));
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			Action answer;
			if (!initialized)
			{
				answer = () => OpenIABEventManager.PurchaseFailed(ResultError, "Billing service is not connected");
			}
			else if (sku == TestCanceled)
			{
				answer = () => OpenIABEventManager.PurchaseFailed(ResultUserCanceled, "User canceled");
			}
			else if (sku == TestItemUnavailable)
			{
				answer = () => OpenIABEventManager.PurchaseFailed(ResultItemUnavailable, "Item unavailable");
			}
			else if (owned.ContainsKey(sku))
			{
				answer = () => OpenIABEventManager.PurchaseFailed(7, "Item already owned");
			}
			else if (!answerPaid)
			{
				answer = () => OpenIABEventManager.PurchaseFailed(ResultError, "Payment declined");
			}
			else
			{
				var order = ++orders;
				var purchase = new Purchase
				{
					Sku = sku,
					OrderId = string.Format("GPA.0000-{0:D4}", order),
					Token = Guid.NewGuid().ToString("N"),
					DeveloperPayload = developerPayload ?? string.Empty,
					PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
					AppstoreName = "com.google.play"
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
