/*
 * Tests DS through the blocks that use it. Each block is built by hand, and its SingleStep is
 * called directly. The constructor loads the message texts that the asserts compare against, makes
 * a fresh temporary folder for WAV files, and resets the error string, the chart list and the
 * variables. This is needed because DS is static and keeps them from one test to the next. Dispose
 * stops sound and undoes the same state, so each test starts from X and Y at zero with no charts.
 * The sound tests also need a form with a handle, set as DS.m_formMainFrame, and the play
 * delegates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Go;
using JalreNex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// DS: expressions and variables as the Make block uses them, the sounds of a run through
	/// the Sound block, and the timing table.
	/// </summary>
	public class DSTests : IDisposable
	{
		private readonly string m_strDir;

		public DSTests()
		{
			// These are the texts DS formats its errors from, so the asserts can compare whole
			// messages such as Unknown variable "Z".
			MT.InitialiseMessageStringsFromProgram(new string[] {
				"DS_EXPR_RTE1", "Unknown variable \"{0}\".",
				"DS_EXPR_RTE2", "The expression \"{0}\" is not valid.",
				"DS_SOUND_E1B", "The sound file \"{0}\" cannot be found.",
				"DS_SOUND_E2B", "The sound file \"{0}\" cannot be played.",
				"DS_SOUND_EH", "Cannot start the program",
				"DS_SOUND_RTE1", "A sound could not be played." });
			// A GUID in the name gives each test instance its own folder, and Dispose deletes the
			// folder with its contents.
			m_strDir = Path.Combine(Path.GetTempPath(), "DSTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_strDir);
			DS.m_strErrorString = null;
			DS.m_alFlowCharts.Clear();
			DS.Vars_RunTimeInit();
		}

		public void Dispose()
		{
			// Sound a test started is stopped before the folder holding its WAV files is deleted.
			DS.Sound_StopProgram();
			DS.m_alFlowCharts.Clear();
			DS.m_strErrorString = null;
			Directory.Delete(m_strDir, true);
		}

		private static float Eval(string strExpr)
		{
			float f;
			// The return value is dropped; a failure shows only through DS.m_strErrorString, which
			// the tests check.
			DS.ExpressionEval(out f, strExpr, DS.EvalMode.RunTime);
			return f;
		}

		[Fact]
		public void Make_AssignsExpressionOfNumbersVariablesPrecedenceAndBrackets()
		{
			// Worked value for the expression below with X = 4.5: X - 1.5 = 3, 3 * 3 = 9, 9 / -2 =
			// -4.5, and 2 + -4.5 = -2.5.
			DS.Vars_SetValue("x", 4.5f);		// names ignore case: this is X
			FlowChartItem_Process fcip = new FlowChartItem_Process(new Point(0, 0));
			fcip.m_parameters = new FlowChartItem_Process.ProcessParameters(FlowChartItem_Process.ProcessType.Make);
			fcip.m_parameters.m_strMakeAssign = "Y";
			fcip.m_parameters.m_strMakeExpression = "2 + 3 * (X - 1.5) / -2";

			FlowChartItem_Process.SingleStep(null, fcip);

			Assert.Null(DS.m_strErrorString);
			Assert.Equal(-2.5f, DS.m_slVars["Y"]);
			// Y did not exist before the Make, so assigning it adds it, and the keys come out in
			// name order.
			Assert.Equal(new[] { "X", "Y" }, DS.m_slVars.Keys);
		}

		[Fact]
		public void Eval_UnknownVariable_SetsError()
		{
			// Z was never set, so evaluation gives 0 and the error names Z.
			float f = Eval("X + Z");

			Assert.Equal(0f, f);
			Assert.Equal("Unknown variable \"Z\".", DS.m_strErrorString);
		}

		[Theory]
		[InlineData("(1 + 2")]		// bracket not closed
		[InlineData("2 *")]			// operand missing
		[InlineData("1 2")]			// text left over
		[InlineData("1.2.3")]		// number not valid
		public void Eval_Malformed_SetsError(string strExpr)
		{
			Eval(strExpr);

			Assert.Equal(String.Format("The expression \"{0}\" is not valid.", strExpr), DS.m_strErrorString);
		}

		[Fact]
		public void Vars_RunTimeInit_LeavesOnlyXAndYAtZero()
		{
			DS.Vars_SetValue("X", 7f);
			DS.Vars_SetValue("Count", 3f);

			DS.Vars_RunTimeInit();

			Assert.Equal(new[] { "X", "Y" }, DS.m_slVars.Keys);
			Assert.Equal(new[] { 0f, 0f }, DS.m_slVars.Values);
		}

		/// <summary>A silent mono 16-bit WAV of the given length.</summary>
		private string WriteWav(string strName, int nMs)
		{
			string strFile = Path.Combine(m_strDir, strName);
			// Mono 16-bit is 2 bytes a sample, so 400 ms at 8000 Hz gives 8000 * 2 * 400 / 1000 =
			// 6400 data bytes.
			int nRate = 8000, nData = nRate * 2 * nMs / 1000;
			using (BinaryWriter bw = new BinaryWriter(File.Create(strFile)))
			{
				// The RIFF size counts everything after itself: 4 bytes of WAVE, 24 of the fmt
				// chunk and 8 of the data header make 36, plus the data.
				bw.Write("RIFF".ToCharArray()); bw.Write(36 + nData); bw.Write("WAVE".ToCharArray());
				// Format tag 1 is PCM; then one channel, the byte rate, a block of 2 bytes and 16
				// bits a sample.
				bw.Write("fmt ".ToCharArray()); bw.Write(16); bw.Write((short)1); bw.Write((short)1);
				bw.Write(nRate); bw.Write(nRate * 2); bw.Write((short)2); bw.Write((short)16);
				bw.Write("data".ToCharArray()); bw.Write(nData); bw.Write(new byte[nData]);
			}
			return strFile;
		}

		private static FlowChartItem_Output AddSoundBlock(string strFile, FlowChartItem_Output.SoundType nType)
		{
			FlowChart fc = new FlowChart();
			FlowChartItem_Output fco = new FlowChartItem_Output(new Point(0, 0));
			fco.m_parameters = new FlowChartItem_Output.OutputParameters(FlowChartItem_Output.OutputType.Sound);
			fco.m_parameters.m_strSound = strFile;
			fco.m_parameters.m_nSoundType = nType;
			// The block needs a successor to move to when it finishes, and the sound test checks
			// that SingleStep returns exactly this one.
			fco.m_fcibNext1 = new FlowChartItem_Output(new Point(0, 50));
			fc.m_alFCI.Add(fco);
			fc.m_alFCI.Add(fco.m_fcibNext1);
			// Sound_StartProgram looks through DS.m_alFlowCharts, so the block must be added there
			// to be prepared or refused.
			DS.m_alFlowCharts.Add(fc);
			return fco;
		}

		[Fact]
		public void SoundBlock_PlayAndWait_WaitsForTheWavLength()
		{
			FlowChartItem_Output fco = AddSoundBlock(WriteWav("beep.wav", 400), FlowChartItem_Output.SoundType.OnceWait);
			using (Form form = new Form())
			{
				// Reading Handle makes the window create its handle before DS uses the form.
				IntPtr h = form.Handle;
				DS.m_formMainFrame = form;
				DS.m_delSoundPlay = new DS.Sound_PlayDelegate(DS.Sound_Play);
				DS.m_delIsPlaying = new DS.Sound_IsPlayingDelegate(DS.Sound_IsPlaying);
				Assert.True(DS.Sound_StartProgram(form));
				// A successful start gives each sound block a non-empty alias.
				Assert.NotEqual("", fco.m_parameters.m_strSoundAlias);

				Stopwatch sw = Stopwatch.StartNew();
				FlowChartItemBase fcibNext;
				// With OnceWait, SingleStep returns the same block while the sound plays, so this
				// polls every 20 ms until it moves on.
				while ((fcibNext = FlowChartItem_Output.SingleStep(null, fco)) == fco)
					System.Threading.Thread.Sleep(20);
				sw.Stop();

				Assert.Null(DS.m_strErrorString);
				Assert.Same(fco.m_fcibNext1, fcibNext);
				// The lower bound leaves 20 ms slack under the 400 ms file.
				Assert.InRange(sw.ElapsedMilliseconds, 380, 1500);
				Assert.False(fco.m_parameters.m_bSoundWaiting);
			}
		}

		[Fact]
		public void Sound_StartProgram_MissingFile_RefusesWithMessage()
		{
			AddSoundBlock(Path.Combine(m_strDir, "missing.wav"), FlowChartItem_Output.SoundType.Once);
			List<string> alstrShown = new List<string>();
			using (Form form = new Form())
			using (Timer timer = new Timer())
			{
				// Reading Handle creates the window handle for the form passed to
				// Sound_StartProgram.
				IntPtr h = form.Handle;
				// closes the message box that the refusal shows
				timer.Interval = 200;
				// The refusal shows a modal message box that would block the test, so every other
				// open form is recorded by title and closed.
				timer.Tick += delegate
				{
					List<Form> alForms = new List<Form>();
					foreach (Form f in Application.OpenForms)
						if (f != form)
							alForms.Add(f);
					foreach (Form f in alForms)
					{
						alstrShown.Add(f.Text);
						f.Close();
					}
				};
				timer.Start();

				Assert.False(DS.Sound_StartProgram(form));
			}
			// The title is the DS_SOUND_EH text.
			Assert.Contains("Cannot start the program", alstrShown);
		}

		[Fact]
		public void Time_WritesRowOfTickIndexRoundTheTable()
		{
			int nRows = DS.m_auTimes.GetLength(0);
			DS.m_auTimes[2, 3] = 0;
			// An index past the last row should wrap: nRows + 2 lands on row 2, and the argument 3
			// picks the column.
			DS.m_nTimeIndex = nRows + 2;

			DS.Time(3);

			Assert.NotEqual(0ul, DS.m_auTimes[2, 3]);
			// The index is static, so it is put back for the other tests.
			DS.m_nTimeIndex = 0;
		}
	}
}
