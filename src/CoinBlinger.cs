using System.Collections;
using UnityEngine;

/// <summary>
/// Flies a few coins from a point on the canvas to the coin counter, then refreshes the counter
/// and raises onFinishedBling.
/// </summary>
public class CoinBlinger : MonoBehaviour
{
	public static CoinBlinger instance;
	public static event System.Action onFinishedBling;

	public RectTransform canvasRect;
	public GameObject coinTemplate;
	public Transform target;
	public float duration = 0.75f;

	const int MAX_COINS = 10;

	void Awake()
	{
		instance = this;
		coinTemplate.SetActive(false);
	}

	/// <summary>
	/// position is local to canvasRect; one coin flies per unit of amount, at most MAX_COINS.
	/// </summary>
	public void SpawnBling(Vector3 position, int amount)
	{
		StartCoroutine(Bling(position, Mathf.Clamp(amount, 1, MAX_COINS)));
	}

	IEnumerator Bling(Vector3 position, int count)
	{
		Transform[] coins = new Transform[count];
		for (int i = 0; i < count; i++)
		{
			coins[i] = Instantiate(coinTemplate, canvasRect).transform;
			coins[i].localPosition = position;
			coins[i].gameObject.SetActive(true);
		}

		Vector3 end = canvasRect.InverseTransformPoint(target.position);
		for (float t = 0; t < 1; t += Time.unscaledDeltaTime / duration)
		{
			for (int i = 0; i < count; i++)
				coins[i].localPosition = Vector3.Lerp(position, end, t);
			yield return null;
		}

		for (int i = 0; i < count; i++)
			Destroy(coins[i].gameObject);

		CommonScreen.instance.UpdateCoinDisplay();
		if (onFinishedBling != null)
			onFinishedBling();
	}
}
