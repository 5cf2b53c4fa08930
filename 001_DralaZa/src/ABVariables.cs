/*
 * The named variables are static readonly fields, so they are created in declaration order when
 * the class is first touched, and each is registered with the service under its name. initialize()
 * adds the variables read by key; their names are built from the prefixes, item lists and suffixes
 * below. The getters never touch a field directly: they look a variable up by full name through
 * ABVariableBase.find and return a fixed default when no variable of the expected type has that
 * name. The keyed getters therefore give their defaults until initialize() has run.
 */
using System.Collections.Generic;

/// <summary>
/// Every A/B variable of the game with its service name and default. The named variables are
/// created on first use of this class; the variables read by key are defined in initialize(),
/// which runs before the service starts.
/// </summary>
public static class ABVariables
{
	/// <summary>
	/// Stored in PLATINUM_SYSTEM_ENABLED as an int: Disabled is 0, Enabled is 1.
	/// </summary>
	public enum PlatinumSystemEnabled
	{
		Disabled,
		Enabled,
	}

	/// <summary>
	/// Stored in AFFILIATE_LINKING_ENABLED as an int: Disabled is 0, Enabled is 1.
	/// </summary>
	public enum AffiliateLinking
	{
		Disabled,
		Enabled,
	}

	/// <summary>
	/// The two values COIN_REGEN_TYPE is meant to hold; Timer is its default.
	/// </summary>
	public const string COIN_REGEN_TYPE_TIMER = "Timer";
	public const string COIN_REGEN_TYPE_DAILY = "Daily";
	/// <summary>
	/// Default of GROUP_PROGRESSION_TYPE.
	/// </summary>
	public const string LINEAR_PROGRESSION_CASE_STUDY_VALUE = "Linear";

	/// <summary>
	/// Placement names; initialize() builds one enabled flag for each, e.g.
	/// "Interstitial.game_launch.Enabled".
	/// </summary>
	public const string GAME_LAUNCH_PLACEMENT = "game_launch";
	public const string GAME_QUIT_PLACEMENT = "game_quit";
	public const string GROUP_COMPLETE_PLACEMENT = "group_complete";
	public const string IDLE_PLACEMENT = "idle";

	/// <summary>
	/// Followed by a tier name, e.g. "IAPAmount.Coins.TierOne".
	/// </summary>
	private const string IAP_REWARD_AMOUNT_PREFIX = "IAPAmount.Coins.";
	private const string IAP_COIN_BONUS_PREFIX = "IAPBonus.Coins.";
	/// <summary>
	/// Followed by an offer name, and for the second flag also by the suffix below, e.g.
	/// "IAPCooldown.StarterPackA" and "IAPCooldown.StarterPackA.EnabledAtStart".
	/// </summary>
	private const string IAP_COOLDOWN_PREFIX = "IAPCooldown.";
	private const string IAP_COOLDOWN_ENABLED_AT_START_SUFFIX = ".EnabledAtStart";
	private const string INTERSTITIAL_PLACEMENT_PREFIX = "Interstitial.";
	private const string INTERSTITIAL_PLACEMENT_ENABLED_SUFFIX = ".Enabled";

	/// <summary>
	/// Parallel arrays: the amount at index i is the default coin reward of tier i, so TierThree
	/// defaults to 2000. The loop in initialize() runs over IAP_TIERS, so the amounts array needs
	/// at least as many entries.
	/// </summary>
	private static readonly string[] IAP_TIERS = { "TierOne", "TierTwo", "TierThree", "TierFour" };
	private static readonly int[] IAP_TIER_COIN_AMOUNTS = { 250, 600, 2000, 5000 };
	/// <summary>
	/// Each offer here gets a float cooldown and a bool enabled-at-start flag in initialize().
	/// </summary>
	private static readonly string[] IAP_OFFERS_WITH_COOLDOWN = { "Ad Disabler", "Wait Disabler", "Wait Disabler2", "Wait Disabler3", "Wait Disabler4", "StarterPackA", "StarterPackB", "StarterPackC" };

	#region Variables

	/// <summary>
	/// The enum cast makes the default 1.
	/// </summary>
	public static readonly ABVariableInt AFFILIATE_LINKING_ENABLED = new ABVariableInt("ShowAffiliateLink", (int)AffiliateLinking.Enabled);
	public static readonly ABVariableBool ALTERNATE_MAP_SCREEN = new ABVariableBool("AlternateMapScreen", true);
	public static readonly ABVariableInt BANNER_UNLOCK_LEVEL = new ABVariableInt("BannerUnlockLevel", 0);
	public static readonly ABVariableInt COINS_REWARDED_PER_VIDEO_AD = new ABVariableInt("VideoAdReward", 25);

