/*
 * An internal class used to display the current Procedure in Text/Pseudocode format
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

using VelnoRa;
using JalreNex;

using ShockwaveFlashObjects;

namespace Go
{
	/// <summary>
	/// Shows a flow chart as numbered pseudocode lines in a scrolling panel. The static
	/// GenerateFCText walks the chart's items from the Start item into a list of TextInfo lines.
	/// Decision branches and revisited items become GoTo lines whose target line numbers are
	/// patched in at the end. Draw and DrawItem paint such a list as one font-height row per entry.
	/// An instance holds the chart on show, sizes its scroll area from that chart's m_alText, and
	/// repaints rows with error, running, selected or white backgrounds. Clicks are mapped to a row
	/// and reported through SelectionChanged, and a context menu switches the shared text font
	/// between three sizes.
	/// </summary>
	public class ScrollableControl_Procedure : ScrollableControl
	{
		// We need just one line number for the very few routines that need it.
		static private int m_nLineNumber;

		/// <summary>
		/// Static, so shared by every instance; GenerateFCText clears both at its start. The first
		/// holds the non-text items not yet emitted, and the second is a queue of decision
		/// second-branch targets waiting to be walked.
		/// </summary>
		static private ArrayList m_alUnPointedTo = new ArrayList();
		static private ArrayList m_alDecisionGotos = new ArrayList();

		/// <summary>
		/// Chart whose m_alText is shown; null makes painting, sizing and click handling do
		/// nothing.
		/// </summary>
		private FlowChart m_fcCurrent;
		
		/// <summary>
		/// Whole-point font size, rounded in FontPitch.
		/// </summary>
		private int m_nFontPitch;

		private ContextMenuStrip m_menuMainArea;
		private ToolStripMenuItem m_smFontSize;
		private ToolStripMenuItem m_sm8Pitch;
		private ToolStripMenuItem m_sm10Pitch;
		private ToolStripMenuItem m_sm12Pitch;

		public delegate void delEH_GenUse(object sender, EventArgsGeneralUse e);
		
		
		/// <summary>
		/// Raised on a left click with the clicked row's item, or null below the last row; the
		/// control does not change the selection itself.
		/// </summary>
		public event delEH_GenUse SelectionChanged;

		// draws on the Graphics object falling into rectOn
		public static void Draw(FlowChart fcThis, Graphics g, Rectangle rectOn)
		{
			if (fcThis == null)
				return;

			int nLineNumber = 0;

			// The three widths give the x positions of the columns: the breakpoint "B" after a
			// three-digit line number, plain text after that, and indented text further in.
			SizeF sizeToBreak = g.MeasureString("000 ", DS.m_fontText);
			SizeF sizeToText = g.MeasureString("000 B ", DS.m_fontText);
			SizeF sizeToIndent = g.MeasureString("000 B XXXX", DS.m_fontText);

			SolidBrush solBrush;

			float xPos;

			// Rows are placed by list position, not by m_nLineNumber. GenerateFCText numbers lines
			// in the order it adds them, starting at 1, so row i shows number i+1.
			foreach (FlowChart.TextInfo ti in fcThis.m_alText)
			{
				solBrush = new SolidBrush(ScrollableControl_Procedure.GetBackColour(fcThis, ti.m_fcibThis));
				g.FillRectangle(solBrush, new Rectangle(0, (nLineNumber * DS.m_fontText.Height), rectOn.Width, DS.m_fontText.Height));
				solBrush.Dispose();

				g.DrawString(ti.m_nLineNumber.ToString(), DS.m_fontText, Brushes.Black, 0.0f, nLineNumber * DS.m_fontText.Height);

				if (ti.m_fcibThis != null && ti.m_fcibThis.BreakPointSet)
				{
					g.DrawString("B", DS.m_fontText, Brushes.Black, sizeToBreak.Width, nLineNumber * DS.m_fontText.Height);
				}

				if (ti.m_bIndent)
				{
					// Do some indenting
					xPos = sizeToIndent.Width;
				}
				else
				{
					xPos = sizeToText.Width;
				}

				// Italic lines, which come from chains outside the main Start path, are drawn in
				// red.
				if (ti.m_bItalic)
					g.DrawString(ti.m_str, DS.m_fontTextItalic, Brushes.Red, xPos, nLineNumber * DS.m_fontText.Height);
				else
					g.DrawString(ti.m_str, DS.m_fontText, Brushes.Black, xPos, nLineNumber * DS.m_fontText.Height);
				nLineNumber++;
			}
		}

		/// <summary>
		/// Picks a row background in priority order: error item, then an item that any control
		/// thread is currently on (only while no error is set), then a selected item, else white.
		/// Rows without an item, such as END, are always white.
		/// </summary>
		private static Color GetBackColour(FlowChart fcThis, FlowChartItemBase fcib)
		{
			if (fcib == null)
				return Color.White;

			FlowChartItemBase.FCIBackground fciBack;

			if (fcib == DS.m_ftiErrorPtr)
				fciBack = FlowChartItemBase.FCIBackground.Error;
			else
			{
				bool bRunning = false;
				foreach (ControlThread ct in DS.m_alControlThreads)
				{
					if (ct.CurrentItem == fcib)
					{
						bRunning = true;
						break;
					}
				}

				if (bRunning && DS.m_ftiErrorPtr == null)
					fciBack = FlowChartItemBase.FCIBackground.Running;
				else if (fcThis.m_alSelectedFCItems.Contains(fcib))
					fciBack = FlowChartItemBase.FCIBackground.Selected;
				else
					fciBack = FlowChartItemBase.FCIBackground.Normal;
			}

			switch (fciBack)
			{
				case FlowChartItemBase.FCIBackground.Error:
					return DS.m_colSymbolError;

				case FlowChartItemBase.FCIBackground.Normal:
					return Color.White;


				case FlowChartItemBase.FCIBackground.Running:
					return DS.m_colSymbolRunning;


				case FlowChartItemBase.FCIBackground.Selected:
					return DS.m_colSymbolSelected;

			}
			return Color.White;
		}
		/// <summary>
		/// Builds the pseudocode into alTarget. The chain from the Start item is written first,
		/// then its queued decision branches, then "END". After that, each group of items still
		/// unreached gets a blank line and is written in italics. Finally the FIXUP and GIXUP
		/// placeholders are replaced with real line numbers.
		/// </summary>
		public static void GenerateFCText(FlowChart fcThis, ArrayList alTarget)
		{
			m_alUnPointedTo.Clear();
			m_alDecisionGotos.Clear();

			int nStartItem = 0;
			int nCount = 0;

			Type t;

			// First I need to collect up all the non points-toed-to items...
			foreach (FlowChartItemBase fcib in fcThis.m_alFCI)
			{
				t = fcib.GetType();
				// Text items are comments on the chart and never become lines. If there is no
				// Start item, nStartItem stays 0 and the first non-text item is used; with
				// several, the last one wins.
				if (t != typeof(FlowChartItem_Text))
				{
					m_alUnPointedTo.Add(fcib);
					if (t == typeof(FlowChartItem_Start))
					{
						nStartItem = nCount;
					}
					nCount++;
				}
			}

			alTarget.Clear();
			m_nLineNumber = 1;

			GenerateFCText_SmallChain(fcThis, alTarget, (FlowChartItemBase)m_alUnPointedTo[nStartItem], false);

			// Walking a branch can queue more branches, so this runs until the queue is empty. A
			// queued null or an already written item adds nothing.
			while (m_alDecisionGotos.Count > 0)
			{
				GenerateFCText_SmallChain(fcThis, alTarget, (FlowChartItemBase)m_alDecisionGotos[0], false);
				m_alDecisionGotos.RemoveAt(0);
			}

			FlowChart.TextInfo ti = new FlowChart.TextInfo("END", m_nLineNumber++, false, false, null);
			alTarget.Add(ti);

			FlowChart.TextInfo txti;
			FlowChartItemBase fcibA;
			bool bFound;

			while (m_alUnPointedTo.Count > 0)
			{
				// This could be a procedure break


				txti = new FlowChart.TextInfo("", m_nLineNumber++, false, false, null);
				alTarget.Add(txti);

				fcibA = null;
				// Prefers a remaining item that no item's next links point to, so a detached group
				// is written from its head. If every one is pointed to, as in a loop, the first
				// remaining item is used. The loop ends because the chosen item has not been
				// written yet, so SmallChain writes it and removes it.
				foreach (FlowChartItemBase fcibB in m_alUnPointedTo)
				{
					bFound = false;
					foreach (FlowChartItemBase fcibC in fcThis.m_alFCI)
					{
						if (fcibC.m_fcibNext1 == fcibB || fcibC.m_fcibNext2 == fcibB)
						{
							bFound = true;
							break;
						}
					}
					if (!bFound)
					{
						// We have found one that is not pointed to by anything
						fcibA = fcibB;
						break;
					}
				}
				if (fcibA == null)
				{
					fcibA = (FlowChartItemBase)m_alUnPointedTo[0];
				}

				GenerateFCText_SmallChain(fcThis, alTarget, fcibA, true);

				while (m_alDecisionGotos.Count > 0)
				{
					GenerateFCText_SmallChain(fcThis, alTarget, (FlowChartItemBase)m_alDecisionGotos[0], true);
					m_alDecisionGotos.RemoveAt(0);
				}
			}
			// fix the fixups

			foreach (FlowChart.TextInfo ti2 in alTarget)
			{
				nCount = ti2.m_str.IndexOf("FIXUP");
				if (nCount > 0)
				{
					
					foreach (FlowChart.TextInfo ti3 in alTarget)
					{
						if (ti3.m_fcibThis == ti2.m_fcibFixUpGoto)
						{
							ti2.m_str = ti2.m_str.Substring(0, nCount) + ti3.m_nLineNumber.ToString() + " " + ti2.m_str.Substring(nCount + 5);
							break;
						}
					}
				}
				nCount = ti2.m_str.IndexOf("GIXUP");
				if (nCount > 0)
				{
					foreach (FlowChart.TextInfo ti4 in alTarget)
					{
						if (ti4.m_fcibThis == ti2.m_fcibFixUpGoto2)
						{
							ti2.m_str = ti2.m_str.Substring(0, nCount) + ti4.m_nLineNumber.ToString() + " " + ti2.m_str.Substring(nCount + 5);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows m_fcibNext1 from fcibStart, adding one line per item and removing each from
		/// m_alUnPointedTo. It stops at null or at an item already written; if that item is not the
		/// first one visited, a "GoTo FIXUP" line pointing at it is added.
		/// </summary>
		public static void GenerateFCText_SmallChain(FlowChart fcThis, ArrayList alTarget, FlowChartItemBase fcibStart, bool bItalic)
		{
			FlowChartItemBase fcib;
			FlowChartItemBase fcibNext;
			FlowChart.TextInfo txti;

			bool bFirst = true;
			
			fcibNext = fcibStart;
			while (fcibNext != null)
			{
				foreach (FlowChart.TextInfo ti in alTarget)
				{
					if (ti.m_fcibThis == fcibNext)
					{
						// We have met something we have done before
						if (!bFirst)
						{
							FlowChart.TextInfo txtiF = new FlowChart.TextInfo("GoTo FIXUP", m_nLineNumber++, bItalic, true, null);
							txtiF.m_fcibFixUpGoto = fcibNext;
							alTarget.Add(txtiF);
						}
						return;
					}
				}
				fcib = fcibNext;
				// The Start item is built with the flag after bItalic set to false, unlike every
				// other item.
				if (fcib.GetType() != typeof(FlowChartItem_Start))
				{
					txti = new FlowChart.TextInfo(fcib.GetProcedureString(), m_nLineNumber++, bItalic, true, fcib);
					alTarget.Add(txti);
				}
				else
				{
					txti = new FlowChart.TextInfo(fcib.GetProcedureString(), m_nLineNumber++, bItalic, false, fcib);
					alTarget.Add(txti);
				}

				if (fcib.GetType() == typeof(FlowChartItem_Decision))
				{
					FlowChartItem_Decision fcibD = fcib as FlowChartItem_Decision;

					fcibNext = fcib.m_fcibNext1;
					FlowChartItemBase fcibNext2 = fcib.m_fcibNext2;

					// With m_bSwitchYN false, both exits are written, as "GoTo" the first and
					// "else GoTo" the second. Otherwise only the second exit is written as "GoTo".
					// In both cases the walk goes on down the first exit and the second is queued.
					if (fcibD.m_parameters.m_bSwitchYN == false)
					{
						if (fcibNext != null)
						{
							txti.m_fcibFixUpGoto = fcibNext;
							txti.m_str += " GoTo FIXUP";
						}
						if (fcibNext2 != null)
						{
							txti.m_fcibFixUpGoto2 = fcibNext2;
							txti.m_str += " else GoTo GIXUP";
						}
					}
					else
					{
						if (fcibNext2 != null)
						{
							txti.m_fcibFixUpGoto = fcibNext2;
							txti.m_str += " GoTo FIXUP";
						}
					}
					m_alDecisionGotos.Add(fcibNext2);
				}
				else
				{
					fcibNext = fcib.m_fcibNext1;
				}

				m_alUnPointedTo.Remove(fcib);
				bFirst = false;
			}
		}

		public ScrollableControl_Procedure()
		{
			BackColor = System.Drawing.Color.White;
			CreateMainMenu();

			FontPitch = 10;
		}

		public float FontPitch
		{
			get
			{
				return m_nFontPitch;
			}
			set
			{
				// Rounds to the nearest whole size: 9.6 becomes (int)10.1, which is 10. The new
				// fonts go into DS, so every reader of DS.m_fontText sees the change.
				m_nFontPitch = (int)(value + 0.5f);
				DS.m_fontText = new Font(this.Font.FontFamily, m_nFontPitch);
				DS.m_fontTextItalic = new Font(this.Font.FontFamily, m_nFontPitch, System.Drawing.FontStyle.Italic);
			}
		}

		public void PointToNewProcedure(FlowChart fcNew)
		{
			if (m_fcCurrent == fcNew)
				return;
			m_fcCurrent = fcNew;

			UpdateFlowChart();
		}

		/// <summary>
		/// Does not rebuild m_alText. It sets the scroll extent to the widest line measured with
		/// the full indent prefix, by rows times font height, then repaints.
		/// </summary>
		public void UpdateFlowChart()
		{
			if (m_fcCurrent == null)
				return;

			Graphics g = CreateGraphics();
			int nLargest = 0;
			int nTemp;

			foreach (FlowChart.TextInfo ti in m_fcCurrent.m_alText)
			{
				nTemp = (int)System.Math.Round(g.MeasureString("000 B XXXX" + ti.m_str, DS.m_fontText).Width, MidpointRounding.AwayFromZero);
				nLargest = System.Math.Max(nLargest, nTemp);
			}
			int nHeight = DS.m_fontText.Height * m_fcCurrent.m_alText.Count;

			g.Dispose();

			AutoScrollMinSize = new Size(nLargest, nHeight);

			Invalidate();
		}

		/// <summary>
		/// With a selection, repainting shows it; otherwise only the running rows are redrawn in
		/// white.
		/// </summary>
		public void StopAction()
		{
			if (m_fcCurrent.m_alSelectedFCItems.Count > 0)
			{
				this.Invalidate();
			}
			else
			{
				UnHighlight();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			try
			{
				// Must run before drawing so rows move with the scroll position.
				DoTransformInCommonWay(g);

				Rectangle rectOn = new Rectangle(
					0,
					0,
					System.Math.Max(AutoScrollMinSize.Width, this.ClientRectangle.Width),
					System.Math.Max(AutoScrollMinSize.Height, this.ClientRectangle.Height));

				Draw(m_fcCurrent, g, rectOn);
			}
			catch (AccessViolationException)
			{
			}
		}


		public void Highlight()
		{
			CommonHighlight(true);
		}
		public void UnHighlight()
		{
			CommonHighlight(false);
		}
		/// <summary>
		/// Redraws only the rows of items that control threads are on and that belong to this
		/// chart, straight onto the control, without a full repaint.
		/// </summary>
		private void CommonHighlight(bool bHighlight)
		{
			FlowChartItemBase fcib;

			Graphics g;
			Rectangle rectOn;
			Color col;

			foreach (ControlThread ct in DS.m_alControlThreads)
			{
				fcib = ct.CurrentItem;

				if (m_fcCurrent.m_alFCI.Contains(fcib))
				{
					g = CreateGraphics();
					DoTransformInCommonWay(g);

					rectOn = new Rectangle(
						0,
						0,
						System.Math.Max(AutoScrollMinSize.Width, this.ClientRectangle.Width),
						System.Math.Max(AutoScrollMinSize.Height, this.ClientRectangle.Height));

					if (bHighlight)
						col = DS.m_colSymbolRunning;
					else
						col = Color.White;

					DrawItem(fcib, g, rectOn, col);

					g.Dispose();
				}
			}
		}

		public void DrawErrorItem()
		{
			if (!m_fcCurrent.m_alFCI.Contains(DS.m_ftiErrorPtr))
				return;

			Graphics g = CreateGraphics();
			DoTransformInCommonWay(g);

			Rectangle rectOn = new Rectangle(
				0,
				0,
				System.Math.Max(AutoScrollMinSize.Width, this.ClientRectangle.Width),
				System.Math.Max(AutoScrollMinSize.Height, this.ClientRectangle.Height));

			DrawItem(DS.m_ftiErrorPtr, g, rectOn, DS.m_colSymbolError);

			g.Dispose();
		}

		/// <summary>
		/// Repaints one item's row with the given background, using the same layout as Draw. The
		/// row index is the item's position in m_alText.
		/// </summary>
		private void DrawItem(FlowChartItemBase fcib, Graphics g, Rectangle rectOn, Color col)
		{
			int nLineNumber = 0;

			SizeF sizeToBreak = g.MeasureString("000 ", DS.m_fontText);
			SizeF sizeToText = g.MeasureString("000 B ", DS.m_fontText);
			SizeF sizeToIndent = g.MeasureString("000 B XXXX", DS.m_fontText);

			FlowChart.TextInfo ti2 = null;
			foreach (FlowChart.TextInfo ti in m_fcCurrent.m_alText)
			{
				if (ti.m_fcibThis == fcib)
				{
					ti2 = ti;
					break;
				}
				nLineNumber++;
			}

			SolidBrush solBrush = new SolidBrush(col);
			g.FillRectangle(solBrush, new Rectangle(0, (nLineNumber * DS.m_fontText.Height), rectOn.Width, DS.m_fontText.Height));
			solBrush.Dispose();

			g.DrawString(ti2.m_nLineNumber.ToString(), DS.m_fontText, Brushes.Black, 0.0f, nLineNumber * DS.m_fontText.Height);

			if (ti2.m_fcibThis != null && ti2.m_fcibThis.BreakPointSet)
			{
				g.DrawString("B", DS.m_fontText, Brushes.Black, sizeToBreak.Width, nLineNumber * DS.m_fontText.Height);
			}

			float xPos;
			if (ti2.m_bIndent)
			{
				// Do some indenting
				xPos = sizeToIndent.Width;
			}
			else
			{
				xPos = sizeToText.Width;
			}
			if (ti2.m_bItalic)
				g.DrawString(ti2.m_str, DS.m_fontTextItalic, Brushes.Red, xPos, nLineNumber * DS.m_fontText.Height);
			else
				g.DrawString(ti2.m_str, DS.m_fontText, Brushes.Black, xPos, nLineNumber * DS.m_fontText.Height);
		}


		public void DoTransformInCommonWay(Graphics g)
		{
			// AutoScrollPosition is negative when scrolled: scrolled 40 pixels down gives Y = -40,
			// so content is drawn 40 pixels higher.
			g.ResetTransform();
			g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
		}


		protected override void OnMouseDown(MouseEventArgs e)
		{
			Point ptMouseDown;
			if (this.ClientRectangle.Contains(e.X, e.Y))
			{
				this.Focus();
				ptMouseDown = new Point(e.X, e.Y);

				if (e.Button == MouseButtons.Right)
				{
					ShowMainMenu(ptMouseDown);
				}
				else
				{
					MouseDown_SelectItem(ptMouseDown);
				}
			}
			base.OnMouseDown(e);
		}

		private void MouseDown_SelectItem(Point ptMouseDown)
		{
			if (m_fcCurrent == null)
				return;

			// Turns a client point into a content point. At y = 10, scrolled by -40, it becomes
			// 50; with a 15-pixel font that is row 50/15 = 3.
			ptMouseDown = new Point(ptMouseDown.X - AutoScrollPosition.X, ptMouseDown.Y - AutoScrollPosition.Y);

			int nLineNumber = ptMouseDown.Y / DS.m_fontText.Height;

			FlowChartItemBase fcib;
			if (nLineNumber >= m_fcCurrent.m_alText.Count)
				fcib = null;
			else
				fcib = (m_fcCurrent.m_alText[nLineNumber] as FlowChart.TextInfo).m_fcibThis;

			EventArgsGeneralUse e = new EventArgsGeneralUse();
			e.fcib = fcib;
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}
		private void CreateMainMenu()
		{
			m_menuMainArea = new ContextMenuStrip();

			m_smFontSize = new ToolStripMenuItem(MT.LU("PAN_TEXTVIEW_M1"));
			m_menuMainArea.Items.Add(m_smFontSize);

			m_sm8Pitch = new ToolStripMenuItem(MT.LU("PAN_TEXTVIEW_M2"));
			m_sm8Pitch.Click += new EventHandler(m_smFontSize_Click);
			m_smFontSize.DropDownItems.Add(m_sm8Pitch);

			m_sm10Pitch = new ToolStripMenuItem(MT.LU("PAN_TEXTVIEW_M3"));
			m_sm10Pitch.Click += new EventHandler(m_smFontSize_Click);
			m_smFontSize.DropDownItems.Add(m_sm10Pitch);

			m_sm12Pitch = new ToolStripMenuItem(MT.LU("PAN_TEXTVIEW_M4"));
			m_sm12Pitch.Click += new EventHandler(m_smFontSize_Click);
			m_smFontSize.DropDownItems.Add(m_sm12Pitch);
		}

		private void ShowMainMenu(Point pt)
		{
			if (m_menuMainArea == null)
				return;

			m_sm8Pitch.Checked = false;
			m_sm10Pitch.Checked = false;
			m_sm12Pitch.Checked = false;

			// Ticks the entry for the current size range: below 10 is 8, below 12 is 10, below 14
			// is 12. Sizes of 14 or more tick nothing.
			if (m_nFontPitch < 10)
				m_sm8Pitch.Checked = true;
			else if (m_nFontPitch < 12)
				m_sm10Pitch.Checked = true;
			else if (m_nFontPitch < 14)
				m_sm12Pitch.Checked = true;

			m_menuMainArea.Show(this, pt);
		}

		private void m_smFontSize_Click(object sender, EventArgs e)
		{
			if (sender == m_sm8Pitch)
				FontPitch = 8;
			else if (sender == m_sm10Pitch)
				FontPitch = 10;
			else if (sender == m_sm12Pitch)
				FontPitch = 12;
			// Needed because the new font changes line widths and heights, so the scroll size must
			// be measured again.
			UpdateFlowChart();
		}
	}
}
