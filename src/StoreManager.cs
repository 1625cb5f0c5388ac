using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's side of in-app purchases. It reaches the store through IAB, the billing bridge, which on
/// this platform returns no products and refuses every payment. The store's answers come in through
/// ProductsReceived and TransactionUpdated (only tests call them, playing the store).
/// </summary>
public static class StoreManager
{
	public enum SKPaymentTransactionState { Purchasing, Purchased, Failed, Deferred, Canceled }

	/// <summary>Raised for each change of a transaction's state, with the product's id.</summary>
	public static event Action<string, SKPaymentTransactionState> TransactionUpdateEvent;

	static Func<string[]> getProductIds;
	static Func<string[]> getConsumableIds;
	static readonly Dictionary<string, StoreProduct> products = new Dictionary<string, StoreProduct>();
	static readonly List<KeyValuePair<string[], Action<Dictionary<string, StoreProduct>>>> productRequests = new List<KeyValuePair<string[], Action<Dictionary<string, StoreProduct>>>>();
	static readonly HashSet<string> deferred = new HashSet<string>();
	static readonly HashSet<string> purchased = new HashSet<string>();

	/// <summary>
	/// Connects to the store and asks it for every product: the non-consumables that productIds gives
	/// and the consumables that consumableIds gives.
	/// </summary>
	public static void Create(Func<string[]> productIds, Func<string[]> consumableIds)
	{
		getProductIds = productIds;
		getConsumableIds = consumableIds;
		IAB.Init();

		var all = new List<string>(getProductIds());
		all.AddRange(getConsumableIds());
		IAB.ProductsRequest(all.ToArray());
	}

	/// <summary>
	/// Calls back with the products among ids that the store knows: at once, and once more when the
	/// store answers for products it did not know yet.
	/// </summary>
	public static void GetStoreProducts(string[] ids, Action<Dictionary<string, StoreProduct>> callback)
	{
		if (Array.TrueForAll(ids, products.ContainsKey))
		{
			callback(KnownProducts(ids));
			return;
		}
		productRequests.Add(new KeyValuePair<string[], Action<Dictionary<string, StoreProduct>>>(ids, callback));
		IAB.ProductsRequest(ids);
		// IAB returns no products on this platform: the request is answered now with what is known,
		// and again when the store answers.
		callback(KnownProducts(ids));
	}

	static Dictionary<string, StoreProduct> KnownProducts(string[] ids)
	{
		var known = new Dictionary<string, StoreProduct>();
		foreach (string id in ids)
		{
			StoreProduct p;
			if (products.TryGetValue(id, out p))
				known[id] = p;
		}
		return known;
	}

	/// <summary>
	/// Asks the store to take a payment; false when it refuses the request.
	/// </summary>
	public static bool RequestProductPayment(string productId)
	{
		bool accepted = IAB.RequestProductPayment(productId);
		Debug.Log("StoreManager: payment for " + productId + (accepted ? " requested" : " refused"));
		return accepted;
	}

	/// <summary>
	/// True while the product's purchase waits for someone's approval.
	/// </summary>
	public static bool IsTransactionDeferred(string productId)
	{
		return deferred.Contains(productId);
	}

	/// <summary>
	/// Reads the app's receipt so purchases made through another store are known; each purchase it
	/// holds that is not yet known is handled as purchased.
	/// </summary>
	public static void EnableAppReceiptRefresh()
	{
		IAP.AppReceipt receipt = IAP.LoadReceiptFile(Path.Combine(Application.persistentDataPath, "StoreKit", "receipt"));
		if (receipt == null)
		{
			Debug.Log("StoreManager: no app receipt");
			return;
		}
		foreach (IAP.InAppPurchaseReceipt p in receipt.in_app)
			if (!purchased.Contains(p.product_id))
				TransactionUpdated(p.product_id, SKPaymentTransactionState.Purchased, p.transaction_id);
	}

	/// <summary>
	/// The store's answer to a products request: its products are kept, and every waiting request is
	/// answered with what is now known.
	/// </summary>
	public static void ProductsReceived(StoreProduct[] received)
	{
		foreach (StoreProduct p in received)
			products[p.productId] = p;

		var requests = new List<KeyValuePair<string[], Action<Dictionary<string, StoreProduct>>>>(productRequests);
		productRequests.Clear();
		foreach (var request in requests)
			request.Value(KnownProducts(request.Key));
	}

	/// <summary>
	/// The store's report that a transaction changed state. A purchased consumable is consumed so it
	/// can be bought again, and the purchase is counted for the offers.
	/// </summary>
	public static void TransactionUpdated(string productId, SKPaymentTransactionState state, string purchaseToken = null)
	{
		if (state == SKPaymentTransactionState.Deferred)
			deferred.Add(productId);
		else
			deferred.Remove(productId);

		if (state == SKPaymentTransactionState.Purchased)
		{
			if (Array.IndexOf(getConsumableIds(), productId) >= 0)
				IAB.ConsumePurchase(purchaseToken);
			else
				purchased.Add(productId);
			BrakesOffers.RecordPurchase(productId);
		}

		Debug.Log("StoreManager: " + productId + " " + state);
		if (TransactionUpdateEvent != null)
			TransactionUpdateEvent(productId, state);
	}
}