	public static readonly ABVariableInt COIN_REGEN_BASE_AWARD_AMOUNT = new ABVariableInt("CoinRegen.BaseRegenAmount", 30);
	public static readonly ABVariableInt COIN_REGEN_DAILY_RESET_HOUR = new ABVariableInt("CoinRegen.DailyResetHour", 11);
	public static readonly ABVariableBool COIN_REGEN_ENABLED = new ABVariableBool("CoinRegen.Enabled", false);
	public static readonly ABVariableBool COIN_REGEN_FIRST_COLLECT_INSTANT = new ABVariableBool("CoinRegen.FirstCollectInstant", true);
	public static readonly ABVariableInt COIN_REGEN_MAX_AWARD_AMOUNT = new ABVariableInt("CoinRegen.MaxRegenAmount", 30);
	public static readonly ABVariableInt COIN_REGEN_NUM_PUZZLES_COMPLETED = new ABVariableInt("CoinRegen.NumPuzzlesCompleted", 0);
	public static readonly ABVariableInt COIN_REGEN_PLAYER_COINS_BUCKET_A = new ABVariableInt("CoinRegen.PlayerCoinsBucketA", 1000);
	public static readonly ABVariableInt COIN_REGEN_PLAYER_COINS_BUCKET_B = new ABVariableInt("CoinRegen.PlayerCoinsBucketB", 500);
	public static readonly ABVariableInt COIN_REGEN_PLAYER_COINS_BUCKET_C = new ABVariableInt("CoinRegen.PlayerCoinsBucketC", 100);
	public static readonly ABVariableBool COIN_REGEN_REQUIRE_NETWORK = new ABVariableBool("CoinRegen.RequireNetwork", true);
	public static readonly ABVariableInt COIN_REGEN_REWARD_AMOUNT_BUCKET_A = new ABVariableInt("CoinRegen.RewardAmountBucketA", 10);
	public static readonly ABVariableInt COIN_REGEN_REWARD_AMOUNT_BUCKET_B = new ABVariableInt("CoinRegen.RewardAmountBucketB", 20);
	public static readonly ABVariableInt COIN_REGEN_REWARD_AMOUNT_BUCKET_C = new ABVariableInt("CoinRegen.RewardAmountBucketC", 30);
	public static readonly ABVariableInt COIN_REGEN_REWARD_AMOUNT_BUCKET_D = new ABVariableInt("CoinRegen.RewardAmountBucketD", 50);
	public static readonly ABVariableInt COIN_REGEN_TIME_MINUTES = new ABVariableInt("CoinRegen.RegenTime", 240);
	/// <summary>
	/// The initializer may read COIN_REGEN_TYPE_TIMER because it is a compile-time constant, so
	/// field order does not matter here.
	/// </summary>
	public static readonly ABVariableString COIN_REGEN_TYPE = new ABVariableString("CoinRegen.Type", COIN_REGEN_TYPE_TIMER);

	/// <summary>
	/// An empty string is the default.
	/// </summary>
	public static readonly ABVariableString COIN_SALE_END_DATE = new ABVariableString("CoinSale.EndDate", string.Empty);
	public static readonly ABVariableInt COIN_SALE_POPUP_COOLDOWN = new ABVariableInt("CoinSale.PopupCooldown", 86400);
	public static readonly ABVariableInt CONSTANT_GROUP_UNLOCK_COST = new ABVariableInt("ConstantGroupUnlockCost", 30);
	/// <summary>
	/// Defaults to a one-element array.
	/// </summary>
	public static readonly ABVariableArrayString CROSS_PROMO_CAMPAIGN_WATERFALL = new ABVariableArrayString("CrossPromo.CampaignWaterfall", new string[] { "uninitialized" });
	public static readonly ABVariableInt CROSS_PROMO_VERSION = new ABVariableInt("CrossPromo.Version", 1);
	public static readonly ABVariableInt FREE_COINS_BUTTON_UNLOCK_LEVEL = new ABVariableInt("FreeCoinsButtonUnlockLevel", 2);
	public static readonly ABVariableBool FREE_COINS_VIDEO_ADS_ENABLED = new ABVariableBool("FreeCoinsVideoAdsEnabled", true);
	public static readonly ABVariableString GROUP_PROGRESSION_TYPE = new ABVariableString("ProgressionType", LINEAR_PROGRESSION_CASE_STUDY_VALUE);

