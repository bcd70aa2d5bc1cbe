using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using JalreNex;
using VelnoRa;

namespace Go
{
	///********************************************************************************
	/// <summary>
	/// The diamond block. It asks whether an input is on, or compares two values, and leaves by
	/// one of its two exits: m_fcibNext1 from the bottom and m_fcibNext2 from the right side. The
	/// "Yes" answer takes m_fcibNext1 unless m_bSwitchYN is set, which sends it out of the side.
	/// </summary>
	public class FlowChartItem_Decision : FlowChartItemBase
	{
		///********************************************************************************
		/// Static Items
		///********************************************************************************
		public static SizeF		m_sizeItem = new SizeF(30.0f, 20.0f);
		/// <summary>
		/// Size of the item in device pixels for the rubber-band outline; set by
		/// SetInitialXORSize.
		/// </summary>
		static Size				m_sizeXOR;

		public static void SetInitialXORSize(Graphics g)
		{
			PointF[]	afPoints = new PointF[1];
			afPoints[0] = new PointF(m_sizeItem.Width, m_sizeItem.Height);
			g.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, afPoints);
			// Rounded to the nearest pixel, as the other item types do.
			m_sizeXOR = new Size((int)(afPoints[0].X + 0.5f), (int)(afPoints[0].Y + 0.5f));
		}

		/// <summary>
		/// The enum names are saved as text, so renaming a member breaks saved files.
		/// </summary>
		public enum DecisionType
		{
			NotSet,
			InputOn,
			Compare,
		}
		public enum CompareType
		{
			Equal,
			Less,
			Greater,
		}
		/// <summary>
		/// What a compared value is: a number, a variable name, or a sensor number whose reading
		/// is used.
		/// </summary>
		public enum OperandType
		{
			Number,
			Variable,
			Sensor,
		}

		/// <summary>
		/// A value type: assignment copies every field, and the strings are immutable.
		/// </summary>
		public struct DecisionParameters : ICloneable
		{
			public DecisionType		m_nFCType;
			/// <summary>
			/// InputOn: the input number, 1 based.
			/// </summary>
			public string			m_strInput;
			/// <summary>
			/// Compare: "A op B".
			/// </summary>
			public OperandType		m_nTypeA;
			public string			m_strA;
			public CompareType		m_nCompare;
			public OperandType		m_nTypeB;
			public string			m_strB;
			/// <summary>
			/// false: Yes leaves from the bottom (m_fcibNext1), No from the side (m_fcibNext2);
			/// true: the other way round.
			/// </summary>
			public bool				m_bSwitchYN;

			public DecisionParameters(DecisionType nFCType)
			{
				m_nFCType = nFCType;
				m_strInput = "";
				m_nTypeA = OperandType.Variable;
				m_strA = "";
				m_nCompare = CompareType.Equal;
				m_nTypeB = OperandType.Number;
				m_strB = "";
				m_bSwitchYN = false;
			}

			public object Clone()
			{
				DecisionParameters		dp = this;
				return dp;
			}
		}

		public DecisionParameters	m_parameters;

		///********************************************************************************
		/// <summary>
		/// The question as shown in the block and in the procedure view; NotSet gives "".
		/// </summary>
		public static string ParameterToString(DecisionParameters dp)
		{
			StringBuilder		sb = new StringBuilder();

			switch (dp.m_nFCType)
			{
			case DecisionType.InputOn:
				sb.AppendFormat(MT.LU("FCI_DEC_S1"), dp.m_strInput);
				break;
			case DecisionType.Compare:
				sb.AppendFormat(MT.LU("FCI_DEC_S2"), OperandToString(dp.m_nTypeA, dp.m_strA),
					CompareToString(dp.m_nCompare), OperandToString(dp.m_nTypeB, dp.m_strB));
				break;
			}

			return sb.ToString();
		}
		static string OperandToString(OperandType nType, string str)
		{
			if (nType == OperandType.Sensor)
				return string.Format(MT.LU("FCI_DEC_S3"), str);
			return str;
		}
		static string CompareToString(CompareType nCompare)
		{
			switch (nCompare)
			{
			case CompareType.Less:		return "<";
			case CompareType.Greater:	return ">";
			}
			return "=";
		}

