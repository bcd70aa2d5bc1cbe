/*
 * Runs flowcharts end to end and tests the Decision block on its own. Load builds charts from
 * saved-file lines of the form type=fields and resolves links only after every item of the chart
 * exists. StartThread puts a control thread on the chart's first item, and Run calls MainFrame's
 * private step method, on an instance made without its constructor, until DS reports stop-all or
 * an error. Results are read back from shared DS state: variables, outputs, the error string and
 * the item it points at. The Decision tests call SingleStep, GetCompileInfo and the save and load
 * pair directly, and drive the Decision edit panel on a shown form.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Go;
using JalreNex;
using VelnoRa;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs flowcharts the way MainFrame does: loaded from "FCI_...=" lines through SetLoadString
	/// and stepped by MainFrame's own SingleStepAllProcedures; and the Decision block and its edit panel.
	/// </summary>
	public class FlowChartRunTests
	{
		ArrayList		m_alShown = new ArrayList();

		public FlowChartRunTests()
		{
			// Keys map to texts with {0} where the message takes a number; for example,
			// FCI_DEC_RTE1 with 9 reads "Input 9 does not exist.".
			MT.InitialiseMessageStringsFromProgram(new string[] {
				"GEN_RTE1", "links", "FCI_DEC_RTE1", "Input {0} does not exist.",
				"FCI_DEC_RTE2", "Sensor {0} does not exist.", "FCI_DEC_S1", "If input {0} on" });
			// Every run-time global is reset, because Run stops on DS.m_bStopAll or
			// DS.m_strErrorString and would end at once if an earlier test had left either one
			// set.
			DS.m_alFlowCharts.Clear();
			DS.m_alControlThreads.Clear();
			DS.m_strErrorString = null;
			DS.m_ftiErrorPtr = null;
			DS.m_bSingleStep = false;
			DS.m_bStopAll = false;
			// Fresh I/O, so every output starts off; the run test checks all 8.
			DS.m_ioMaster = new DS.IOData(8, 8, 4, 4);
			// Variables are reset so that X starts from its initial value; the loop test's final 3
			// depends on this.
			DS.Vars_RunTimeInit();
		}

		#region helpers
		/// <summary>
		/// A flowchart from the lines of a .go file, as MainFrame.GoOpen builds it.
		/// </summary>
		static FlowChart Load(params string[] astrLines)
		{
			FlowChart		fc = new FlowChart();
			foreach (string strLine in astrLines)
			{
				// Each line is type=fields: the text before the first '=' picks the item class,
				// and any type not listed becomes a Stop.
				int					nPos = strLine.IndexOf('=');
				string				strType = strLine.Substring(0, nPos);
				FlowChartItemBase	fi;
				if (strType == "FCI_Decision") fi = new FlowChartItem_Decision(new System.Drawing.Point(-1, -1));
				else if (strType == "FCI_Output") fi = new FlowChartItem_Output(new System.Drawing.Point(-1, -1));
				else if (strType == "FCI_Process") fi = new FlowChartItem_Process(new System.Drawing.Point(-1, -1));
				else if (strType == "FCI_Start") fi = new FlowChartItem_Start(new System.Drawing.Point(-1, -1));
				else fi = new FlowChartItem_Stop(new System.Drawing.Point(-1, -1));
				// The fields after '=' are split at every comma, so no single field can hold a
				// comma.
				fi.SetLoadString(strLine.Substring(nPos + 1).Split(','));
				fc.m_alFCI.Add(fi);
			}
			// Links are saved as positions in m_alFCI, so they can only be resolved once every
			// item is in the list. In "FCI_Start=0,0,1,-1,..." the third field, 1, links to item
			// 1, and -1 means no link.
			foreach (FlowChartItemBase fci in fc.m_alFCI)
				fci.FixupLinks(fc);
			// Registered in DS; the procedure test depends on the chart for P being listed here.
			DS.m_alFlowCharts.Add(fc);
			return fc;
		}
		static ControlThread StartThread(FlowChart fc)
		{
			ControlThread		ct = new ControlThread();
			// The chart's first item has to be its Start, because that is the item the thread is
			// told to start from.
			ct.m_ftiStartToUse = (FlowChartItemBase)fc.m_alFCI[0];
			ct.m_bStartNeedsCopying = true;
			ct.CurrentItem = null;
			DS.m_alControlThreads.Add(ct);
			return ct;
		}
		/// <summary>
		/// Steps every thread with MainFrame.SingleStepAllProcedures until the run ends or an error stops
		/// it. The window is not built: with its follow setting off the pass needs none of it. The threads
		/// are not followed, so each change of chart is left flagged and noted here in m_alShown.
		/// </summary>
		void Run()
		{
			// GetUninitializedObject makes a MainFrame without running its constructor, so no
			// window or controls are created.
			MainFrame		mf = (MainFrame)FormatterServices.GetUninitializedObject(typeof(MainFrame));
			// The object was never constructed, so its finalizer is kept from running on it.
			GC.SuppressFinalize(mf);
			MethodInfo		miStep = typeof(MainFrame).GetMethod("SingleStepAllProcedures",
				BindingFlags.NonPublic | BindingFlags.Instance);
			Stopwatch		sw = Stopwatch.StartNew();
			// Each pass steps every thread once; the loop ends when a stop sets DS.m_bStopAll or
			// an item sets the error string.
			while (!DS.m_bStopAll && DS.m_strErrorString == null)
			{
				miStep.Invoke(mf, null);
				foreach (ControlThread ct in DS.m_alControlThreads)
					if (ct.m_bFlowChartChanged)
					{
						// Clearing the flag lets the next change of chart be recorded as a new
						// entry.
						ct.m_bFlowChartChanged = false;
						m_alShown.Add(ct.CurrentItem);
					}
				// Fails the test instead of hanging if the chart never reaches a stop.
				Assert.True(sw.ElapsedMilliseconds < 5000, "the flowchart did not end");
			}
		}
		static float Var(string strName)
		{
			float		f;
			// The name is evaluated as a run-time expression, which yields the variable's current
			// value.
			DS.ExpressionEval(out f, strName, DS.EvalMode.RunTime);
			return f;
		}
		/// <summary>
		/// A decision whose exits lead to two stop items, Yes (next1) and No (next2).
		/// </summary>
		static FlowChartItem_Decision Decision(FlowChartItem_Decision.DecisionParameters dp)
		{
			FlowChartItem_Decision		fcd = new FlowChartItem_Decision(new System.Drawing.Point(0, 0));
			fcd.m_parameters = dp;
			// The stops belong to no chart; SingleStep only returns which of them comes next.
			fcd.m_fcibNext1 = new FlowChartItem_Stop(new System.Drawing.Point(0, 30));
			fcd.m_fcibNext2 = new FlowChartItem_Stop(new System.Drawing.Point(40, 30));
			return fcd;
		}
		static FlowChartItem_Decision.DecisionParameters Compare(FlowChartItem_Decision.OperandType nTypeA, string strA,
			FlowChartItem_Decision.CompareType nCompare, FlowChartItem_Decision.OperandType nTypeB, string strB)
		{
			FlowChartItem_Decision.DecisionParameters	dp = new FlowChartItem_Decision.DecisionParameters(FlowChartItem_Decision.DecisionType.Compare);
			dp.m_nTypeA = nTypeA; dp.m_strA = strA; dp.m_nCompare = nCompare; dp.m_nTypeB = nTypeB; dp.m_strB = strB;
			return dp;
		}
		#endregion

		#region running
		[Fact]
		public void Run_OutputsMakeWaitAndDecisionLoop_EndAtStop()
		{
			// Output 1 on; X = X+1 and a short wait until X < 3 is false; then 1 off, 2 on; Stop.
			FlowChart		fc = Load(
				"FCI_Start=0,0,1,-1,Start,Main",
				"FCI_Output=0,10,2,-1,SwitchOutput,1,1,0,0,,Once,",
				"FCI_Process=0,30,3,-1,Make,,X,X+1,,",
				"FCI_Process=0,50,4,-1,Wait,0.01,,,,",
				"FCI_Decision=0,70,2,5,Compare,,Variable,X,Less,Number,3,False",
				"FCI_Output=0,100,6,-1,SwitchOutput,1,2,1,1,0,,Once,",
				"FCI_Stop=0,120,-1,-1,Stop");
			// The decision's links 2 and 5 send Yes back to the Make at item 2 and No on to the
			// output at item 5, so X goes 1, 2, 3 and the loop ends when 3 < 3 is false.
			ControlThread	ct = StartThread(fc);

			Run();

			Assert.Null(DS.m_strErrorString);
			// The thread has ended at the Stop, item 6.
			Assert.False(ct.m_bRunning);
			Assert.Same(fc.m_alFCI[6], ct.CurrentItem);
			Assert.Equal(3.0f, Var("X"));
			// Output 1 was switched on and later off and output 2 on, so only index 1 is true.
			Assert.Equal(new bool[] { false, true, false, false, false, false, false, false }, DS.m_ioMaster.abOut);
		}

		[Fact]
		public void Run_ProcedureWithRepeat_RunsItThreeTimesAndReturns()
		{
			FlowChart		fcMain = Load(
				"FCI_Start=0,0,1,-1,Start,Main",
				"FCI_Process=0,20,2,-1,Procedure,,,,P,3",
				"FCI_Stop=0,40,-1,-1,Stop");
			FlowChart		fcProc = Load(
				"FCI_Start=0,0,1,-1,Procedure,P",
				"FCI_Process=0,20,2,-1,Make,,X,X+1,,",
				"FCI_Stop=0,40,-1,-1,Stop");
			// The call names procedure P with a repeat of 3, so its Make runs three times and X
			// goes from 0 to 3.
			ControlThread	ct = StartThread(fcMain);

			Run();

			Assert.Null(DS.m_strErrorString);
			Assert.Equal(3.0f, Var("X"));
			// The thread's stack is empty again once the calls have returned.
			Assert.Empty(ct.m_stack);
			// The display follows into the procedure once, not on each repeat, and back.
			Assert.Equal(new object[] { fcMain.m_alFCI[0], fcProc.m_alFCI[0], fcMain.m_alFCI[2] }, m_alShown.ToArray());
		}

		[Fact]
		public void Run_DecisionWithoutSecondLink_StopsWithLinkError()
		{
			FlowChart		fc = Load(
				"FCI_Start=0,0,1,-1,Start,Main",
				"FCI_Decision=0,20,2,-1,InputOn,1,Variable,,Equal,Number,,False",
				"FCI_Stop=0,50,-1,-1,Stop");
			// The decision's second link is -1, so its No exit leads nowhere.
			StartThread(fc);

			Run();

			// GEN_RTE1 reads "links", and the error points at the decision, item 1.
			Assert.Equal("links", DS.m_strErrorString);
			Assert.Same(fc.m_alFCI[1], DS.m_ftiErrorPtr);
		}
		#endregion

		#region decision
		[Fact]
		public void Decision_SaveAndLoad_KeepsParametersAndLinks()
		{
			FlowChartItem_Decision		fcd = Decision(Compare(FlowChartItem_Decision.OperandType.Sensor, "2",
				FlowChartItem_Decision.CompareType.Greater, FlowChartItem_Decision.OperandType.Variable, "Y"));
			fcd.m_parameters.m_bSwitchYN = true;
			FlowChart		fc = new FlowChart();
			// The stops go into the chart too, because the saved links are their positions in it.
			fc.m_alFCI.AddRange(new object[] { fcd, fcd.m_fcibNext1, fcd.m_fcibNext2 });

			string		str, str2;
			fcd.GetSaveString(out str, fc);
			FlowChartItem_Decision		fcdLoaded = new FlowChartItem_Decision(new System.Drawing.Point(-1, -1));
			fcdLoaded.SetLoadString(str.Substring(str.IndexOf('=') + 1).Split(','));
			fcdLoaded.FixupLinks(fc);
			// Saving the loaded item again must give the same text, and Assert.Equal then compares
			// the parameters as values.
			fcdLoaded.GetSaveString(out str2, fc);

			Assert.StartsWith("FCI_Decision=", str);
			Assert.Equal(str, str2);
			Assert.Equal(fcd.m_parameters, fcdLoaded.m_parameters);
			// FixupLinks resolves the No link back to the very same stop object.
			Assert.Same(fcd.m_fcibNext2, fcdLoaded.m_fcibNext2);
		}

		[Fact]
		public void Start_SaveAndLoad_KeepsPointDecimalsUnderACommaCulture()
		{
			System.Globalization.CultureInfo	ciSaved = System.Threading.Thread.CurrentThread.CurrentCulture;
			// German culture writes decimals with a comma, which would clash with the commas
			// between fields; the item must read and write point decimals whatever the culture.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				FlowChartItem_Start		fcis = new FlowChartItem_Start(new System.Drawing.Point(-1, -1));
				fcis.SetLoadString("10.5,20.25,-1,-1,Procedure,Flash".Split(','));
				string		str;
				fcis.GetSaveString(out str, new FlowChart());
				Assert.Equal("FCI_Start=10.5,20.25,-1,-1,Procedure,Flash", str);
			}
			finally
			{
				// The culture is restored even when an assertion fails, so later tests run under
				// the culture they expect.
				System.Threading.Thread.CurrentThread.CurrentCulture = ciSaved;
			}
		}

		[Fact]
		public void Decision_InputOn_LeavesByTheAnswerSwitchYNChooses()
		{
			FlowChartItem_Decision.DecisionParameters	dp = new FlowChartItem_Decision.DecisionParameters(FlowChartItem_Decision.DecisionType.InputOn);
			dp.m_strInput = "3";
			FlowChartItem_Decision		fcd = Decision(dp);
			ControlThread				ct = new ControlThread();

			// Input "3" is read from abIn[2], because inputs are numbered from 1.
			DS.m_ioMaster.abIn[2] = true;
			Assert.Same(fcd.m_fcibNext1, FlowChartItem_Decision.SingleStep(ct, fcd));
			fcd.m_parameters.m_bSwitchYN = true;
			// m_bSwitchYN swaps the exits, so the same input that is on now leaves by No.
			Assert.Same(fcd.m_fcibNext2, FlowChartItem_Decision.SingleStep(ct, fcd));
			DS.m_ioMaster.abIn[2] = false;
			// Input off with the exits swapped leaves by next1.
			Assert.Same(fcd.m_fcibNext1, FlowChartItem_Decision.SingleStep(ct, fcd));
			Assert.Equal("If input 3 on", fcd.GetProcedureString());
		}

		[Fact]
		public void Decision_Compare_SensorVariableAndNumber()
		{
			ControlThread		ct = new ControlThread();
			// Sensor "2" reads afSensor[1], which is 50 here.
			DS.m_ioMaster.afSensor[1] = 50.0f;
			DS.Vars_SetValue("X", 40.0f);

			FlowChartItem_Decision		fcd = Decision(Compare(FlowChartItem_Decision.OperandType.Sensor, "2",
				FlowChartItem_Decision.CompareType.Greater, FlowChartItem_Decision.OperandType.Variable, "X"));
			// 50 > X, where X = 40, is true, so the decision leaves by Yes.
			Assert.Same(fcd.m_fcibNext1, FlowChartItem_Decision.SingleStep(ct, fcd));
			fcd.m_parameters.m_nCompare = FlowChartItem_Decision.CompareType.Less;
			// 50 < 40 is false, so the decision leaves by No.
			Assert.Same(fcd.m_fcibNext2, FlowChartItem_Decision.SingleStep(ct, fcd));
			fcd.m_parameters.m_nTypeB = FlowChartItem_Decision.OperandType.Number;
			fcd.m_parameters.m_strB = "50";
			fcd.m_parameters.m_nCompare = FlowChartItem_Decision.CompareType.Equal;
			// Against the number 50, 50 = 50 gives Yes.
			Assert.Same(fcd.m_fcibNext1, FlowChartItem_Decision.SingleStep(ct, fcd));
			Assert.Null(DS.m_strErrorString);
		}

		[Fact]
		public void Decision_InputOrSensorTheBoxHasNot_IsARunTimeError()
		{
			FlowChartItem_Decision.DecisionParameters	dp = new FlowChartItem_Decision.DecisionParameters(FlowChartItem_Decision.DecisionType.InputOn);
			dp.m_strInput = "9";
			// Input 9 is beyond the inputs DS.m_ioMaster has, so SingleStep returns no next item
			// and sets the message with the number.
			Assert.Null(FlowChartItem_Decision.SingleStep(new ControlThread(), Decision(dp)));
			Assert.Equal("Input 9 does not exist.", DS.m_strErrorString);

			DS.m_strErrorString = null;
			dp = Compare(FlowChartItem_Decision.OperandType.Number, "1", FlowChartItem_Decision.CompareType.Equal,
				FlowChartItem_Decision.OperandType.Sensor, "5");
			// The same holds for a sensor beyond those DS.m_ioMaster has, here given as operand B.
			Assert.Null(FlowChartItem_Decision.SingleStep(new ControlThread(), Decision(dp)));
			Assert.Equal("Sensor 5 does not exist.", DS.m_strErrorString);
		}

		/// <summary>
		/// The instructions as opcode and, for a branch, the item it goes to.
		/// </summary>
		static object[] Instrs(ArrayList alCi)
		{
			ArrayList		al = new ArrayList();
			foreach (CompileInfo ci in alCi)
			{
				// The first data byte is the opcode; a branch also adds the item it goes to, and a
				// ConstG2 entry adds its constant byte.
				al.Add((CompileInfo.Instr)ci.m_abData[0]);
				if (ci.m_nFU == CompileInfo.FU.Goto) al.Add(ci.m_fcibGoto);
				if (ci.m_nFU == CompileInfo.FU.ConstG2) al.Add(ci.m_bConstValue);
			}
			return al.ToArray();
		}
		static ControlDHGProtocol Box(int nInputs)
		{
			// Only the number of inputs differs between calls, so the error theory can ask for
			// more inputs than the box has.
			return new ControlDHGProtocol(new ControlBase.Capabilities("T", nInputs, 8, 4, 4, ControlBase.ControlType.FlowGo, true, true, true),
				"COM1", ControlHandler.PortType.ComPort);
		}

		[Fact]
		public void Decision_CompileInputOn_BranchesToYesThenAlwaysToNo()
		{
			FlowChartItem_Decision.DecisionParameters	dp = new FlowChartItem_Decision.DecisionParameters(FlowChartItem_Decision.DecisionType.InputOn);
			dp.m_strInput = "3";
			dp.m_bSwitchYN = true;
			FlowChartItem_Decision		fcd = Decision(dp);

			ArrayList		alCi = fcd.GetCompileInfo(Box(8), true);

			Assert.Null(DS.m_strErrorString);
			// With m_bSwitchYN set, the conditional branch goes to next2 and the unconditional one
			// to next1, which is the exits swapped.
			Assert.Equal(new object[] { (CompileInfo.Instr)0x32, fcd.m_fcibNext2, CompileInfo.Instr.BranchAlways, fcd.m_fcibNext1 }, Instrs(alCi));
		}

		[Fact]
		public void Decision_CompileCompare_LoadsBAndAThenBranches()
		{
			FlowChartItem_Decision		fcd = Decision(Compare(FlowChartItem_Decision.OperandType.Sensor, "2",
				FlowChartItem_Decision.CompareType.Greater, FlowChartItem_Decision.OperandType.Number, "40"));

			ArrayList		alCi = fcd.GetCompileInfo(Box(8), true);

			Assert.Null(DS.m_strErrorString);
			// B is loaded first with the constant 40, then A; next comes a branch on A > B to Yes,
			// and last an unconditional branch to No.
			Assert.Equal(new object[] { CompileInfo.Instr.LetBeqConst, (byte)40, CompileInfo.Instr.LetAeqVal2,
				CompileInfo.Instr.BranchAgtB, fcd.m_fcibNext1, CompileInfo.Instr.BranchAlways, fcd.m_fcibNext2 }, Instrs(alCi));
		}

		[Theory]
		[InlineData(FlowChartItem_Decision.DecisionType.InputOn, FlowChartItem_Decision.OperandType.Variable, "X", "1", "FCI_DEC_CPE1 4")]
		[InlineData(FlowChartItem_Decision.DecisionType.Compare, FlowChartItem_Decision.OperandType.Sensor, "5", "1", "FCI_DEC_CPE2 4")]
		[InlineData(FlowChartItem_Decision.DecisionType.Compare, FlowChartItem_Decision.OperandType.Variable, "X", "256", "FCI_DEC_CPE3")]
		[InlineData(FlowChartItem_Decision.DecisionType.Compare, FlowChartItem_Decision.OperandType.Variable, "Z", "1", "FCI_DEC_CPE4")]
		[InlineData(FlowChartItem_Decision.DecisionType.Compare, FlowChartItem_Decision.OperandType.Number, "1", "1", "FCI_DEC_CPE5")]
		public void Decision_CompileWhatTheBoxCannotDo_IsAnError(FlowChartItem_Decision.DecisionType nType,
			FlowChartItem_Decision.OperandType nTypeA, string strA, string strB, string strError)
		{
			// The expected errors by row: input 5 on a 4-input box gives CPE1 with 4, sensor 5
			// gives CPE2 with 4, a B of 256 (one more than a byte holds) gives CPE3, variable Z
			// gives CPE4, and two numbers compared give CPE5.
			MT.InitialiseMessageStringsFromProgram(new string[] { "FCI_DEC_CPE1", "FCI_DEC_CPE1 {0}", "FCI_DEC_CPE2", "FCI_DEC_CPE2 {0}",
				"FCI_DEC_CPE3", "FCI_DEC_CPE3", "FCI_DEC_CPE4", "FCI_DEC_CPE4", "FCI_DEC_CPE5", "FCI_DEC_CPE5" });
			FlowChartItem_Decision.DecisionParameters	dp = Compare(nTypeA, strA,
				FlowChartItem_Decision.CompareType.Equal, FlowChartItem_Decision.OperandType.Number, strB);
			// The type is set after Compare, so the InputOn row keeps the compare fields but is
			// compiled as an input test.
			dp.m_nFCType = nType;
			// input 5 of a box with 4 inputs
			dp.m_strInput = "5";

			// On an error the compile returns no instructions and leaves the message in DS.
			Assert.Empty(Decision(dp).GetCompileInfo(Box(4), true));
			Assert.Equal(strError, DS.m_strErrorString);
		}
		#endregion

		#region edit panel
		/// <summary>
		/// The panel shown in a form, with the parameters and the box's inputs and sensors handed
		/// over as MainFrame does; nResults collects the EditFinished results.
		/// </summary>
		static UserControl_EditDecision ShowPanel(Form form, ArrayList alResults)
		{
			UserControl_EditDecision	uc = new UserControl_EditDecision();
			form.Controls.Add(uc);
			form.Show();
			uc.EditFinished += delegate(object sender, EventArgsDialogResult e) { alResults.Add(e.nP0); };
			uc.Param = DS.m_fcdParams;
			// The panel's input and sensor lists come from these capabilities, which is why "2"
			// and "4" can be selected later.
			uc.SetControlCapabilities(new ControlBase.Capabilities("T", 8, 8, 4, 4, ControlBase.ControlType.NoInterface, false, false, false));
			return uc;
		}
		static void SetCompare(UserControl_EditDecision uc, string strB)
		{
			((RadioButton)uc.Controls["m_rbCompare"]).Checked = true;
			((ComboBox)uc.Controls["m_cbTypeA"]).SelectedIndex = (int)FlowChartItem_Decision.OperandType.Sensor;
			((ComboBox)uc.Controls["m_cbA"]).SelectedItem = "2";
			((ComboBox)uc.Controls["m_cbCompare"]).SelectedIndex = (int)FlowChartItem_Decision.CompareType.Less;
			((ComboBox)uc.Controls["m_cbTypeB"]).SelectedIndex = (int)FlowChartItem_Decision.OperandType.Number;
			// B is set as free text, so the refusal test can enter a word.
			uc.Controls["m_cbB"].Text = strB;
		}

		[Fact]
		public void EditPanel_OKWritesParametersAndCancelLeavesThem()
		{
			// The panel edits the DS copy itself, so each test sets a fresh one; m_bSwitchYN is
			// set here to show that OK keeps it.
			DS.m_fcdParams = new FlowChartItem_Decision.DecisionParameters(FlowChartItem_Decision.DecisionType.NotSet);
			DS.m_fcdParams.m_bSwitchYN = true;
			ArrayList		alResults = new ArrayList();
			using (Form form = new Form())
			{
				UserControl_EditDecision	uc = ShowPanel(form, alResults);
				SetCompare(uc, "20");
				((Button)uc.Controls["m_btnOK"]).PerformClick();

				FlowChartItem_Decision.DecisionParameters	dpOK = Compare(FlowChartItem_Decision.OperandType.Sensor, "2",
					FlowChartItem_Decision.CompareType.Less, FlowChartItem_Decision.OperandType.Number, "20");
				dpOK.m_bSwitchYN = true;
				Assert.Equal(dpOK, DS.m_fcdParams);

				((RadioButton)uc.Controls["m_rbInput"]).Checked = true;
				((ComboBox)uc.Controls["m_cbInput"]).SelectedItem = "4";
				((Button)uc.Controls["m_btnCancel"]).PerformClick();

				// Cancel leaves the copy as OK left it, even though the panel had been switched to
				// input 4.
				Assert.Equal(dpOK, DS.m_fcdParams);
				// Each OK or Cancel raises EditFinished once, in order.
				Assert.Equal(new object[] { DialogResult.OK, DialogResult.Cancel }, alResults.ToArray());
			}
		}

		[Fact]
		public void EditPanel_NumberThatIsNotANumber_IsRefused()
		{
			DS.m_fcdParams = new FlowChartItem_Decision.DecisionParameters(FlowChartItem_Decision.DecisionType.NotSet);
			ArrayList		alResults = new ArrayList();
			using (Form form = new Form())
			{
				UserControl_EditDecision	uc = ShowPanel(form, alResults);
				SetCompare(uc, "ten");
				// The refusal's message box is closed as soon as it shows.
				bool		bClosed = false;
				// A WinForms Timer ticks on this thread's message loop, which the modal message
				// box keeps running, so it can close the box while ActAsIfOKClicked waits on it.
				Timer		timer = new Timer();
				timer.Interval = 100;
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms)
						if (f != form) { timer.Stop(); f.Close(); bClosed = true; break; }
				};
				timer.Start();
				uc.ActAsIfOKClicked();
				timer.Stop();

				Assert.True(bClosed);
				Assert.Empty(alResults);
				// The refused OK leaves the parameters NotSet and raises no EditFinished.
				Assert.Equal(FlowChartItem_Decision.DecisionType.NotSet, DS.m_fcdParams.m_nFCType);
			}
		}
		#endregion
	}
}