	public static readonly ABVariableInt IDLE_INTERSTITIAL_TIME = new ABVariableInt("IdleInterstitialTime", 60);
	public static readonly ABVariableInt INTERSTITIAL_DELAY_AFTER_INSTALL = new ABVariableInt("InterstitialDelayAfterInstall", 3600);
	public static readonly ABVariableInt INTERSTITIAL_DELAY_AFTER_RESUME = new ABVariableInt("InterstitialDelayAfterResume", 30);
	public static readonly ABVariableString LEANPLUM_DISABLED_EVENTS = new ABVariableString("DisabledMetricEvents", string.Empty);
	public static readonly ABVariableBool NEW_HINT_FLOW_ENABLED = new ABVariableBool("NewHintFlowEnabled", false);
	public static readonly ABVariableInt NEXT_PIC_COST = new ABVariableInt("RevealNextPicCost", 10);

	public static readonly ABVariableInt PLATINUM_RETRY_COST = new ABVariableInt("PlatinumRetryCost", 10);
	/// <summary>
	/// The enum cast makes the default 1.
	/// </summary>
	public static readonly ABVariableInt PLATINUM_SYSTEM_ENABLED = new ABVariableInt("PlatinumModeEnabled", (int)PlatinumSystemEnabled.Enabled);
	public static readonly ABVariableInt PLATINUM_UNLOCK_LEVEL = new ABVariableInt("PlatinumStartLevel", 5);

	public static readonly ABVariableString POPUP_LOCKED_CANNOT_AFFORD_TEXT = new ABVariableString("PopupLockedCannotAffordString", "You cannot afford XX coins to unlock.");
	public static readonly ABVariableString POPUP_LOCKED_CANNOT_UNLOCK_TEXT = new ABVariableString("PopupLockedCannotUnlockString", "Complete more puzzle groups to make this group available.");
	public static readonly ABVariableString POPUP_LOCKED_DESCRIPTION_STRING = new ABVariableString("PopupLockedDescriptionString", "Do you wish to unlock for XX coins?");
	public static readonly ABVariableString POPUP_LOCKED_TIMED_DESCRIPTION_STRING = new ABVariableString("PopupLockedTimedUnlockString", "This group will unlock in HH:MM:SS.\nHaving Fun? You can unlock this group for {0} {1}.");

	public static readonly ABVariableInt PUZZLES_BEFORE_FIRST_RATE_ATTEMPT = new ABVariableInt("PuzzlesBeforeRateUsPopup", 5);
	public static readonly ABVariableInt PUZZLES_BETWEEN_RATE_ATTEMPT = new ABVariableInt("PuzzlesBetweenRateUsPopup", 10);
	public static readonly ABVariableInt PUZZLE_COMPLETE_COIN_REWARD = new ABVariableInt("CoinReward", 1);
	public static readonly ABVariableInt PUZZLE_PACK_COST = new ABVariableInt("PuzzlePackCost", 150);

	public static readonly ABVariableBool RATE_US_DONT_ASK_ENABLED = new ABVariableBool("RateUsDontAskEnabled", false);
	public static readonly ABVariableString RATE_US_MESSAGE = new ABVariableString("RateUsMessage", "Would you kindly rate our app?");
	public static readonly ABVariableInt RATE_US_TIMES_TO_SHOW = new ABVariableInt("RateUsTimesToShow", -1);
	public static readonly ABVariableString RATE_US_TITLE = new ABVariableString("RateUsTitle", "Rate Us");

	public static readonly ABVariableInt REMOVE_LETTER_COST = new ABVariableInt("RemoveLetterCost", 75);
	public static readonly ABVariableInt REMOVE_LETTER_FREE_USES = new ABVariableInt("FreeUsesRemoveLetter", 1);
	public static readonly ABVariableInt SOCIAL_HINT_LEVEL = new ABVariableInt("SocialHintLevel", 3);
	public static readonly ABVariableInt SOLVE_LETTER_COST = new ABVariableInt("AddLetterCost", 25);
	public static readonly ABVariableInt SOLVE_LETTER_FREE_USES = new ABVariableInt("FreeUsesSolveLetter", 1);
	public static readonly ABVariableInt SOLVE_PUZZLE_COST = new ABVariableInt("SolvePuzzleCost", 150);
	public static readonly ABVariableInt SOLVE_PUZZLE_FREE_USES = new ABVariableInt("FreeUsesSolvePuzzle", 1);