		///********************************************************************************
		/// Single Step
		///********************************************************************************
		/// <summary>
		/// Answers the question from DS.m_ioMaster and the variables and returns the item of that
		/// answer; null, with DS.m_strErrorString set, on a failure.
		/// </summary>
		public static FlowChartItemBase SingleStep(ControlThread ct, FlowChartItemBase fcib)
		{
			FlowChartItem_Decision		fcd = (FlowChartItem_Decision)fcib;
			bool						bYes;

			if (fcd.m_parameters.m_nFCType == DecisionType.InputOn)
			{
				float		f;
				DS.ExpressionEval(out f, fcd.m_parameters.m_strInput, DS.EvalMode.RunTime);
				if (DS.m_strErrorString != null) return null;

				// numbers are 1 based
				int		nVal = (int)(f + 0.5f);
				if (nVal < 1 || nVal > DS.m_ioMaster.abIn.Length)
				{
					DS.m_strErrorString = string.Format(MT.LU("FCI_DEC_RTE1"), nVal);
					return null;
				}
				bYes = DS.m_ioMaster.abIn[nVal - 1];
			}
			else if (fcd.m_parameters.m_nFCType == DecisionType.Compare)
			{
				float		fA, fB;
				if (!GetValue(out fA, fcd.m_parameters.m_nTypeA, fcd.m_parameters.m_strA)) return null;
				if (!GetValue(out fB, fcd.m_parameters.m_nTypeB, fcd.m_parameters.m_strB)) return null;

				if (fcd.m_parameters.m_nCompare == CompareType.Less)
					bYes = fA < fB;
				else if (fcd.m_parameters.m_nCompare == CompareType.Greater)
					bYes = fA > fB;
				else
					bYes = fA == fB;
			}
			else
			{
				// NotSet does nothing and leaves by the bottom exit, like the other item types.
				return fcd.m_fcibNext1;
			}

			return fcd.GetAnswerItem(bYes);
		}
		/// <summary>
		/// A number or a variable is evaluated; a sensor's number is evaluated and its reading
		/// taken from DS.m_ioMaster.
		/// </summary>
		static bool GetValue(out float f, OperandType nType, string str)
		{
			DS.ExpressionEval(out f, str, DS.EvalMode.RunTime);
			if (DS.m_strErrorString != null) return false;

			if (nType == OperandType.Sensor)
			{
				int		nVal = (int)(f + 0.5f);
				if (nVal < 1 || nVal > DS.m_ioMaster.afSensor.Length)
				{
					DS.m_strErrorString = string.Format(MT.LU("FCI_DEC_RTE2"), nVal);
					return false;
				}
				f = DS.m_ioMaster.afSensor[nVal - 1];
			}
			return true;
		}
		/// <summary>
		/// The exit taken for an answer: Yes is m_fcibNext1 unless m_bSwitchYN is set.
		/// </summary>
		FlowChartItemBase GetAnswerItem(bool bYes)
		{
			if (bYes != m_parameters.m_bSwitchYN)
				return m_fcibNext1;
			return m_fcibNext2;
		}

		///********************************************************************************
		/// Constructors, DeepClone
		///********************************************************************************
		public FlowChartItem_Decision(Point ptLocation)
			: base(ptLocation)
		{
			m_parameters = new DecisionParameters(DecisionType.NotSet);
		}
		public override object DeepClone()
		{
			// The clone starts unplaced at (-1,-1) until DeepCopyParameters copies the location.
			FlowChartItem_Decision		fcd = new FlowChartItem_Decision(new Point(-1, -1));
			DeepCopyParameters(fcd);
			return fcd;
		}
		protected override void DeepCopyParameters(FlowChartItemBase fcib)
		{
			base.DeepCopyParameters(fcib);
			(fcib as FlowChartItem_Decision).m_parameters = (DecisionParameters)m_parameters.Clone();
		}

