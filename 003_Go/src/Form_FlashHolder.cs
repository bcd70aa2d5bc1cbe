/*
 * Hosts a Flash movie in a form and connects it to the shared I/O state in DS: the movie sends
 * requests and properties as FSCommand events, and the form answers by setting variables in the
 * movie. LoadAce creates the Flash control, asks the movie for its details and starts a one-second
 * timer. The movie then reports size, channel counts, labels and calibrations; EndOfProperties
 * calls SetUpProperties, which sizes the form, rebuilds DS.m_ioAce and raises PropertiesRead with
 * success, while a timer tick that comes first raises it with failure. After that, channel
 * requests from the movie are clamped, echoed back and stored in DS.m_ioAce under DS.m_mutexAce,
 * and the Update...FromMaster methods push values from DS.m_ioMaster the other way. A 150 ms timer
 * reports the cursor entering or leaving the form, and in debug mode received commands and values
 * sent through SendToFlash are listed in a list box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace Go
{
    public partial class Form_FlashHolder : Form
    {
		/// <summary>
		/// One label received from the movie, kept with its zero-based channel index so the
		/// Get...Labels methods can place it in the caller's array.
		/// </summary>
		private struct AceLabel
		{
			public int m_nChannel;
			public string m_strLabel;
			public AceLabel(int nChannel, string strLabel)
			{
				m_nChannel = nChannel;
				m_strLabel = strLabel;
			}
		}
		/// <summary>
		/// One sensor calibration received from the movie: display name, units, clamp range, number
		/// of decimal places used when sending values back, and step size.
		/// </summary>
		private struct AceCalibration
		{
			public int m_nChannel;
			public string m_strName;
			public string m_strUnits;
			public float m_fMin;
			public float m_fMax;
			public int m_nNdp;
			public float m_fStep;
			public AceCalibration(int nChannel, string strName, string strUnits, float fMin, float fMax, int nNdp, float fStep)
			{
				m_nChannel = nChannel;
				m_strName = strName;
				m_strUnits = strUnits;
				m_fMin = fMin;
				m_fMax = fMax;
				m_nNdp = nNdp;
				m_fStep = fStep;
			}
		}

		private bool m_bDebugAce;
		private StringBuilder m_sbEvent;
		private StringBuilder m_sbParam;
		/// <summary>
		/// When true, each new debug line scrolls the list box so the line is visible; toggled by
		/// the "Update" button.
		/// </summary>
		private bool m_bShowNewLine;
		/// <summary>
		/// Whether the cursor was inside the form at the last poll; a change against the current
		/// position raises MouseInOutChange.
		/// </summary>
		private bool m_bOldInForm;
		/// <summary>
		/// Set once the movie's properties are read, so the next mouse poll raises MouseInOutChange
		/// even without a change.
		/// </summary>
		private bool m_bJustLoaded;
		private System.Windows.Forms.Timer m_timerMousPos;
		private System.Windows.Forms.Timer m_timerLoadAce;
		private string m_strFileName;
		private bool m_bOutputsAndMotorsReadOnly;
		private bool m_bInputsAndSensorsReadOnly;
		private bool m_bAceCoExist;
		/// <summary>
		/// Movie size used both for the initial client size and as the aspect ratio enforced in
		/// OnResizeEnd; in debug mode the height also includes the debug panel.
		/// </summary>
		private int m_nAceStartWidth;
		private int m_nAceStartHeight;
		private int m_nAceNumInputs;
		private int m_nAceNumOutputs;
		private int m_nAceNumSensors;
		private int m_nAceNumMotors;
		/// <summary>
		/// Labels and calibrations are appended in arrival order and may contain duplicate
		/// channels; they are cleared on each LoadAce.
		/// </summary>
		private System.Collections.ArrayList m_alInputLabels;
		private System.Collections.ArrayList m_alOutputLabels;
		private System.Collections.ArrayList m_alMotorLabels;
		private System.Collections.ArrayList m_alSensorLabels;
		private System.Collections.ArrayList m_alCalibrations;

		public delegate void delEH(object sender, EventArgs e);
        public delegate void delEH_GenUse(object sender, EventArgsGeneralUse e);
        /// <summary>
        /// Without debug mode the debug panel is removed and the Flash panel fills the whole client
        /// area. The load timer is created but only started by LoadAce.
        /// </summary>
        public Form_FlashHolder(bool bDebugAce)
        {
			m_bDebugAce = bDebugAce;
			m_bShowNewLine = true;
			InitializeComponent();
			if (!m_bDebugAce)
			{
				SuspendLayout();
				Controls.Remove(panel2);
				panel1.Dock = DockStyle.Fill;
				ResumeLayout(false);
			}
			m_bOutputsAndMotorsReadOnly = false;
			m_bInputsAndSensorsReadOnly = false;
			m_nAceStartWidth = 640;
			m_nAceStartHeight = 480;
			m_nAceNumInputs = 8;
			m_nAceNumOutputs = 8;
			m_nAceNumSensors = 4;
			m_nAceNumMotors = 4;
			m_alInputLabels = new System.Collections.ArrayList();
			m_alOutputLabels = new System.Collections.ArrayList();
			m_alMotorLabels = new System.Collections.ArrayList();
			m_alSensorLabels = new System.Collections.ArrayList();
			m_alCalibrations = new System.Collections.ArrayList();
			m_bOldInForm = DesktopBounds.Contains(Control.MousePosition);
			m_timerMousPos = new System.Windows.Forms.Timer();
			m_timerMousPos.Tick += new System.EventHandler(m_timerMousPos_Tick);
			m_timerMousPos.Interval = 150;
			m_timerMousPos.Start();
			m_sbParam = new StringBuilder();
			m_sbEvent = new StringBuilder();
			m_timerLoadAce = new System.Windows.Forms.Timer();
			m_timerLoadAce.Tick += new System.EventHandler(m_timerLoadAce_Tick);
			m_timerLoadAce.Interval = 1000;
        }

		/// <summary>
		/// Polls instead of using mouse enter/leave events, since those would fire for child
		/// controls such as the Flash control. Does nothing while the form is hidden.
		/// </summary>
		private void m_timerMousPos_Tick(object sender, EventArgs e)
		{
			if (!Visible)
			{
				return;
			}
			bool bNewInForm = DesktopBounds.Contains(Control.MousePosition);
			EventArgsGeneralUse args;
			// m_bJustLoaded forces one report right after a movie is ready, so listeners learn the
			// current cursor state even if it has not changed.
			if (bNewInForm != m_bOldInForm || m_bJustLoaded)
			{
				args = new EventArgsGeneralUse();
				args.bP12 = bNewInForm;
				if (MouseInOutChange != null)
				{
					MouseInOutChange(this, args);
				}

				m_bOldInForm = bNewInForm;
				m_bJustLoaded = false;
			}
		}

		/// <summary>
		/// Keeps the client area at the movie's aspect ratio after a user resize by shrinking
		/// whichever side is too long. Example with 640x480 (ratio 1.333): a client of 800x500 has
		/// ratio 1.6, so the width becomes (int)(500 * 1.333 + 0.5) = 667, giving 667x500.
		/// </summary>
		protected override void OnResizeEnd(EventArgs e)
		{
			float fStartWidthToHeight = (float)m_nAceStartWidth / (float)m_nAceStartHeight;
			Size size = this.ClientSize;
			float fCurrentWidthToHeight = (float)size.Width / (float)size.Height;

			if (fCurrentWidthToHeight < fStartWidthToHeight)
			{
				// width is too small
				size = new Size(size.Width, (int)((float)(size.Width / fStartWidthToHeight) + 0.5f));
				this.ClientSize = size;
			}
			else if (fCurrentWidthToHeight > fStartWidthToHeight)
			{
				// height is too small
				size = new Size((int)((float)(size.Height * fStartWidthToHeight) + 0.5f), size.Height);
				this.ClientSize = size;
			}
			base.OnResizeEnd(e);
		}

		/// <summary>
		/// A user close (title bar button or Alt+F4) is cancelled and reported through
		/// UserTriedToClose, so the owner decides what happens; closes for other reasons go ahead.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			bool bUserTried = false;
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				bUserTried = true;
			}
			base.OnFormClosing(e);
			if (bUserTried)
			{
				if (null != UserTriedToClose)
				{
					UserTriedToClose(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Ignored unless debug mode is on, because listBox1 is only shown then. Each line is
		/// prefixed with its position in the list, e.g. "5 text".
		/// </summary>
		public void DisplayDebug(string str)
		{
			if (!m_bDebugAce)
			{
				return;
			}
			m_sbEvent.Length = 0;
			int index = listBox1.Items.Count;
			m_sbEvent.AppendFormat("{0} ", index);
			m_sbEvent.Append(str);
			listBox1.Items.Add(m_sbEvent.ToString());
			if (m_bShowNewLine)
			{
				listBox1.TopIndex = index;
			}
		}

		private void m_buttonClear_Click(object sender, EventArgs e)
		{
			listBox1.Items.Clear();
		}

		/// <summary>
		/// Logs one message exchanged with the movie as "&lt;index&gt; To Ace: &lt;command&gt;
		/// &lt;param&gt;" or "&lt;index&gt; From Ace: ..." when debug mode is on.
		/// </summary>
		private void AddDebugLine(bool bSend, string strCommand, string strParam)
		{
			if (!m_bDebugAce)
			{
				return;
			}
			m_sbEvent.Length = 0;
			int index = listBox1.Items.Count;
			m_sbEvent.AppendFormat("{0} ", index);
			if (bSend)
			{
				m_sbEvent.Append("To Ace: ");
			}
			else
			{
				m_sbEvent.Append("From Ace: ");
			}
			m_sbEvent.AppendFormat("{0} {1}", strCommand, strParam);
			listBox1.Items.Add(m_sbEvent.ToString());
			if (m_bShowNewLine)
			{
				listBox1.TopIndex = index;
			}
		}

		/// <summary>
		/// The button shows the state after the toggle: pressing it while scrolling is on turns it
		/// off and shows "Update OFF".
		/// </summary>
		private void m_buttonToggleShowLast_Click(object sender, EventArgs e)
		{
			if (m_bShowNewLine)
			{
				button2.Text = "Update OFF";
			}
			else
			{
				button2.Text = "Update ON";
			}

			m_bShowNewLine = !m_bShowNewLine;
		}

		/// <summary>
		/// Creates a new Flash control for each call, wires FSCommand before the movie loads so no
		/// early commands are missed, and clears the label and calibration lists from any previous
		/// movie. Setting "getDetails" and "standAlone" asks the movie to send its properties; the
		/// one-second timer then reports failure if EndOfProperties does not arrive first. A movie
		/// loaded earlier should be removed with UnLoadAce before calling this again.
		/// </summary>
		public void LoadAce(string strFilename)
		{
			this.axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();

			((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).BeginInit();
			this.axShockwaveFlash1.FSCommand += new AxShockwaveFlashObjects._IShockwaveFlashEvents_FSCommandEventHandler(this.axShockwaveFlash1_FSCommand);
			this.axShockwaveFlash1.Dock = DockStyle.Fill;
			this.panel1.Controls.Add(this.axShockwaveFlash1);
			((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();

			axShockwaveFlash1.LoadMovie(0, strFilename);
			Text = System.IO.Path.GetFileNameWithoutExtension(strFilename);
			m_strFileName = strFilename;
			if (m_bDebugAce)
			{
				listBox1.Items.Clear();
			}
			m_alInputLabels.Clear();
			m_alOutputLabels.Clear();
			m_alMotorLabels.Clear();
			m_alSensorLabels.Clear();
			m_alCalibrations.Clear();
			// The start height goes back to its default, so the debug panel is not added twice.
			m_nAceStartHeight = 480;
			axShockwaveFlash1.SetVariable("getDetails", "");
			axShockwaveFlash1.SetVariable("standAlone", "false");
			m_timerLoadAce.Start();
		}

		/// <summary>
		/// Runs on EndOfProperties. Stopping the load timer first keeps it from also raising
		/// PropertiesRead with failure.
		/// </summary>
		private void SetUpProperties()
		{
			m_timerLoadAce.Stop();
			if (m_bDebugAce)
			{
				// Enlarges the form so the movie area keeps its reported height above the debug
				// panel, e.g. 480 + 130 = 610.
				m_nAceStartHeight += panel2.Height;
			}
			ClientSize = new System.Drawing.Size(m_nAceStartWidth, m_nAceStartHeight);

			// Replaces the shared Ace I/O data with arrays sized from the counts the movie
			// reported (defaults 8, 8, 4, 4), all cleared, and flags both groups as changed so
			// readers pick up the new state.
			DS.m_ioAce = new DS.IOData(m_nAceNumInputs, m_nAceNumOutputs,
								m_nAceNumSensors, m_nAceNumMotors);
			for (int i = 0; i < m_nAceNumInputs; i++)
			{
				DS.m_ioAce.abIn[i] = false;
			}
			for (int i = 0; i < m_nAceNumOutputs; i++)
			{
				DS.m_ioAce.abOut[i] = false;
			}
			for (int i = 0; i < m_nAceNumSensors; i++)
			{
				DS.m_ioAce.afSensor[i] = 0.0F;
			}
			for (int i = 0; i < m_nAceNumMotors; i++)
			{
				DS.m_ioAce.anMotor[i] = 0;
			}
			DS.m_ioAce.bInGroupChanged = true;
			DS.m_ioAce.bOutGroupChanged = true;
			EventArgsGeneralUse args = new EventArgsGeneralUse();
			args.bP12 = true;		// success
			if (PropertiesRead != null)
			{
				PropertiesRead(this, args);
			}

			m_bJustLoaded = true;
		}

		/// <summary>
		/// Fires only if the movie did not send EndOfProperties within one second of LoadAce; fires
		/// once, since it stops itself.
		/// </summary>
		private void m_timerLoadAce_Tick(object sender, EventArgs e)
		{
			m_timerLoadAce.Stop();
			EventArgsGeneralUse args = new EventArgsGeneralUse();
			args.bP12 = false;		// failure
			if (PropertiesRead != null)
			{
				PropertiesRead(this, args);
			}
		}

		/// <summary>
		/// Needs the control created by LoadAce; afterwards the field is null, so nothing may be
		/// sent to the movie until LoadAce runs again.
		/// </summary>
		public void UnLoadAce()
		{
			this.panel1.Controls.Remove(this.axShockwaveFlash1);
			this.axShockwaveFlash1.Dispose();
			this.axShockwaveFlash1 = null;
		}

		public void SetOutputsAndMotorsReadOnly(bool bReadOnly)
		{
			m_bOutputsAndMotorsReadOnly = bReadOnly;
		}

		public void SetInputsAndSensorsReadOnly(bool bReadOnly)
		{
			m_bInputsAndSensorsReadOnly = bReadOnly;
		}

		public bool AceCoExist
		{
			get { return m_bAceCoExist; }
		}

		/// <summary>
		/// Fills astrLabels at each channel the movie named; entries without a label keep whatever
		/// the caller put there. Labels whose channel lies beyond the array are skipped, and for
		/// duplicate channels the label received last wins. Throws if the array is shorter than the
		/// number of inputs.
		/// </summary>
		public void GetInputLabels(ref string[] astrLabels)
		{
			if (astrLabels.Length < DS.m_ioAce.abIn.Length)
			{
				throw new Exception("Program bug. The array size is too small");
			}
			foreach (AceLabel label in m_alInputLabels)
			{
				if (label.m_nChannel < astrLabels.Length)
				{
					astrLabels[label.m_nChannel] = label.m_strLabel;
				}
			}
		}

		public void GetOutputLabels(ref string[] astrLabels)
		{
			if (astrLabels.Length < DS.m_ioAce.abOut.Length)
			{
				throw new Exception("Program bug. The array size is too small");
			}
			foreach (AceLabel label in m_alOutputLabels)
			{
				if (label.m_nChannel < astrLabels.Length)
				{
					astrLabels[label.m_nChannel] = label.m_strLabel;
				}
			}
		}

		public void GetSensorLabels(ref string[] astrLabels)
		{
			if (astrLabels.Length < DS.m_ioAce.afSensor.Length)
			{
				throw new Exception("Program bug. The array size is too small");
			}
			foreach (AceLabel label in m_alSensorLabels)
			{
				if (label.m_nChannel < astrLabels.Length)
				{
					astrLabels[label.m_nChannel] = label.m_strLabel;
				}
			}
		}

		public void GetMotorLabels(ref string[] astrLabels)
		{
			if (astrLabels.Length < DS.m_ioAce.anMotor.Length)
			{
				throw new Exception("Program bug. The array size is too small");
			}
			foreach (AceLabel label in m_alMotorLabels)
			{
				if (label.m_nChannel < astrLabels.Length)
				{
					astrLabels[label.m_nChannel] = label.m_strLabel;
				}
			}
		}

		/// <summary>
		/// Returns the first calibration received for the channel, or 0 to 100 "Percent" with no
		/// decimals and step 1 if none was sent. Throws if the channel is not below the number of
		/// sensors.
		/// </summary>
		public void GetCalDetails(int nChan, out string strName, out string strUnits, out float fMin,
									out float fMax, out int nNdp, out float fStep)
		{
			if (nChan >= DS.m_ioAce.afSensor.Length)
			{
				throw new Exception("Program bug. The channel number is greater than the number of sensors");
			}

			AceCalibration acThis = new AceCalibration(0, "Percent", "%", 0, 100, 0, 1);
			foreach (AceCalibration ac in m_alCalibrations)
			{
				if (ac.m_nChannel == nChan)
				{
					acThis = ac;
					break;
				}
			}
			strName = acThis.m_strName;
			strUnits = acThis.m_strUnits;
			fMin = acThis.m_fMin;
			fMax = acThis.m_fMax;
			nNdp = acThis.m_nNdp;
			fStep = acThis.m_fStep;
		}

		public string FileName
		{
			get { return m_strFileName; }
		}

		/// <summary>
		/// Dispatches each command by name, compared without case except "MessageBox", which must
		/// match exactly. Prefix tests take the channel number from the rest of the command, e.g.
		/// "requestInput3". Unknown commands are only logged.
		/// </summary>
		private void axShockwaveFlash1_FSCommand(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FSCommandEvent e)
		{
			string strCommand = e.command;
			string strParam = e.args;
			AddDebugLine(false, strCommand, strParam);
			if (strCommand.StartsWith("requestOutput", StringComparison.InvariantCultureIgnoreCase))
			{
				DoRequestOutput(strCommand, strParam);
			}

			else if (strCommand.StartsWith("requestInput", StringComparison.InvariantCultureIgnoreCase))
			{
				DoRequestInput(strCommand, strParam);
			}

			else if (strCommand.StartsWith("requestSensor", StringComparison.InvariantCultureIgnoreCase))
			{
				DoRequestSensor(strCommand, strParam);
			}

			else if (strCommand.StartsWith("requestMotor", StringComparison.InvariantCultureIgnoreCase))
			{
				DoRequestMotor(strCommand, strParam);
			}

			else if (String.Compare(strCommand, "CoExist", true) == 0)
			{
				// Any value other than "0" counts as true.
				if (strParam == "0")
				{
					m_bAceCoExist = false;
				}
				else
				{
					m_bAceCoExist = true;
				}
			}
			else if (String.Compare(strCommand, "Width", true) == 0)
			{
				// int.TryParse writes 0 into the field when the value is not a number.
				int.TryParse(strParam, out m_nAceStartWidth);
			}
			else if (String.Compare(strCommand, "Height", true) == 0)
			{
				int.TryParse(strParam, out m_nAceStartHeight);
			}
			else if (String.Compare(strCommand, "NumInputs", true) == 0)
			{
				int.TryParse(strParam, out m_nAceNumInputs);
			}
			else if (String.Compare(strCommand, "NumOutputs", true) == 0)
			{
				int.TryParse(strParam, out m_nAceNumOutputs);
			}
			else if (String.Compare(strCommand, "NumMotors", true) == 0)
			{
				int.TryParse(strParam, out m_nAceNumMotors);
			}
			else if (String.Compare(strCommand, "NumSensors", true) == 0)
			{
				int.TryParse(strParam, out m_nAceNumSensors);
			}
			else if (strCommand.StartsWith("InputLabel", StringComparison.InvariantCultureIgnoreCase))
			{
				AddInputLabel(strCommand, strParam);
			}
			else if (strCommand.StartsWith("OutputLabel", StringComparison.InvariantCultureIgnoreCase))
			{
				AddOutputLabel(strCommand, strParam);
			}
			else if (strCommand.StartsWith("SensorLabel", StringComparison.InvariantCultureIgnoreCase))
			{
				AddSensorLabel(strCommand, strParam);
			}
			else if (strCommand.StartsWith("MotorLabel", StringComparison.InvariantCultureIgnoreCase))
			{
				AddMotorLabel(strCommand, strParam);
			}
			else if (strCommand.StartsWith("SensorCalibration", StringComparison.InvariantCultureIgnoreCase))
			{
				AddCalibration(strCommand, strParam);
			}
			else if (String.Compare(strCommand, "EndOfProperties", true) == 0)
			{
				SetUpProperties();
			}
			else if (String.Compare(strCommand, "requestNewAce", true) == 0)
			{
				DoRequestNewAceEvent(strParam);
			}
			else if (String.Compare(strCommand, "EscapeCommand", true) == 0)
			{
				DoEscapeCommand(strParam);
			}
            else if (strCommand == "MessageBox")
            {
                MessageBox.Show(strParam);
            }
		}

		/// <summary>
		/// Raised on the UI thread by the handlers above; listeners read bP12 (cursor inside, or
		/// properties read successfully) or strP11 (URL or escape text) from EventArgsGeneralUse.
		/// </summary>
		public event delEH UserTriedToClose;
        public event delEH_GenUse MouseInOutChange;
        public event delEH_GenUse PropertiesRead;
        public event delEH_GenUse RequestNewAce;
        public event delEH_GenUse EscapeCommand;

		
		private void DoRequestNewAceEvent(string strUrl)
		{
			EventArgsGeneralUse args = new EventArgsGeneralUse();
			args.strP11 = strUrl;
			if (RequestNewAce != null)
			{
				RequestNewAce(this, args);
			}
		}

		private void DoEscapeCommand(string strCommand)
		{
			EventArgsGeneralUse args = new EventArgsGeneralUse();
			args.strP11 = strCommand;
			if (EscapeCommand != null)
			{
				EscapeCommand(this, args);
			}
		}

		/// <summary>
		/// Values reach the movie as variables named by strCommand, with strParam as the value.
		/// </summary>
		private void SendToFlash(string strCommand, string strParam)
		{
			AddDebugLine(true, strCommand, strParam);
			axShockwaveFlash1.SetVariable(strCommand, strParam);
		}

		/// <summary>
		/// Parses the number after a command prefix of length nNumStart and turns the movie's
		/// 1-based channel into a 0-based index. Example: "requestInput3" with start 12 gives "3",
		/// then index 2. Returns -1 for non-numeric text or an index outside 0..nArraySize-1.
		/// </summary>
		private int GetChannelFromCommand(string strCommand, int nNumStart, int nArraySize)
		{
			int n;
			if (!Int32.TryParse(strCommand.Substring(nNumStart), out n))
			{
				return -1; // invalid input number
			}
			n--;	// convert request line to c# array index
			if (n < 0 ||
				n >= nArraySize)
			{
				return -1;  // channel out of range
			}
			return n;
		}

		/// <summary>
		/// Any parameter other than "0" switches the input on. When inputs are read-only the
		/// request is dropped and nothing is echoed, so the movie keeps its own state.
		/// </summary>
		private void DoRequestInput(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 12, DS.m_ioAce.abIn.Length);
			if (nChan < 0)
			{
				return;
			}
			bool bState;
			if (strParam == "0")
			{
				bState = false;
			}
			else
			{
				bState = true;
			}
			if (!m_bInputsAndSensorsReadOnly)
			{
				// The value is echoed to the movie, then stored in the shared data under the mutex
				// with the group flag set so the other side sees the change.
				SendInputToAce(nChan, bState);
				DS.m_mutexAce.WaitOne();
				DS.m_ioAce.abIn[nChan] = bState;
				DS.m_ioAce.bInGroupChanged = true;
				DS.m_mutexAce.ReleaseMutex();
			}
		}

		/// <summary>
		/// Sends "&lt;channel&gt; &lt;0|1&gt;" with the 1-based channel, e.g. index 2 on gives "3
		/// 1".
		/// </summary>
		private void SendInputToAce(int nChan, bool bState)
		{
			m_sbParam.Length = 0;
			m_sbParam.AppendFormat("{0} ", nChan + 1);
			if (bState)
			{
				m_sbParam.Append("1");
			}
			else
			{
				m_sbParam.Append("0");
			}
			SendToFlash("setInput", m_sbParam.ToString());
		}

		/// <summary>
		/// Copies only values that differ from DS.m_ioMaster and sends each of them to the movie.
		/// The loops run over the Ace array lengths, so the master arrays must be at least as long.
		/// </summary>
		public void UpdateInputsAndSensorsFromMaster()
		{
			for (int i = 0; i < DS.m_ioAce.abIn.Length; i++)
			{
				if (DS.m_ioAce.abIn[i] != DS.m_ioMaster.abIn[i])    // update, new Ace input
				{
					DS.m_ioAce.abIn[i] = DS.m_ioMaster.abIn[i];
					SendInputToAce(i, DS.m_ioAce.abIn[i]);
				}
			}
			for (int i = 0; i < DS.m_ioAce.afSensor.Length; i++)
			{
				if (DS.m_ioAce.afSensor[i] != DS.m_ioMaster.afSensor[i])    // update, new Ace input
				{
					DS.m_ioAce.afSensor[i] = DS.m_ioMaster.afSensor[i];
					SendSensorToAce(i, DS.m_ioAce.afSensor[i]);
				}
			}
		}

		/// <summary>
		/// The value is clamped to the channel's calibration range, e.g. "150" with the default 0
		/// to 100 range becomes 100; non-numeric values are ignored.
		/// </summary>
		private void DoRequestSensor(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 13, DS.m_ioAce.afSensor.Length);
			if (nChan < 0)
			{
				return;
			}
			float fVal;
			if (!float.TryParse(strParam, out fVal))
			{
				return; // invalid
			}
			string strName, strUnits;
			float fMin, fMax, fStep;
			int nNdp;
			GetCalDetails(nChan, out strName, out strUnits,
				out fMin, out fMax, out nNdp, out fStep);
			fVal = Math.Max(fVal, fMin);
			fVal = Math.Min(fVal, fMax);
			if (!m_bInputsAndSensorsReadOnly)
			{
				SendSensorToAce(nChan, fVal);
				DS.m_mutexAce.WaitOne();
				DS.m_ioAce.afSensor[nChan] = fVal;
				DS.m_ioAce.bInGroupChanged = true;
				DS.m_mutexAce.ReleaseMutex();
			}
		}

		/// <summary>
		/// The format string is built so the value has the calibrated number of decimals.
		/// </summary>
		private void SendSensorToAce(int nChan, float fVal)
		{
			string strName, strUnits;
			float fMin, fMax, fStep;
			int nNdp;
			GetCalDetails(nChan, out strName, out strUnits,
				out fMin, out fMax, out nNdp, out fStep);

			// With nNdp = 2 this yields "{0} {1:f2}", so channel index 1 with value 3.14159 sends
			// "2 3.14"; the built format uses the invariant culture, but the value itself is
			// formatted with the current culture.
			string strcFFormat = "{0}0{1} {2}1:f{3:d}{4}";
			string strFFormat = string.Format(System.Globalization.CultureInfo.InvariantCulture,
												strcFFormat, '{', '}', '{', nNdp, '}');

			m_sbParam.Length = 0;
			m_sbParam.AppendFormat(strFFormat, nChan + 1, fVal);
			SendToFlash("setSensor", m_sbParam.ToString());
		}


		/// <summary>
		/// Same flow as DoRequestInput, guarded by the outputs-and-motors read-only flag instead.
		/// </summary>
		private void DoRequestOutput(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 13, DS.m_ioAce.abOut.Length);
			if (nChan < 0)
			{
				return;
			}
			bool bState;
			if (strParam == "0")
			{
				bState = false;
			}
			else
			{
				bState = true;
			}
			if (!m_bOutputsAndMotorsReadOnly)
			{
				SendOutputToAce(nChan, bState);
				DS.m_mutexAce.WaitOne();
				DS.m_ioAce.abOut[nChan] = bState;
				DS.m_ioAce.bOutGroupChanged = true;
				DS.m_mutexAce.ReleaseMutex();
			}
		}

		private void SendOutputToAce(int nChan, bool bState)
		{
			m_sbParam.Length = 0;
			m_sbParam.AppendFormat("{0} ", nChan + 1);
			if (bState)
			{
				m_sbParam.Append("1");
			}
			else
			{
				m_sbParam.Append("0");
			}
			SendToFlash("setOutput", m_sbParam.ToString());
		}

		/// <summary>
		/// Counterpart of UpdateInputsAndSensorsFromMaster for outputs and motors, again indexed by
		/// the Ace array lengths.
		/// </summary>
		public void UpdateOutputsAndMotorsFromMaster()
		{
			for (int i = 0; i < DS.m_ioAce.abOut.Length; i++)
			{
				if (DS.m_ioAce.abOut[i] != DS.m_ioMaster.abOut[i])    // update, new Ace output
				{
					DS.m_ioAce.abOut[i] = DS.m_ioMaster.abOut[i];
					SendOutputToAce(i, DS.m_ioAce.abOut[i]);
				}
			}
			for (int i = 0; i < DS.m_ioAce.anMotor.Length; i++)
			{
				if (DS.m_ioAce.anMotor[i] != DS.m_ioMaster.anMotor[i])    // update, new Ace output
				{
					DS.m_ioAce.anMotor[i] = DS.m_ioMaster.anMotor[i];
					SendMotorToAce(i, DS.m_ioAce.anMotor[i]);
				}
			}
		}

		/// <summary>
		/// Motor values must parse as Int16 and are clamped to -100..100, e.g. "-250" becomes -100;
		/// text outside the Int16 range fails to parse and is ignored.
		/// </summary>
		private void DoRequestMotor(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 12, DS.m_ioAce.anMotor.Length);
			if (nChan < 0)
			{
				return;
			}
			short nVal;
			if (!Int16.TryParse(strParam, out nVal))
			{
				return; // invalid
			}
			nVal = Math.Max(nVal, (short)(-100));
			nVal = Math.Min(nVal, (short)100);
			if (!m_bOutputsAndMotorsReadOnly)
			{
				SendMotorToAce(nChan, nVal);
				DS.m_mutexAce.WaitOne();
				DS.m_ioAce.anMotor[nChan] = nVal;
				DS.m_ioAce.bOutGroupChanged = true;
				DS.m_mutexAce.ReleaseMutex();
			}
		}

		/// <summary>
		/// Sends "&lt;channel&gt; &lt;value&gt;" with the 1-based channel, e.g. index 0 at 50 gives
		/// "1 50".
		/// </summary>
		private void SendMotorToAce(int nChan, short nVal)
		{
			m_sbParam.Length = 0;
			m_sbParam.AppendFormat("{0} {1}", nChan + 1, nVal);
			SendToFlash("setMotor", m_sbParam.ToString());
		}

		private void AddInputLabel(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 10, Int32.MaxValue);
			// Channels are numbered from 1 as in the request commands, so "InputLabel3" is stored as
			// index 2. Passing Int32.MaxValue as the size removes the upper range check.
			if (nChan < 0)
			{
				return;
			}
			AceLabel al = new AceLabel(nChan, strParam);
			m_alInputLabels.Add(al);
		}

		/// <summary>
		/// Same as AddInputLabel for the 11-character prefix "OutputLabel".
		/// </summary>
		private void AddOutputLabel(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 11, Int32.MaxValue);
			if (nChan < 0)
			{
				return;
			}
			AceLabel al = new AceLabel(nChan, strParam);
			m_alOutputLabels.Add(al);
		}

		/// <summary>
		/// Same as AddInputLabel for the 11-character prefix "SensorLabel".
		/// </summary>
		private void AddSensorLabel(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 11, Int32.MaxValue);
			if (nChan < 0)
			{
				return;
			}
			AceLabel al = new AceLabel(nChan, strParam);
			m_alSensorLabels.Add(al);
		}

		private void AddCalibration(string strCommand, string strParam)
		{
			// SensorCalibration1=Name Units Minimum Maximum Decimal_Places Step_Size
			int nChan = GetChannelFromCommand(strCommand, 17, Int32.MaxValue);
			if (nChan < 0)
			{
				return;
			}

			// Splits the parameter at single spaces into six fields; the last field takes the rest
			// of the string. Fewer than five spaces ends the method with nothing stored. Example:
			// "Temp C 0 50 1 0.5" gives name "Temp", units "C", range 0 to 50, 1 decimal place,
			// step 0.5.
			int nNext;
			int nLast = -1;
			string[] astrValues = new string[6];
			for (int i = 0; i < astrValues.Length; i++)
			{
				nNext = nLast + 1;
				if (i == astrValues.Length - 1)
				{
					nLast = strParam.Length;
				}
				else
				{
					nLast = strParam.IndexOf(' ', nNext);
				}
				if (nLast < 0)
				{
					return;
				}
				astrValues[i] = strParam.Substring(nNext, nLast - nNext);
			}
			float fMin, fMax, fStep;
			int nNdp;
			// Any field that does not parse drops the whole calibration, leaving the channel on
			// its default.
			try
			{
				fMin = float.Parse(astrValues[2]);
				fMax = float.Parse(astrValues[3]);
				nNdp = int.Parse(astrValues[4]);
				fStep = float.Parse(astrValues[5]);
			}
			catch
			{
				return;
			}
			AceCalibration acThis = new AceCalibration(nChan, astrValues[0], astrValues[1],
														fMin, fMax, nNdp, fStep);
			m_alCalibrations.Add(acThis);
		}

		/// <summary>
		/// Same as AddInputLabel for the 10-character prefix "MotorLabel".
		/// </summary>
		private void AddMotorLabel(string strCommand, string strParam)
		{
			int nChan = GetChannelFromCommand(strCommand, 10, Int32.MaxValue);
			if (nChan < 0)
			{
				return;
			}
			AceLabel al = new AceLabel(nChan, strParam);
			m_alMotorLabels.Add(al);
		}
    }
}