	public static readonly ABVariableInt STARTER_PACK_CONVERSION_INTERVAL = new ABVariableInt("StarterPack.ConversionInterval", 86400);
	public static readonly ABVariableString STARTER_PACK_IAP_NAME_ONE = new ABVariableString("StarterPack.IAPNameOne", "StarterPackA");
	public static readonly ABVariableString STARTER_PACK_IAP_NAME_TWO = new ABVariableString("StarterPack.IAPNameTwo", "StarterPackB");
	public static readonly ABVariableString STARTER_PACK_IAP_NAME_THREE = new ABVariableString("StarterPack.IAPNameThree", "StarterPackC");
	public static readonly ABVariableInt STARTER_PACK_UNLOCK_LEVEL = new ABVariableInt("StarterPack.UnlockLevel", 3);

	public static readonly ABVariableInt STARTING_COINS = new ABVariableInt("StartingCoins", 500);
	public static readonly ABVariableInt STARTING_HINTS = new ABVariableInt("StartingHints", 3);
	public static readonly ABVariableInt STARTING_THEME = new ABVariableInt("StartingTheme", 0);
	public static readonly ABVariableInt STUCK_IDLE_TIME = new ABVariableInt("StuckIdleTime", 120);
	public static readonly ABVariableInt STUCK_NOTIFICATION_ENABLED = new ABVariableInt("LocalNotification", 1);

	public static readonly ABVariableString TAPJOY_SALE_END_DATE = new ABVariableString("TapjoySale.EndDate", string.Empty);
	public static readonly ABVariableInt TAPJOY_SALE_POPUP_COOLDOWN = new ABVariableInt("TapjoySale.PopupCooldown", 86400);
	public static readonly ABVariableInt THEMES_SYSTEM_ENABLED = new ABVariableInt("ThemesSystemEnabled", 1);
	public static readonly ABVariableInt TIME_BETWEEN_INTERSTITIALS = new ABVariableInt("TimeBetweenInterstitials", 90);
	public static readonly ABVariableString TIME_GATE_SETUP = new ABVariableString("TimeGateDuration", "0,0,0,0,-1");
	public static readonly ABVariableBool VERTICAL_MAIN_MENU_ENABLED = new ABVariableBool("VerticalMainMenuEnabled", false);
	public static readonly ABVariableBool VIDEO_ADS_ENABLED = new ABVariableBool("VideoAdsEnabled", true);
	public static readonly ABVariableInt VIDEO_UNLOCK_TIMED_CAP = new ABVariableInt("VideoUnlockTimedCap", -1);
	public static readonly ABVariableInt VIDEO_UNLOCK_TIMED_CAP_DURATION = new ABVariableInt("VideoUnlockTimedCapDuration", 86400);

	/// <summary>
	/// global:: names the MetricsLevel type, which shares its name with the property below.
	/// </summary>
	public static readonly ABVariableInt METRICS_LEVEL = new ABVariableInt("MetricsLevel", (int)global::MetricsLevel.NORMAL);

	#endregion

	#region Variables read by key

	/// <summary>
	/// Holds only what initialize() adds. A non-empty list marks initialization done, and the list
	/// keeps references to those variables; the getters find variables by name through
	/// ABVariableBase.find, not through this list.
	/// </summary>
	public static readonly List<ABVariableBase> KEYED_VARIABLES = new List<ABVariableBase>();

	#endregion

	/// <summary>
	/// The stored int is cast straight to the enum. C# does not check enum casts, so a service
	/// value with no named member still comes back as that number.
	/// </summary>
	public static MetricsLevel MetricsLevel
	{
		get { return (MetricsLevel)METRICS_LEVEL.Value; }
	}

