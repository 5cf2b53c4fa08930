/*
 * Holds one word puzzle's data and play state: the solution, a pool string of letter slots made
 * from the solution's letters plus random filler letters, the set of permanently solved positions,
 * timers and a wrong-guess count. init derives the upper-case, space-free solution and
 * special-character positions; load_instance_data restores saved state; load_puzzle fills any gaps
 * and has SolutionUIManager draw the pool. Hints rewrite pool slots in place, writing '*' for a
 * removed filler letter or a marker for a solved letter, then redraw. In platinum mode,
 * update_total_time reveals further pictures on a timer through s_platinum_puzzle_image_revealed.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class Puzzle : MonoBehaviour
{
	/// <summary>
	/// Raised at the end of load_puzzle with the puzzle that was loaded.
	/// </summary>
	public static event Action<Puzzle>	s_puzzle_loaded_event = null;
	/// <summary>
	/// Raised with the 1-based number of the platinum image just revealed; load_puzzle drops every
	/// subscriber, so listeners must subscribe again after each load.
	/// </summary>
	public static event Action<int>		s_platinum_puzzle_image_revealed = null;
	
	public const int NUM_PICTURES_PER_PUZZLE = 4;				// The puzzles use 4 pictures (first one being the clue, rest being platinum images).
	/// <summary>
	/// Written into pool slots whose filler letter was taken away by remove_letter_from_pool; it is
	/// not a letter, so the spaced pool display skips it.
	/// </summary>
	public const char REMOVED_LETTER_SYMBOL = '*';
	
	#region Member Variables
	[SerializeField]
	private Puzzle.PuzzleData m_puzzle_data = null;
	[SerializeField]
	private string m_jumbled_solution = string.Empty;			// This is persistently saved.
	/// <summary>
	/// The pool as first built or loaded; load_puzzle copies the current pool here when this is
	/// empty, which covers saves made without this key.
	/// </summary>
	private string m_original_jumbled_pool = string.Empty;
	
	private string m_added_letters = null;						// These are the letters that we've added (via the white fake letters).
	/// <summary>
	/// Upper-cased solution with spaces removed; the solved-letter bits, the sockets and the
	/// special-character list all count positions in this string.
	/// </summary>
	private string m_original_solution_no_spaces = null;
	
	/// <summary>
	/// Count of set bits in m_solved_letter_indices, kept in step by
	/// consider_special_chars_permanently_solved and solve_letter.
	/// </summary>
	private int m_num_permanently_solved_letters = 0;
	private BitArray m_solved_letter_indices = null;			// The index is the index of the char in the original_solution_no_spaces.
	
	private float m_time_elapsed = 0f;							// The amount of time taken so far finishing the puzzle (persistently saved).
	/// <summary>
	/// Advanced by update_idle_timer and reset whenever a button is set into a socket.
	/// </summary>
	private float m_time_idling = 0f;
	/// <summary>
	/// Positions in the space-free solution holding punctuation or digits; these are never put in
	/// the pool and count as solved from the start.
	/// </summary>
	private List<int> m_indices_of_special_chars = new List<int>();
	
	#region Platinum puzzle variables
	/// <summary>
	/// Number of platinum images revealed so far, which is also the index into
	/// PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES for the next one.
	/// </summary>
	private int m_current_platinum_image = 0;
	/// <summary>
	/// Time since the last platinum reveal; each reveal resets it.
	/// </summary>
	private float m_platinum_time_elapsed = 0f;
	#endregion
	
	#region Static Variables
	/// <summary>
	/// Scratch builders shared by all Puzzle instances; each method clears them before use.
	/// </summary>
	static		StringBuilder						s_solution_letters_sb				= new StringBuilder(PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);
	static		StringBuilder						s_added_letters_sb					= new StringBuilder(13);
	/// <summary>
	/// Characters shown directly in the solution instead of being placed from the pool.
	/// </summary>
	private static readonly HashSet<char> SPECIAL_CHARS_TO_PROVIDE = new HashSet<char>
	{
		// Punctuation
		'/',
		'-',
		'?',
		'!',
		'#',
		'&',
		'\'',
		',',
		'.',
		
		// Numbers
		'0',
		'1',
		'2',
		'3',
		'4',
		'5',
		'6',
		'7',
		'8',
		'9'
	};
	/// <summary>
	/// Scratch results of determine_correct_but_not_permanently_solved_letters, shared by all
	/// instances: the solution positions whose socket holds the right letter without being
	/// permanently solved, and the buttons sitting there.
	/// </summary>
	static		BitArray							s_correct_but_not_perm_solved_letter_indices	= new BitArray(PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);
	static		List<UILetterButton>				s_buttons_with_correct_but_not_perm_solved_letters	= new List<UILetterButton>(PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);
	#endregion
	
	/// <summary>
	/// Set by init to the solution text wrapped as "P_(...)::", so every save key is namespaced by
	/// the solution.
	/// </summary>
	private string	m_save_key_prefix = null;
	private const	string	JUMBLED_SOLUTION_SAVE_STRING			= "m_jumbled_solution";
	private const	string	ORIGINAL_JUMBLED_SOLUTION_SAVE_STRING	= "m_original_jumbled_pool";
	private const	string	ADDED_LETTERS_SAVE_STRING				= "m_added_letters";
	private const	string	PERMANENTLY_SOLVED_SAVE_STRING			= "m_num_permanently_solved_letters";
	private const	string	SOLVED_INDICES_SAVE_STRING				= "m_solved_letter_indices";
	private const	string	SAVED_TIME_SAVE_STRING					= "m_saved_time_elapsed";
	private const 	string	GUESS_COUNT_SAVE_STRING					= "guess_count";
	#endregion
	
	#region Properties
	/// <summary>
	/// Saved and restored with the other instance data and zeroed by delete_and_reset_save_data.
	/// </summary>
	public int WrongGuessCount { get; private set; } 
	#endregion
	
	/// <summary>
	/// Must run before load_instance_data and load_puzzle, which read the space-free solution and
	/// the save prefix built here. Example: "AC/DC rocks" becomes "AC/DCROCKS" with one special
	/// index, 2.
	/// </summary>
	public void init()
	{
		UnityHelper.clear_stringbuilder(s_solution_letters_sb);
		for (int i=0; i < m_puzzle_data.solution.Length; ++i)
		{
			char solution_letter = char.ToUpper(m_puzzle_data.solution[i]);
			if (solution_letter == ' ')
			{
				continue;
			}
			
			s_solution_letters_sb.Append(solution_letter);
		}
		m_original_solution_no_spaces = s_solution_letters_sb.ToString();
		UnityHelper.clear_stringbuilder(s_solution_letters_sb);
		m_indices_of_special_chars.Clear();
		for (int i=0; i < m_original_solution_no_spaces.Length; ++i)
		{
			char id_char = m_original_solution_no_spaces[i];
			if (is_char_special(id_char))
			{
				m_indices_of_special_chars.Add(i);
			}
		}
		
		m_save_key_prefix = "P_(" + m_puzzle_data.solution + ")::";
	}
	
	/// <summary>
	/// The Conditional attribute drops every call to this method from builds without UNITY_EDITOR
	/// defined, so these checks only log in the editor.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void check_puzzle_validity()
	{
		// Pictures.
		if (m_puzzle_data.picture_references.Length != NUM_PICTURES_PER_PUZZLE)
		{
			Debug.LogError("Puzzle (" + m_puzzle_data.solution + ") does not have exactly " + NUM_PICTURES_PER_PUZZLE + " pictures.", this.gameObject);
		}
		
		for (int i=0; i < m_puzzle_data.picture_references.Length; ++i)
		{
			if (m_puzzle_data.picture_references[i] == null)
			{
				Debug.LogError("Puzzle (" + m_puzzle_data.solution + ") has null texture at index " + i, this.gameObject);
			}
		}
		
		// Credits.
		if (m_puzzle_data.credit_strings.Length != NUM_PICTURES_PER_PUZZLE)
		{
			Debug.LogError("Puzzle (" + m_puzzle_data.solution + ") does not have exactly " + NUM_PICTURES_PER_PUZZLE + " credit strings.", this.gameObject);
		}
		
		for (int i=0; i < m_puzzle_data.credit_strings.Length; ++i)
		{
			if (string.IsNullOrEmpty(m_puzzle_data.credit_strings[i]))
			{
				Debug.LogError("Puzzle (" + m_puzzle_data.solution + ") has an empty credit string at index " + i, this.gameObject);
			}
		}
		
		// Lengths.
		string[] words = m_puzzle_data.solution.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i=0; i < words.Length; ++i)
		{
			if (words[i].Length > PuzzleGroupManager.MAX_LENGTH_OF_WORD)
			{
				Debug.LogError("Puzzle (" + m_puzzle_data.solution + ") has a word (" + words[i]+ ") larger than "
					+ PuzzleGroupManager.MAX_LENGTH_OF_WORD, this.gameObject);
			}
		}
		
		// Flags an inner word that fits on a line neither with the word before it nor with the
		// word after it. Example with a line limit of 10 and words of 6, 5 and 6 letters: 6+5+1
		// and 5+6+1 are both 12, so the error is logged.
		for (int i=1; i < words.Length - 1; ++i)
		{
			if (words[i-1].Length + words[i].Length + 1 > PuzzleGroupManager.MAX_LENGTH_OF_LINE
				&& words[i].Length + words[i+1].Length + 1 > PuzzleGroupManager.MAX_LENGTH_OF_LINE)
			{
				Debug.LogError("Puzzle (" + m_puzzle_data.solution + ") will be put on three lines. " + 
					words[i-1] + "+" + words[i] + "+' '=" + (words[i-1].Length + words[i].Length + 1) + ". " +
					words[i] + "+" + words[i+1] + "+' '=" + (words[i].Length + words[i+1].Length + 1) + ".");
			}
		}

		// Special characters are left out of the pool, so only the remaining characters count
		// against the pool size.
		if (m_original_solution_no_spaces.Length - m_indices_of_special_chars.Count > PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL)
		{
			int num_over_max = m_original_solution_no_spaces.Length - m_indices_of_special_chars.Count - PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL;
			Debug.LogError("Puzzle (" + m_puzzle_data.solution + ") has " + num_over_max + " char(s) over max of " + PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);
		}
		
		// Characters not accepted by us.
		foreach (char c in m_puzzle_data.solution)
		{
			// Letters, digits, spaces and the special set are accepted; anything else only
			// produces a warning.
			if (!char.IsLetterOrDigit(c) && c != ' ' && !is_char_special(c))
			{
				Debug.LogWarning("Puzzle (" + m_puzzle_data.solution + ") has a special character '" + c + "' not defined in SPECIAL_CHARS_TO_PROVIDE!", this.gameObject);
			}
		}
	}
	
	public static bool is_char_special(char c)
	{
		return SPECIAL_CHARS_TO_PROVIDE.Contains(c);
	}
	
	/// <summary>
	/// Looks only at the first character; null or empty gives false.
	/// </summary>
	public static bool is_char_special(string label_value)
	{
		if (!string.IsNullOrEmpty(label_value))
		{
			return is_char_special(label_value[0]);
		}
		return false;
	}
	
	public bool is_solution(string puzzle_solution)
	{
		// The comparison ignores case but not spaces.
		return m_puzzle_data.solution.ToUpper() == puzzle_solution.ToUpper();
	}
	
	/// <summary>
	/// Expects init and load_instance_data to have run, because
	/// consider_special_chars_permanently_solved needs m_solved_letter_indices. A pool loaded from
	/// a save is kept, a missing filler list is rebuilt from it, and a missing pool is generated
	/// fresh.
	/// </summary>
	public void load_puzzle(int[] platinum_mode_prices)
	{
		// Drops listeners left from an earlier puzzle before this one can reveal images.
		s_platinum_puzzle_image_revealed = null;
		
		if (PuzzleUIManager.Instance != null)
		{
			PuzzleUIManager.Instance.set_texture_data(m_puzzle_data.picture_references, m_puzzle_data.credit_strings, platinum_mode_prices);
		}
		if (string.IsNullOrEmpty(m_jumbled_solution))
		{
			create_jumbled_letter_pool(PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);
		}
		else if (m_added_letters == null)
		{	
			determine_added_letters();
		}
		
		if (string.IsNullOrEmpty(m_original_jumbled_pool))
		{
			m_original_jumbled_pool = m_jumbled_solution;
		}
		
		// The solved check inside keeps a reload from counting a special character twice.
		consider_special_chars_permanently_solved();
		
		// Make the letter displays.
		if (SolutionUIManager.Instance != null)
		{
			// If the solution anchors are not ready, drawing waits until SolutionUIManager raises
			// its all-anchors-initialized event.
			if (SolutionUIManager.Instance.AreAllAnchorsInitialized)
			{
				create_puzzle_display();
			}
			else
			{
				SolutionUIManager.s_all_anchors_initialized_event += create_puzzle_display;
			}
		}
		
		reset_idle_timer();
		// Every button placed in a socket restarts the idle timer; puzzle_complete removes this
		// handler.
		SolutionUIManager.s_button_set_into_socket_event += reset_idle_timer;
		
		if (s_puzzle_loaded_event != null)
		{
			s_puzzle_loaded_event(this);
		}
	}
	
	/// <summary>
	/// Also clears the saved pool and solved state, so the next load_puzzle builds a fresh pool.
	/// </summary>
	public void reset_puzzle_to_platinum()
	{
		m_time_elapsed = 0f;
		m_platinum_time_elapsed = 0f;
		m_current_platinum_image = 0;
		
		delete_and_reset_save_data();
	}
	
	private void create_puzzle_display()
	{
		SolutionUIManager.Instance.create_new_display(m_puzzle_data.solution, m_jumbled_solution, m_indices_of_special_chars,
			null, SolutionUIManager.CreateDisplayFlags.SetPuzzleSolutionData | SolutionUIManager.CreateDisplayFlags.CreateSolutionArea);
	}
	
	/// <summary>
	/// Rebuilds the filler list from a loaded pool by counting each solution character and taking
	/// away one count per matching pool slot; any slot left over is filler. Example: solution
	/// "ABBA" and pool "ABXBAB" give "XB".
	/// </summary>
	private void determine_added_letters()
	{
		Dictionary<char, int> solution_tally = new Dictionary<char, int>();
		for (int i=0; i < m_original_solution_no_spaces.Length; ++i)
		{
			char c = m_original_solution_no_spaces[i];
			if (!solution_tally.ContainsKey(c))
			{
				solution_tally.Add(c, 1);
			}
			else
			{
				++(solution_tally[c]);
			}
		}
		
		// Determine the letters that aren't in the original solution.
		UnityHelper.clear_stringbuilder(s_added_letters_sb);
		for (int i=0; i < m_jumbled_solution.Length; ++i)
		{
			char c = m_jumbled_solution[i];
			if (solution_tally.ContainsKey(c))
			{
				if (solution_tally[c] > 0)
				{
					--(solution_tally[c]);
				}
				else		// We've already accounted for all of the appearances of this letter in the original solution.
				{
					s_added_letters_sb.Append(c);
				}
			}
			else
			{
				s_added_letters_sb.Append(c);
			}
		}
		
		m_added_letters = s_added_letters_sb.ToString();
	}
	
	/// <summary>
	/// Unsubscribes from socket events and wipes this puzzle's saved state.
	/// </summary>
	public void puzzle_complete()
	{
		SolutionUIManager.s_button_set_into_socket_event -= reset_idle_timer;
		
		// Clear our save data.
		delete_and_reset_save_data();
	}
	
	public void increment_guess_count()
	{
		WrongGuessCount++;
	}
	
	/// <summary>
	/// Deletes every saved key for this puzzle and resets the in-memory state to match, leaving an
	/// empty pool so that load_puzzle generates a new one. It calls init first if that has not run,
	/// since the solved-letter bits are sized from the space-free solution.
	/// </summary>
	private void delete_and_reset_save_data()
	{
		SaveSystem.delete_key(m_save_key_prefix + JUMBLED_SOLUTION_SAVE_STRING);
		SaveSystem.delete_key(m_save_key_prefix + ORIGINAL_JUMBLED_SOLUTION_SAVE_STRING);
		SaveSystem.delete_key(m_save_key_prefix + ADDED_LETTERS_SAVE_STRING);
		SaveSystem.delete_key(m_save_key_prefix + PERMANENTLY_SOLVED_SAVE_STRING);
		SaveSystem.delete_key(m_save_key_prefix + SOLVED_INDICES_SAVE_STRING);
		SaveSystem.delete_key(m_save_key_prefix + SAVED_TIME_SAVE_STRING);
		SaveSystem.delete_key(m_save_key_prefix + GUESS_COUNT_SAVE_STRING);
		
		// Reset the guess count
		WrongGuessCount = 0;
		
		m_jumbled_solution = string.Empty;
		m_original_jumbled_pool = string.Empty;
		m_added_letters = null;
		m_num_permanently_solved_letters = 0;
		
		// Make sure that original solution is initialized.
		if (m_original_solution_no_spaces == null)
		{
			init();
		}
		m_solved_letter_indices = new BitArray(m_original_solution_no_spaces.Length, false);
	}
	
	public void save_instance_data()
	{
		// Won't have jumbled solution if we're in platinum mode.
		if (!string.IsNullOrEmpty(m_jumbled_solution))
		{
			SaveSystem.set_string(m_save_key_prefix + JUMBLED_SOLUTION_SAVE_STRING, m_jumbled_solution);
			SaveSystem.set_string(m_save_key_prefix + ORIGINAL_JUMBLED_SOLUTION_SAVE_STRING, m_original_jumbled_pool);
		}
		
		// The filler list is saved only once it exists; when it is missing, load_puzzle rebuilds
		// it from the pool.
		if (m_added_letters != null)
		{
			SaveSystem.set_string(m_save_key_prefix + ADDED_LETTERS_SAVE_STRING, m_added_letters);
		}
		
		SaveSystem.set_float(m_save_key_prefix + SAVED_TIME_SAVE_STRING, m_time_elapsed);
		SaveSystem.set_int(m_save_key_prefix + PERMANENTLY_SOLVED_SAVE_STRING, m_num_permanently_solved_letters);
		SaveSystem.set_bit_array(m_save_key_prefix + SOLVED_INDICES_SAVE_STRING, m_solved_letter_indices);
		SaveSystem.set_int(m_save_key_prefix + GUESS_COUNT_SAVE_STRING, WrongGuessCount);
	}
	
	/// <summary>
	/// Needs init first, because the keys use m_save_key_prefix and the solved bits are sized by
	/// the space-free solution. The pool strings are read only when a saved pool exists; otherwise
	/// the current values stay and load_puzzle generates them.
	/// </summary>
	public void load_instance_data()
	{
		if (SaveSystem.has_key(m_save_key_prefix + JUMBLED_SOLUTION_SAVE_STRING))
		{
			m_jumbled_solution = SaveSystem.get_string(m_save_key_prefix + JUMBLED_SOLUTION_SAVE_STRING, m_jumbled_solution);
			m_original_jumbled_pool = SaveSystem.get_string(m_save_key_prefix + ORIGINAL_JUMBLED_SOLUTION_SAVE_STRING, string.Empty);	// For users who have been playing since before this was added.
			
			m_added_letters = SaveSystem.get_string(m_save_key_prefix + ADDED_LETTERS_SAVE_STRING, m_added_letters);
		}
		
		m_time_elapsed = SaveSystem.get_float(m_save_key_prefix + SAVED_TIME_SAVE_STRING, m_time_elapsed);
		m_num_permanently_solved_letters = SaveSystem.get_int(m_save_key_prefix + PERMANENTLY_SOLVED_SAVE_STRING, 0);
		m_solved_letter_indices = SaveSystem.get_bit_array(m_save_key_prefix + SOLVED_INDICES_SAVE_STRING, m_original_solution_no_spaces.Length, false);
		WrongGuessCount = SaveSystem.get_int(m_save_key_prefix + GUESS_COUNT_SAVE_STRING, 0);
	}
	
	/// <summary>
	/// Marks every special-character position as permanently solved, since those characters never
	/// appear in the pool.
	/// </summary>
	private void consider_special_chars_permanently_solved()
	{
		for (int i=0; i < m_indices_of_special_chars.Count; ++i)
		{
			int index = m_indices_of_special_chars[i];
			if (!is_letter_solved(index))
			{
				m_solved_letter_indices.Set(index, true);
				++m_num_permanently_solved_letters;
			}
		}
	}
	
	/// <summary>
	/// Builds the pool from the space-free solution minus its special characters, pads it with
	/// random letters up to total_num_letters_allowed, then shuffles it. Example: "AC/DC" with 12
	/// allowed keeps ACDC and adds 8 random letters, which become m_added_letters.
	/// </summary>
	private void create_jumbled_letter_pool(int total_num_letters_allowed)
	{
		// Pull from original solution letters.
		UnityHelper.clear_stringbuilder(s_solution_letters_sb);
		UnityHelper.clear_stringbuilder(s_added_letters_sb);
		s_solution_letters_sb.Append(m_original_solution_no_spaces);
		// An over-long solution gets a marker pool naming the overflow, and no filler list,
		// instead of a real pool.
		if (s_solution_letters_sb.Length - m_indices_of_special_chars.Count > total_num_letters_allowed)
		{
			int num_over_max = s_solution_letters_sb.Length - m_indices_of_special_chars.Count - total_num_letters_allowed;
			Debug.LogError("song solution has " + num_over_max + " more characters than max allowed, " + total_num_letters_allowed + "!");
			m_jumbled_solution = num_over_max + "TOOLONG";
			return;
		}
		
		// Remove the characters not allowed that we want to always display.
		for (int i=m_indices_of_special_chars.Count - 1; i >= 0; --i)
		{
			s_solution_letters_sb.Remove(m_indices_of_special_chars[i], 1);
		}
		
		// Pad the extra spots with random letters.
		int num_letters_to_add = total_num_letters_allowed - s_solution_letters_sb.Length;
		for (int i=0; i < num_letters_to_add; ++i)
		{
			char letter = get_random_letter();
			s_solution_letters_sb.Append(letter);
			s_added_letters_sb.Append(letter);
		}
		
		m_jumbled_solution = shuffle_letters(s_solution_letters_sb.ToString());
		m_added_letters = s_added_letters_sb.ToString();
	}
	
	/// <summary>
	/// Walks the sockets, which are indexed like the space-free solution, and records the positions
	/// whose button shows the right character but are not yet permanently solved. The shared bit
	/// array only grows, to fit the longest solution so far, and is cleared on every call. The hint
	/// methods call this first so that they leave correctly placed buttons alone.
	/// </summary>
	private void determine_correct_but_not_permanently_solved_letters()
	{
		var letter_sockets = SolutionUIManager.Instance.UILetterSocketPool;
		
		// Determine which letters have been solved, but not permanently solved.
		if (s_correct_but_not_perm_solved_letter_indices.Length < m_original_solution_no_spaces.Length)
		{
			s_correct_but_not_perm_solved_letter_indices.Length = m_original_solution_no_spaces.Length;
		}
		s_correct_but_not_perm_solved_letter_indices.SetAll(false);
		s_buttons_with_correct_but_not_perm_solved_letters.Clear();
		for (int i=0; i < m_original_solution_no_spaces.Length && i < letter_sockets.Count; ++i)
		{
			var button_in_socket = letter_sockets[i].ButtonInSocket;
			if (button_in_socket != null)
			{
				if (button_in_socket.CharacterOnButton == m_original_solution_no_spaces[i]
					&& !is_letter_solved(i))
				{
					s_correct_but_not_perm_solved_letter_indices.Set(i, true);
					s_buttons_with_correct_but_not_perm_solved_letters.Add(button_in_socket);
				}
				else
				{
					s_correct_but_not_perm_solved_letter_indices.Set(i, false);
				}
			}
			else
			{
				s_correct_but_not_perm_solved_letter_indices.Set(i, false);
			}
		}
	}
	
	/// <summary>
	/// Takes the last filler letter, turns the first pool slot holding it into '*' unless that
	/// slot's button is correctly placed, trims the filler list and redraws. Pool slots and
	/// UILetterButtonPool entries are matched by index. Returns the letter, or '\0' when no filler
	/// is left; if no slot qualifies, the letter is still returned and the filler list is
	/// unchanged.
	/// </summary>
	public char remove_letter_from_pool()
	{
		determine_correct_but_not_permanently_solved_letters();
		
		if (!string.IsNullOrEmpty(m_added_letters))
		{
			// Pull off as if it was removed.
			int index_of_letter_to_remove = m_added_letters.Length - 1;
			char letter_to_remove = m_added_letters[index_of_letter_to_remove];
			
			// Put a garbage char in letter's place.
			char[] jumbled_solution_chars = m_jumbled_solution.ToCharArray();
			var button_pool = SolutionUIManager.Instance.UILetterButtonPool;
			for (int i=0; i < jumbled_solution_chars.Length; ++i)
			{
				if (jumbled_solution_chars[i] == letter_to_remove && !does_this_letter_button_have_correct_letter(button_pool[i]))
				{
					jumbled_solution_chars[i] = REMOVED_LETTER_SYMBOL;
					m_jumbled_solution = new string(jumbled_solution_chars);
					m_added_letters = m_added_letters.Remove(index_of_letter_to_remove);
					
					// Refresh the display.
					if (SolutionUIManager.Instance != null)
					{
						SolutionUIManager.Instance.create_new_display(m_puzzle_data.solution, m_jumbled_solution, m_indices_of_special_chars,
							null, SolutionUIManager.CreateDisplayFlags.RemoveLetterUsed);
					}
					
					break;			// get out of for loop so that we don't replace another letter.
				}
			}
			
			return letter_to_remove;
		}
		
		return '\0';
	}
	
	/// <summary>
	/// Permanently solves one random position that is neither solved nor correctly filled, marks
	/// one matching free pool slot, redraws and returns the letter; it returns '\0' when every
	/// position is already accounted for.
	/// </summary>
	public char solve_letter(bool show_effect)
	{
		determine_correct_but_not_permanently_solved_letters();
		
		// Example: a 6-character solution with 1 solved position and 1 correct placement leaves 4
		// candidates, so the target is 0 to 3 and the walk below stops at that candidate.
		int num_letters_already_accounted_for = m_num_permanently_solved_letters + s_buttons_with_correct_but_not_perm_solved_letters.Count;
		if (num_letters_already_accounted_for < m_original_solution_no_spaces.Length)
		{
			// Get the random solution letter we're going to permanently solve.
			int target_solution_index = UnityEngine.Random.Range(0, m_original_solution_no_spaces.Length - num_letters_already_accounted_for);
			var button_pool = SolutionUIManager.Instance.UILetterButtonPool;
			
			int solution_index = 0;
			int num_non_solved_encountered = 0;
			for (; solution_index < m_original_solution_no_spaces.Length; ++solution_index)
			{
				// If we have correct but not perm solved letter, skip it.
				if (!s_correct_but_not_perm_solved_letter_indices[solution_index]
					&& !is_letter_solved(solution_index)
				)
				{
					if (num_non_solved_encountered++ == target_solution_index)
					{
						m_solved_letter_indices.Set(solution_index, true);
						++m_num_permanently_solved_letters;
						
						// Determine what letter we're going to replace in jumbled solution.
						char target_letter = m_original_solution_no_spaces[solution_index];
						char[] jumbled_solution_chars = m_jumbled_solution.ToCharArray();
						
						var letter_socket = SolutionUIManager.Instance.UILetterSocketPool[solution_index];
						
						// The first slot holding the letter whose button is not correctly placed
						// is overwritten; if none qualifies, the pool is left as it was.
						for (int i=0; i < jumbled_solution_chars.Length; ++i)
						{
							if (jumbled_solution_chars[i] == target_letter && !does_this_letter_button_have_correct_letter(button_pool[i]))
							{
								// The slot now holds the solution index as a character code rather
								// than the letter.
								jumbled_solution_chars[i] = (char)(solution_index);
								m_jumbled_solution = new string(jumbled_solution_chars);
								break;			// Only break if we found a letter to replace.
							}
						}
						
						// Refresh the display.
						if (SolutionUIManager.Instance != null)
						{
							if (show_effect)
							{
								letter_socket.play_socket_solve_effect();
							}
							
							SolutionUIManager.Instance.create_new_display(m_puzzle_data.solution, m_jumbled_solution, m_indices_of_special_chars,
								letter_socket, SolutionUIManager.CreateDisplayFlags.SolveLetterUsed);
						}
						
						return target_letter;
					}	// If we're at the target unsolved index.
				}	// If we're at an unsolved index.
			}	// Looping through all indices.
		}
		
		return '\0';
	}
	
	public bool solve_puzzle()
	{
		StartCoroutine(solve_puzzle_coroutine());
		
		return true;
	}
	
	/// <summary>
	/// Solves one letter every 0.1 seconds, without the socket effect, until SolutionUIManager
	/// reports no blanks; solve_puzzle returns true at once without waiting for this.
	/// </summary>
	private IEnumerator solve_puzzle_coroutine()
	{
		while (SolutionUIManager.Instance.NumSolutionBlanks > 0)
		{
			yield return new WaitForSeconds(0.1f);

			solve_letter(false);
		}
	}
	
	/// <summary>
	/// Only meaningful after determine_correct_but_not_permanently_solved_letters has refilled the
	/// shared list.
	/// </summary>
	private bool does_this_letter_button_have_correct_letter(UILetterButton letter_button)
	{
		for (int i=0; i < s_buttons_with_correct_but_not_perm_solved_letters.Count; ++i)
		{
			if (letter_button == s_buttons_with_correct_but_not_perm_solved_letters[i])
			{
				return true;
			}
		}
		
		return false;
	}
	
	private bool is_letter_solved(int index)
	{
		return m_solved_letter_indices.Get(index);
	}
	
	/// <summary>
	/// True while filler letters remain, that is, while remove_letter_from_pool can still take one.
	/// </summary>
	public bool are_letters_available_for_removal()
	{
		return !string.IsNullOrEmpty(m_added_letters);
	}

	/// <summary>
	/// The int overload of UnityEngine.Random.Range excludes its upper bound, so values 0 to 25 map
	/// to 'A' to 'Z'.
	/// </summary>
	private char get_random_letter()
	{
		// 'A' is 65
		int value = UnityEngine.Random.Range(0,26);
		return (char)(65 + value);
	}
	
	/// <summary>
	/// Reshuffles the given pool, stores it as the current pool and redraws without extra display
	/// flags.
	/// </summary>
	public void shuffle_letter_display(string jumbled_solution)
	{
		m_jumbled_solution = shuffle_letters(jumbled_solution);
		if (SolutionUIManager.Instance != null)
		{
			SolutionUIManager.Instance.create_new_display(m_puzzle_data.solution, m_jumbled_solution, m_indices_of_special_chars,
				null, SolutionUIManager.CreateDisplayFlags.None);
		}
	}
	
	/// <summary>
	/// Swaps each position, from the last down to index 2, with a random position at or below it,
	/// so the pool keeps the same characters.
	/// </summary>
	private string shuffle_letters(string letters)
	{
		char[] letter_chars = letters.ToCharArray();
		for (int i = letter_chars.Length - 1; i > 1; --i)
		{
			int swap_candidate = random_int_inclusive(0, i);
			char temp = letter_chars[i];
			letter_chars[i] = letter_chars[swap_candidate];
			letter_chars[swap_candidate] = temp;
		}

		return new string(letter_chars);
	}

	/// <summary>
	/// Adds one to the upper bound because the int overload of Random.Range excludes it; (0, 3)
	/// yields 0 to 3.
	/// </summary>
	private int random_int_inclusive(int min_inclusive, int max_inclusive)
	{
		return UnityEngine.Random.Range(min_inclusive, max_inclusive + 1);
	}
	
	/// <summary>
	/// Copies into this puzzle's own PuzzleData, creating it if needed, so later edits to the
	/// caller's object do not reach it.
	/// </summary>
	public void set_puzzle_data(Puzzle.PuzzleData puzzle_data)
	{
		if (m_puzzle_data == null)
		{
			m_puzzle_data = new PuzzleData();
		}
		
		copy_puzzle_data(puzzle_data, m_puzzle_data);
	}
	
	/// <summary>
	/// Copies array elements up to the target's length, so the source arrays must be at least that
	/// long; textures are shared, not duplicated.
	/// </summary>
	private void copy_puzzle_data(Puzzle.PuzzleData source, Puzzle.PuzzleData target)
	{
		// cannot copy to nor from nullness
		if (source == null || target == null)
		{
			return;
		}
		
		Array.Copy(source.picture_references, target.picture_references, target.picture_references.Length);
		Array.Copy(source.credit_strings, target.credit_strings, target.credit_strings.Length);
		target.facebook_image_filename = source.facebook_image_filename;
		target.artist_name = source.artist_name;
		target.solution = source.solution;
	}
	
	/// <summary>
	/// Returns a new PuzzleData on every read.
	/// </summary>
	public Puzzle.PuzzleData CopyOfPuzzleData
	{
		get
		{
			Puzzle.PuzzleData copy_of_puzzle_data = new Puzzle.PuzzleData();
			copy_puzzle_data(m_puzzle_data, copy_of_puzzle_data);
			
			return copy_of_puzzle_data;
		}
	}
	
	public string PuzzleSolution
	{
		get
		{
			return m_puzzle_data.solution;
		}
	}
	
	public string PuzzleJumbledSolution
	{
		get
		{
			return m_jumbled_solution;
		}
	}
	
	public string OriginalJumbledPool
	{
		get
		{
			return m_original_jumbled_pool;
		}
	}
	
	public string PuzzleFalseLetters
	{
		get
		{
			return m_added_letters;
		}
	}
	
	/// <summary>
	/// Keeps only the letters from the pool, joined by single spaces. Example: "AB*C" gives "A B
	/// C".
	/// </summary>
	public string PuzzleJumbledSolutionDisplay
	{
		get
		{
			string jumbled_solution = string.Empty;
			for (int i=0; i < m_jumbled_solution.Length; ++i)
			{
				if (char.IsLetter(m_jumbled_solution[i]))
				{
					jumbled_solution = jumbled_solution + m_jumbled_solution[i] + " ";
				}
			}
			
			return jumbled_solution.Substring(0, jumbled_solution.Length - 1);
		}
	}
	
	public string PuzzleBlankSolutionDisplay
	{
		get
		{
			string blank_solution = string.Empty;
			int not_space_index = 0;
			for (int i=0; i < m_puzzle_data.solution.Length; ++i)
			{
				if (m_puzzle_data.solution[i] == ' ')
				{
					blank_solution += "\u3000";
				}
				else
				{
					// The solved bits are indexed by not_space_index, the position in the
					// space-free solution.
					if (m_solved_letter_indices[not_space_index])
					{
						blank_solution = blank_solution + m_original_solution_no_spaces[not_space_index] + " ";
					}
					else
					{
						blank_solution += "_ ";
					}
					++not_space_index;
				}
			}
			
			return blank_solution.Substring(0, blank_solution.Length - 1);
		}
	}
	
	/// <summary>
	/// Appends the stored image filename to a fixed base address.
	/// </summary>
	public string PuzzleFacebookImageURL
	{
		get
		{
			return "http://puzzle-images.example/" + m_puzzle_data.facebook_image_filename;
		}
	}
	
	public string SongArtist
	{
		get
		{
			return m_puzzle_data.artist_name;
		}
	}
	
	public float PuzzleTime
	{
		get 
		{
			return m_time_elapsed;
		}
	}
	
	public float IdleTime
	{
		get
		{
			return m_time_idling;
		}
	}
	
	public int CurrentPlatinumImage
	{
		get
		{
			return m_current_platinum_image;
		}
	}
	
	/// <summary>
	/// Both clocks run except in platinum mode with the timer stopped. In platinum mode, once the
	/// time since the last reveal passes the current entry of PLATINUM_IMAGE_REVEAL_TIMES, the next
	/// image is revealed, and the countdown for the following image is passed to PuzzleUIManager.
	/// </summary>
	public void update_total_time(bool is_platinum_mode, bool is_timer_stopped)
	{
		if (!is_platinum_mode || !is_timer_stopped)
		{
			m_time_elapsed += Time.deltaTime;
			m_platinum_time_elapsed += Time.deltaTime;
		}

		if (is_platinum_mode && MathHelper.within(m_current_platinum_image, 0, PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES.Length))
		{
			// check if it is time to reveal the platinum image
			if (m_platinum_time_elapsed > PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES[m_current_platinum_image])
			{
				fire_platinum_puzzle_image_revealed(m_current_platinum_image);
			}
			
			// The reveal above may have moved the index past the last entry, so it is checked
			// again before indexing.
			if (m_current_platinum_image < PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES.Length)
			{
				PuzzleUIManager.Instance.update_platinum_button_timer(PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES[m_current_platinum_image] - m_platinum_time_elapsed, PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES[m_current_platinum_image], m_current_platinum_image);
			}
		}
	}
	
	// this is used by the power unlock next platinum picture power
	public void fire_platinum_event(int index)
	{
		// Reveals the image after m_current_platinum_image while that index is still within the
		// reveal-time table.
		if (MathHelper.within(m_current_platinum_image, 0, PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES.Length))
		{
			fire_platinum_puzzle_image_revealed(m_current_platinum_image);
		}
	}
	
	/// <summary>
	/// Restarts the platinum clock and raises the event with the new image number before storing
	/// it, so handlers that read CurrentPlatinumImage still see the previous value.
	/// </summary>
	private void fire_platinum_puzzle_image_revealed(int index)
	{
		m_platinum_time_elapsed = 0f;
		s_platinum_puzzle_image_revealed(index+1);
		m_current_platinum_image = index + 1;
	}

	/// <summary>
	/// Adds this frame's delta time; load_puzzle and each socket placement reset it.
	/// </summary>
	public void update_idle_timer()
	{
		m_time_idling += Time.deltaTime;
	}
	
	/// <summary>
	/// The unused parameters give this method the signature of
	/// SolutionUIManager.s_button_set_into_socket_event so it can subscribe; the defaults allow a
	/// plain call.
	/// </summary>
	private void reset_idle_timer(UILetterButton unused_button = null, int unused_int = 0)
	{
		m_time_idling = 0f;
	}
	
	/// This class exists to make editing prefabs easier.
	[Serializable]
	public class PuzzleData
	{
		/// <summary>
		/// The arrays start with NUM_PICTURES_PER_PUZZLE entries, and copy_puzzle_data fills them
		/// up to this target length.
		/// </summary>
		public Texture[] picture_references = new Texture[NUM_PICTURES_PER_PUZZLE];
		public string[] credit_strings = new string[NUM_PICTURES_PER_PUZZLE];

		public string facebook_image_filename = string.Empty;
		public string artist_name = string.Empty;
		public string solution = string.Empty;
		
		/// <summary>
		/// Fills credit_strings with empty strings so none start null; picture_references stay null
		/// until assigned.
		/// </summary>
		public PuzzleData()
		{
			for (int i=0; i < credit_strings.Length; ++i)
			{
				credit_strings[i] = string.Empty;
			}
		}
	}
}
