using UnityEngine;
using stores;

/// <summary>
/// Android implementation of IAB. To be able to build with the same name as its iOS counterpart, but so that the engine itself doesn't interfere with stores.
/// </summary>
public static class IAB
{
	#region iOS-like static interface
	/// <summary>
	/// These stubs do nothing on Android and only keep the shared interface compiling.
	/// </summary>
	public static void Init()
	{
	}
	
	public static void ProductsRequest(string[] productIds)
	{
	}
	
	public static bool RequestProductPayment(string productId)
	{
		// Always false, so callers see every payment request as refused.
		return false;
	}
	
	public static void ConsumePurchase(string purchaseToken)
	{
	}
	#endregion
}
