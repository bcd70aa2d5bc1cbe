/*
 * Drives the real MainFrame shared through the MainFrame collection fixture. Each test's
 * constructor stops any run left over, reopens examples/Lights.Go through GeneralOpen and clears
 * every output, so tests begin from the same two charts whatever ran before. Clicks go through the
 * harness's Toolbar and Menu, while private fields, mouse handlers and methods are reached by
 * reflection. Runs advance only while the test pumps messages, so checks wait with PumpUntil on
 * the shared DS state: running and single-step flags, control threads, outputs and variables. Some
 * editing tests clear DS.m_bDataDirty at the end, and menu settings that are toggled are toggled
 * back in finally.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Go;
using JalreNex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The real MainFrame opening, running, stepping, pausing and editing examples/Lights.Go through
	/// its own toolbar, menus and flowchart editor.
	/// </summary>
	[Collection("MainFrame")]
	public class MainFrameRunTests
	{
		private MainFrameHarness m_h;
		/// <summary>
		/// Reaches private and public instance members alike; used by the reflective lookups below.
		/// </summary>
		private const BindingFlags	c_bf = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		public MainFrameRunTests(MainFrameHarness h)
		{
			m_h = h;
			// Any run left by an earlier test is stopped before the example is reopened.
			m_h.Stop();
			m_h.Open(m_h.m_strExample);
			// Outputs are cleared in the I/O master directly, since a stopped run leaves them as
			// they were (see StopEndsTheRunAndFreesTheIOPanel).
			for (int n = 0; n < DS.m_ioMaster.abOut.Length; n++)
				DS.m_ioMaster.abOut[n] = false;
		}

		private static object Get(object o, string strName)
		{
			return o.GetType().GetField(strName, c_bf).GetValue(o);
		}

		private static void Mouse(Control c, string strHandler, int nX, int nY, MouseButtons mb = MouseButtons.Left)
		{
			// Invokes the control's protected mouse handler with a one-click MouseEventArgs at nX,
			// nY, so no real mouse or focus is needed.
			c.GetType().GetMethod(strHandler, c_bf).Invoke(c, new object[] { new MouseEventArgs(mb, 1, nX, nY, 0) });
		}

		/// <summary>
		/// Chart n is the n-th loaded flowchart; Thread0 is the first control thread, present only
		/// while a run is live; State is the name of the program state value, such as Stopped or
		/// Paused.
		/// </summary>
		private FlowChart Chart(int n) { return (FlowChart)DS.m_alFlowCharts[n]; }
		private ControlThread Thread0 { get { return (ControlThread)DS.m_alControlThreads[0]; } }
		private string State { get { return m_h.Field("m_nProgState").ToString(); } }

		/// <summary>
		/// The I/O panel's check box of output n (1 based); the panel lists them last first.
		/// </summary>
		private bool PanelOutput(int n)
		{
			object uc = m_h.Field("m_ucIO");
			BMCheckBox[] abm = (BMCheckBox[])Get(uc, "m_abmOutputs");
			// With m_nNumOutputs boxes, output n sits at index count - n: for 8 outputs, output 1
			// is index 7.
			return abm[(int)Get(uc, "m_nNumOutputs") - n].Checked;
		}

		/// <summary>
		/// Clicks a button and waits for the timer to take the single step.
		/// </summary>
		private void Step()
		{
			m_h.Toolbar("SingleStep");
			// The click sets DS.m_bSingleStep and the run's timer clears it once the step is
			// taken, so waiting for false means the step is done.
			Assert.True(MainFrameHarness.PumpUntil(() => !DS.m_bSingleStep, 2000));
		}

		[Fact]
		public void OpeningTheExampleFillsChartsMapAndProcedureText()
		{
			// Lights.Go holds the start chart Lights with seven blocks and the procedure Flash
			// with five.
			Assert.Equal(2, DS.m_alFlowCharts.Count);
			Assert.Equal(7, Chart(0).m_alFCI.Count);
			Assert.Equal(5, Chart(1).m_alFCI.Count);
			bool bIsStart;
			Assert.Equal("Lights", Chart(0).GetPointerToStart(out bIsStart).m_parameters.m_strName);
			Assert.True(bIsStart);
			Assert.Equal("Flash", Chart(1).GetPointerToStart(out bIsStart).m_parameters.m_strName);
			Assert.False(bIsStart);
			// links as the file gives them: the decision loops back to the output and goes on to output off
			FlowChartItemBase fcibDecision = (FlowChartItemBase)Chart(0).m_alFCI[4];
			Assert.Same(Chart(0).m_alFCI[1], fcibDecision.m_fcibNext1);
			Assert.Same(Chart(0).m_alFCI[5], fcibDecision.m_fcibNext2);

			// The map holds one control per chart, in chart order.
			ArrayList alMap = (ArrayList)Get(m_h.Field("m_scMap"), "m_alFlowChartControls");
			Assert.Equal(2, alMap.Count);
			Assert.Same(Chart(1), Get(alMap[1], "m_fcCurrent"));

			ToolStripComboBox tscb = (ToolStripComboBox)m_h.Field("m_tscbProcSel");
			Assert.Equal(2, tscb.Items.Count);
			Assert.Equal(0, tscb.SelectedIndex);
			Assert.Same(Chart(0), Get(m_h.Field("m_ucProcedure"), "m_fcCurrent"));
			string strText = "";
			// Collects the first chart's text lines to check the names and the expression X+1 were
			// read.
			foreach (FlowChart.TextInfo ti in Chart(0).m_alText)
				strText += ti.m_str + "\n";
			Assert.Contains("Lights", strText);
			Assert.Contains("Flash", strText);
			Assert.Contains("X+1", strText);
			// the block tools are enabled once the file is read, although set greyed before it, as at the start
			Control map = (Control)m_h.Field("m_scMap");
			// The start-symbol rectangles are taken before clearing, to know where a start symbol
			// stood.
			System.Drawing.Rectangle[] arectStarts = (System.Drawing.Rectangle[])((ArrayList)Get(map, "m_alStartRects")).ToArray(typeof(System.Drawing.Rectangle));
			Timer timerHover = (Timer)Get(map, "m_timer");
			// After ClearAllData a move over the old start position must not start the map's hover
			// timer.
			typeof(MainFrame).GetMethod("ClearAllData", c_bf).Invoke(m_h.m_mf, null);
			// the map's cleared charts leave no start symbol to hover over
			Mouse(map, "OnMouseMove", arectStarts[0].X + 1, arectStarts[0].Y + 1);
			Assert.False(timerHover.Enabled);
			// With no charts this greys the block tools, as at program start; the reopen must
			// enable them again.
			m_h.m_mf.SetToolbarAndMenuState();
			m_h.Open(m_h.m_strExample);
			ToolStripItem[] atsb = (ToolStripItem[])m_h.Field("m_atsb");
			// Each tool name is also the failure message, to show which one stayed disabled.
			foreach (string strTool in new[] { "OutputItem", "ProcessItem", "DecisionItem", "StopItem", "ConnectionLine", "TextTool" })
				Assert.True(atsb[(int)Enum.Parse(typeof(MainFrame).GetNestedType("tsbutton", c_bf), strTool)].Enabled, strTool);
		}

		[Fact]
		public void StartRunsTheExampleToItsStop()
		{
			// Start sets DS.m_bRunning at once, before any message is pumped.
			m_h.Toolbar("Start");
			Assert.True(DS.m_bRunning);
			// Both outputs on means the run has reached the output and called Flash; the 60 ms
			// pump lets the panel show output 1.
			Assert.True(MainFrameHarness.PumpUntil(() => DS.m_ioMaster.abOut[0] && DS.m_ioMaster.abOut[1], 3000));
			MainFrameHarness.Pump(60);
			Assert.True(PanelOutput(1));
			// The run ends at its Stop block with no control threads left, X at 3 and both outputs
			// off, in DS and in the panel.
			Assert.True(MainFrameHarness.PumpUntil(() => DS.m_alControlThreads.Count == 0, 15000));
			Assert.False(DS.m_bRunning);
			Assert.Equal("Stopped", State);
			Assert.Equal(3f, DS.m_slVars["X"]);
			Assert.False(DS.m_ioMaster.abOut[0]);
			Assert.False(DS.m_ioMaster.abOut[1]);
			Assert.False(PanelOutput(1));
		}

		[Fact]
		public void SingleStepAdvancesOneBlockPerClick()
		{
			// The first step starts a paused run at the start block and each later one moves on a
			// block; output 0 is still off while block 1 is current and on once the step past it
			// is taken.
			Step();
			Assert.Equal("Paused", State);
			Assert.Same(Chart(0).m_alFCI[0], Thread0.CurrentItem);
			Step();
			Assert.Same(Chart(0).m_alFCI[1], Thread0.CurrentItem);
			Assert.False(DS.m_ioMaster.abOut[0]);
			Step();
			Assert.Same(Chart(0).m_alFCI[2], Thread0.CurrentItem);
			Assert.True(DS.m_ioMaster.abOut[0]);
			// the procedure call moves into Flash's start
			Step();
			Assert.Same(Chart(1).m_alFCI[0], Thread0.CurrentItem);
			// Stop leaves the paused run so the next test starts stopped.
			m_h.Stop();
		}

		[Fact]
		public void PauseHoldsTheRunAndPauseOffResumesIt()
		{
			m_h.Toolbar("Start");
			Assert.True(MainFrameHarness.PumpUntil(() => DS.m_ioMaster.abOut[0], 3000));
			// Going by the asserts, index 5 is Start, 6 Stop, 7 PauseOn, 8 PauseOff, 9 SingleStep
			// and 1 the opening button.
			ToolStripItem[] atsb = (ToolStripItem[])m_h.Field("m_atsb");
			// running: Stop and PauseOn in place of Start, no single step, no opening
			Assert.Equal(new bool[] { false, true, true, false, false, false },
				new bool[] { atsb[5].Available, atsb[6].Available, atsb[7].Available, atsb[8].Available, atsb[9].Enabled, atsb[1].Enabled });
			m_h.Toolbar("PauseOn");
			Assert.Equal("Paused", State);
			Assert.Equal(new bool[] { false, true, true }, new bool[] { atsb[7].Available, atsb[8].Available, atsb[9].Enabled });
			// The 100 ms pump lets a step under way finish; the current block must then stay the
			// same for 400 ms.
			MainFrameHarness.Pump(100);
			FlowChartItemBase fcib = Thread0.CurrentItem;
			MainFrameHarness.Pump(400);
			Assert.Same(fcib, Thread0.CurrentItem);
			m_h.Toolbar("PauseOff");
			Assert.True(DS.m_bRunning);
			// Resuming must move the run to another block within two seconds.
			Assert.True(MainFrameHarness.PumpUntil(() => Thread0.CurrentItem != fcib, 2000));
			m_h.Stop();
		}

		[Fact]
		public void RunPausesAtABreakpointOnlyWhenBreakpointsAreUsed()
		{
			// Block 3 of the start chart gets a breakpoint; X is expected 0 at the first pause and
			// 1 at the second, one time round the loop later.
			FlowChartItemBase fcibMake = (FlowChartItemBase)Chart(0).m_alFCI[3];
			fcibMake.BreakPointSet = true;
			// breakpoints are used from the start
			m_h.Toolbar("Start");
			Assert.True(MainFrameHarness.PumpUntil(() => State == "Paused", 5000));
			Assert.Same(fcibMake, Thread0.CurrentItem);
			Assert.Equal(0f, DS.m_slVars["X"]);
			// going on stops at the same block on the next time round
			m_h.Toolbar("PauseOff");
			Assert.True(MainFrameHarness.PumpUntil(() => State == "Paused" && DS.m_slVars["X"] == 1f, 5000));
			Assert.Same(fcibMake, Thread0.CurrentItem);
			m_h.Stop();
			// with the menu setting off the breakpoint is passed by
			m_h.Menu("DUseBP");
			try
			{
				m_h.Toolbar("Start");
				Assert.True(MainFrameHarness.PumpUntil(() => DS.m_alControlThreads.Count == 0, 15000));
				Assert.Equal(3f, DS.m_slVars["X"]);
			}
			finally
			{
				m_h.Menu("DUseBP");
			}
		}

		[Fact]
		public void StopEndsTheRunAndFreesTheIOPanel()
		{
			// The output check boxes are disabled while a run owns the outputs and enabled again
			// by Stop.
			object uc = m_h.Field("m_ucIO");
			BMCheckBox[] abm = (BMCheckBox[])Get(uc, "m_abmOutputs");
			m_h.Toolbar("Start");
			Assert.True(MainFrameHarness.PumpUntil(() => DS.m_ioMaster.abOut[0], 3000));
			Assert.False(abm[0].Enabled);
			// Stop takes effect within the click: the asserts need no pumping.
			m_h.Toolbar("Stop");
			Assert.False(DS.m_bRunning);
			Assert.Equal("Stopped", State);
			Assert.Empty(DS.m_alControlThreads);
			Assert.True(abm[0].Enabled);
			// with no interface connected the outputs are left as the run left them
			MainFrameHarness.Pump(200);
			Assert.True(DS.m_ioMaster.abOut[0]);
		}

		[Fact]
		public void NewProcedureAddsAChartToMapAndSelector()
		{
			// A third chart holding only a start block is added, listed and selected in the
			// selector under its name, and added to the map; the dirty flag it sets is cleared so
			// the shared frame does not stay marked as changed.
			m_h.Toolbar("NewProcedure");
			Assert.Equal(3, DS.m_alFlowCharts.Count);
			Assert.Single(Chart(2).m_alFCI);
			Assert.IsType<FlowChartItem_Start>(Chart(2).m_alFCI[0]);
			ToolStripComboBox tscb = (ToolStripComboBox)m_h.Field("m_tscbProcSel");
			Assert.Equal(3, tscb.Items.Count);
			Assert.Equal(2, tscb.SelectedIndex);
			Assert.Equal(Chart(2).ProcName, tscb.Items[2]);
			ArrayList alMap = (ArrayList)Get(m_h.Field("m_scMap"), "m_alFlowChartControls");
			Assert.Same(Chart(2), Get(alMap[2], "m_fcCurrent"));
			Assert.True(DS.m_bDataDirty);
			DS.m_bDataDirty = false;
		}

		[Fact]
		public void ClickOnABlockSelectsItAndShowsItsPanel()
		{
			// The Output block stands at 40,30 mm; a click 15,7 mm into it, in pixels.
			Control sc = (Control)m_h.Field("m_scFlowChart");
			// Millimetres become pixels through the horizontal DPI: at 96 DPI, 96 / 25.4 ≈ 3.78,
			// so 55 mm is 207 px and 37 mm 139 px.
			float fPixelsPerMm;
			using (System.Drawing.Graphics g = sc.CreateGraphics())
				fPixelsPerMm = g.DpiX / 25.4f;
			// Down then up at one point is a click on the output block.
			Mouse(sc, "OnMouseDown", (int)(55 * fPixelsPerMm), (int)(37 * fPixelsPerMm));
			Mouse(sc, "OnMouseUp", (int)(55 * fPixelsPerMm), (int)(37 * fPixelsPerMm));
			MainFrameHarness.Pump(100);
			Assert.Equal(new object[] { Chart(0).m_alFCI[1] }, Chart(0).m_alSelectedFCItems.ToArray());
			Assert.True(((Control)m_h.Field("m_ucEdit_Output")).Visible);

			// deleting it from its right-click menu takes it out of the selection too
			object fcibOutput = Chart(0).m_alFCI[1];
			// A right button down opens the chart's context menu; going by the asserts, item 1
			// deletes the block under it.
			Mouse(sc, "OnMouseDown", (int)(55 * fPixelsPerMm), (int)(37 * fPixelsPerMm), MouseButtons.Right);
			ContextMenuStrip cms = (ContextMenuStrip)Get(sc, "m_menuRightClick");
			cms.Items[1].PerformClick();
			cms.Close();
			Assert.DoesNotContain(fcibOutput, Chart(0).m_alFCI.ToArray());
			Assert.Empty(Chart(0).m_alSelectedFCItems);
			DS.m_bDataDirty = false;
		}

		[Fact]
		public void CopyAndPastePlacesLinkedClonesWithAClick()
		{
			Control sc = (Control)m_h.Field("m_scFlowChart");
			// Select all takes all seven blocks, and copy leaves out the start block, giving six.
			m_h.Menu("ESelectAll");
			Assert.Equal(7, Chart(0).m_alSelectedFCItems.Count);
			m_h.Menu("ECopy");
			// the start block is not copied
			Assert.Equal(6, DS.m_alCopyList.Count);
			// Paste alone adds nothing; the move places the clones under the mouse and the click
			// at 60, 60 adds them as indices 7 to 12.
			m_h.Menu("EPaste");
			// the pasted blocks follow the mouse and join the chart only on the click
			Assert.Equal(7, Chart(0).m_alFCI.Count);
			Mouse(sc, "OnMouseMove", 60, 60);
			Mouse(sc, "OnMouseDown", 60, 60);
			Mouse(sc, "OnMouseUp", 60, 60);
			Assert.Equal(13, Chart(0).m_alFCI.Count);
			// Each copied block k becomes k + 6, and links among copies are kept: output 7 leads
			// to 8, and decision 10 loops back to 7 and goes on to 11, as blocks 1, 2, 4 and 5 do.
			FlowChartItemBase fcibOutput = (FlowChartItemBase)Chart(0).m_alFCI[7];
			FlowChartItemBase fcibDecision = (FlowChartItemBase)Chart(0).m_alFCI[10];
			Assert.IsType<FlowChartItem_Output>(fcibOutput);
			Assert.Same(Chart(0).m_alFCI[8], fcibOutput.m_fcibNext1);
			Assert.Same(fcibOutput, fcibDecision.m_fcibNext1);
			Assert.Same(Chart(0).m_alFCI[11], fcibDecision.m_fcibNext2);
			// The placed clones become the selection.
			Assert.Equal(6, Chart(0).m_alSelectedFCItems.Count);
			DS.m_bDataDirty = false;
		}

		[Fact]
		public void ARunTimeErrorStopsTheRunAndMarksTheBlock()
		{
			// the wait in Flash loses its way on
			FlowChartItemBase fcibWait = (FlowChartItemBase)Chart(1).m_alFCI[2];
			// With the wait block's link cut, the run fails when it gets there; the error box
			// caption is kept and the box closed.
			fcibWait.m_fcibNext1 = null;
			string strShown = null;
			MainFrameHarness.WhenShown<Form>(f => { strShown = f.Text; f.Close(); });
			m_h.Toolbar("Start");
			Assert.True(MainFrameHarness.PumpUntil(() => strShown != null, 5000));
			Assert.Equal(MT.LU("GEN_RTE2"), strShown);
			Assert.False(DS.m_bRunning);
			// After the error the selector shows Flash, index 1, and the failing block is among
			// the selected ones.
			Assert.Equal(1, ((ToolStripComboBox)m_h.Field("m_tscbProcSel")).SelectedIndex);
			Assert.Contains(fcibWait, Chart(1).m_alSelectedFCItems.ToArray());
			// Lets the closing box and redraws finish before the next test.
			MainFrameHarness.Pump(100);
		}

		[Fact]
		public void StartIsRefusedWithoutAStartBlock()
		{
			((FlowChartItem_Start)Chart(0).m_alFCI[0]).m_parameters.m_nFCType = FlowChartItem_Start.StartType.Procedure;
			// With the only start block changed to a procedure start, Start must show the
			// START_E1H box and begin no run.
			string strShown = null;
			MainFrameHarness.WhenShown<Form>(f => { strShown = f.Text; f.Close(); });
			m_h.Toolbar("Start");
			MainFrameHarness.Pump(100);
			Assert.Equal(MT.LU("START_E1H"), strShown);
			Assert.False(DS.m_bRunning);
			Assert.Equal("Stopped", State);
		}

		[Fact]
		public void RunCurrentRunsOnlyTheChartShown()
		{
			ToolStripComboBox tscb = (ToolStripComboBox)m_h.Field("m_tscbProcSel");
			// Selecting index 1 shows Flash in the procedure view; DRunCurrent then starts one
			// control thread for that chart alone.
			tscb.SelectedIndex = 1;
			Assert.Same(Chart(1), Get(m_h.Field("m_ucProcedure"), "m_fcCurrent"));
			m_h.Menu("DRunCurrent");
			Assert.Single(DS.m_alControlThreads);
			// Flash drives output 1, never output 0, and turns output 1 off before its thread
			// ends.
			Assert.True(MainFrameHarness.PumpUntil(() => DS.m_ioMaster.abOut[1], 3000));
			Assert.False(DS.m_ioMaster.abOut[0]);
			Assert.True(MainFrameHarness.PumpUntil(() => DS.m_alControlThreads.Count == 0, 5000));
			Assert.False(DS.m_ioMaster.abOut[1]);
		}

		[Fact]
		public void FollowFlowchartShowsTheProcedureTheRunEnters()
		{
			ToolStripComboBox tscb = (ToolStripComboBox)m_h.Field("m_tscbProcSel");
			// With following on, four steps reach the call into Flash, as in
			// SingleStepAdvancesOneBlockPerClick, and the selector must have switched to Flash.
			m_h.Menu("DFollowFlowchart");
			try
			{
				for (int n = 0; n < 4; n++)
					Step();
				Assert.Same(Chart(1).m_alFCI[0], Thread0.CurrentItem);
				Assert.Equal(1, tscb.SelectedIndex);
			}
			finally
			{
				// The run is stopped before the setting is toggled back.
				m_h.Stop();
				m_h.Menu("DFollowFlowchart");
			}
		}

		[Fact]
		public void EscapeDuringAPasteLeavesTheChartAsItWas()
		{
			Control sc = (Control)m_h.Field("m_scFlowChart");
			m_h.Menu("ESelectAll");
			m_h.Menu("ECopy");
			m_h.Menu("EPaste");
			((ScrollableControl_EditFlowChart)sc).EscapeKeyPressed();
			// After EscapeKeyPressed ends the paste, a click must not drop the clones: the chart
			// keeps its seven blocks.
			Mouse(sc, "OnMouseDown", 60, 60);
			Mouse(sc, "OnMouseUp", 60, 60);
			Assert.Equal(7, Chart(0).m_alFCI.Count);
		}
	}
}
