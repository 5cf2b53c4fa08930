/*
 * Shows the puzzle-solved popup for the current puzzle group. on_show_start fills the song labels,
 * artist description and progress bar from the group and picks which store's affiliate link to
 * show. on_show_end then chooses between the next button and the finished display, fires the
 * group-complete particles and chooses between the regular and platinum completion animations.
 * Dismissing plays a click sound and clears those particles.
 */
using UnityEngine;

public class PopupSuccess : PopupBase
{
	private const string STAR_CHILD_STRING_PREFIX = "Star_";

	[SerializeField]
	private UILabel m_song_artist_label = null;

    [SerializeField]
    private UILabel m_song_title_label = null;

	[SerializeField]
	private UILabel m_progress_bar_label = null;

	[SerializeField]
	private UISprite m_progress_bar = null;

	[SerializeField]
	private GameObject m_finished_gameobject = null;

	[SerializeField]
	private GameObject m_next_button_gameobject = null;

	[SerializeField]
	private ParticleSystem m_group_completed_particle_effect = null;

	[SerializeField]
	private UILabel m_artist_description_label = null;

	[SerializeField]
	private GameObject m_puzzle_completed_animation = null;

	[SerializeField]
	private GameObject m_platinum_puzzle_completed_animation = null;

	[SerializeField]
	private GameObject m_apple_link = null;

	[SerializeField]
	private GameObject m_amazon_link = null;

    [SerializeField]
    private GameObject m_google_link = null;

	[SerializeField]
	GameObject[] m_coin_gameobjects;

	private bool m_show_group_complete_particle_effect = false;

	private bool m_is_platinum_mode = false;

	/// <summary>
	/// Looked up with the key "artist:solution". It is empty when no link exists, and then clicking
	/// opens nothing.
	/// </summary>
	private string m_affiliate_link = string.Empty;

	
	protected override void on_show_start ()
	{
		PuzzleGroup group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
		m_show_group_complete_particle_effect = group.IsPuzzleGroupComplete;

		string key_string = group.CurrentPuzzle.SongArtist + ":" + group.CurrentPuzzle.PuzzleSolution;
		m_affiliate_link = AffiliateLinkingPromo.Instance.get_affiliate_link_for_puzzle(key_string);

		// The link objects are only changed when the affiliate A/B variable is enabled; otherwise
		// they keep their scene state. An empty link hides all three. Otherwise Amazon builds show
		// the Amazon link, iOS shows the Apple link and every other platform shows the Google
		// link.
		if(ABVariables.AFFILIATE_LINKING_ENABLED.Value == (int)ABVariables.AffiliateLinking.Enabled )
		{
			if( string.IsNullOrEmpty(m_affiliate_link) )
			{
				set_afiliate_link_states(false, false, false);	
			}
			else if( Platforms.IsAmazon )
			{
				set_afiliate_link_states(false, true, false);
			}
			else if( Platforms.IsiOS )
			{
				set_afiliate_link_states(true, false, false );
			}
            else
            {
                set_afiliate_link_states(false, false, true);
            }
		}

		// Fraction of the group solved. For example, 3 of 8 puzzles gives 0.375 for the fill
		// amount.
		float progress = (float)group.NumberOfPuzzlesCompleted / (float)group.TotalNumberOfPuzzles;

		if(m_song_artist_label)
		{
			m_song_artist_label.text = group.CurrentPuzzle.SongArtist;
		}

        if(m_song_title_label)
        {
            m_song_title_label.text = group.CurrentPuzzle.PuzzleSolution;
        }

		if(m_progress_bar_label)
		{
			// The "00" format pads to two digits: 1 of 20 shows 05%, 1 of 3 shows 33% and a full
			// group shows 100%.
			m_progress_bar_label.text = (progress * 100).ToString("00") + "%";
		}
		
		if(m_progress_bar)
		{
			m_progress_bar.fillAmount = progress;
		}

		if(m_artist_description_label)
		{
			m_artist_description_label.text = group.ArtistDescription;
		}

		m_is_platinum_mode = group.IsPlatinumMode;
	}

	protected void set_afiliate_link_states(bool apple, bool amazon, bool google)
	{
		if( m_apple_link != null ) 
		{
			m_apple_link.SetActive(apple);
		}

		if( m_amazon_link != null )
		{
			m_amazon_link.SetActive(amazon);
		}

		if( m_google_link != null )
		{
			m_google_link.SetActive(google);
		}
	}

	protected override void on_show_end ()
	{
		// Platinum mode always offers the next button, even when no unfinished puzzles remain.
		if(PuzzleGroupManager.Instance.AreThereUnfinishedPuzzles || m_is_platinum_mode)
		{
			if(m_finished_gameobject)
			{
				m_finished_gameobject.SetActive(false);
			}

			if(m_next_button_gameobject)
			{
				m_next_button_gameobject.SetActive(true);
			}
		}
		else
		{
			if(m_finished_gameobject)
			{
				m_finished_gameobject.SetActive(true);
			}
			
			if(m_next_button_gameobject)
			{
				m_next_button_gameobject.SetActive(false);
			}
		}

		if(m_show_group_complete_particle_effect && m_group_completed_particle_effect != null)
		{
			m_group_completed_particle_effect.Emit(30);
		}

		if(m_is_platinum_mode)
		{
			if(m_puzzle_completed_animation != null)
			{
				NGUITools.SetActive(m_puzzle_completed_animation, false);
			}
		}
		else
		{
			if(m_platinum_puzzle_completed_animation != null)
			{
				NGUITools.SetActive(m_platinum_puzzle_completed_animation, false);
				for (int i = 0; i < m_coin_gameobjects.Length; ++i)
				{
					// Shows as many coins as the currency value per puzzle. For example, a value
					// of 2 with five coin objects leaves only the first two active. This loop only
					// runs when the platinum animation object is assigned.
					m_coin_gameobjects[i].SetActive(i < PlayerResourceManager.Instance.CurrencyValuePerPuzzle);
				}
			}
		}
	}

	protected override void on_dismiss_start ()
	{
		SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLICK);
		if(m_show_group_complete_particle_effect && m_group_completed_particle_effect)
		{
			m_group_completed_particle_effect.Clear();
		}
	}

	public void on_affiliate_link_clicked()
	{
		if( !string.IsNullOrEmpty(m_affiliate_link) )
		{
			Application.OpenURL(m_affiliate_link);
		}
	}
}
