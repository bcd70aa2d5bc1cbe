/*
 * Shared shape, drawing and geometry for the start and stop terminal items. The shape is a stadium
 * (a rectangle with half-ellipse ends) of a fixed 30×8 world-unit size. It is painted with GDI+ in
 * DrawSelf and outlined in raw GDI on the shared XOR DC during drags. SetInitialXORSize must be
 * called with the view's Graphics before any DrawXORSelf, so the pixel size matches the current
 * transform. DrawSelf picks a fill from the background state, then DrawMiddle paints the shape and
 * a label taken from the concrete Start or Stop type. Incoming links attach at the top centre and
 * outgoing links leave from the bottom centre.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using JalreNex;
using VelnoRa;

namespace Go
{
	/// ********************************************************************************
	public abstract class FlowChartItem_StartStopBase : FlowChartItemBase
	{
		///********************************************************************************
		/// Static items
		///********************************************************************************
		public static SizeF m_sizeItem = new SizeF(30.0f, 8.0f);
		/// <summary>
		/// Pixel size of one item, shared by all start/stop items; zero until SetInitialXORSize has
		/// run.
		/// </summary>
		static Size		m_sizeXOR;
		public static void SetInitialXORSize(Graphics g)
		{
			PointF[]	afPoints = new PointF[1];
			// The size is passed through TransformPoints as a point, so the result equals the
			// pixel size when the world transform is a pure scale. For example, a scale of 4 gives
			// (120, 32).
			afPoints[0] = new PointF(m_sizeItem.Width, m_sizeItem.Height);

			// transform these worldly (scaled) values to a device unit
			g.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, afPoints);
			// Rounded to the nearest whole pixel.
			m_sizeXOR = new Size((int)(afPoints[0].X + 0.5f), (int)(afPoints[0].Y + 0.5f));
		}
		///********************************************************************************
		/// Date:      05.10.2010 12:43
		/// Updated:   05.10.2010 12:43
		///********************************************************************************
		public FlowChartItem_StartStopBase(Point ptLocation)
			: base(ptLocation)
		{
		}
		///********************************************************************************
		/// Date:      07.07.2010 13:27
		/// Updated:   07.07.2010 13:27
		///********************************************************************************
		protected override void DeepCopyParameters(FlowChartItemBase fcib)
		{
			// No fields of its own to copy beyond the base ones.
			base.DeepCopyParameters(fcib);
		}
		///**********************************************************************************************
		/// Draw
		///**********************************************************************************************
		///	Sanity checks:	None
		///**********************************************************************************************
		public override void DrawXORSelf()
		{
			// If the item hasn't been placed yet, don't draw it
			if (m_ptXORLocation.X == -1 || m_ptXORLocation.Y == -1)
				return;

			// We want to draw this in device units.
			Win32.Arc(FlowChartItemBase.m_hXORDC, m_ptXORLocation.X, m_ptXORLocation.Y,
					m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.2f), m_ptXORLocation.Y + m_sizeXOR.Height,
					m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.1f), m_ptXORLocation.Y,
					m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.1f), m_ptXORLocation.Y + m_sizeXOR.Height);
			// Right cap, drawn in the bounding box from 80% to 100% of the width between the
			// points at 90% width. With a pixel width of 120, the caps span 0–24 and 96–120 and
			// the edges run from 12 to 108.
			Win32.Arc(FlowChartItemBase.m_hXORDC, m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.8f), m_ptXORLocation.Y,
					m_ptXORLocation.X + m_sizeXOR.Width, m_ptXORLocation.Y + m_sizeXOR.Height,
					m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.9f), m_ptXORLocation.Y + m_sizeXOR.Height,
					m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.9f), m_ptXORLocation.Y);
			// Holds one x,y pair per point for a two-point Polyline. It is filled first for the
			// top edge and then reused for the bottom edge.
			int[] ai = new int[4];
			ai[0] = m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.1f);
			ai[1] = m_ptXORLocation.Y;
			ai[2] = m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.9f);
			ai[3] = m_ptXORLocation.Y;
			Win32.Polyline(FlowChartItemBase.m_hXORDC, ai, 2);
			ai[0] = m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.1f);
			ai[1] = m_ptXORLocation.Y + m_sizeXOR.Height;
			ai[2] = m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.9f);
			ai[3] = m_ptXORLocation.Y + m_sizeXOR.Height;
			Win32.Polyline(FlowChartItemBase.m_hXORDC, ai, 2);
		}
		///**********************************************************************************************
		/// Draw
		///**********************************************************************************************
		///	Sanity checks:	
		///**********************************************************************************************
		public override void DrawSelf(Graphics g, FCIBackground nBack)
		{
			Brush		brushIndicator = null;
			FlowChartItem_Start	fci_s;

			switch (nBack)
			{
			case FCIBackground.Normal:
				// For the Normal state only, a Start item is coloured by its type (procedure or
				// other start), while Stop items get the plain normal colour.
				if ((fci_s = this as FlowChartItem_Start) != null)
				{
					if (fci_s.m_parameters.m_nFCType == FlowChartItem_Start.StartType.Procedure)
						brushIndicator = new SolidBrush(DS.m_colSymbolProcedure);
					else
						brushIndicator = new SolidBrush(DS.m_colSymbolStart);
				}
				else
					brushIndicator = new SolidBrush(DS.m_colSymbolNormal);
				break;
			case FCIBackground.Running:
				brushIndicator = new SolidBrush(DS.m_colSymbolRunning);
				break;
			case FCIBackground.Selected:
				brushIndicator = new SolidBrush(DS.m_colSymbolSelected);
				break;
			case FCIBackground.Error:
				brushIndicator = new SolidBrush(DS.m_colSymbolError);
				break;
			}

			// The brush is created per call and disposed right after DrawMiddle uses it.
			DrawMiddle(g, brushIndicator);
			brushIndicator.Dispose();

			// Places the 5-wide breakpoint circle 7.5 units left of the item, spanning x-7.5 to
			// x-2.5, clear of the shape.
			if (m_bBreakPoint == true)
				DrawBreakPoint(g, m_ptLocation + new SizeF(-7.5f, 0.0f));

			// Are we marking this for a new connection?
			if (DS.m_fcibConnectionMarker == this)
			{
				// A 4-unit blue dot centred on the bottom-centre from-point marks the item chosen
				// as the start of a new connection.
				PointF		ptfFrom = GetFromPoint(0);
				g.FillEllipse(Brushes.Blue, ptfFrom.X - 2.0f, ptfFrom.Y - 2.0f, 4.0f, 4.0f);
			}
		}
		///********************************************************************************
		/// Date:      05.10.2010 13:35
		/// Updated:   05.10.2010 13:35
		///********************************************************************************
		protected override void DrawMiddle(Graphics g, Brush brush)
		{
			// Pen width is in world units, so it scales with the view.
			Pen			pen = new Pen(Color.Black, 0.25f);
			Brush		brushFont = Brushes.Black;

			// Each end ellipse is 20% of the width; with a width of 30, the left one covers x..x+6
			// and the right one starts at x+(int)24 = x+24.
			RectangleF rectLeft = new RectangleF(m_ptLocation.X,
											m_ptLocation.Y,
											m_sizeItem.Width * 0.2f,
											m_sizeItem.Height);
			RectangleF rectRight = new RectangleF(m_ptLocation.X + (int)(m_sizeItem.Width * 0.8f),
											m_ptLocation.Y,
											m_sizeItem.Width * 0.2f,
											m_sizeItem.Height);

			g.FillEllipse(brush, rectLeft);
			g.FillEllipse(brush, rectRight);
			// The fill runs from 10% to 90% of the width, covering the inner halves of both
			// ellipses to form the stadium body. With a width of 30, that is x+3 to x+27.
			g.FillRectangle(brush,
							m_ptLocation.X + (m_sizeItem.Width * 0.1f),
							m_ptLocation.Y,
							m_sizeItem.Width * 0.8f,
							m_sizeItem.Height);

			// GDI+ measures angles clockwise from the positive x axis. 90 to 270 traces the left
			// half of the left ellipse, and 270 through 450 traces the right half of the right
			// ellipse, so only the outer curves are outlined.
			g.DrawArc(pen, rectLeft, 90.0f, 180.0f);
			g.DrawArc(pen, rectRight, 270.0f, 180.0f);

			// Top and bottom edges join the ends of the two arcs at 10% and 90% of the width.
			g.DrawLine(pen,
								m_ptLocation.X + (m_sizeItem.Width * 0.1f), m_ptLocation.Y,
								m_ptLocation.X + (m_sizeItem.Width * 0.9f), m_ptLocation.Y);
			g.DrawLine(pen,
								m_ptLocation.X + (m_sizeItem.Width * 0.1f), m_ptLocation.Y + m_sizeItem.Height,
								m_ptLocation.X + (m_sizeItem.Width * 0.9f), m_ptLocation.Y + m_sizeItem.Height);

			// And then print the label
			string		strLabel = null;
			FlowChartItem_Start	fcis;
			FlowChartItem_Stop	fcio;
			// The label text comes from whichever concrete type this is; another subclass leaves
			// strLabel null.
			if ((fcis = this as FlowChartItem_Start) != null)
				strLabel = FlowChartItem_Start.ParameterToString(fcis.m_parameters);
			else if ((fcio = this as FlowChartItem_Stop) != null)
				strLabel = FlowChartItem_Stop.ParameterToString(fcio.m_parameters);

			// The label is centred both horizontally and vertically within the item's full
			// rectangle.
			StringFormat		sf = new StringFormat();
			sf.LineAlignment = StringAlignment.Center;
			sf.Alignment = StringAlignment.Center;
			g.DrawString(strLabel, DS.m_fontFCItems, brushFont,
							new RectangleF(m_ptLocation, m_sizeItem), sf);
			pen.Dispose();
			sf.Dispose();
		}
		///**********************************************************************************************
		/// HitTest
		///**********************************************************************************************
		///	What: Given a test point, return if the shape is hit.
		/// 
		///	Sanity checks:	None
		///**********************************************************************************************
		public override bool HitTest(PointF pt)
		{
			// RectangleF.Contains includes the left and top edges but excludes the right and
			// bottom edges.
			RectangleF			rect = new RectangleF(m_ptLocation, m_sizeItem);

			return rect.Contains(pt);
		}
		///********************************************************************************
		/// Date:      07.07.2010 12:54
		/// Updated:   07.07.2010 12:54
		///********************************************************************************
		public override bool IsContainedIn(RectangleF rectf)
		{
			RectangleF			self = new RectangleF(Location, m_sizeItem);
			// Selection by rectangle needs the whole item inside it; partial overlap does not
			// count.
			return rectf.Contains(self);
		}
		///**********************************************************************************************
		/// GetTo/FromLocation()
		///**********************************************************************************************
		///	What:	The X,Y position of where the "to" or "from" link should terminate.
		/// 
		///	Sanity checks:	None
		///**********************************************************************************************
		public override PointF GetToPoint()
		{
			// Top centre: an item at (10, 20) gives (25, 20).
			return new PointF(m_ptLocation.X + m_sizeItem.Width / 2, m_ptLocation.Y);
		}
		///**********************************************************************************************
		public override PointF GetFromPoint(int nIndex)
		{
			// nIndex is ignored, so every outgoing link leaves from the bottom centre, for example
			// (25, 28) for an item at (10, 20).
			return new PointF(m_ptLocation.X + m_sizeItem.Width / 2,
								m_ptLocation.Y + m_sizeItem.Height);
		}
		///********************************************************************************
		/// Date:      07.07.2010 22:33
		/// Updated:   07.07.2010 22:33
		///********************************************************************************
		public override void GetMaxXandY(out float fMaxX, out float fMaxY)
		{
			// Far corner of the item: at (10, 20) this gives (40, 28).
			fMaxX = m_ptLocation.X + m_sizeItem.Width;
			fMaxY = m_ptLocation.Y + m_sizeItem.Height;
		}
	}
}
