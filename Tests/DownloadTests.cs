/*
 * Checks two parts of the download side against the shared static DS state. One is the Variables
 * grid: typed values reach DS.m_slVars, and a stepped Make block's result shows after
 * RunUpdateData. The other is DialogDownLoad.Compile, which turns the charts listed in
 * DS.m_alFlowCharts into program bytes, or fails with an error string and the block the error
 * belongs to. MakeProgram builds one valid two-chart program, and the error theory changes exactly
 * one thing in it before compiling.
 */
using System.Drawing;
using System.Windows.Forms;
using Go;
using JalreNex;
using VelnoRa;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Variables tab and the download's compile (DialogDownLoad.Compile).
	/// </summary>
	public class DownloadTests
	{
		FlowChart m_fcMain;
		FlowChartItem_Process m_fcpCall, m_fcpWait, m_fcpMake;
		FlowChartItem_Decision m_fcdInput;

		public DownloadTests()
		{
			// Each key maps to a text that echoes the key, with {0} where the message carries an
			// argument, so the error theory can compare against strings such as "DL_CPE3 Nope".
			MT.InitialiseMessageStringsFromProgram(new string[] {
				"DL_CPE1", "DL_CPE1", "DL_CPE2", "DL_CPE2", "DL_CPE3", "DL_CPE3 {0}",
				"DL_CPE4", "DL_CPE4 {0}", "DL_CPE5", "DL_CPE5", "FCI_PROC_CPE2", "FCI_PROC_CPE2" });
			// xUnit builds a new instance for each test, so this reset runs before every one;
			// without it, charts registered by Start in an earlier test would stay in the list the
			// compile reads.
			DS.m_alFlowCharts.Clear();
			DS.m_strErrorString = null;
		}

		#region Variables
		/// <summary>
		/// Types into a value cell as a person does: edit, text, leave the cell.
		/// </summary>
		static void Type(DataGridView dgv, int nRow, string str)
		{
			// Setting CurrentCell first makes column 1, the value column, the cell that BeginEdit
			// opens; EndEdit commits through the grid, which is the path the test expects to write
			// DS.m_slVars.
			dgv.CurrentCell = dgv.Rows[nRow].Cells[1];
			dgv.BeginEdit(true);
			dgv.EditingControl.Text = str;
			dgv.EndEdit();
		}

		[Fact]
		public void Variables_ShowWhatAMakeSet_AndAHandValueIsReadByTheRun()
		{
			// Resets the variables, so the grid lists X in row 0 and Y in row 1.
			DS.Vars_RunTimeInit();
			using (Form form = new Form())
			using (UserControl_Variables uc = new UserControl_Variables())
			{
				form.Controls.Add(uc);
				form.Show();
				uc.UpdateData();
				DataGridView dgv = (DataGridView)uc.Controls[0];
				Assert.Equal("Y", dgv.Rows[1].Cells[0].Value);

				// Y = 7 typed in while stopped
				Type(dgv, 1, "7");
				Assert.Equal(7f, DS.m_slVars["Y"]);

				// the run's Make block reads it, and the panel shows what it made
				FlowChartItem_Process fcp = Process(new FlowChart(), FlowChartItem_Process.ProcessType.Make);
				fcp.m_parameters.m_strMakeAssign = "X";
				fcp.m_parameters.m_strMakeExpression = "Y + 1";
				// Stepping the block with a fresh thread evaluates Y + 1 = 7 + 1 and stores 8 in
				// X, which RunUpdateData then shows as the text "8" in row 0.
				FlowChartItem_Process.SingleStep(new ControlThread(), fcp);
				uc.RunUpdateData();
				Assert.Equal("8", dgv.Rows[0].Cells[1].Value);
			}
		}

		[Fact]
		public void Variables_LockedDuringARun_AndNotANumberIsPutBack()
		{
			DS.Vars_RunTimeInit();
			using (Form form = new Form())
			using (UserControl_Variables uc = new UserControl_Variables())
			{
				form.Controls.Add(uc);
				form.Show();
				uc.UpdateData();
				DataGridView dgv = (DataGridView)uc.Controls[0];

				// "many" is not a number, so X keeps 0 and the cell is put back to "0".
				Type(dgv, 0, "many");
				Assert.Equal(0f, DS.m_slVars["X"]);
				Assert.Equal("0", dgv.Rows[0].Cells[1].Value);

				// With the panel read-only, as during a run, BeginEdit refuses to open the cell.
				uc.SetReadOnly(true);
				dgv.CurrentCell = dgv.Rows[0].Cells[1];
				Assert.False(dgv.BeginEdit(false));
				uc.SetReadOnly(false);
				Assert.True(dgv.BeginEdit(false));
				// StopAction has to close an open edit, here the one opened just above.
				uc.StopAction();
				Assert.False(dgv.IsCurrentCellInEditMode);
			}
		}
		#endregion

		#region Compile
		static T Add<T>(FlowChart fc, T fcib) where T : FlowChartItemBase
		{
			fc.m_alFCI.Add(fcib);
			return fcib;
		}

		static FlowChartItem_Process Process(FlowChart fc, FlowChartItem_Process.ProcessType nType)
		{
			FlowChartItem_Process fcp = Add(fc, new FlowChartItem_Process(new Point(0, 0)));
			fcp.m_parameters.m_nFCType = nType;
			return fcp;
		}

		/// <summary>
		/// Unlike Add and Process, this registers the whole chart in DS.m_alFlowCharts, the list
		/// the compile reads; a chart built without a Start call is not registered.
		/// </summary>
		static FlowChartItem_Start Start(FlowChart fc, FlowChartItem_Start.StartType nType, string strName)
		{
			FlowChartItem_Start fcs = Add(fc, new FlowChartItem_Start(new Point(0, 0)));
			fcs.m_parameters.m_nFCType = nType;
			fcs.m_parameters.m_strName = strName;
			DS.m_alFlowCharts.Add(fc);
			return fcs;
		}

		/// <summary>
		/// Main: call Beep twice, wait 1.5 s, input 2 on? yes: stop, no: back to the call.
		/// Beep: X = 5.
		/// </summary>
		void MakeProgram()
		{
			m_fcMain = new FlowChart();
			FlowChartItem_Start fcs = Start(m_fcMain, FlowChartItem_Start.StartType.Start, "Main");
			m_fcpCall = Process(m_fcMain, FlowChartItem_Process.ProcessType.Procedure);
			m_fcpCall.m_parameters.m_strProcedure = "Beep";
			m_fcpCall.m_parameters.m_strProcRepeat = "2";
			m_fcpWait = Process(m_fcMain, FlowChartItem_Process.ProcessType.Wait);
			m_fcpWait.m_parameters.m_strWait = "1.5";
			m_fcdInput = Add(m_fcMain, new FlowChartItem_Decision(new Point(0, 0)));
			m_fcdInput.m_parameters.m_nFCType = FlowChartItem_Decision.DecisionType.InputOn;
			m_fcdInput.m_parameters.m_strInput = "2";
			FlowChartItem_Stop fcst = Add(m_fcMain, new FlowChartItem_Stop(new Point(0, 0)));
			fcs.m_fcibNext1 = m_fcpCall;
			m_fcpCall.m_fcibNext1 = m_fcpWait;
			m_fcpWait.m_fcibNext1 = m_fcdInput;
			// next1 is the Yes exit and next2 the No exit, so the decision loops back to the call
			// until input 2 is on.
			m_fcdInput.m_fcibNext1 = fcst;
			m_fcdInput.m_fcibNext2 = m_fcpCall;

			FlowChart fcProc = new FlowChart();
			FlowChartItem_Start fcsProc = Start(fcProc, FlowChartItem_Start.StartType.Procedure, "Beep");
			m_fcpMake = Process(fcProc, FlowChartItem_Process.ProcessType.Make);
			m_fcpMake.m_parameters.m_strMakeAssign = "X";
			m_fcpMake.m_parameters.m_strMakeExpression = "5";
			fcsProc.m_fcibNext1 = m_fcpMake;
			m_fcpMake.m_fcibNext1 = Add(fcProc, new FlowChartItem_Stop(new Point(0, 0)));
		}

		static bool Compile(out byte[] ab, out FlowChartItemBase fcibError)
		{
			// The dialog is built not connected and only its Compile is used; the using block
			// disposes it once the result is taken.
			using (DialogDownLoad dlg = new DialogDownLoad(new ControlFlowGo("COM9", ControlHandler.PortType.ComPort), DialogDownLoad.ConnectedMode.NotConnected))
				return dlg.Compile(out ab, out fcibError);
		}

		[Fact]
		public void Compile_ProcedureCallWaitAndDecision_GiveTheProgramBytes()
		{
			MakeProgram();
			byte[] ab;
			FlowChartItemBase fcibError;

			Assert.True(Compile(out ab, out fcibError));
			Assert.Equal(new byte[] {
				0x3c, 0x90, 0x10, 0x58, 0x40, 0x02, 0x83, 0x3a, 0xf8,	// U = 0, Gosub 16, U + 1, B = 2, A = U, back if A < B
				0x20, 0x0f,												// wait 15 tenths
				0x31, 0x02, 0x38, 0xf1,									// input 2 on: to the stop, else back to the call
				0x3e,													// stop
				0x65, 0x0f },											// Beep at 16: X = 5, return
				ab);
		}

		[Theory]
		[InlineData("noproc", "DL_CPE3 Nope", "call")]
		[InlineData("unjoined", "DL_CPE2", "wait")]
		[InlineData("block", "FCI_PROC_CPE2", "wait")]
		[InlineData("const", "DL_CPE4 20", "make")]
		[InlineData("far", "DL_CPE5", "decision")]
		[InlineData("twostarts", "DL_CPE1", "start")]
		public void Compile_Error_PointsAtItsBlock(string strCase, string strError, string strBlock)
		{
			// Each case starts from the valid program and changes one thing, so the error and the
			// block it points at come from that change alone.
			MakeProgram();
			FlowChartItemBase fcibStart2 = null;
			switch (strCase)
			{
			case "noproc": m_fcpCall.m_parameters.m_strProcedure = "Nope"; break;
			case "unjoined": m_fcpWait.m_fcibNext1 = null; break;
			// A wait of 30 is refused by the process block's own check (FCI_PROC_CPE2), yet the
			// error still points at the wait.
			case "block": m_fcpWait.m_parameters.m_strWait = "30"; break;
			case "const": m_fcpMake.m_parameters.m_strMakeExpression = "20"; break;
			case "far":
				// 70 waits of 2 bytes between the call and the decision that jumps back to it
				for (int n = 0; n < 70; n++)
				{
					FlowChartItem_Process fcp = Process(m_fcMain, FlowChartItem_Process.ProcessType.Wait);
					fcp.m_parameters.m_strWait = "1";
					// Each new wait is linked in straight after m_fcpWait, ahead of those added
					// before, so the chain runs call, wait, 70 waits, decision; at 2 bytes each
					// they put 140 extra bytes between the decision and the call it jumps back to.
					fcp.m_fcibNext1 = m_fcpWait.m_fcibNext1;
					m_fcpWait.m_fcibNext1 = fcp;
				}
				break;
			// The new chart is registered with a second main start, and the error must point at
			// that one.
			case "twostarts": fcibStart2 = Start(new FlowChart(), FlowChartItem_Start.StartType.Start, "Other"); break;
			}
			byte[] ab;
			FlowChartItemBase fcibError;

			Assert.False(Compile(out ab, out fcibError));
			Assert.Equal(strError, DS.m_strErrorString);
			// Maps the row's block name to the item the error must point at; "start" falls through
			// to the second start, which is null in every other case.
			FlowChartItemBase fcibExpected = strBlock == "call" ? m_fcpCall : strBlock == "wait" ? m_fcpWait
				: strBlock == "make" ? m_fcpMake : strBlock == "decision" ? (FlowChartItemBase)m_fcdInput : fcibStart2;
			Assert.Same(fcibExpected, fcibError);
		}
		#endregion
	}
}
