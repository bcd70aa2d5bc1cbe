/*
 * Draws every open flow chart side by side in one scrollable white panel, either at a fixed scale
 * or fitted to the control. Each chart is wrapped in a FlowChartDrawer kept in a list. Adding or
 * removing a chart, changing the scale, opening, or resizing in auto mode runs PositionFlowCharts,
 * which sets each drawer's scale and rectangle, the scroll size and one start-item rectangle per
 * chart. A left click in a chart's column raises StartClicked with that chart's index. Resting the
 * mouse on a start item for the system hover time shows the chart's ProcName in a tooltip, driven
 * by a timer, and a right click opens a scale menu.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// Control used to draw a 'map' view of all the open flow charts.
	/// </summary>
	internal class ScrollableControl_Map : System.Windows.Forms.ScrollableControl
	{
		/// <summary>
		/// Drawers in left-to-right order; a position in this list is the chart index passed to
		/// StartClicked and used for the tooltip text.
		/// </summary>
		private System.Collections.ArrayList				m_alFlowChartControls;
		private System.Windows.Forms.ContextMenuStrip		m_menuMainArea;
		private System.Windows.Forms.ToolStripMenuItem		m_smScale;
		private System.Windows.Forms.ToolStripMenuItem		m_smScaleAuto;
		private System.Windows.Forms.ToolStripMenuItem		m_smScale100;
		private System.Windows.Forms.ToolStripMenuItem		m_smScale80;
		private System.Windows.Forms.ToolStripMenuItem		m_smScale60;
		private System.Windows.Forms.ToolStripMenuItem		m_smScale40;
		private System.Windows.Forms.ToolStripMenuItem		m_smScale20;

		/// <summary>
		/// Zero means auto-fit to the control; any other value is given to every drawer as it is.
		/// </summary>
		private float										m_fScale;
		private StartClickedEventHandler					m_startClickedHandler;
		/// <summary>
		/// Rectangles are in unscrolled pixel coordinates, the same space as each drawer's
		/// m_rectPosOnParent, and are rebuilt on every layout.
		/// </summary>
		private System.Collections.ArrayList				m_alStartRects;

		private System.Windows.Forms.ToolTip				m_tt;
		private System.Windows.Forms.Timer					m_timer;
		/// <summary>
		/// Last mouse position in client coordinates, used to place the tooltip.
		/// </summary>
		private System.Drawing.Point						m_ptMouse;
		/// <summary>
		/// Start rectangle that the pending or shown tooltip belongs to, in unscrolled coordinates.
		/// </summary>
		private System.Drawing.Rectangle					m_rectCurrent;
		/// <summary>
		/// Stays true after the tooltip's own timeout until the mouse leaves m_rectCurrent or the
		/// control, so no new hover timer starts meanwhile.
		/// </summary>
		private bool										m_bShown;
		private int											m_nIndexToShow;


		public ScrollableControl_Map()
		{
			this.BackColor = System.Drawing.Color.White;

			m_alFlowChartControls = new ArrayList();
			// Starts in auto-fit mode.
			m_fScale = 0.0f;

			CreateMainMenu();

			m_alStartRects = new ArrayList();

			m_tt = new ToolTip();
			m_timer = new Timer();
			// The timer stays disabled until the mouse rests over a start rectangle.
			m_timer.Tick	+= new EventHandler(m_timer_Tick);
		}
		
		public float FCScale
		{
			get	{ return m_fScale; }
			// The setter lays the charts out again but does not repaint; m_smScale_Click calls
			// Invalidate afterwards.
			set
			{
				m_fScale = value;
				PositionFlowCharts();
			}
		}

		public void StopAction()
		{
			UnHighlight();
		}

		public void Highlight()
		{
			foreach( FlowChartDrawer fcd in m_alFlowChartControls )
				fcd.Highlight();
		}

		public void UnHighlight()
		{
			foreach( FlowChartDrawer fcd in m_alFlowChartControls )
				fcd.UnHighlight();
		}

		public void DrawErrorItem()
		{
			foreach( FlowChartDrawer fcd in m_alFlowChartControls )
				fcd.DrawErrorItem();
		}

		/// <summary>
		/// The new drawer is appended, so it appears at the right end of the row.
		/// </summary>
		public void AddNewFlowChart( FlowChart fc )
		{
			FlowChartDrawer fcd = new FlowChartDrawer( fc, this );
			m_alFlowChartControls.Add( fcd );
			PositionFlowCharts();
			Invalidate();
		}

		public void RePositionFlowCharts()
		{
			PositionFlowCharts();
			Invalidate();
		}

		public void RemoveFlowChart( FlowChart fc )
		{
			FlowChartDrawer fcd = null;
			foreach( FlowChartDrawer fcd1 in m_alFlowChartControls )
			{
				if( fcd1.m_fcCurrent == fc )
				{
					fcd = fcd1;
					break;
				}
			}
			// Throws when the chart was never added to the map.
			if( fcd == null )
				throw( new Exception("Program bug") );
			m_alFlowChartControls.Remove( fcd );
			PositionFlowCharts();
			Invalidate();
		}

		public void UpdateFlowChart( FlowChart fc )
		{
			FlowChartDrawer fcd = null;
			foreach( FlowChartDrawer fcd1 in m_alFlowChartControls )
			{
				if( fcd1.m_fcCurrent == fc )
				{
					fcd = fcd1;
					break;
				}
			}
			if( fcd == null )
				throw( new Exception("Program bug") );
			// The stored rectangle ignores scrolling, and AutoScrollPosition is zero or negative,
			// so adding it gives client coordinates: a chart at X 500 scrolled 200 to the right is
			// invalidated at X 300.
			System.Drawing.Rectangle rect = fcd.m_rectPosOnParent;
			rect.X += AutoScrollPosition.X;
			rect.Y += AutoScrollPosition.Y;
			Invalidate( rect );
		}
		
		public void ClearAllFlowCharts()
		{
			// Both lists are emptied together so start rectangles stay aligned with drawers.
			m_alFlowChartControls.Clear();
			m_alStartRects.Clear();
			AutoScrollPosition = new Point(0,0);
			Invalidate();
		}
		
		
		public void PostOpen()
		{
			PositionFlowCharts();
			AutoScrollPosition = new Point(0,0);
			Invalidate();			
		}

		/// <summary>
		/// Charts sit in one row at y 0, each starting where the previous one ended; in auto mode a
		/// first pass at scale 1 measures natural sizes before the fitted pass.
		/// </summary>
		private void PositionFlowCharts()
		{
			// Set Scale //

			float fTemp;
			if( m_fScale == 0 )
				fTemp = 1.0f;
			else
				fTemp = m_fScale;

			// Position //

			int nWidth = 0;
			int nHeight = 0;
			foreach( FlowChartDrawer fcd in m_alFlowChartControls )
			{
				fcd.m_fScale = fTemp;
				System.Drawing.Size ss = fcd.GetFlowChartSizeInPixels();
				fcd.m_rectPosOnParent = new Rectangle( new Point(nWidth,0), ss );
				nWidth += ss.Width;
				nHeight = Math.Max( nHeight, ss.Height );
			}

			// Auto Scale //

			if( m_fScale == 0 )
			{
				// Example: a 400 by 300 control and a natural row of 800 by 200 give ratios 0.5
				// and 1.5, so the whole row is drawn at 0.5.
				float fWidthRatio = (float)this.Width / (float)nWidth;
				float fHeightRatio = (float)this.Height / (float)nHeight;
				fTemp = Math.Min( fWidthRatio, fHeightRatio );

				nWidth = 0;
				nHeight = 0;
				foreach( FlowChartDrawer fcd in m_alFlowChartControls )
				{
					fcd.m_fScale = fTemp;
					System.Drawing.Size ss = fcd.GetFlowChartSizeInPixels();
					fcd.m_rectPosOnParent = new Rectangle( new Point(nWidth,0), ss );
					nWidth += ss.Width;
					nHeight = Math.Max( nHeight, ss.Height );
				}

				// In auto mode the scroll width is capped at the control width, so the fitted row
				// does not request horizontal scrolling.
				if( nWidth > Width )
					nWidth = Width;

			}

			// Set Auto Scroll //

			AutoScrollMinSize = new Size( nWidth, nHeight );

			// Calc Start Positions //

			m_alStartRects.Clear();

			// A Graphics is needed for the millimetre-to-pixel translation and is disposed once
			// all start rectangles are built.
			Graphics g = CreateGraphics();

			// Only the first start item of each chart is recorded, so m_alStartRects holds one
			// rectangle per chart, in chart order. A chart without a start item gets an empty
			// rectangle, which no point is in, so an index into this list matches the chart index.
			foreach( FlowChartDrawer fcd in m_alFlowChartControls )
			{
				int nBefore = m_alStartRects.Count;
				foreach( FlowChartItemBase fci in fcd.m_fcCurrent.m_alFCI )
				{
					FlowChartItem_Start fcis = fci as FlowChartItem_Start;
					if( fcis != null )
					{
						float fX2, fY2;
						// GetMaxXandY gives the start item's far corner in millimetres; both
						// corners are translated without the scroll offset to match
						// m_rectPosOnParent.
						fcis.GetMaxXandY(out fX2, out fY2);

						Point ptLoc1 = fcd.DoTranslateMMToPixel_IgnoreAutoScroll( g, fcis.Location );
						Point ptLoc2 = fcd.DoTranslateMMToPixel_IgnoreAutoScroll( g, new PointF(fX2,fY2) );
						Rectangle rect = Rectangle.FromLTRB( ptLoc1.X, ptLoc1.Y, ptLoc2.X, ptLoc2.Y );
						m_alStartRects.Add( rect );
						break;
					}
				}
				if( m_alStartRects.Count == nBefore )
					m_alStartRects.Add( Rectangle.Empty );
			}

			g.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				// The demo note is drawn at the bottom left in client coordinates, unaffected by
				// scrolling.
				if( Program.m_nProgType == Program.ProgType.Demo )
					e.Graphics.DrawString( MT.LU("PAN_MAP_DEMO"), this.Font, Brushes.Black, 0, this.ClientRectangle.Height-this.Font.Height );

				// Translate for AutoScroll //

				Rectangle rect = e.ClipRectangle;
				// Subtracting the non-positive scroll offset moves the clip rectangle into
				// unscrolled coordinates, so only drawers it overlaps are drawn.
				rect.X += -AutoScrollPosition.X;
				rect.Y += -AutoScrollPosition.Y;

				// Draw //

				foreach( FlowChartDrawer fcd  in m_alFlowChartControls )
				{
					if( fcd.m_rectPosOnParent.IntersectsWith( rect ) )
						fcd.DrawFlowChart( e.Graphics, 
							FlowChartDrawer.DrawOptions.None,
							new Size() );
				}

				base.OnPaint (e);
			}
			catch( AccessViolationException )
			{
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// Fixed scales do not depend on the control size, so only auto mode lays out again on
			// resize.
			if( m_fScale == 0 )
				PositionFlowCharts();
			base.OnResize (e);
		}
		

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if( this.ClientRectangle.Contains( e.X, e.Y ) )
			{
				this.Focus();

				Point pt = new Point( e.X, e.Y);

				// Check Right Click //

				if( e.Button ==  MouseButtons.Right )
					ShowMainMenu( pt );

				// Check Left Click On Start Components //

				else if( e.Button == MouseButtons.Left )
					if( m_alFlowChartControls.Count > 0 )
					{
						// Only X is tested because charts form one row; with widths 300 and 200, a
						// click at X 100 while scrolled 250 gives 350 and index 1, anywhere in
						// that column.
						int nX = e.X + -AutoScrollPosition.X;

						int i = 0;
						foreach( FlowChartDrawer fcd in m_alFlowChartControls )
						{
							if( nX >= fcd.m_rectPosOnParent.Left && 
								nX < fcd.m_rectPosOnParent.Right )
							{
								EventArgsGeneralUse e2 = new EventArgsGeneralUse();
								e2.nP0 = i;
								// With no subscriber the click is ignored.
								if( m_startClickedHandler != null )
									m_startClickedHandler( this, e2 );
								break;
							}
							i++;
						}
					}
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Set Point //
			
			m_ptMouse = new Point( e.X, e.Y );
			// Converted to unscrolled coordinates to compare with the start rectangles.
			Point pt = new Point( m_ptMouse.X - AutoScrollPosition.X, m_ptMouse.Y - AutoScrollPosition.Y );

			// Check Shown Point //

			if( m_bShown )
			{
				// Leaving the rectangle hides the tooltip; the hover must start again to show it.
				if( !m_rectCurrent.Contains( pt ) )
				{
					m_tt.Hide( this );
					m_bShown = false;
				}
			}

			// Check Rects //

			else if( !m_timer.Enabled )
			{
				// A timer starts only when none is pending; empty rectangles of charts without a
				// start item never match.
				int i = 0;
				foreach( Rectangle	rect in m_alStartRects )
				{
					if( rect.Contains( pt ) )
					{
						m_nIndexToShow = i;
						m_rectCurrent = rect;
						m_timer.Interval = SystemInformation.MouseHoverTime;
						m_timer.Enabled = true;
						break;
					}
					i++;
				}
			}

			// Turn Off Timer If No Longer In Rect //

			
			else if( !m_rectCurrent.Contains(pt) )
				m_timer.Enabled = false;

			// Base Call //

			base.OnMouseMove (e);
		}

		/// <summary>
		/// Fires once per hover, since the timer is disabled at once.
		/// </summary>
		private void m_timer_Tick(object sender, EventArgs e)
		{
			// Show //

			m_timer.Enabled = false;

			// m_nIndexToShow is an index into m_alStartRects used directly as a chart index; there
			// is one start rectangle per chart in the same order.
			string strInfo = ((FlowChartDrawer)m_alFlowChartControls[m_nIndexToShow]).m_fcCurrent.ProcName;
			Cursor cc = Cursor.Current;
			// Places the tooltip just below the cursor image: with a 32 pixel cursor and hot spot
			// at 0, it appears 32 pixels under the pointer.
			Point pt = new Point( m_ptMouse.X, m_ptMouse.Y + cc.Size.Height - cc.HotSpot.Y );
			// The tooltip is shown for 5000 milliseconds.
			m_tt.Show( strInfo, this, pt, 5000 );

			m_bShown = true;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// Hides the tooltip and allows a new hover on return.
			m_tt.Hide( this );
			m_bShown = false;

			base.OnMouseLeave (e);
		}


		public delegate void StartClickedEventHandler(object sender, EventArgsGeneralUse e );
		/// <summary>
		/// Adding and removing handlers are synchronized on the instance.
		/// </summary>
		public event StartClickedEventHandler StartClicked
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{ m_startClickedHandler += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{ m_startClickedHandler -= value;}
		}

		/// <summary>
		/// All six scale items share one click handler that maps the sender to a scale.
		/// </summary>
		private void CreateMainMenu()
		{
			m_menuMainArea = new ContextMenuStrip();

			m_smScale = new ToolStripMenuItem( MT.LU("PAN_MAP_M1") );
			m_menuMainArea.Items.Add( m_smScale );

			m_smScaleAuto = new ToolStripMenuItem( MT.LU("PAN_MAP_M2") );
			m_smScaleAuto.Click += new EventHandler(m_smScale_Click);
			m_smScale.DropDownItems.Add( m_smScaleAuto );
			m_smScale100 = new ToolStripMenuItem( MT.LU("PAN_MAP_M3") );
			m_smScale100.Click += new EventHandler(m_smScale_Click);
			m_smScale.DropDownItems.Add( m_smScale100 );
			m_smScale80 = new ToolStripMenuItem( MT.LU("PAN_MAP_M4") );
			m_smScale80.Click += new EventHandler(m_smScale_Click);
			m_smScale.DropDownItems.Add( m_smScale80 );
			m_smScale60 = new ToolStripMenuItem( MT.LU("PAN_MAP_M5") );
			m_smScale60.Click += new EventHandler(m_smScale_Click);
			m_smScale.DropDownItems.Add( m_smScale60 );
			m_smScale40 = new ToolStripMenuItem( MT.LU("PAN_MAP_M6") );
			m_smScale40.Click += new EventHandler(m_smScale_Click);
			m_smScale.DropDownItems.Add( m_smScale40 );
			m_smScale20 = new ToolStripMenuItem( MT.LU("PAN_MAP_M7") );
			m_smScale20.Click += new EventHandler(m_smScale_Click);
			m_smScale.DropDownItems.Add( m_smScale20 );
		}
		
		private void ShowMainMenu( Point pt )
		{
			if( m_menuMainArea == null )
				return;

			m_smScaleAuto.Checked = false;
			m_smScale100.Checked = false;
			m_smScale80.Checked = false;
			m_smScale60.Checked = false;
			m_smScale40.Checked = false;
			m_smScale20.Checked = false;
		
			// The check mark goes to the nearest preset by thresholds: 0.65 checks the 60 item,
			// and a non-zero scale below 0.1 checks none.
			if( m_fScale == 0 )
				m_smScaleAuto.Checked = true;
			else if( m_fScale >= 0.9 )
				m_smScale100.Checked = true;
			else if( m_fScale >= 0.7 )
				m_smScale80.Checked = true;
			else if( m_fScale >= 0.5 )
				m_smScale60.Checked = true;
			else if( m_fScale >= 0.3 ) 
				m_smScale40.Checked = true;
			else if( m_fScale >= 0.1 )
				m_smScale20.Checked = true;

			m_menuMainArea.Show( this, pt );

		}

		private void m_smScale_Click(object sender, EventArgs e)
		{
			float fScale = 0.0f; 
			
			// Auto, and any unmatched sender, leaves the scale at zero, which means auto-fit.
			if( sender == m_smScaleAuto )
				fScale = 0.0f;
			else if( sender == m_smScale100 )
				fScale = 1.0f;
			else if( sender == m_smScale80 )
				fScale = 0.8f;
			else if( sender == m_smScale60 )
				fScale = 0.6f;
			else if( sender == m_smScale40 )
				fScale = 0.4f;
			else if( sender == m_smScale20 )
				fScale = 0.2f;

			FCScale = fScale;
			// FCScale has already laid the charts out; this repaints them at the new scale.
			Invalidate();
		}
	}
}
