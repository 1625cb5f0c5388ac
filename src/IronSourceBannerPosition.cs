/// <summary>
/// Banner placement values; TOP is explicitly 1, so BOTTOM is 2.
/// </summary>
public enum IronSourceBannerPosition
{
	TOP = 1,
	BOTTOM
}
