/*
 * Notification that carries a coin reward: CustomData stores m_reward_amount as a string under
 * "reward". When process_notification gets that data back, it grants the coins, increments a
 * persisted counter and raises s_reward_notification_awarded. Scheduling stops once the counter
 * reaches TIMES_REWARD_NOTIFICATION_FIRES, and ThreeDayNotification becomes schedulable instead.
 */
using System;
using System.Collections;
using UnityEngine;

public class RewardNotification : FourPicsNotification
{
    private const string REWARD_KEY = "reward";
    public const string REWARD_SAVE_STRING = "SN::times_rewarded";
    public const int TIMES_REWARD_NOTIFICATION_FIRES = 3;
	
	[SerializeField] private int m_reward_amount;
	[SerializeField] private string m_notification_text = String.Empty;

    public static event Action<int> s_reward_notification_awarded;
	
	#region Properties
	
	public override string Name
	{
		get
		{
			return "RewardNotification";
		}
	}

	public override bool Schedulable
	{
		get
		{
			// Scheduling needs an unlocked but uncompleted group and fewer than 3 processed
			// rewards: a count of 2 still schedules, 3 does not.
			return ( PuzzleGroupManager.Instance.IsAnyUncompletedPuzzleGroupUnlocked && ( SaveSystem.get_int( REWARD_SAVE_STRING, 0 ) < TIMES_REWARD_NOTIFICATION_FIRES ) );
		}
	}
	#endregion
	
	#region Message Properties
	
	public override string AlertBodyText
	{
		get
		{
			return m_notification_text;
		}
	}
	
	public override string TickerText
	{
		get
		{
			return m_notification_text;
		}
	}
	
	public override Hashtable CustomData
	{
		get
		{
			Hashtable args = new Hashtable();
			args.Add( REWARD_KEY, m_reward_amount.ToString() );
			
			return args;
		}
	}
	
	#endregion
	
	#region Notification Logic
	
	public override DateTime FireTime
	{
		get
		{
			return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now.AddDays(3), get_ideal_notification_start_time(), get_ideal_notification_end_time() );
		}
	}
	
	public override void process_notification(Hashtable custom_data)
	{
		if ((custom_data == null) || (!custom_data.ContainsKey( REWARD_KEY )))
		{
			return;
		}

        int reward = 0;
		// A non-string value becomes null through as and fails to parse; a zero, negative or
		// unparsable amount grants nothing and leaves the counter unchanged.
		if ((!int.TryParse( (custom_data[ REWARD_KEY ] as string), out reward )) || (reward <= 0))
		{
			return;
		}

		MonoBehaviourSingleton<PlayerResourceManager>.Instance.gain_currency( reward, true, false, PlayerResourceManager.CurrencyGainSource.NotificationReward );
		// The counter counts only rewards that were actually granted, not notifications that were
		// scheduled or shown.
		SaveSystem.set_int( REWARD_SAVE_STRING, SaveSystem.get_int( REWARD_SAVE_STRING, 0 ) + 1 );

		if (s_reward_notification_awarded != null)
		{
			s_reward_notification_awarded( reward );
		}

	}
	#endregion
}
