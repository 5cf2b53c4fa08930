/*
 * Turns a UIScrollView into a horizontal pager that snaps to pages spaced m_page_offset apart,
 * drives page-indicator dots, and recycles a small pool of page objects as the user moves. Drags,
 * buttons and direct calls all end in go_to_page, which springs the panel and renumbers pool pages
 * through update_pages_loaded. refresh then moves the active dot and raises
 * s_drag_panel_ui_page_changed with (on first page, on last page). Start records the origin and
 * hooks the scroll view, so it must run before drags are handled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent( typeof( UIScrollView ) )]
public class UISnapDragPanel : MonoBehaviour 
{
	[SerializeField]
	private UIActionButton m_last_page_button = null;
	[SerializeField]
	private UIActionButton m_next_page_button = null;
	[SerializeField]
	private GameObject m_page_indicator_prefab = null;
	[SerializeField]
	private GameObject m_active_indicator = null;
	[SerializeField]
	private UIGrid m_page_indicator_grid = null;
	[SerializeField]
	private UIScrollView m_draggable_panel = null;
	private Transform m_draggable_panel_transform;

	/// <summary>
	/// Local distance between neighbouring pages; it converts panel displacement into page units
	/// and places recycled pages at page * offset.
	/// </summary>
	[SerializeField]
	private float m_page_offset = 700.0f;
	[SerializeField]
	private float m_page_y_position = -250.0f;	// Y position when reordering children
	[SerializeField]
	private float m_next_page_drag_threshold = 0.2f; // this is the percentage that we need to drag the whole page before snapping to it.
	[SerializeField]
	private bool m_loop_around = true;

	private List<GameObject> m_page_indicators = new List<GameObject>();
	/// <summary>
	/// Panel position recorded in Start that stands for page 0; page n is reached by moving n *
	/// m_page_offset to the left of it.
	/// </summary>
	private Vector3 m_first_page_local_position = Vector3.zero;
	private int m_page = 0;
	private int m_total_pages = 3;

	/// <summary>
	/// Raised after a pool page is renumbered and moved, so listeners can refill it.
	/// </summary>
	public event System.Action<UISnapDragPage> m_page_reordered_event;	

	#region Properties

	public UISnapDragPage[] SnapDragPages
	{
		get;
		set;
	}

	public UIScrollView DraggablePanel
	{
		get{ return m_draggable_panel; }
	}

	public float PageOffset
	{
		get{ return m_page_offset; }
	}

	public int CurrentPage
	{
		get{ return m_page; }
	}

	#endregion

	#region Static Methods

	public static Action<bool, bool> s_drag_panel_ui_page_changed = null;

	#endregion

	public void refresh()
	{
		if( !gameObject.activeSelf )
		{
			return;
		}
			
		if( m_page_indicators.Count > 1 )
		{
			// The marker moves only when at least two dots exist, and m_page must index into
			// m_page_indicators.
			m_active_indicator.transform.position = m_page_indicators[m_page].transform.position;
		}

		if( m_active_indicator != null )
		{
			m_active_indicator.SetActive( NumTotalPages > 1 );
		}

		if( s_drag_panel_ui_page_changed != null )
		{
			s_drag_panel_ui_page_changed( CurrentPage == 0, CurrentPage == NumTotalPages-1 );
		}
	}

	private void OnEnable()
	{
		show_indicators(true);
		refresh();
	}

	/// <summary>
	/// Page numbers assigned to pool pages. Start seeds 0, 1 and 2, and update_pages_loaded only
	/// replaces entries, so the count stays at three.
	/// </summary>
	private List<int> m_pages_currently_loaded = new List<int>();

	private void Start()
	{
		m_first_page_local_position = transform.localPosition;

		m_pages_currently_loaded.Add(0);
		m_pages_currently_loaded.Add(1);
		m_pages_currently_loaded.Add(2);

		if( m_draggable_panel == null )
		{
			m_draggable_panel = gameObject.GetComponent<UIScrollView>();
		}

		if( m_draggable_panel != null )
		{
			m_draggable_panel_transform = m_draggable_panel.transform;
			m_draggable_panel.onDragFinished = (UIScrollView.OnDragNotification)System.Delegate.Combine(m_draggable_panel.onDragFinished, new UIScrollView.OnDragNotification(this.on_drag_finished));
			// Zero momentum stops the panel coasting after release, leaving on_drag_finished to
			// choose the snap target.
			m_draggable_panel.momentumAmount = 0.0f;

			if( m_last_page_button )
			{
				m_last_page_button.m_button_clicked_event += last_page;
			}
			if( m_next_page_button )
			{
				m_next_page_button.m_button_clicked_event += next_page;
			}
		}
	}

	public int NumTotalPages
	{
		set
		{
			int old_total = m_total_pages;
			m_total_pages = value;

			// Dots for the new total exist before check_final_page compares against the old total.
			setup_page_indicators();
			check_final_page( old_total );

			show_indicators( m_total_pages > 1 );
		}
		get{ return m_total_pages; }
	}

	public void show_indicators(bool show) 
	{
		if( !gameObject.activeInHierarchy || m_page_indicator_grid == null )
		{
			return;
		}

		int count = 0;
		foreach( Transform indicator in m_page_indicator_grid.transform )
		{
			indicator.gameObject.SetActive( count++ < NumTotalPages && NumTotalPages > 1 );
		}

		// Centres the dots by shifting the grid left by half its width; with cellWidth 40 and 5
		// pages it sits at x = -100.
		m_page_indicator_grid.transform.localPosition = new Vector3( m_page_indicator_grid.cellWidth * NumTotalPages * -0.5f, m_page_indicator_grid.transform.localPosition.y, m_page_indicator_grid.transform.localPosition.z );
		m_page_indicator_grid.Reposition();

		refresh();
	}

	private void setup_page_indicators() 
	{
		// setup the page indicators, see if we have a prefab to instaniate, otherwise, just get the existing page indicators 
		if( m_page_indicator_prefab != null && m_page_indicator_grid != null )
		{
			// Creates only the missing dots, so lowering the total leaves extra dots, which
			// show_indicators then hides.
			for( int i = m_page_indicators.Count ; i < m_total_pages ; i++ )
			{
				GameObject page_indicator = (GameObject)GameObject.Instantiate( m_page_indicator_prefab );
				page_indicator.transform.parent = m_page_indicator_grid.transform;
				page_indicator.transform.localScale = Vector3.one;
				m_page_indicators.Add( page_indicator );
			}

			// reposition the trays page indicators
			m_page_indicator_grid.transform.localPosition = new Vector3( m_page_indicator_grid.cellWidth * m_total_pages * -0.5f, m_page_indicator_grid.transform.localPosition.y, m_page_indicator_grid.transform.localPosition.z );
			m_page_indicator_grid.Reposition( );
			m_page_indicator_grid.onReposition = refresh;
		}
		else if( m_page_indicator_grid != null )
		{
			foreach( Transform indicator in m_page_indicator_grid.transform )
			{
				m_page_indicators.Add( indicator.gameObject );
			}
		}
	}

	private void on_drag_finished() 
	{
		// Converts displacement into pages. Dragging from page 1 to 1.3 gives a positive sign and
		// a fraction of 0.3, above the 0.2 threshold, so it ceils to 2. Dragging back to 0.85
		// needs a fraction above 0.8, so 0.85 ceils to 1 and the page stays put, while 0.75 floors
		// to 0.
		float drag_percentage = (m_first_page_local_position.x - m_draggable_panel_transform.localPosition.x) / m_page_offset;
		float sign = Mathf.Sign( drag_percentage - m_page );
		float frac_value = drag_percentage - Mathf.Floor( drag_percentage );
		int new_page = 0;

		// check if we need to chang pages
		if( (sign > 0.0f && frac_value > m_next_page_drag_threshold) || (sign < 0.0f && frac_value > 1.0f-m_next_page_drag_threshold) )
		{
			new_page = Mathf.CeilToInt( drag_percentage );
		}
		else
		{
			new_page = Mathf.FloorToInt( drag_percentage );
		}

		// Whatever the drag distance, the result moves at most one page; an unchanged page springs
		// the panel back into place.
		if( new_page < m_page )
		{
			go_to_page(m_page-1);
		}
		else if( new_page > m_page )
		{
			go_to_page(m_page+1);
		}
		else
		{
			go_to_page(m_page);
		}
	}

	public void next_page(UIActionButton unused = null)
	{
		if( !gameObject.activeInHierarchy )
		{
			return;
		}

		if( m_page < m_total_pages - 1 )
		{
			go_to_page( m_page+1 );
		}
		else if( m_loop_around )
		{
			go_to_page( 0 );
		}
	}
	
	public void last_page(UIActionButton unused = null)
	{
		if( !gameObject.activeInHierarchy )
		{
			return;
		}

		if( m_page > 0 )
		{
			go_to_page( m_page-1 );
		}
		else if( m_loop_around )
		{
			go_to_page( m_total_pages - 1 );
		}
	}

	public void go_to_page( int page_number )
	{
		int former_page = m_page;
		m_page = Mathf.Clamp( page_number, 0, m_total_pages-1 );
		// Springs toward the clamped page's position with strength 13 and calls refresh when it
		// arrives.
		SpringPanel.Begin( m_draggable_panel.gameObject, m_first_page_local_position + Vector3.left * (m_page_offset * m_page), 13.0f, refresh );

		// The page one step beyond the new page in the direction of travel: going from 3 to 4
		// gives 5, and from 3 to 2 gives 1.
		int next_page = 2 * m_page - former_page;
		if( Mathf.Abs( m_page - former_page ) > 1 )
		{
			int loaded_count = m_pages_currently_loaded.Count;
			// A jump rebuilds the pool around the target. With 10 pages and {7, 8, 9} loaded,
			// going to 0 gives first = 0, so 7, 8 and 9 are recycled into 0, 1 and 2.
			int first = Mathf.Max( 0, Mathf.Min( m_page - 1, m_total_pages - loaded_count ) );
			List<int> unneeded = m_pages_currently_loaded.FindAll( loaded => loaded < first || loaded >= first + loaded_count );
			for( int p = first, j = 0 ; p < first + loaded_count && j < unneeded.Count ; p++ )
			{
				if( !m_pages_currently_loaded.Contains( p ) )
				{
					update_pages_loaded( unneeded[j++], p );
				}
			}
		}
		else if( MathHelper.within( next_page, 0, m_total_pages ) && !m_pages_currently_loaded.Contains( next_page ) )
		{
			// On a single step, the page behind the former page is recycled into next_page, so
			// moving from 3 to 4 turns page 2 into page 5.
			int previous_page = 2 * former_page - m_page;					
			update_pages_loaded( previous_page,	next_page );
		}		
	}

	private void check_final_page(int previous_total)
	{
		// When pages are added while the old last page is showing, the page two back is recycled
		// into the page after the current one. With 3 pages, page 2 showing and the total growing
		// to 5, page 0 becomes page 3.
		if( NumTotalPages > previous_total && m_page == previous_total - 1 )
		{
			if( m_page - 2 >= 0 )
			{
				update_pages_loaded( m_page-2, m_page+1 );
			}
		}
	}

	private void update_pages_loaded(int previous_page, int next_page)
	{		
		// Without SnapDragPages nothing changes, not even m_pages_currently_loaded.
		if( SnapDragPages == null )
		{
			return;
		}

		for( int i = 0 ; i < m_pages_currently_loaded.Count ; i++ )
		{
			if( m_pages_currently_loaded[i] == previous_page )
			{
				m_pages_currently_loaded[i] = next_page;
				break;
			}
		}

		for( int i = 0 ; i < SnapDragPages.Length ; i++ )
		{
			if( SnapDragPages[i].PageNumber == previous_page )
			{
				SnapDragPages[i].PageNumber = next_page;			
				// Only the first page numbered previous_page is moved, to x = next_page *
				// m_page_offset at m_page_y_position.
				SnapDragPages[i].transform.localPosition = new Vector3( next_page*m_page_offset, m_page_y_position );

				if( m_page_reordered_event != null )
				{
					m_page_reordered_event( SnapDragPages[i] );
				}
				break;
			}
		}
	}
}
