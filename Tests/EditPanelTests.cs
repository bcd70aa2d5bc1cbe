/*
 * Tests each block's edit panel while it works on a real selection in a
 * ScrollableControl_EditFlowChart. The panels' controls are private, so the tests set them by
 * reflection through F and press buttons through Click, then check what reached the block and DS.
 * A refused OK shows a modal message box, which Refusal closes as soon as it appears and reports
 * by its title. The fields and DS are rebuilt for each test, with one registered chart holding a
 * start.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Go;
using JalreNex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The edit panels as MainFrame joins them: selecting a block puts a copy of its parameters in
	/// DS, the panel edits that copy, and EditFinished hands its result to RemoveSelection.
	/// </summary>
	public class EditPanelTests
	{
		ScrollableControl_EditFlowChart m_sc;
		FlowChart m_fc = new FlowChart();

		public EditPanelTests()
		{
			// These are the refusal titles the tests compare against.
			MT.InitialiseMessageStringsFromProgram(new string[] { "PAN_EDOUTP_EH", "Output block", "PAN_EDPROC_EH", "Process block", "PAN_EDSTART_EH", "Start block" });
			// Gives the panels input, output and motor counts to offer; the motor test expects 4
			// motors from these.
			DS.m_ioMaster = new DS.IOData(8, 8, 4, 4);
			// every chart has a start; its text listing starts there
			m_fc.m_alFCI.Add(new FlowChartItem_Start(new Point(40, 10)));
			DS.m_alFlowCharts.Clear();
			DS.m_alFlowCharts.Add(m_fc);
			DS.m_strErrorString = null;
			m_sc = new ScrollableControl_EditFlowChart();
			// Makes m_fc the chart the editor works on, so the items that Select adds can be
			// selected.
			m_sc.PointToNewProcedure(m_fc);
		}

		/// <summary>
		/// Puts the block in the chart and selects it, which gives DS the copy the panel gets.
		/// </summary>
		T Select<T>(T fcib) where T : FlowChartItemBase
		{
			m_fc.m_alFCI.Add(fcib);
			// This selection is what fills the DS parameter copy (m_fcstParams, m_fcpParams and
			// the others) that each test then passes as Param.
			m_sc.SelectExternallyRequestedItems(fcib);
			return fcib;
		}

		void Finished(object sender, EventArgsDialogResult e)
		{
			// e.nP0 carries the dialog result; RemoveSelection writes the DS copy back to the
			// selected block on OK and leaves the block as it was on Cancel.
			m_sc.RemoveSelection(e.nP0);
		}

		static T F<T>(object o, string strField)
		{
			// Reads a private instance field by name; a wrong name makes GetField return null, and
			// the call then throws NullReferenceException.
			return (T)o.GetType().GetField(strField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Click(object o, string strButton)
		{
			// Calls Button's protected OnClick, so the panel's Click handlers run even though the
			// panel is never placed on a shown form.
			typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(F<Button>(o, strButton), new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Runs the OK and gives the title of the message box it shows (closing it), or null.
		/// </summary>
		static string Refusal(Action actOK)
		{
			string strTitle = null;
			// The hook closes the box as soon as it shows, so actOK returns instead of blocking on
			// a modal message box; strTitle stays null if no form appears.
			using (JalreNexTests.WhenShown<Form>(f => { strTitle = f.Text; f.Close(); }))
				actOK();
			return strTitle;
		}

		[Fact]
		public void StartOKPutsNameAndKindIntoBlock()
		{
			FlowChartItem_Start fcis = Select(new FlowChartItem_Start(new Point(0, 0)));
			UserControl_EditStart uc = new UserControl_EditStart();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcstParams;
			// Index 1 of the type list is Procedure.
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 1;
			// The surrounding spaces are trimmed before the name is stored.
			F<TextBox>(uc, "m_tbName").Text = " Walk ";

			uc.ActAsIfOKClicked();

			Assert.Equal(FlowChartItem_Start.StartType.Procedure, fcis.m_parameters.m_nFCType);
			Assert.Equal("Walk", fcis.m_parameters.m_strName);
			// OK updates the DS copy as well as the block.
			Assert.Equal("Walk", DS.m_fcstParams.m_strName);
			// After OK, no item is shown as being edited.
			Assert.Equal(ScrollableControl_EditFlowChart.FlowChartItem.None, DS.m_nFlowChartItemDisplayed);
		}

		[Fact]
		public void StartEmptyNameIsRefused()
		{
			// The name is set before Select, so the DS copy and the panel both start with "Main".
			FlowChartItem_Start fcis = new FlowChartItem_Start(new Point(0, 0));
			fcis.m_parameters.m_strName = "Main";
			Select(fcis);
			UserControl_EditStart uc = new UserControl_EditStart();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcstParams;
			// A name made only of spaces counts as empty.
			F<TextBox>(uc, "m_tbName").Text = "  ";

			Assert.Equal("Start block", Refusal(uc.ActAsIfOKClicked));
			Assert.Equal("Main", fcis.m_parameters.m_strName);
			// After a refusal the block keeps its name and the Start panel stays the displayed
			// item, so the entry can still be corrected.
			Assert.Equal(ScrollableControl_EditFlowChart.FlowChartItem.Start, DS.m_nFlowChartItemDisplayed);
		}

		[Fact]
		public void StopOKAndCancel()
		{
			FlowChartItem_Stop fcisp = Select(new FlowChartItem_Stop(new Point(0, 0)));
			UserControl_EditStop uc = new UserControl_EditStop();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcspParams;
			// A fresh stop block opens at type index 0, which the assertion after Cancel shows is
			// Stop.
			Assert.Equal(0, F<ComboBox>(uc, "m_cbType").SelectedIndex);
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 1;
			Click(uc, "m_btnCancel");
			Assert.Equal(FlowChartItem_Stop.StopType.Stop, fcisp.m_parameters.m_nFCType);
			Assert.Equal(ScrollableControl_EditFlowChart.FlowChartItem.None, DS.m_nFlowChartItemDisplayed);

			// Cancel ended the selection, so the block is selected again and the panel takes the
			// new DS copy before OK is tried.
			m_sc.SelectExternallyRequestedItems(fcisp);
			uc.Param = DS.m_fcspParams;
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 1;
			Click(uc, "m_btnOK");
			// Index 1 of the stop types is StopAll.
			Assert.Equal(FlowChartItem_Stop.StopType.StopAll, fcisp.m_parameters.m_nFCType);
		}

		[Fact]
		public void ProcessMakeOK()
		{
			FlowChartItem_Process fcp = Select(new FlowChartItem_Process(new Point(0, 0)));
			UserControl_EditProcess uc = new UserControl_EditProcess();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcpParams;
			// Index 2 of the process types is Make, and index 1 of the assign list is Y.
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 2;
			F<ComboBox>(uc, "m_cbMakeAssign").SelectedIndex = 1;
			F<TextBox>(uc, "m_tbMakeExpression").Text = "X + Counter*2";

			uc.ActAsIfOKClicked();

			Assert.Equal(FlowChartItem_Process.ProcessType.Make, fcp.m_parameters.m_nFCType);
			Assert.Equal("Y", fcp.m_parameters.m_strMakeAssign);
			Assert.Equal("X + Counter*2", fcp.m_parameters.m_strMakeExpression);
		}

		[Fact]
		public void ProcessOffersProceduresAndCallsOneRepeated()
		{
			FlowChart fcProc = new FlowChart();
			FlowChartItem_Start fcis = new FlowChartItem_Start(new Point(0, 0));
			fcis.m_parameters = new FlowChartItem_Start.StartParameters(FlowChartItem_Start.StartType.Procedure, "Turn");
			fcProc.m_alFCI.Add(fcis);
			// Registering a chart that starts the procedure Turn is what puts Turn in the panel's
			// procedure list; the main chart's start adds nothing to it.
			DS.m_alFlowCharts.Add(fcProc);
			FlowChartItem_Process fcp = Select(new FlowChartItem_Process(new Point(0, 0)));
			UserControl_EditProcess uc = new UserControl_EditProcess();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcpParams;
			ComboBox cb = F<ComboBox>(uc, "m_cbProcedure");
			Assert.Equal(new object[] { "Turn" }, new ArrayList(cb.Items).ToArray());
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 1;
			cb.SelectedIndex = 0;
			// The repeat count stays text here and is stored as "3".
			F<TextBox>(uc, "m_tbProcRepeat").Text = "3";

			uc.ActAsIfOKClicked();

			Assert.Equal(FlowChartItem_Process.ProcessType.Procedure, fcp.m_parameters.m_nFCType);
			Assert.Equal("Turn", fcp.m_parameters.m_strProcedure);
			Assert.Equal("3", fcp.m_parameters.m_strProcRepeat);
		}

		[Theory]
		[InlineData("-1")]		// a plain number below what the block takes
		[InlineData("2 +")]		// no expression
		public void ProcessWaitRefusesValuesTheBlockCannotRun(string strWait)
		{
			FlowChartItem_Process fcp = Select(new FlowChartItem_Process(new Point(0, 0)));
			UserControl_EditProcess uc = new UserControl_EditProcess();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcpParams;
			// Index 0 of the process types is Wait.
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 0;
			F<TextBox>(uc, "m_tbWait").Text = strWait;

			Assert.Equal("Process block", Refusal(uc.ActAsIfOKClicked));
			Assert.Equal(FlowChartItem_Process.ProcessType.NotSet, fcp.m_parameters.m_nFCType);
			// The panel refuses through its message box only and leaves the run-time error string
			// untouched.
			Assert.Null(DS.m_strErrorString);
		}

		[Fact]
		public void OutputSwitchOK()
		{
			FlowChartItem_Output fco = Select(new FlowChartItem_Output(new Point(0, 0)));
			UserControl_EditOutput uc = new UserControl_EditOutput();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcoParams;
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 0;
			// The text is split at the commas, each entry is trimmed, and the empty entry after
			// the last comma is dropped, which gives "1" and "X+1".
			F<TextBox>(uc, "m_tbOutputsOn").Text = "1, X+1,";
			F<TextBox>(uc, "m_tbOutputsOff").Text = "3";

			uc.ActAsIfOKClicked();

			Assert.Equal(FlowChartItem_Output.OutputType.SwitchOutput, fco.m_parameters.m_nFCType);
			Assert.Equal(new object[] { "1", "X+1" }, fco.m_parameters.m_alOutputsOn.ToArray());
			Assert.Equal(new object[] { "3" }, fco.m_parameters.m_alOutputsOff.ToArray());
		}

		[Fact]
		public void OutputMotorsAddedChangedAndRemoved()
		{
			FlowChartItem_Output fco = Select(new FlowChartItem_Output(new Point(0, 0)));
			UserControl_EditOutput uc = new UserControl_EditOutput();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcoParams;
			Assert.Equal(4, F<ComboBox>(uc, "m_cbMotor").Items.Count);
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 1;
			// After two adds, the direction and power set next apply to the second motor, motor 2.
			// Removing list entry 0 then leaves only that motor, so the block ends with motor "2",
			// power "50" and direction -1 from direction index 1.
			Click(uc, "m_btnAddMotor");
			Click(uc, "m_btnAddMotor");
			F<ComboBox>(uc, "m_cbDirection").SelectedIndex = 1;
			F<ComboBox>(uc, "m_cbPower").Text = "50";
			F<ListBox>(uc, "m_lbMotors").SelectedIndex = 0;
			Click(uc, "m_btnRemoveMotor");

			uc.ActAsIfOKClicked();

			Assert.Equal(FlowChartItem_Output.OutputType.SwitchMotor, fco.m_parameters.m_nFCType);
			FlowChartItem_Output.MotorParameter mp = (FlowChartItem_Output.MotorParameter)Assert.Single(fco.m_parameters.m_alMotors);
			Assert.Equal(new object[] { "2", "50", -1 }, new object[] { mp.m_strMotorExpr, mp.m_strPowerExpr, mp.m_nDir });
		}

		[Theory]
		[InlineData(0, "m_tbOutputsOn", "1,(2")]		// an output that is no expression
		[InlineData(1, "m_cbPower", "150")]			// power above 100
		[InlineData(2, "m_tbSound", "/no/such.wav")]	// a sound file that is not there
		public void OutputRefusesValuesTheBlockCannotRun(int nType, string strField, string strValue)
		{
			FlowChartItem_Output fco = Select(new FlowChartItem_Output(new Point(0, 0)));
			UserControl_EditOutput uc = new UserControl_EditOutput();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcoParams;
			F<ComboBox>(uc, "m_cbType").SelectedIndex = nType;
			// A motor is added in every row, so the motor fields hold a motor when the type is
			// motors (index 1).
			Click(uc, "m_btnAddMotor");
			// Control covers both the text boxes and the power combo box, since only Text is set.
			F<Control>(uc, strField).Text = strValue;

			Assert.Equal("Output block", Refusal(uc.ActAsIfOKClicked));
			// A refused OK leaves the block's type NotSet.
			Assert.Equal(FlowChartItem_Output.OutputType.NotSet, fco.m_parameters.m_nFCType);
		}

		[Fact]
		public void OutputSoundStopNeedsNoFile()
		{
			FlowChartItem_Output fco = Select(new FlowChartItem_Output(new Point(0, 0)));
			UserControl_EditOutput uc = new UserControl_EditOutput();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fcoParams;
			F<ComboBox>(uc, "m_cbType").SelectedIndex = 2;
			// With the sound type Stop no file name is given, and OK is still accepted.
			F<ComboBox>(uc, "m_cbSoundType").SelectedIndex = (int)FlowChartItem_Output.SoundType.Stop;

			uc.ActAsIfOKClicked();

			Assert.Equal(FlowChartItem_Output.SoundType.Stop, fco.m_parameters.m_nSoundType);
			Assert.Equal(FlowChartItem_Output.OutputType.Sound, fco.m_parameters.m_nFCType);
		}

		[Fact]
		public void TextOKPutsTextIntoBlock()
		{
			FlowChartItem_Text fct = Select(new FlowChartItem_Text(new Point(0, 0)));
			UserControl_EditText uc = new UserControl_EditText();
			uc.EditFinished += Finished;
			uc.Param = DS.m_fctParams;
			F<TextBox>(uc, "m_tbText").Text = "Lights\r\nthen motors";

			// The text panel is closed with its real OK button, and the line break is kept exactly
			// as typed.
			Click(uc, "m_btnOK");

			Assert.Equal("Lights\r\nthen motors", fct.m_parameters.m_strText);
			Assert.Equal(ScrollableControl_EditFlowChart.FlowChartItem.None, DS.m_nFlowChartItemDisplayed);
		}
	}
}
