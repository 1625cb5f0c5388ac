/*
 * Holds fixed ad settings as constant triples. Each rewarded ad placement name is paired with the
 * reward count and reward name that go with it, in five groups: coin, revive, power-up, trial and
 * popup.
 */
using UnityEngine;

public class BrakesAdUnits : MonoBehaviour
{
	public const string COIN_AD_PLACEMENT_NAME = "DefaultRewardedVideo";
	public const int    COIN_AD_REWARD_COUNT   = 20;
	public const string COIN_AD_REWARD_NAME    = "Credits";

	public const string REVIVE_AD_PLACEMENT_NAME = "ReviveAd";
	public const int    REVIVE_AD_REWARD_COUNT   = 1;
	public const string REVIVE_AD_REWARD_NAME    = "Revive";

	public const string POWERUP_PLACEMENT_NAME = "Home_Screen";
	public const int    POWERUP_AD_REWARD_COUNT = 20;
	public const string POWERUP_AD_REWARD_NAME  = "Seconds";

	public const string TRIAL_AD_PLACEMENT_NAME = "IAP_Store";
	public const int    TRIAL_AD_REWARD_COUNT   = 1;
	public const string TRIAL_AD_REWARD_NAME    = "Trial";

	public const string POPUP_AD_PLACEMENT_NAME = "distance_reward";
	public const int    POPUP_AD_REWARD_COUNT   = 1;
	public const string POPUP_AD_REWARD_NAME    = "distance_reward";
}