		///********************************************************************************
		/// Save / Load
		///********************************************************************************
		/// <summary>
		/// "FCI_Decision=x,y,next1,next2,type,input,typeA,A,compare,typeB,B,switchYN"; the fields
		/// are not escaped, like the other items'.
		/// </summary>
		public override void GetSaveString(out string str, FlowChart fc)
		{
			StringBuilder		sb = new StringBuilder();

			sb.Append("FCI_Decision=");
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},", m_ptLocation.X, m_ptLocation.Y);
			// IndexOf gives -1 for a missing link, which FixupLinks turns back into null.
			int		nNext1 = fc.m_alFCI.IndexOf(m_fcibNext1);
			int		nNext2 = fc.m_alFCI.IndexOf(m_fcibNext2);
			sb.AppendFormat("{0},{1},", nNext1, nNext2);
			sb.AppendFormat("{0},{1},", m_parameters.m_nFCType, m_parameters.m_strInput);
			sb.AppendFormat("{0},{1},{2},", m_parameters.m_nTypeA, m_parameters.m_strA, m_parameters.m_nCompare);
			sb.AppendFormat("{0},{1},", m_parameters.m_nTypeB, m_parameters.m_strB);
			sb.AppendFormat("{0}", m_parameters.m_bSwitchYN);

