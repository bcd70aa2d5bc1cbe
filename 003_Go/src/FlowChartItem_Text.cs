using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;

using JalreNex;

namespace Go
{
	public class FlowChartItem_Text : FlowChartItemBase
	{

		#region item-specific stuff


		public struct TextParameters : ICloneable
		{
			public string m_strText;

			public TextParameters(string str)
			{
				m_strText = str;
			}
	
			#region ICloneable Members

			/// <summary>
			/// The struct holds only a string reference, so the boxed copy of this is already a
			/// full copy.
			/// </summary>
			public object Clone()
			{
				TextParameters clone = this;
				return clone;
			}

			#endregion

		}

		// our size
		private SizeF m_sizeItem;

		// the size of the XOR rectangle
		private Size m_sizeXOR;

		public TextParameters m_parameters;



		public static SizeF MeasureItem(Graphics g, Font font, TextParameters tp)
		{
			SizeF measured;

			// Empty or null text is sized as a three-line, eight-character block so a new note is
			// never zero-sized and stays hittable.
			if (String.IsNullOrEmpty(tp.m_strText))
				measured = g.MeasureString("XXXXXXXX\nXXXXXXXX\nXXXXXXXX", font);
			else
				measured = g.MeasureString(tp.m_strText, font);

			// The width of one X is added as side padding and half its height as top and bottom
			// padding; e.g. text 100.3 x 28.6 with X 9.4 x 14.2 gives 110 x 36 after rounding away
			// from zero.
			SizeF sizeX = g.MeasureString("X", font);

			// the X here is a fudge factor to ensure that we only calculate with integer dimensions
			return new SizeF((float)Math.Round(measured.Width + sizeX.Width, MidpointRounding.AwayFromZero),
				(float)Math.Round(measured.Height + sizeX.Height/2, MidpointRounding.AwayFromZero));
		}

		public FlowChartItem_Text(Point ptLocation)
			: base(ptLocation)
		{
			m_parameters = new TextParameters("");
		}

		// create a new item that is a copy of this one and return it
		public override object DeepClone()
		{
			// The -1,-1 location is replaced when DeepCopyParameters copies the base state.
			FlowChartItem_Text theClone = new FlowChartItem_Text(new Point(-1, -1));
			DeepCopyParameters(theClone);

			return theClone;
		}

		protected override void DeepCopyParameters(FlowChartItemBase fcib)
		{
			base.DeepCopyParameters(fcib);
			((fcib as FlowChartItem_Text).m_parameters) = (TextParameters)m_parameters.Clone();
			(fcib as FlowChartItem_Text).m_sizeItem = m_sizeItem;
			(fcib as FlowChartItem_Text).m_sizeXOR = m_sizeXOR;
		}
		#endregion




