using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// The program's shared state: the I/O images, the run state, the flowcharts, the look, the
	/// timing table, the variables with the expressions that read them, and the sounds.
	/// </summary>
	public static class DS
	{
		#region I/O

		/// <summary>
		/// One image of the I/O: the inputs and sensors read, the outputs and motors to set, and a
		/// flag per group that says it was changed by whoever owns this image.
		/// </summary>
		public class IOData
		{
			public bool[]	abIn;
			public bool[]	abOut;
			public float[]	afSensor;
			public short[]	anMotor;		// -100 (reverse) to 100 (forward)
			public bool		bInGroupChanged;
			public bool		bOutGroupChanged;

			public IOData(int nIn, int nOut, int nSensors, int nMotors)
			{
				abIn = new bool[nIn];
				abOut = new bool[nOut];
				afSensor = new float[nSensors];
				anMotor = new short[nMotors];
			}
		}

		/// <summary>The I/O the flowcharts run against and the interface is given.</summary>
		public static IOData	m_ioMaster;
		/// <summary>The I/O panel's copy; written under m_mutexIOWindow.</summary>
		public static IOData	m_ioWindow;
		/// <summary>The Ace simulation's copy; written under m_mutexAce.</summary>
		public static IOData	m_ioAce;
		public static Mutex		m_mutexIOWindow = new Mutex();
		public static Mutex		m_mutexAce = new Mutex();

		/// <summary>The interface's last readings, taken on the comms thread.</summary>
		public static bool[]	m_abInputs;
		public static float[]	m_afAnalogue;

		public static string[]	m_astrLabelsInputs = new string[0];
		public static string[]	m_astrLabelsOutputs = new string[0];
		public static string[]	m_astrLabelsSensors = new string[0];
		public static string[]	m_astrLabelsMotors = new string[0];

		#endregion

		#region Run state

		/// <summary>The ControlThread of each flowchart that runs.</summary>
		public static ArrayList			m_alControlThreads = new ArrayList();
		public static bool				m_bRunning;
		public static bool				m_bSingleStep;
		public static bool				m_bStopAll;
		public static bool				m_bAcknowledgeBreakpoints;
		public static bool				m_bZeroOutputsAndMotors;
		public static bool				m_bInterfaceConnected;
		public static bool				m_bCommsError;
		/// <summary>Null while all is well; a step that fails leaves its message here and the run stops.</summary>
		public static string			m_strErrorString;
		/// <summary>The item the error is shown on.</summary>
		public static FlowChartItemBase	m_ftiErrorPtr;
		/// <summary>The form the items Invoke the sound calls on (the main form).</summary>
		public static Form				m_formMainFrame;

		#endregion

		#region Data

		/// <summary>The FlowChart of each procedure, in the order of the procedure list.</summary>
		public static ArrayList		m_alFlowCharts = new ArrayList();
		/// <summary>The items copied for pasting.</summary>
		public static ArrayList		m_alCopyList = new ArrayList();
		public static bool			m_bDataDirty;
		public static bool			m_bLimitToDownload;
		/// <summary>The number the next new Start is named with.</summary>
		public static int			m_nStartNumber = 1;
		/// <summary>The type of the item whose edit panel is shown.</summary>
		public static ScrollableControl_EditFlowChart.FlowChartItem	m_nFlowChartItemDisplayed = ScrollableControl_EditFlowChart.FlowChartItem.None;
		/// <summary>The copies of the parameters that the edit panels work on.</summary>
		public static FlowChartItem_Decision.DecisionParameters	m_fcdParams;
		public static FlowChartItem_Output.OutputParameters		m_fcoParams;
		public static FlowChartItem_Process.ProcessParameters	m_fcpParams;
		public static FlowChartItem_Start.StartParameters		m_fcstParams;
		public static FlowChartItem_Stop.StopParameters			m_fcspParams;
		public static FlowChartItem_Text.TextParameters			m_fctParams;
		/// <summary>The item a connection is being drawn from.</summary>
		public static FlowChartItemBase	m_fcibConnectionMarker;

		#endregion

		#region Look

		public static bool		m_bFlowChartGrid = true;
		public static Size		m_sizeGrid = new Size(5, 5);
		public static Font		m_fontFCItems = new Font(SystemFonts.DefaultFont.FontFamily, 7f);
		public static Font		m_fontText = new Font(SystemFonts.DefaultFont.FontFamily, 10f);
		public static Font		m_fontTextItalic = new Font(SystemFonts.DefaultFont.FontFamily, 10f, FontStyle.Italic);

		public static readonly Color	m_colSymbolStartDefault = Color.FromArgb(144, 238, 144);
		public static readonly Color	m_colSymbolProcedureDefault = Color.FromArgb(135, 206, 250);
		public static readonly Color	m_colSymbolNormalDefault = Color.FromArgb(255, 255, 255);
		public static readonly Color	m_colSymbolSelectedDefault = Color.FromArgb(255, 255, 128);
		public static readonly Color	m_colSymbolRunningDefault = Color.FromArgb(255, 160, 64);
		public static readonly Color	m_colLineDefault = Color.FromArgb(0, 0, 0);

		public static Color		m_colSymbolStart = m_colSymbolStartDefault;
		public static Color		m_colSymbolProcedure = m_colSymbolProcedureDefault;
		public static Color		m_colSymbolNormal = m_colSymbolNormalDefault;
		public static Color		m_colSymbolSelected = m_colSymbolSelectedDefault;
		public static Color		m_colSymbolRunning = m_colSymbolRunningDefault;
		public static Color		m_colSymbolError = Color.FromArgb(255, 64, 64);
		public static Color		m_colLine = m_colLineDefault;

		#endregion

		#region Timing

		/// <summary>
		/// The performance counter at points of each timer tick: row = tick (m_nTimeIndex, kept
		/// round the table so the latest ticks are there), column = the point given to Time.
		/// </summary>
		public static ulong[,]	m_auTimes = new ulong[1000, 11];
		public static int		m_nTimeIndex;

		/// <summary>
		/// Note the counter now in column n of the current tick's row.
		/// </summary>
		public static void Time(int n)
		{
			ulong		uCount;
			Win32.QueryPerformanceCounter(out uCount);
			m_auTimes[(int)((uint)m_nTimeIndex % (uint)m_auTimes.GetLength(0)), n] = uCount;
		}

		#endregion

		#region Variables

		/// <summary>
		/// The variables by name (case ignored), sorted by name for the variables panel: Make
		/// blocks set them, expressions read them, the panel lists and edits them.
		/// </summary>
		public static SortedList<string, float>	m_slVars = new SortedList<string, float>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Start the variables afresh: only X and Y, the variables a control box has, both 0.
		/// </summary>
		public static void Vars_RunTimeInit()
		{
			m_slVars.Clear();
			m_slVars["X"] = 0f;
			m_slVars["Y"] = 0f;
		}

		/// <summary>
		/// Set a variable, making it if it is new.
		/// </summary>
		public static void Vars_SetValue(string strName, float fValue)
		{
			m_slVars[strName.Trim()] = fValue;
		}

		#endregion

		#region Expressions

		public enum EvalMode
		{
			RunTime
		}

		/// <summary>
		/// Work out an expression of numbers, variables, + - * / and brackets. On failure f is 0
		/// and m_strErrorString holds the message; on success m_strErrorString is left as it is.
		/// </summary>
		public static void ExpressionEval(out float f, string strExpr, EvalMode nMode)
		{
			int			nPos = 0;
			string		strError = null;
			f = Expr_Sum(strExpr, ref nPos, ref strError);
			if (strError == null && Expr_Peek(strExpr, ref nPos) != '\0')
				strError = String.Format(MT.LU("DS_EXPR_RTE2"), strExpr);
			if (strError != null)
			{
				f = 0f;
				m_strErrorString = strError;
			}
		}

		/// <summary>
		/// Whether an expression can be worked out when the block runs. Variables have their values
		/// only then (a Make block may make them), so each name stands for a number here;
		/// m_strErrorString is left as it was.
		/// </summary>
		public static bool ExpressionCheck(string strExpr)
		{
			float		f;
			string		strErrorBefore = m_strErrorString;
			m_strErrorString = null;
			ExpressionEval(out f, Regex.Replace(strExpr, @"\p{L}[\p{L}\p{Nd}_]*", " 1 "), EvalMode.RunTime);
			bool		bWorks = m_strErrorString == null;
			m_strErrorString = strErrorBefore;
			return bWorks;
		}

		/// <summary>
		/// The next character after any spaces, or '\0' at the end.
		/// </summary>
		private static char Expr_Peek(string str, ref int nPos)
		{
			while (nPos < str.Length && char.IsWhiteSpace(str[nPos]))
				nPos++;
			return nPos < str.Length ? str[nPos] : '\0';
		}

		private static float Expr_Sum(string str, ref int nPos, ref string strError)
		{
			float		f = Expr_Product(str, ref nPos, ref strError);
			while (strError == null)
			{
				char		c = Expr_Peek(str, ref nPos);
				if (c == '+')
				{
					nPos++;
					f += Expr_Product(str, ref nPos, ref strError);
				}
				else if (c == '-')
				{
					nPos++;
					f -= Expr_Product(str, ref nPos, ref strError);
				}
				else
					break;
			}
			return f;
		}

		private static float Expr_Product(string str, ref int nPos, ref string strError)
		{
			float		f = Expr_Factor(str, ref nPos, ref strError);
			while (strError == null)
			{
				char		c = Expr_Peek(str, ref nPos);
				if (c == '*')
				{
					nPos++;
					f *= Expr_Factor(str, ref nPos, ref strError);
				}
				else if (c == '/')
				{
					nPos++;
					f /= Expr_Factor(str, ref nPos, ref strError);
				}
				else
					break;
			}
			return f;
		}

		/// <summary>
		/// A signed number, a variable or a bracketed expression.
		/// </summary>
		private static float Expr_Factor(string str, ref int nPos, ref string strError)
		{
			char		c = Expr_Peek(str, ref nPos);
			float		f = 0f;
			int			nStart = nPos;
			if (c == '-' || c == '+')
			{
				nPos++;
				f = Expr_Factor(str, ref nPos, ref strError);
				return c == '-' ? -f : f;
			}
			if (c == '(')
			{
				nPos++;
				f = Expr_Sum(str, ref nPos, ref strError);
				if (strError == null)
				{
					if (Expr_Peek(str, ref nPos) == ')')
						nPos++;
					else
						strError = String.Format(MT.LU("DS_EXPR_RTE2"), str);
				}
				return f;
			}
			if (char.IsDigit(c) || c == '.')
			{
				while (nPos < str.Length && (char.IsDigit(str[nPos]) || str[nPos] == '.'))
					nPos++;
				if (!float.TryParse(str.Substring(nStart, nPos - nStart), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out f))
					strError = String.Format(MT.LU("DS_EXPR_RTE2"), str);
				return f;
			}
			if (char.IsLetter(c))
			{
				while (nPos < str.Length && (char.IsLetterOrDigit(str[nPos]) || str[nPos] == '_'))
					nPos++;
				string		strName = str.Substring(nStart, nPos - nStart);
				if (!m_slVars.TryGetValue(strName, out f))
					strError = String.Format(MT.LU("DS_EXPR_RTE1"), strName);
				return f;
			}
			strError = String.Format(MT.LU("DS_EXPR_RTE2"), str);
			return f;
		}

		/// <summary>
		/// The text shown for an output expression: a plain output number as the number,
		/// anything else as written.
		/// </summary>
		public static string TranslateExpression_Output(string strExpr)
		{
			int			n;
			if (int.TryParse(strExpr, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
				return n.ToString(CultureInfo.InvariantCulture);
			return strExpr.Trim();
		}

		/// <summary>
		/// The text shown for a motor expression: a plain motor number as the motor's letter, as
		/// the I/O panel names motors (1 is A), anything else as written.
		/// </summary>
		public static string TranslateExpression_Motor(string strExpr)
		{
			int			n;
			if (int.TryParse(strExpr, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n >= 1 && n <= 26)
				return Convert.ToString((char)('A' + n - 1));
			return strExpr.Trim();
		}

		#endregion

		#region Sound

		public enum SoundRepeat
		{
			Once,
			OnceWait,
			Continuous
		}

		public delegate void Sound_PlayDelegate(string strAlias, SoundRepeat nSoundRepeat);
		public delegate void Sound_StopDelegate();
		public delegate bool Sound_IsPlayingDelegate(string strAlias);

		/// <summary>Set by the main form: the sound calls the items Invoke on it.</summary>
		public static Sound_PlayDelegate		m_delSoundPlay;
		public static Sound_StopDelegate		m_delSoundStop;
		public static Sound_IsPlayingDelegate	m_delIsPlaying;

		/// <summary>The sound files opened for the run (case ignored) and the alias of each.</summary>
		private static Dictionary<string, string>	m_dictSoundAlias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>The aliases playing continuously: each is started again when it ends.</summary>
		private static List<string>					m_alstrSoundLoop = new List<string>();

		/// <summary>
		/// Open the sound file of every Sound block of the flowcharts, each file once, and give
		/// each block its file's alias. A file that is missing or cannot be opened is reported and
		/// the run refused (false).
		/// </summary>
		public static bool Sound_StartProgram(Form form)
		{
			foreach (FlowChart fc in m_alFlowCharts)
			{
				foreach (FlowChartItemBase fcib in fc.m_alFCI)
				{
					FlowChartItem_Output		fco = fcib as FlowChartItem_Output;
					if (fco == null || fco.m_parameters.m_nFCType != FlowChartItem_Output.OutputType.Sound)
						continue;
					// a play-and-wait left waiting by the last run starts afresh
					fco.m_parameters.m_bSoundWaiting = false;
					if (fco.m_parameters.m_nSoundType == FlowChartItem_Output.SoundType.Stop)
						continue;

					string		strFile = fco.m_parameters.m_strSound;
					string		strAlias;
					if (!m_dictSoundAlias.TryGetValue(strFile, out strAlias))
					{
						string		strError = null;
						strAlias = "GoSound" + (m_dictSoundAlias.Count + 1).ToString(CultureInfo.InvariantCulture);
						if (!File.Exists(strFile))
							strError = "DS_SOUND_E1B";
						else if (Win32.mciSendString("open \"" + strFile + "\" type waveaudio alias " + strAlias, null, 0, IntPtr.Zero) != 0)
							strError = "DS_SOUND_E2B";
						if (strError != null)
						{
							Sound_StopProgram();
							RTLHelp.RTLMessageBoxShow(String.Format(MT.LU(strError), strFile), MT.LU("DS_SOUND_EH"), MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
						m_dictSoundAlias.Add(strFile, strAlias);
					}
					fco.m_parameters.m_strSoundAlias = strAlias;
				}
			}
			return true;
		}

		/// <summary>
		/// Play a sound from its start. A failure stops the run through m_strErrorString.
		/// </summary>
		public static void Sound_Play(string strAlias, SoundRepeat nSoundRepeat)
		{
			m_alstrSoundLoop.Remove(strAlias);
			if (nSoundRepeat == SoundRepeat.Continuous)
				m_alstrSoundLoop.Add(strAlias);
			if (Win32.mciSendString("play " + strAlias + " from 0 notify", null, 0, m_formMainFrame.Handle) != 0)
				m_strErrorString = MT.LU("DS_SOUND_RTE1");
		}

		/// <summary>
		/// Stop every sound, the continuous ones included.
		/// </summary>
		public static void Sound_Stop()
		{
			m_alstrSoundLoop.Clear();
			foreach (string strAlias in m_dictSoundAlias.Values)
				Win32.mciSendString("stop " + strAlias, null, 0, IntPtr.Zero);
		}

		/// <summary>
		/// Whether the sound is playing, asked of the device (no notification is needed).
		/// </summary>
		public static bool Sound_IsPlaying(string strAlias)
		{
			StringBuilder		sb = new StringBuilder(32);
			if (Win32.mciSendString("status " + strAlias + " mode", sb, sb.Capacity, IntPtr.Zero) != 0)
				return false;
			return sb.ToString() == "playing";
		}

		/// <summary>
		/// MM_MCINOTIFY: a sound came to its end; a continuous one is started again.
		/// </summary>
		public static void Sound_Notify(Message m)
		{
			const int		MCI_NOTIFY_SUCCESSFUL = 1;
			if ((int)m.WParam != MCI_NOTIFY_SUCCESSFUL)
				return;
			foreach (string strAlias in m_alstrSoundLoop)
			{
				if (!Sound_IsPlaying(strAlias))
					Win32.mciSendString("play " + strAlias + " from 0 notify", null, 0, m_formMainFrame.Handle);
			}
		}

		/// <summary>
		/// Stop and close the sounds of the run.
		/// </summary>
		public static void Sound_StopProgram()
		{
			Sound_Stop();
			foreach (string strAlias in m_dictSoundAlias.Values)
				Win32.mciSendString("close " + strAlias, null, 0, IntPtr.Zero);
			m_dictSoundAlias.Clear();
		}

		#endregion
	}
}