			str = sb.ToString();
		}
		/// <summary>
		/// Field order must match GetSaveString after the "FCI_Decision=" prefix.
		/// </summary>
		public override void SetLoadString(string[] strP)
		{
			m_ptLocation.X = float.Parse(strP[0], System.Globalization.CultureInfo.InvariantCulture);
			m_ptLocation.Y = float.Parse(strP[1], System.Globalization.CultureInfo.InvariantCulture);
			m_nNext1PreFixup = int.Parse(strP[2]);
			m_nNext2PreFixup = int.Parse(strP[3]);

			m_parameters.m_nFCType = (DecisionType)Enum.Parse(typeof(DecisionType), strP[4], true);
			m_parameters.m_strInput = strP[5];
			m_parameters.m_nTypeA = (OperandType)Enum.Parse(typeof(OperandType), strP[6], true);
			m_parameters.m_strA = strP[7];
			m_parameters.m_nCompare = (CompareType)Enum.Parse(typeof(CompareType), strP[8], true);
			m_parameters.m_nTypeB = (OperandType)Enum.Parse(typeof(OperandType), strP[9], true);
			m_parameters.m_strB = strP[10];
			m_parameters.m_bSwitchYN = bool.Parse(strP[11]);
		}

		///********************************************************************************
		/// Drawing
		///********************************************************************************
		public override void DrawXORSelf()
		{
			// -1 in either coordinate means the item has not been placed yet.
			if (m_ptXORLocation.X == -1 || m_ptXORLocation.Y == -1) return;

			// Five points trace the diamond and close it at the top corner.
			int[]	n = new int[10];
			n[0] = m_ptXORLocation.X + m_sizeXOR.Width / 2;
			n[1] = m_ptXORLocation.Y;
			n[2] = m_ptXORLocation.X + m_sizeXOR.Width;
			n[3] = m_ptXORLocation.Y + m_sizeXOR.Height / 2;
			n[4] = m_ptXORLocation.X + m_sizeXOR.Width / 2;
			n[5] = m_ptXORLocation.Y + m_sizeXOR.Height;
			n[6] = m_ptXORLocation.X;
			n[7] = m_ptXORLocation.Y + m_sizeXOR.Height / 2;
			n[8] = n[0];
			n[9] = n[1];

			Win32.Polyline(FlowChartItemBase.m_hXORDC, n, 5);
		}
		public override void DrawSelf(Graphics g, FCIBackground nBack)
		{
			Brush		brushBackground = null;

			switch (nBack)
			{
			case FCIBackground.Normal:		brushBackground = new SolidBrush(DS.m_colSymbolNormal); break;
			case FCIBackground.Running:		brushBackground = new SolidBrush(DS.m_colSymbolRunning); break;
			case FCIBackground.Selected:	brushBackground = new SolidBrush(DS.m_colSymbolSelected); break;
			case FCIBackground.Error:		brushBackground = new SolidBrush(DS.m_colSymbolError); break;
			}

			DrawMiddle(g, brushBackground);
			brushBackground.Dispose();

			// The answer of each exit is written beside it: below the bottom exit and above the
			// side exit.
			string		strBottom = MT.LU(m_parameters.m_bSwitchYN ? "FCI_DEC_S5" : "FCI_DEC_S4");
			string		strSide = MT.LU(m_parameters.m_bSwitchYN ? "FCI_DEC_S4" : "FCI_DEC_S5");
			PointF		ptf = GetFromPoint(0);
			g.DrawString(strBottom, DS.m_fontFCItems, Brushes.Black, ptf.X + 1.0f, ptf.Y);
			ptf = GetFromPoint(1);
			g.DrawString(strSide, DS.m_fontFCItems, Brushes.Black, ptf.X + 1.0f, ptf.Y - 4.0f);

			// Breakpoint stuff .. draw it outside and to the left
			if (m_bBreakPoint)
				DrawBreakPoint(g, m_ptLocation + new SizeF(-5.0f, 0.0f));

			// Draw a connecting circle if this block is the connection marker
			if (DS.m_fcibConnectionMarker == this)
			{
				// The first connection fills the bottom exit and later ones the side exit.
				ptf = GetFromPoint(m_fcibNext1 == null ? 0 : 1);
				g.FillEllipse(Brushes.Blue, ptf.X - 2, ptf.Y - 2, 4, 4);
			}
		}
		protected override void DrawMiddle(Graphics g, Brush brush)
		{
			Pen			pen = new Pen(Color.Black, 0.25f);
			PointF[]	aptf = new PointF[4];

			aptf[0] = new PointF(m_ptLocation.X + m_sizeItem.Width / 2.0f, m_ptLocation.Y);
			aptf[1] = new PointF(m_ptLocation.X + m_sizeItem.Width, m_ptLocation.Y + m_sizeItem.Height / 2.0f);
			aptf[2] = new PointF(m_ptLocation.X + m_sizeItem.Width / 2.0f, m_ptLocation.Y + m_sizeItem.Height);
			aptf[3] = new PointF(m_ptLocation.X, m_ptLocation.Y + m_sizeItem.Height / 2.0f);

			g.FillPolygon(brush, aptf);
			g.DrawPolygon(pen, aptf);

			StringFormat	sf = new StringFormat();
			sf.LineAlignment = StringAlignment.Center;
			sf.Alignment = StringAlignment.Center;
			// The text box keeps 3 units from the left and right corners.
			g.DrawString(ParameterToString(m_parameters), DS.m_fontFCItems, Brushes.Black,
				new RectangleF(m_ptLocation.X + 3.0f, m_ptLocation.Y, m_sizeItem.Width - 6.0f, m_sizeItem.Height), sf);
			pen.Dispose();
			sf.Dispose();
		}

		///********************************************************************************
		/// Tests, connection points
		///********************************************************************************
		public override bool HitTest(PointF pt)
		{
			// The bounding rectangle counts, as for the other item types.
			RectangleF		rectf = new RectangleF(m_ptLocation, m_sizeItem);
			return rectf.Contains(pt);
		}
		public override bool IsContainedIn(RectangleF rectf)
		{
			return rectf.Contains(new RectangleF(Location, m_sizeItem));
		}
		/// <summary>
		/// Both exits must be linked.
		/// </summary>
		public override bool CheckValidLinks()
		{
			return m_fcibNext1 != null && m_fcibNext2 != null;
		}
		public override PointF GetToPoint()
		{
			return new PointF(m_ptLocation.X + m_sizeItem.Width / 2.0f, m_ptLocation.Y);
		}
		/// <summary>
		/// Index 0 is the bottom corner (m_fcibNext1), any other the right corner (m_fcibNext2).
		/// </summary>
		public override PointF GetFromPoint(int nIndex)
		{
			if (nIndex == 0)
				return new PointF(m_ptLocation.X + m_sizeItem.Width / 2.0f, m_ptLocation.Y + m_sizeItem.Height);
			return new PointF(m_ptLocation.X + m_sizeItem.Width, m_ptLocation.Y + m_sizeItem.Height / 2.0f);
		}
		public override string GetProcedureString()
		{
			return ParameterToString(m_parameters);
		}
		public override void GetMaxXandY(out float fMaxX, out float fMaxY)
		{
			fMaxX = m_ptLocation.X + m_sizeItem.Width;
			fMaxY = m_ptLocation.Y + m_sizeItem.Height;
		}

		///********************************************************************************
		/// Download
		///********************************************************************************
		/// <summary>
		/// A test compiles to a branch to the Yes item followed by a branch always to the No
		/// item. The box offers BranchIfIPOn for inputs 1 to 8, and for a comparison the loads of
		/// A and B (X, Y, sensor 1 to 4, and for B a constant 0 to 255) and BranchAeqB/AltB/AgtB.
		/// On an error DS.m_strErrorString is set.
		/// </summary>
		public override ArrayList GetCompileInfo(ControlDHGProtocol cdhg, bool bIsStart)
		{
			ArrayList		alCi = new ArrayList();

			switch (m_parameters.m_nFCType)
			{
			case DecisionType.NotSet:
				alCi.Add(new CI_NoFix(CompileInfo.Instr.NOP, this));
				return alCi;
			case DecisionType.InputOn:
				{
					int		nMax = Math.Min(8, cdhg.GetCapabilities().nNumInputs);
					int		nInput;
					if (!int.TryParse(m_parameters.m_strInput, out nInput) || nInput < 1 || nInput > nMax)
					{
						DS.m_strErrorString = string.Format(MT.LU("FCI_DEC_CPE1"), nMax);
						return alCi;
					}
					alCi.Add(new CI_Goto((CompileInfo.Instr)((byte)CompileInfo.Instr.BranchIfIPOn + nInput - 1), this, GetAnswerItem(true)));
				} break;
			case DecisionType.Compare:
				{
					CompileInfo		ciA = GetCompileInfo_Load(cdhg, m_parameters.m_nTypeA, m_parameters.m_strA, true);
					if (ciA == null) return alCi;
					CompileInfo		ciB = GetCompileInfo_Load(cdhg, m_parameters.m_nTypeB, m_parameters.m_strB, false);
					if (ciB == null) return alCi;

					CompileInfo.Instr	nBranch = CompileInfo.Instr.BranchAeqB;
					if (m_parameters.m_nCompare == CompareType.Less)
						nBranch = CompileInfo.Instr.BranchAltB;
					else if (m_parameters.m_nCompare == CompareType.Greater)
						nBranch = CompileInfo.Instr.BranchAgtB;

					alCi.Add(ciB);
					alCi.Add(ciA);
					alCi.Add(new CI_Goto(nBranch, this, GetAnswerItem(true)));
				} break;
			}

			alCi.Add(new CI_Goto(CompileInfo.Instr.BranchAlways, this, GetAnswerItem(false)));
			return alCi;
		}
		/// <summary>
		/// The load of one compared value into A (bIntoA) or B; null with the error set when the
		/// box cannot load it.
		/// </summary>
		CompileInfo GetCompileInfo_Load(ControlDHGProtocol cdhg, OperandType nType, string str, bool bIntoA)
		{
			switch (nType)
			{
			case OperandType.Number:
				{
					// Only B takes a constant byte; A's constant opcodes are those of its other
					// loads.
					if (bIntoA)
					{
						DS.m_strErrorString = MT.LU("FCI_DEC_CPE5");
						return null;
					}
					int		n;
					if (!int.TryParse(str, out n) || n < 0 || n > 255)
					{
						DS.m_strErrorString = MT.LU("FCI_DEC_CPE3");
						return null;
					}
					return new CI_ConstG2(CompileInfo.Instr.LetBeqConst, this, (byte)n);
				}
			case OperandType.Variable:
				if (string.Compare(str, "X", true) == 0)
					return new CI_NoFix(bIntoA ? CompileInfo.Instr.LetAeqX : CompileInfo.Instr.LetBeqX, this);
				if (string.Compare(str, "Y", true) == 0)
					return new CI_NoFix(bIntoA ? CompileInfo.Instr.LetAeqY : CompileInfo.Instr.LetBeqY, this);
				DS.m_strErrorString = MT.LU("FCI_DEC_CPE4");
				return null;
			default:
				{
					int		nMax = Math.Min(4, cdhg.GetCapabilities().nNumSensors);
					int		n;
					if (!int.TryParse(str, out n) || n < 1 || n > nMax)
					{
						DS.m_strErrorString = string.Format(MT.LU("FCI_DEC_CPE2"), nMax);
						return null;
					}
					CompileInfo.Instr	nInstr = bIntoA ? CompileInfo.Instr.LetAeqVal1 : CompileInfo.Instr.LetBeqVal1;
					return new CI_NoFix((CompileInfo.Instr)((byte)nInstr + n - 1), this);
				}
			}
		}
	}
}
