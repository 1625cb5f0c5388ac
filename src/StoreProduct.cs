/// <summary>
/// A product as the store describes it.
/// </summary>
public class StoreProduct
{
	public string productId;
	public string title;
	public string description;
	/// <summary>The price as the store formats it for the player, with its currency.</summary>
	public string price;
	/// <summary>The price in millionths of the currency unit (0.99 is 990000).</summary>
	public long priceAmountMicros;
	public string currencyCode;
}