	/// <summary>
	/// Defines the variables read by key; later calls do nothing, since a name can be defined once.
	/// </summary>
	public static void initialize()
	{
		// The guard keeps a second call from defining the same names again.
		if (KEYED_VARIABLES.Count > 0)
		{
			return;
		}

		KEYED_VARIABLES.Add(new ABVariableInt("HintPackages.Package1.Amount", 10));
		KEYED_VARIABLES.Add(new ABVariableInt("HintPackages.Package1.Cost", 10));

		// Two variables per tier, 8 in all. For i = 2: "IAPAmount.Coins.TierThree" defaults to
		// 2000 and "IAPBonus.Coins.TierThree" defaults to 0.
		for (int i = 0; i < IAP_TIERS.Length; ++i)
		{
			KEYED_VARIABLES.Add(new ABVariableInt(IAP_REWARD_AMOUNT_PREFIX + IAP_TIERS[i], IAP_TIER_COIN_AMOUNTS[i]));
			KEYED_VARIABLES.Add(new ABVariableInt(IAP_COIN_BONUS_PREFIX + IAP_TIERS[i], 0));
		}

		// Two variables per offer, 16 in all: a float cooldown defaulting to 0 and an
		// enabled-at-start flag defaulting to false.
		foreach (string offer_name in IAP_OFFERS_WITH_COOLDOWN)
		{
			KEYED_VARIABLES.Add(new ABVariableFloat(IAP_COOLDOWN_PREFIX + offer_name, 0f));
			KEYED_VARIABLES.Add(new ABVariableBool(IAP_COOLDOWN_PREFIX + offer_name + IAP_COOLDOWN_ENABLED_AT_START_SUFFIX, false));
		}

		// Four flags defaulting to true. get_interstitial_placement_enabled falls back to false,
		// so a listed placement is on by default and any other placement name reads as off. With
		// the hint package and IAP entries, initialize() adds 30 variables.
		foreach (string placement in new string[] { GAME_LAUNCH_PLACEMENT, GAME_QUIT_PLACEMENT, GROUP_COMPLETE_PLACEMENT, IDLE_PLACEMENT })
		{
			KEYED_VARIABLES.Add(new ABVariableBool(INTERSTITIAL_PLACEMENT_PREFIX + placement + INTERSTITIAL_PLACEMENT_ENABLED_SUFFIX, true));
		}
	}

	/// <summary>
	/// Calls to this method compile only when UNITY_EDITOR or DEBUG is defined; otherwise the call
	/// and its argument expressions are removed. It logs an error, and nothing else, when the
	/// variable is not an ABVariable&lt;T&gt;.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public static void check_type<T>(ABVariableBase variable)
	{
		if (!(variable is ABVariable<T>))
		{
			UnityEngine.Debug.LogError(string.Format("ABVariables: {0} is not a variable of type {1}", variable.Name, typeof(T)));
		}
	}

	/// <summary>
	/// Gives 0 when the key is missing or names a variable of another type, such as a float.
	/// </summary>
	public static int get_int(string key)
	{
		return get_value(key, 0);
	}

	/// <summary>
	/// An unknown key gives an empty array, which callers take as no value.
	/// </summary>
	public static int[] get_int_array(string key)
	{
		// A variable of another element type also fails the as cast and gives the empty array.
		var variable = ABVariableBase.find(key) as ABVariableArray<int>;
		return variable != null ? variable.Value : new int[0];
	}

	/// <summary>
	/// key is a tier name: "TierOne" reads "IAPAmount.Coins.TierOne", which defaults to 250 once
	/// initialize() has run. An unknown tier gives 0.
	/// </summary>
	public static int get_iap_reward_amount(string key)
	{
		return get_value(IAP_REWARD_AMOUNT_PREFIX + key, 0);
	}

	/// <summary>
	/// Bonus coins for a tier; defaults to 0 whether or not the tier exists.
	/// </summary>
	public static int get_iap_variable_coin_bonus(string key)
	{
		return get_value(IAP_COIN_BONUS_PREFIX + key, 0);
	}

	/// <summary>
	/// Seconds of the offer's cooldown after a purchase; 0 means none.
	/// </summary>
	public static float get_iap_cooldown(string offer_name)
	{
		// Matches only a variable that is an ABVariable<float>; an unknown offer gives 0.
		return get_value(IAP_COOLDOWN_PREFIX + offer_name, 0f);
	}

	public static bool get_iap_cooldown_enabled_at_start(string offer_name)
	{
		// An unknown offer, or a call before initialize(), gives false.
		return get_value(IAP_COOLDOWN_PREFIX + offer_name + IAP_COOLDOWN_ENABLED_AT_START_SUFFIX, false);
	}

	public static bool get_interstitial_placement_enabled(string placement)
	{
		// An unknown placement reads as disabled, although the placements defined in initialize()
		// default to true.
		return get_value(INTERSTITIAL_PLACEMENT_PREFIX + placement + INTERSTITIAL_PLACEMENT_ENABLED_SUFFIX, false);
	}

	/// <summary>
	/// Generic classes are invariant, so the as cast gives null when the name belongs to a variable
	/// of another value type, and the default is returned just as for an unknown name.
	/// </summary>
	private static T get_value<T>(string name, T default_value)
	{
		var variable = ABVariableBase.find(name) as ABVariable<T>;
		return variable != null ? variable.Value : default_value;
	}
}
