/*
 * Stop terminal item, whose StopType drives stepping, compiling and file storage. SingleStep ends
 * the run when the control thread's stack is empty; otherwise it repeats the current procedure or
 * pops the next item. StopAll instead raises a global flag, and an unset type reports a runtime
 * error. GetCompileInfo emits one matching instruction. Items save as a single comma-separated
 * line that SetLoadString reads back in the same field order. New items default to Stop.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using VelnoRa;
using JalreNex;

namespace Go
{
	///*************************************************************************
	public class FlowChartItem_Stop : FlowChartItem_StartStopBase
	{
		///********************************************************************************
		/// Static Items
		///********************************************************************************
		public enum StopType
		{
			/// <summary>
			/// NotSet produces an empty label, compiles to NOP and is a runtime error when stepped.
			/// </summary>
			NotSet,

			Stop,
			StopAll,
		}

		public struct StopParameters : ICloneable
		{
			public StopType		m_nFCType;

			public StopParameters(StopType nFCType)
			{
				m_nFCType = nFCType;
			}

			public object Clone()
			{
				// Assigning a struct copies it, so Clone returns an independent boxed copy.
				StopParameters		sp = this;
				return sp;
			}
		}

		public StopParameters		m_parameters;

		public static string ParameterToString(StopParameters opp)
		{
			StringBuilder		sb = new StringBuilder();

			// NotSet falls through with no case and yields an empty string.
			switch (opp.m_nFCType)
			{
			case FlowChartItem_Stop.StopType.Stop:
				sb.AppendFormat(MT.LU("FCI_STOP_S1"));
				break;
			case FlowChartItem_Stop.StopType.StopAll:
				sb.AppendFormat(MT.LU("FCI_STOP_S2"));
				break;
			}

			return sb.ToString();
		}
		///********************************************************************************
		public static FlowChartItemBase SingleStep(ControlThread ct, FlowChartItemBase fcib)
		{
			// The cast throws if an item of another type is passed.
			FlowChartItem_Stop		fcista = (FlowChartItem_Stop)fcib;

			if (fcista.m_parameters.m_nFCType == StopType.Stop)
			{
				// An empty stack means the top-level chart is finishing: the thread stops and the
				// same item is returned as the current one.
				if (ct.m_stack.Count == 0)
				{	// End of flow chart
					ct.m_bRunning = false;
					return fcib;
				}
				// Counts down the remaining repeats. With m_nProcRepeat at 3, it becomes 2 and
				// execution jumps back to the procedure's start; at 1, it becomes 0 and falls
				// through to the pop.
				ct.m_nProcRepeat--;
				if (ct.m_nProcRepeat > 0)
				{
					// Return to the start of this procedure
					return ct.m_fcCurrentProcedure;
				}
				// Remove it (we are finished now)
				ct.m_bFlowChartChanged = true;
				// The item on top of the stack becomes the next one executed, after the change
				// flag is set.
				return (FlowChartItemBase) ct.m_stack.Pop();
			}
			else if (fcista.m_parameters.m_nFCType == StopType.StopAll)
			{
				// Sets the global flag and returns no next item.
				DS.m_bStopAll = true;
				return null;
			}
			else
			{
				// Any other type, such as NotSet, sets the error string and returns no next item.
				DS.m_strErrorString = MT.LU("FCI_STOP_RTE1");
				return null;
			}
		}
		///********************************************************************************
		/// Date:      10.11.2010 15:25
		/// Updated:   10.11.2010 15:25
		///********************************************************************************
		public FlowChartItem_Stop(Point ptLocation)
			: base(ptLocation)
		{
			m_parameters = new StopParameters(StopType.Stop);
		}
		///********************************************************************************
		/// Date:      07.07.2010 13:23
		/// Updated:   07.07.2010 13:23
		///********************************************************************************
		public override object DeepClone()
		{
			// The temporary (-1, -1) location is overwritten with the source's positions by
			// DeepCopyParameters.
			FlowChartItem_Stop		fci = new FlowChartItem_Stop(new Point(-1, -1));
			DeepCopyParameters(fci);
			return fci;
		}
		///********************************************************************************
		/// Date:      07.07.2010 13:28
		/// Updated:   07.07.2010 13:28
		///********************************************************************************
		protected override void DeepCopyParameters(FlowChartItemBase fcib)
		{
			base.DeepCopyParameters(fcib);
			FlowChartItem_Stop	fcib2 = fcib as FlowChartItem_Stop;

			fcib2.m_parameters = (StopParameters) m_parameters.Clone();
		}
		///**********************************************************************************************
		/// Save
		/// Load
		///**********************************************************************************************
		///	What: Used for saving to file.  Converts from a serialized string to binary data
		/// 
		///	Sanity checks:	
		///**********************************************************************************************
		public override void GetSaveString(out string str, FlowChart fc)
		{
			StringBuilder		sb = new StringBuilder();

			// Writes a line such as "FCI_Stop=10,20,3,-1,Stop". The XOR location and breakpoint
			// flag are not saved.
			sb.Append("FCI_Stop=");
			sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},", m_ptLocation.X, m_ptLocation.Y);
			// A link not found in the list is written as -1, which FixupLinks later turns back
			// into null.
			int		nNext1 = fc.m_alFCI.IndexOf(m_fcibNext1);
			int		nNext2 = fc.m_alFCI.IndexOf(m_fcibNext2);
			sb.AppendFormat("{0},{1},", nNext1, nNext2);
			sb.AppendFormat("{0}", m_parameters.m_nFCType);

			str = sb.ToString();
		}
		public override void SetLoadString(string[] strP)
		{
			// strP holds the five fields in the order GetSaveString writes them. Coordinates use
			// the invariant culture to match the save format.
			m_ptLocation.X = float.Parse(strP[0], System.Globalization.CultureInfo.InvariantCulture);
			m_ptLocation.Y = float.Parse(strP[1], System.Globalization.CultureInfo.InvariantCulture);
			// Indices stay pending until FixupLinks runs over the fully loaded list.
			m_nNext1PreFixup = int.Parse(strP[2]);
			m_nNext2PreFixup = int.Parse(strP[3]);
			// The type is matched by name, ignoring case.
			m_parameters.m_nFCType = (StopType) Enum.Parse(typeof(StopType), strP[4], true);
		}
		///********************************************************************************
		/// Date:      07.07.2010 13:05
		/// Updated:   07.07.2010 13:05
		///********************************************************************************
		public override string GetProcedureString()
		{
			return ParameterToString(m_parameters);
		}
		///********************************************************************************
		/// Date:      07.07.2010 12:48
		/// Updated:   07.07.2010 12:48
		///********************************************************************************
		public override bool CheckValidLinks()
		{
			// A stop item needs no outgoing link, so it always passes, unlike the base rule that
			// requires the first link.
			return true;
		}
		///********************************************************************************
		/// Date:      07.07.2010 13:05
		/// Updated:   07.07.2010 13:05
		///********************************************************************************
		public override ArrayList GetCompileInfo(ControlDHGProtocol cdhg, bool bIsStart)
		{
			ArrayList	alInstrs = new ArrayList();

			switch (m_parameters.m_nFCType)
			{
			case StopType.NotSet:
				alInstrs.Add(new CI_NoFix(CompileInfo.Instr.NOP, this));
				break;
			case StopType.Stop:
				CompileInfo.Instr		nInstr = CompileInfo.Instr.Stop;
				// Outside the starting chart, a Stop ends a sub-procedure and compiles to a return
				// instead of a full stop.
				if (!bIsStart)
					nInstr = CompileInfo.Instr.RetFromSub;

				alInstrs.Add(new CI_NoFix(nInstr, this));
				break;
			case StopType.StopAll:
				alInstrs.Add(new CI_NoFix(CompileInfo.Instr.StopAll, this));
				break;
			}

			return alInstrs;
		}
	}
}