		#region Save/Load
		public override void GetSaveString(out string str, FlowChart fc)
		{
			// takes in a string and returns a string that can then be saved out and read back in without problems


			StringBuilder sb = new StringBuilder();
			sb.Append("FCI_Text=");

			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},",
				m_sizeItem.Width, m_sizeItem.Height);

			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},",
				m_ptLocation.X, m_ptLocation.Y);

			// IndexOf gives -1 when a successor is absent, and that -1 is saved as is.
			int idx1 = fc.m_alFCI.IndexOf(m_fcibNext1);
			int idx2 = fc.m_alFCI.IndexOf(m_fcibNext2);
			sb.AppendFormat("{0},{1},", idx1, idx2);

			// The text is escaped last so commas or newlines in it cannot break the
			// comma-separated fields.
			sb.Append(CommaFileReader.StringConvertToEscape(m_parameters.m_strText));

			str = sb.ToString();
		}

		/// <summary>
		/// Field order must match GetSaveString: size, location, the two successor indexes, then
		/// text.
		/// </summary>
		public override void SetLoadString(string[] strP)
		{
			m_sizeItem.Width = float.Parse(strP[0], System.Globalization.CultureInfo.InvariantCulture);
			m_sizeItem.Height = float.Parse(strP[1], System.Globalization.CultureInfo.InvariantCulture);

			m_ptLocation.X = float.Parse(strP[2], System.Globalization.CultureInfo.InvariantCulture);
			m_ptLocation.Y = float.Parse(strP[3], System.Globalization.CultureInfo.InvariantCulture);

			// These are list indexes only; they must be turned into item references after all
			// items are loaded.
			m_nNext1PreFixup = int.Parse(strP[4]);
			m_nNext2PreFixup = int.Parse(strP[5]);

			// put the final ones in
			m_parameters.m_strText = CommaFileReader.StringConvertFromEscape(strP[6]);
		}
		#endregion

		#region overrides





		// do this after we've loaded the dialog with data.  Also do it when we get a
		// WM_SIZEFLOWCHART so that we can be resized while the dialog box is up
		public void ResizeSelf(Graphics g, Font font)
		{
			// measure our text
			m_sizeItem = MeasureItem(g, font, m_parameters);

			// transform that from logical to device
			// calculate our size
			PointF[] ptT = new PointF[1];

			ptT[0] = new PointF(m_sizeItem.Width, m_sizeItem.Height);
			// Only the size is transformed, so a world transform with translation would shift it;
			// the result is used as the outline size in device pixels.
			g.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, ptT);

			// Adding 0.5 before truncating rounds positive sizes to the nearest pixel.
			m_sizeXOR = new Size((int)(ptT[0].X + 0.5f), (int)(ptT[0].Y + 0.5f));
		}



		public override void DrawXORSelf()
		{
			// draw yourself in XOR mode

			// XORPoints is hold the points of the four sides, in physical terms
			if (m_ptXORLocation.X == -1 || m_ptXORLocation.Y == -1)
				return;
				
			int[] XORPoints = new int[10];


			XORPoints[0] = m_ptXORLocation.X;
			XORPoints[1] = m_ptXORLocation.Y;
			XORPoints[2] = m_ptXORLocation.X + m_sizeXOR.Width;
			XORPoints[3] = m_ptXORLocation.Y;
			XORPoints[4] = m_ptXORLocation.X + m_sizeXOR.Width;
			XORPoints[5] = m_ptXORLocation.Y + m_sizeXOR.Height;
			XORPoints[6] = m_ptXORLocation.X;
			XORPoints[7] = m_ptXORLocation.Y + m_sizeXOR.Height;
			XORPoints[8] = m_ptXORLocation.X;
			XORPoints[9] = m_ptXORLocation.Y;
			// Five points close the rectangle by repeating the first corner.
			Win32.Polyline(m_hXORDC, XORPoints, 5);
		}

		public override void DrawSelf(Graphics g, FCIBackground nBack)
		{
			Brush br = Brushes.Yellow;
			Pen pen = new Pen(Color.Black, 0.25f);

			RectangleF rectD = new RectangleF(m_ptLocation.X, m_ptLocation.Y, m_sizeItem.Width, m_sizeItem.Height);
			g.FillRectangle(br, rectD);
			g.DrawRectangle(pen, rectD.X, rectD.Y, rectD.Width, rectD.Height);

			StringFormat sf = new StringFormat();
			sf.LineAlignment = StringAlignment.Center;
			g.DrawString(m_parameters.m_strText, DS.m_fontFCItems, Brushes.Black, rectD, sf);
			pen.Dispose();
			sf.Dispose();
		}

		// this one is used for XOR stuff
		private void Draw(Graphics g, Font font, Brush brush, bool bDraw)
		{
			Brush br;
			Pen pen;
			if (bDraw)
			{
				br = Brushes.Yellow;
				pen = new Pen(Color.Black, 0.25f);
			}
			else
			{
				// With bDraw false, the box is painted white to erase it and the text is skipped.
				br = Brushes.White;
				pen = new Pen(Color.White, 0.25f);
			}

			RectangleF rectD = new RectangleF(m_ptLocation.X, m_ptLocation.Y, m_sizeItem.Width, m_sizeItem.Height);
			g.FillRectangle(br, rectD);
			g.DrawRectangle(pen, rectD.X, rectD.Y, rectD.Width, rectD.Height);

			if (bDraw)
			{
				StringFormat sf = new StringFormat();
				sf.LineAlignment = StringAlignment.Center;
				g.DrawString(m_parameters.m_strText, font, Brushes.Black, rectD, sf);
			}
		}


		public override bool HitTest(PointF pt)
		{
			// we could do a point to line based thing, but that's too overhead-heavy
			RectangleF tr = new RectangleF(m_ptLocation, m_sizeItem);
			return tr.Contains(pt);
		}

		public override bool IsContainedIn(RectangleF rectf)
		{
			// this must be completely inside, so only the bounding rectangle is OK
			RectangleF tr = new RectangleF(Location, m_sizeItem);
			// The whole box must lie inside the rectangle, not just overlap it.
			return rectf.Contains(tr);
		}

		public override void GetMaxXandY(out float fMaxX, out float fMaxY)
		{
			fMaxX = m_ptLocation.X + m_sizeItem.Width;
			fMaxY = m_ptLocation.Y + m_sizeItem.Height;
		}
		#endregion




	}


}
