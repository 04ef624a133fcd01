/*
 * Immutable parameter objects for purchase-backed requests. CloseLostBetsRequestData names an
 * event, the bet IDs to close and a purchase. PurchaseRequestData carries a coin amount and a
 * purchase, and AddCoinsRequestData adds a coin pack key. The close-lost commands match PurchaseId
 * against purchase records when tracking.
 */
using System.Collections.Generic;

namespace BelnoRix.Networking
{
	public class CloseLostBetsRequestData
	{
		/// <summary>
		/// Defaults: no event and no bet IDs, PurchaseId "-1", an empty token, and LogoutOnFail
		/// true.
		/// </summary>
		public CloseLostBetsRequestData()
			:this(null, null, "-1", string.Empty, true)
		{
		}

		public CloseLostBetsRequestData(ISportEventKey sportEventKey, IEnumerable<string> betIds, string purchaseId, string purchaseToken, bool logoutOnFail)
		{
			SportEventKey = sportEventKey;
			// The caller's collection is kept by reference, so later changes to it show through
			// BetIds.
			BetIds = betIds;
			PurchaseId = purchaseId;
			PurchaseToken = purchaseToken;
			LogoutOnFail = logoutOnFail;
		}

		public ISportEventKey SportEventKey { get; private set; }
		public IEnumerable<string> BetIds { get; private set; }
		public string PurchaseId { get; private set; }
		public string PurchaseToken { get; private set; }
		public bool LogoutOnFail { get; private set; }

	}

	public class PurchaseRequestData
	{
		public PurchaseRequestData()
			:this(0, "-1", string.Empty, true)
		{
		}

		public PurchaseRequestData(long coinAmount, string purchaseId, string purchaseToken, bool logoutOnFail)
		{
			CoinAmount = coinAmount;
			PurchaseId = purchaseId;
			PurchaseToken = purchaseToken;
			LogoutOnFail = logoutOnFail;
		}

		public long CoinAmount { get; private set; }
		public string PurchaseId { get; private set; }
		public string PurchaseToken { get; private set; }
		public bool LogoutOnFail { get; private set; }
	}

	public class AddCoinsRequestData : PurchaseRequestData
	{
		/// <summary>
		/// Defaults match the base class, and CoinPackKey is "-1" as well.
		/// </summary>
		public AddCoinsRequestData()
			: this(0, "-1", "-1", string.Empty, true)
		{
		}

		public AddCoinsRequestData(long coinAmount, string coinPackKey, string purchaseId, string purchaseToken, bool logoutOnFail) 
			: base (coinAmount, purchaseId, purchaseToken, logoutOnFail)
		{
			CoinPackKey = coinPackKey;
		}

		public string CoinPackKey { get; private set; }

	}
}
