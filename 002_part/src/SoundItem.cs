/*
 * Base component that binds one play event and a volume to a clip chosen by a subclass. Reading
 * sound_file asks the subclass to choose, which may advance or re-randomize its selection, while
 * current_sound_file only reports the last choice.
 */
using UnityEngine;

public abstract class SoundItem : MonoBehaviour
{
	public enum SoundEnum
	{
		/// <summary>
		/// Real events start at 0, so SOUNDS_SIZE equals their count and serves as SoundManager's
		/// array length.
		/// </summary>
		SOUND_NONE = -1,
	
		BUTTON_CLICK = 0,
		BUTTON_OPEN,
		BUTTON_CLOSE,
	
		LETTER_SELECT,
		LETTER_SELECT_DRAG_START,
		LETTER_DESELECT,

		GUESS_CORRECT,
		GUESS_INCORRECT,
		GUESS_PERFECT,

		TUTORIAL_TIP_APPEAR,

		USE_POWER,
		IAP_SUCCESSFUL,
		UNLOCK_GROUP,

		COIN_REGEN_READY,

		// Max number of sound items
		SOUNDS_SIZE
	}
	[SerializeField] private SoundEnum m_sound_play_event = SoundEnum.SOUND_NONE;
	[SerializeField] private float m_volume = 1f;

	public SoundEnum play_event
	{
		get
		{
			return m_sound_play_event;
		}
	}

	public float volume
	{
		get
		{
			return m_volume;
		}
		set
		{
			m_volume = value;
		}
	}

	public AudioClip sound_file
	{
		get
		{
			return get_audio_clip();
		}
	}

	public AudioClip current_sound_file
	{
		get
		{
			return get_current_audio_clip();
		}
	}

	protected abstract AudioClip get_audio_clip();
	protected abstract AudioClip get_current_audio_clip();
}
