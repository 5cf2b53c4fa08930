/*
 * A snap-drag page that hands its serialized puzzle-group rows to callers.
 */
using UnityEngine;

public class UIPuzzlePage : UISnapDragPage
{
	[SerializeField]
	private PuzzleGroupRowUI[] m_page_rows = null;

	public PuzzleGroupRowUI[] PuzzleGroupRows
	{
		get{ return m_page_rows; }
	}
}
