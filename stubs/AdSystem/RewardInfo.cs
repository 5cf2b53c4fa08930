// Stand-in for the ad service's RewardInfo, written for this project; not the vendor's code.
public struct RewardInfo
{
	public string m_provider_name;
	public int m_reward_amount;
}
