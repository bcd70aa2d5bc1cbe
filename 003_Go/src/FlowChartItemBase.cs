/*
 * Base type for every flow-chart item. It holds a rounded world-unit location, a separate
 * device-pixel location used only for XOR rubber-band drawing, two outgoing links and a breakpoint
 * flag. The static StartXOR and StopXOR calls share one captured control, device context and pen
 * across all items. StartXOR must run before any DrawXORSelf call, and each StartXOR must be
 * paired with a StopXOR. Loading is two-phase: SetLoadString in subclasses stores link indices,
 * and FixupLinks turns them into references once the item list is complete. Drawing, hit-testing,
 * saving and compiling are empty defaults for subclasses to override, and DeepClone throws unless
 * overridden.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalreNex;
using System.Windows.Forms;
using VelnoRa;
using System.Collections;

namespace Go
{
	///********************************************************************************
	public class FlowChartItemBase
	{
		///********************************************************************************
		/// Static Data
		///********************************************************************************
		protected static IntPtr		m_hXORWnd = IntPtr.Zero;
		/// <summary>
		/// Device context of the captured window; subclasses draw their XOR outlines onto it
		/// between StartXOR and StopXOR.
		/// </summary>
		protected static IntPtr		m_hXORDC = IntPtr.Zero;
		/// <summary>
		/// Pen created in StartXOR and deleted in StopXOR.
		/// </summary>
		protected static IntPtr		m_hXORPen;
		/// <summary>
		/// Pen that was selected before StartXOR, kept so StopXOR can select it back.
		/// </summary>
		protected static IntPtr		m_hXOROldPen;
		/// <summary>
		/// Control holding mouse capture during an XOR drag; null outside one.
		/// </summary>
		protected static Control	m_controlCapture = null;
		/// <summary>
		/// Chooses the fill colour DrawSelf uses for the item's body.
		/// </summary>
		public enum FCIBackground
		{
			Error,
			Normal,
			Running,
			Selected,
		}


		///********************************************************************************
		public static void StartXOR(Control control)
		{
			m_controlCapture = control;
			// Capture must be set first, because GetCapture on the next line returns the window
			// that now holds it, and that window's DC is the one drawn on.
			m_controlCapture.Capture = true;

			m_hXORWnd = Win32.GetCapture();
			m_hXORPen = Win32.CreatePen(Win32.PenStyle.PS_SOLID, 1, 0x00000000);
			m_hXORDC = Win32.GetDC(m_hXORWnd);
			m_hXOROldPen = Win32.SelectObject(m_hXORDC, m_hXORPen);

			// With R2_NOTXORPEN and a pen colour of zero, each pixel becomes NOT(0 XOR screen),
			// which inverts it. Drawing the same outline a second time restores the screen, so a
			// drag can erase the old outline by redrawing it.
			Win32.SetROP2(m_hXORDC, Win32.ROP.R2_NOTXORPEN);
		}
		public static void StopXOR()
		{
			// Valid only after StartXOR, since m_controlCapture is null otherwise.
			m_controlCapture.Capture = false;

			// SelectObject hands back the pen it replaces, which is the one made in StartXOR. That
			// pen is deselected by restoring the old one before it is deleted.
			Win32.DeleteObject(Win32.SelectObject(m_hXORDC, m_hXOROldPen));
			Win32.ReleaseDC(m_hXORWnd, m_hXORDC);

			m_controlCapture = null;
			// Clearing the handles marks that no XOR session is open.
			m_hXORWnd = IntPtr.Zero;
			m_hXORDC = IntPtr.Zero;
		}


		///********************************************************************************
		/// Variables:
		///********************************************************************************
		protected PointF		m_ptLocation;
		/// <summary>
		/// Device-pixel position used only by DrawXORSelf. A value of (-1, -1) means not placed,
		/// and start/stop items then skip drawing.
		/// </summary>
		protected Point			m_ptXORLocation;
		/// <summary>
		/// Outgoing links; GetNextItem and SetNextItem address them as index 0 and any other index.
		/// </summary>
		public FlowChartItemBase	m_fcibNext1;
		public FlowChartItemBase	m_fcibNext2;

		/// <summary>
		/// Link indices read from a saved file, held until FixupLinks resolves them.
		/// </summary>
		protected int			m_nNext1PreFixup;
		protected int			m_nNext2PreFixup;

		protected bool			m_bBreakPoint;


		///********************************************************************************
		public FlowChartItemBase(Point ptLocation)
		{
			// The constructor stores the point directly, bypassing the rounding in the Location
			// setter; both locations start equal.
			m_ptLocation = ptLocation;
			m_ptXORLocation = ptLocation;
			m_fcibNext1 = null;
			m_fcibNext2 = null;
			m_bBreakPoint = false;
		}
		///**********************************************************************************************
		/// DeepClone
		///	DeepCopyParameters
		///**********************************************************************************************
		/// It is necessary to clone objects for copy/paste, and also in undo/redo
		///	But we want to maintain next links, which is difficult
		/// So we break them in the clone, but save them in the DeepCopyParameters
		///**********************************************************************************************
		public virtual object DeepClone()
		{
			throw new Exception("Program bug");
		}
		/// <summary>
		/// Link references are copied as they are, so the clone points at the same next items as
		/// the source. The pre-fixup indices are not copied.
		/// </summary>
		protected virtual void DeepCopyParameters(FlowChartItemBase fcib)
		{
			fcib.m_ptLocation = m_ptLocation;
			fcib.m_ptXORLocation = m_ptXORLocation;
			fcib.m_fcibNext1 = m_fcibNext1;
			fcib.m_fcibNext2 = m_fcibNext2;
			fcib.m_bBreakPoint = m_bBreakPoint;
		}
		///********************************************************************************
		public PointF Location
		{
			get { return m_ptLocation; }
			// Rounds by adding 0.5 and truncating: 12.4 gives 12 and 12.6 gives 13. For negatives,
			// truncation goes toward zero, so -1.6 gives -1.
			set { m_ptLocation = new PointF((int)(value.X + 0.5f), (int)(value.Y + 0.5f)); }
		}
		///********************************************************************************
		public Point XORLocation
		{
			get { return m_ptXORLocation; }
			set { m_ptXORLocation = value; }
		}
		public FlowChartItemBase GetNextItem(int nIndex)
		{
			// Any index other than 0, such as 1 or 5, selects the second link.
			return (nIndex == 0 ? m_fcibNext1 : m_fcibNext2);
		}
		public void SetNextItem(int nIndex, FlowChartItemBase fcib)
		{
			if (nIndex == 0)
				m_fcibNext1 = fcib;
			else
				m_fcibNext2 = fcib;
		}
		public bool BreakPointSet
		{
			get { return m_bBreakPoint; }
			set { m_bBreakPoint = value; }
		}
		///********************************************************************************
		/// Date:      07.07.2010 22:32
		/// Updated:   07.07.2010 22:32
		///********************************************************************************
		public virtual void DrawXORSelf()
		{
		}
		///********************************************************************************
		/// Date:      07.07.2010 12:55
		/// Updated:   07.07.2010 12:55
		///********************************************************************************
		public virtual void DrawSelf(Graphics g, FCIBackground nBack)
		{
		}
		///********************************************************************************
		/// Date:      07.07.2010 14:06
		/// Updated:   07.07.2010 14:06
		///********************************************************************************
		protected virtual void DrawMiddle(Graphics g, Brush brush)
		{
		}
		///********************************************************************************
		/// Date:      07.07.2010 22:31
		/// Updated:   07.07.2010 22:31
		///********************************************************************************
		public virtual void RunHighlight(Graphics g)
		{
			// Only the middle is repainted, so the breakpoint marker and connection dot drawn by
			// DrawSelf are left untouched.
			Brush			brush = new SolidBrush(DS.m_colSymbolRunning);

			DrawMiddle(g, brush);
			brush.Dispose();
		}
		///********************************************************************************
		/// Date:      07.07.2010 22:31
		/// Updated:   07.07.2010 22:31
		///********************************************************************************
		public virtual void RunUnHighlight(Graphics g)
		{
			Brush			brush = new SolidBrush(DS.m_colSymbolNormal);

			DrawMiddle(g, brush);
			brush.Dispose();
		}
		///********************************************************************************
		/// Date:      07.07.2010 12:53
		/// Updated:   07.07.2010 12:53
		///********************************************************************************
		public virtual bool HitTest(PointF pt)
		{
			return false;
		}
		///********************************************************************************
		/// Date:      07.07.2010 19:26
		/// Updated:   07.07.2010 19:26
		///********************************************************************************
		public virtual PointF GetToPoint()
		{
			return new PointF();
		}
		///********************************************************************************
		/// Date:      07.07.2010 19:27
		/// Updated:   07.07.2010 19:27
		///********************************************************************************
		public virtual PointF GetFromPoint(int nIndex)
		{
			return new PointF();
		}
		///********************************************************************************
		/// Date:      07.07.2010 13:05
		/// Updated:   07.07.2010 13:05
		///********************************************************************************
		public virtual string GetProcedureString()
		{
			return null;
		}
		///********************************************************************************
		/// Date:      07.07.2010 12:50
		/// Updated:   07.07.2010 12:50
		///********************************************************************************
		public virtual bool CheckValidLinks()
		{
			// The default rule needs only the first link; the second is not checked here.
			if (m_fcibNext1 == null)
				return false;

			return true;
		}
		///********************************************************************************
		/// GetSaveString()
		///********************************************************************************
		/// Date:      05.10.2010 13:24
		/// Updated:   05.10.2010 13:24
		///********************************************************************************
		public virtual void GetSaveString(out string str, FlowChart fc)
		{
			str = "";
		}
		///********************************************************************************
		/// Date:      05.10.2010 13:32
		/// Updated:   05.10.2010 13:32
		///********************************************************************************
		public virtual void SetLoadString(string[] strP)
		{
		}
		///********************************************************************************
		/// Date:      05.10.2010 13:55
		/// Updated:   05.10.2010 13:55
		///********************************************************************************
		public void FixupLinks(FlowChart fc)
		{
			// Must run after the whole item list is loaded so the indices match final positions.
			// An index outside 0..Count-1, such as the -1 written for an absent link, leaves the
			// link null. With 5 items, index 3 links to the item at position 3.
			if (m_nNext1PreFixup >= 0 && m_nNext1PreFixup < fc.m_alFCI.Count)
			{
				m_fcibNext1 = (FlowChartItemBase) fc.m_alFCI[m_nNext1PreFixup];
			}
			else
				m_fcibNext1 = null;

			if (m_nNext2PreFixup >= 0 && m_nNext2PreFixup < fc.m_alFCI.Count)
			{
				m_fcibNext2 = (FlowChartItemBase) fc.m_alFCI[m_nNext2PreFixup];
			}
			else
				m_fcibNext2 = null;
		}
		///********************************************************************************
		/// Date:      07.07.2010 22:33
		/// Updated:   07.07.2010 22:33
		///********************************************************************************
		public virtual void GetMaxXandY(out float fMaxX, out float fMaxY)
		{
			// Default extent is (0, 0), so an item that does not override this adds nothing to the
			// chart's size.
			fMaxX = 0.0f;
			fMaxY = 0.0f;
		}
		///********************************************************************************
		public virtual bool IsContainedIn(RectangleF rectf)
		{
			return false;
		}

		///********************************************************************************
		/// Date:      05.10.2010 12:34
		/// Updated:   05.10.2010 12:34
		///********************************************************************************
		protected void DrawBreakPoint(Graphics g, PointF ptfLoc)
		{
			Pen			pen = new Pen(Color.Black, 0.1f);
			// Marker is a 5×5 light-blue circle with its top-left at ptfLoc, outlined with a thin
			// black pen and overlaid with a red "B" offset by (1, 0.9).
			RectangleF	rect = new RectangleF(ptfLoc, new SizeF(5.0f, 5.0f));
			g.FillEllipse(Brushes.LightBlue, rect);
			g.DrawEllipse(pen, rect);
			pen.Dispose();
			g.DrawString("B", DS.m_fontFCItems, Brushes.Red, ptfLoc.X + 1.0f, ptfLoc.Y + 0.9f);
		}
		///********************************************************************************
		/// Date:      04.10.2010 16:12
		/// Updated:   04.10.2010 16:12
		///********************************************************************************
		public virtual ArrayList GetCompileInfo(ControlDHGProtocol cdhg, bool bIsStart)
		{
			// The default reports an error string and yields no instructions for item kinds
			// lacking their own compile step.
			DS.m_strErrorString = "Not overridden GetCompileInfo.";
			return null;
		}
	}
}
