/*
 * Defines a flowchart block that marks either a program start or a procedure entry and carries a
 * name. It draws itself as a start or procedure symbol. When stepped, it passes control straight
 * to its first successor. It saves and loads as a comma-separated line in which successors are
 * stored as positions in the chart's item list. When compiled, an unset block becomes a no-op and
 * a procedure block becomes a procedure definition.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// This flowchart block holds starting information
	/// </summary>
	public class FlowChartItem_Start : FlowChartItem_StartStopBase
	{
		public StartParameters m_parameters;

		[Serializable] public struct StartParameters : ICloneable
		{
			public StartType m_nFCType;
			public string m_strName;

			public StartParameters ( StartType nFCType, string strName )
			{
				m_nFCType = nFCType;
				m_strName = strName;
			}
			#region ICloneable Members

			/// <summary>
			/// Assigning this to a local copies both fields of the struct, so the clone is
			/// independent of the original.
			/// </summary>
			public object Clone()
			{
				StartParameters ret = this;
				return ret;
			}

			#endregion
		}

		/// <summary>
		/// A NotSet type matches no case and returns an empty string.
		/// </summary>
		public static string ParameterToString( StartParameters opp )
		{
			StringBuilder strb = new StringBuilder();
			switch( opp.m_nFCType )
			{
				case StartType.Start:
					strb.AppendFormat( MT.LU("FCI_START_S1"), opp.m_strName );
					break;
				case StartType.Procedure:
					strb.AppendFormat( MT.LU("FCI_START_S2"), opp.m_strName );
					break;
			}
			return strb.ToString();
		}

		/// <summary>
		/// The control thread is not used; execution always continues at the first successor.
		/// </summary>
		public static FlowChartItemBase SingleStep( ControlThread ct, FlowChartItemBase fcib )
		{
			FlowChartItem_Start fcis = (FlowChartItem_Start)fcib;
			return fcis.m_fcibNext1;
		}

		public FlowChartItem_Start( Point ptLocation ) : base( ptLocation )
		{
			// A new block stays NotSet, and so compiles to a NOP, until it is given a type.
			m_parameters = new StartParameters( StartType.NotSet, "" );
		}

		public enum StartType
		{ 
			NotSet		= 0,
			Start		= 1,
			Procedure	= 2
		}
		public override object DeepClone()
		{
			FlowChartItem_Start fcis = new FlowChartItem_Start( new Point( -1, -1 ) );
			DeepCopyParameters( fcis );
			return fcis;
		}
		protected override void DeepCopyParameters( FlowChartItemBase fcib )
		{
			base.DeepCopyParameters (fcib);
			(fcib as FlowChartItem_Start).m_parameters = (StartParameters)m_parameters.Clone();
		}

		public override void GetSaveString(out string str, FlowChart fc )
		{
			StringBuilder strb = new StringBuilder();
			strb.Append( "FCI_Start=" );
			strb.AppendFormat( System.Globalization.CultureInfo.InvariantCulture, "{0},{1},", m_ptLocation.X, m_ptLocation.Y );
			// IndexOf returns -1 for a successor that is null or not in the chart's list, so -1 is
			// written for it.
			int n1 = fc.m_alFCI.IndexOf(m_fcibNext1);
			int n2 = fc.m_alFCI.IndexOf(m_fcibNext2);
			strb.AppendFormat( "{0},{1},", n1, n2 );
			strb.AppendFormat( "{0},{1}", m_parameters.m_nFCType, m_parameters.m_strName );
			str = strb.ToString();
		}

		/// <summary>
		/// Expects x, y, next1, next2, type, name, in the same order that GetSaveString writes
		/// them.
		/// </summary>
		public override void SetLoadString( string[] strP )
		{
			m_ptLocation.X = float.Parse( strP[0], System.Globalization.CultureInfo.InvariantCulture );
			m_ptLocation.Y = float.Parse( strP[1], System.Globalization.CultureInfo.InvariantCulture );
			m_nNext1PreFixup = int.Parse( strP[2] );
			m_nNext2PreFixup = int.Parse( strP[3] );
			// The type is saved by its enum name, such as Procedure, and is matched here without
			// regard to case.
			m_parameters.m_nFCType = (StartType)Enum.Parse( typeof(StartType), strP[4], true );
			m_parameters.m_strName = strP[5];
		}

		public override void RunUnHighlight(Graphics g)
		{
			Brush b;
			if( m_parameters.m_nFCType == StartType.Procedure )
				b = new SolidBrush( DS.m_colSymbolProcedure );
			else
				b = new SolidBrush( DS.m_colSymbolStart );
			
			DrawMiddle( g, b );
			// Each call creates a new brush, so it is disposed right after drawing.
			b.Dispose();
		}

		public override string GetProcedureString()
		{
			return ParameterToString( this.m_parameters );
		}

		public override ArrayList GetCompileInfo( VelnoRa.ControlDHGProtocol cdhg, bool bIsStart )
		{
			ArrayList alRet = new ArrayList();

			// A Start block matches no case and returns an empty list.
			switch( m_parameters.m_nFCType )
			{
				case StartType.NotSet:
					alRet.Add( new CI_NoFix( CompileInfo.Instr.NOP, this ) );
					break;
				case StartType.Procedure:
					alRet.Add( new CI_ProcDef( this ) );
					break;
			}
			return alRet;
		}

	}
}
