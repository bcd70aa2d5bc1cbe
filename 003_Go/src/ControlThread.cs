using System;
using System.Collections;

namespace Go
{
	///********************************************************************************
	/// <summary>
	/// One running flowchart. MainFrame.SingleStepAllProcedures moves every thread on by one
	/// item per step; the items' SingleStep methods keep the procedure stack, the repeat count
	/// and the wait end here, so each thread runs independently of the others.
	/// </summary>
	public class ControlThread
	{
		///********************************************************************************
		/// Variables:
		///********************************************************************************
		/// <summary>
		/// The item this thread runs next; null until the start item has been copied in.
		/// </summary>
		private FlowChartItemBase	m_fcibCurrent;
		/// <summary>
		/// The flowchart that holds m_fcibCurrent, used to notice a move into another chart.
		/// </summary>
		private FlowChart			m_fcCurrent;

		public FlowChartItemBase	m_ftiStartToUse;
		/// <summary>
		/// Set at the start of a run; the first step then only copies m_ftiStartToUse to
		/// CurrentItem.
		/// </summary>
		public bool					m_bStartNeedsCopying;
		/// <summary>
		/// Cleared by the Stop item that ends the top-level chart.
		/// </summary>
		public bool					m_bRunning;
		/// <summary>
		/// The thread whose flowchart the display follows.
		/// </summary>
		public bool					m_bFollowThis;
		/// <summary>
		/// Set when execution moves into another chart; the runner clears it once it has shown
		/// the new chart.
		/// </summary>
		public bool					m_bFlowChartChanged;
		/// <summary>
		/// Return items of the procedure calls, innermost on top.
		/// </summary>
		public Stack				m_stack;
		/// <summary>
		/// The start item of the procedure being run, where a repeat goes back to.
		/// </summary>
		public FlowChartItemBase	m_fcCurrentProcedure;
		public int					m_nProcRepeat;
		/// <summary>
		/// Performance counter value at which the current wait ends; 0 when no wait is running.
		/// </summary>
		public ulong				m_lWaitEnd;

		///********************************************************************************
		public ControlThread()
		{
			m_fcibCurrent = null;
			m_fcCurrent = null;
			m_ftiStartToUse = null;
			m_bStartNeedsCopying = false;
			m_bRunning = true;
			m_bFollowThis = false;
			m_bFlowChartChanged = false;
			m_stack = new Stack();
			m_fcCurrentProcedure = null;
			m_nProcRepeat = 1;
			m_lWaitEnd = 0;
		}
		///********************************************************************************
		/// <summary>
		/// Setting an item that belongs to another flowchart than the current one sets
		/// m_bFlowChartChanged. Setting null leaves the chart as it was.
		/// </summary>
		public FlowChartItemBase CurrentItem
		{
			get { return m_fcibCurrent; }
			set
			{
				m_fcibCurrent = value;
				if (value == null)
					return;
				if (m_fcCurrent != null && m_fcCurrent.m_alFCI.Contains(value))
					return;

				foreach (FlowChart fc in DS.m_alFlowCharts)
				{
					if (fc.m_alFCI.Contains(value))
					{
						m_fcCurrent = fc;
						m_bFlowChartChanged = true;
						break;
					}
				}
			}
		}
	}
}
