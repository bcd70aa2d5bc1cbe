#region	using directives

using System;
using System.Collections;
using System.Windows.Forms;
using JalreNex;
using VelnoRa;
#endregion

namespace Go
{
	/// <summary>
	/// Compiles every flowchart into one program for the control box and sends it there.
	/// 
	/// The program's layout: the flowchart with the program Start block first, so the box begins
	/// at address 0, then every other flowchart (the procedures) in DS.m_alFlowCharts order. Each
	/// chart is laid out in the order of its text view (ScrollableControl_Procedure.GenerateFCText)
	/// up to its END line: an item's CompileInfo units in turn, and a BranchAlways for each
	/// "GoTo" line. The units resolve into bytes as follows:
	///		NoFix		its byte; a NOP is a placeholder and gives no byte
	///		NoFix2		its two bytes
	///		Goto, BrRel	opcode, signed offset from the address after the two bytes (-128 to 127)
	///		Gosub		0x90 + bits 11-8 of the procedure's address, then bits 7-0
	///		ConstG1		opcode + the constant (0 to 15) in the low bits
	///		ConstG2		opcode (LetBeqConst), then the constant byte
	///		Delay		opcode, then the time in tenths of a second (up to 25.5 s)
	///		ProcDef		no byte: it gives the procedure's address to the Gosubs naming it
	/// </summary>
	public class DialogDownLoad : RTLDialog
	{
		#region Type definitions
		/// <summary>
		/// Whether the box was already connected; when NotConnected the dialog opens the link for
		/// the download and closes it after.
		/// </summary>
		public enum ConnectedMode { Connected, NotConnected };
		public delegate void delEH_GenUse(object sender, EventArgsGeneralUse e);
		public delegate void delEH(object sender, EventArgs e);
		#endregion

		#region Events
		/// <summary>
		/// Raised with the block (EventArgsGeneralUse.fcib) at which the compile failed.
		/// </summary>
		public event delEH_GenUse IndicateErrorItem;
		/// <summary>
		/// Raised when the compile error has been dismissed.
		/// </summary>
		public event delEH IndicateErrorItemOver;
		#endregion

		#region Private data
		private ControlDHGProtocol				m_cdhg;
		private ConnectedMode					m_nConnectedMode;

		private System.Windows.Forms.Label		m_lblStatus;
		private System.Windows.Forms.Button		m_btnDownLoad;
		private System.Windows.Forms.Button		m_btnClose;
		#endregion

		#region Constructor
		public DialogDownLoad(ControlDHGProtocol cdhg, ConnectedMode nConnectedMode)
		{
			m_cdhg = cdhg;
			m_nConnectedMode = nConnectedMode;

			InitializeComponent();

			this.Text = MT.LU("MES_TB_DWNLD");
			m_btnDownLoad.Text = MT.LU("MES_TB_DWNLD");
			m_lblStatus.Text = MT.LU("DL_S1");
		}
		#endregion

		#region Download
		private void m_btnDownLoad_Click(object sender, EventArgs e)
		{
			byte[]				abProgram;
			FlowChartItemBase	fcibError;

			if (!Compile(out abProgram, out fcibError))
			{
				if (fcibError != null && IndicateErrorItem != null)
				{
					EventArgsGeneralUse	ea = new EventArgsGeneralUse();
					ea.fcib = fcibError;
					IndicateErrorItem(this, ea);
				}
				RTLHelp.RTLMessageBoxShow(DS.m_strErrorString, MT.LU("MES_TB_DWNLD"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				DS.m_strErrorString = null;
				if (IndicateErrorItemOver != null)
					IndicateErrorItemOver(this, EventArgs.Empty);
				return;
			}

			if (m_nConnectedMode == ConnectedMode.NotConnected && !m_cdhg.Open())
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DL_E1"), MT.LU("MES_TB_DWNLD"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			bool	bSent = m_cdhg.DownLoad(abProgram);

			if (m_nConnectedMode == ConnectedMode.NotConnected)
				m_cdhg.Close();

			if (!bSent)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DL_E2"), MT.LU("MES_TB_DWNLD"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			m_lblStatus.Text = string.Format(MT.LU("DL_S2"), abProgram.Length);
		}
		#endregion

		#region Compile
		/// <summary>
		/// Compiles DS.m_alFlowCharts for this dialog's box into the program's bytes (layout in the
		/// class comment). On failure returns false with the reason in DS.m_strErrorString and the
		/// block at fault in fcibError (null when no block is at fault).
		/// </summary>
		public bool Compile(out byte[] abProgram, out FlowChartItemBase fcibError)
		{
			abProgram = null;
			fcibError = null;
			DS.m_strErrorString = null;

			// -- the program's start first, then the procedures --
			ArrayList		alCharts = new ArrayList();
			bool			bIsStart;
			foreach (FlowChart fc in DS.m_alFlowCharts)
			{
				FlowChartItem_Start	fcis = fc.GetPointerToStart(out bIsStart);
				if (fcis == null || !bIsStart)
					continue;
				if (alCharts.Count > 0)
				{
					DS.m_strErrorString = MT.LU("DL_CPE1");
					fcibError = fcis;
					return false;
				}
				alCharts.Add(fc);
			}
			if (alCharts.Count == 0)
			{
				DS.m_strErrorString = MT.LU("DL_CPE1");
				return false;
			}
			foreach (FlowChart fc in DS.m_alFlowCharts)
			{
				if (fc.GetPointerToStart(out bIsStart) != null && !bIsStart)
					alCharts.Add(fc);
			}

			// -- every chart's units, in text view order --
			ArrayList		alUnits = new ArrayList();
			// item -> index of its first unit, the target of a goto
			Hashtable		htItemUnit = new Hashtable();
			foreach (FlowChart fc in alCharts)
			{
				fc.GetPointerToStart(out bIsStart);

				ArrayList			alText = new ArrayList();
				FlowChartItemBase	fcibLast = null;
				ScrollableControl_Procedure.GenerateFCText(fc, alText);
				foreach (FlowChart.TextInfo ti in alText)
				{
					if (ti.m_fcibThis != null)
					{
						fcibLast = ti.m_fcibThis;
						if (!fcibLast.CheckValidLinks())
						{
							DS.m_strErrorString = MT.LU("DL_CPE2");
							fcibError = fcibLast;
							return false;
						}
						htItemUnit[fcibLast] = alUnits.Count;
						ArrayList	alCi = fcibLast.GetCompileInfo(m_cdhg, bIsStart);
						if (DS.m_strErrorString != null)
						{
							fcibError = fcibLast;
							return false;
						}
						alUnits.AddRange(alCi);
					}
					else if (ti.m_fcibFixUpGoto != null)
						alUnits.Add(new CI_Goto(CompileInfo.Instr.BranchAlways, fcibLast, ti.m_fcibFixUpGoto));
					else
						break;		// END: what follows is not reached from the start
				}
			}

			// -- addresses, and the procedures' start addresses --
			int[]			anAddr = new int[alUnits.Count + 1];
			Hashtable		htProcAddr = new Hashtable();
			int				nAddr = 0;
			for (int n = 0; n < alUnits.Count; n++)
			{
				CompileInfo	ci = (CompileInfo)alUnits[n];
				anAddr[n] = nAddr;
				if (ci.m_nFU == CompileInfo.FU.ProcDef)
				{
					string	strName = ((FlowChartItem_Start)ci.m_fcibThis).m_parameters.m_strName;
					if (!htProcAddr.ContainsKey(strName))
						htProcAddr[strName] = nAddr;
				}
				nAddr += GetSize(ci);
			}
			anAddr[alUnits.Count] = nAddr;

			// -- the bytes --
			byte[]			ab = new byte[nAddr];
			for (int n = 0; n < alUnits.Count; n++)
			{
				CompileInfo	ci = (CompileInfo)alUnits[n];
				int			nAt = anAddr[n];
				int			nTarget;
				switch (ci.m_nFU)
				{
				case CompileInfo.FU.NoFix:
				case CompileInfo.FU.NoFix2:
					if (GetSize(ci) > 0)
						ci.m_abData.CopyTo(ab, nAt);
					break;
				case CompileInfo.FU.Goto:
				case CompileInfo.FU.BrRel:
					if (ci.m_nFU == CompileInfo.FU.BrRel)
						nTarget = anAddr[n + ci.m_nBranchRelative];
					else if (ci.m_fcibGoto != null && htItemUnit.ContainsKey(ci.m_fcibGoto))
						nTarget = anAddr[(int)htItemUnit[ci.m_fcibGoto]];
					else
					{
						DS.m_strErrorString = MT.LU("DL_CPE2");
						fcibError = ci.m_fcibThis;
						return false;
					}
					nTarget -= nAt + 2;
					if (nTarget < sbyte.MinValue || nTarget > sbyte.MaxValue)
					{
						DS.m_strErrorString = MT.LU("DL_CPE5");
						fcibError = ci.m_fcibThis;
						return false;
					}
					ab[nAt] = ci.m_abData[0];
					ab[nAt + 1] = (byte)(sbyte)nTarget;
					break;
				case CompileInfo.FU.Gosub:
					if (!htProcAddr.ContainsKey(ci.m_strGosubName))
					{
						DS.m_strErrorString = string.Format(MT.LU("DL_CPE3"), ci.m_strGosubName);
						fcibError = ci.m_fcibThis;
						return false;
					}
					nTarget = (int)htProcAddr[ci.m_strGosubName];
					if (nTarget > 0xfff)
					{
						DS.m_strErrorString = MT.LU("DL_CPE5");
						fcibError = ci.m_fcibThis;
						return false;
					}
					ab[nAt] = (byte)(ci.m_abData[0] | (nTarget >> 8));
					ab[nAt + 1] = (byte)nTarget;
					break;
				case CompileInfo.FU.ConstG1:
					if (ci.m_bConstValue > 15)
					{
						DS.m_strErrorString = string.Format(MT.LU("DL_CPE4"), ci.m_bConstValue);
						fcibError = ci.m_fcibThis;
						return false;
					}
					ab[nAt] = (byte)(ci.m_abData[0] | ci.m_bConstValue);
					break;
				case CompileInfo.FU.ConstG2:
					ab[nAt] = ci.m_abData[0];
					ab[nAt + 1] = ci.m_bConstValue;
					break;
				case CompileInfo.FU.Delay:
					ab[nAt] = ci.m_abData[0];
					ab[nAt + 1] = (byte)(int)(ci.m_fDelayValue * 10.0f + 0.5f);
					break;
				}
			}

			abProgram = ab;
			return true;
		}

		/// <summary>
		/// The number of bytes a unit resolves into.
		/// </summary>
		private static int GetSize(CompileInfo ci)
		{
			switch (ci.m_nFU)
			{
			case CompileInfo.FU.NoFix:
				return (ci.m_abData[0] == (byte)CompileInfo.Instr.NOP) ? 0 : 1;
			case CompileInfo.FU.ConstG1:
				return 1;
			case CompileInfo.FU.ProcDef:
				return 0;
			default:
				return 2;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_lblStatus = new System.Windows.Forms.Label();
			this.m_btnDownLoad = new System.Windows.Forms.Button();
			this.m_btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lblStatus
			// 
			this.m_lblStatus.Location = new System.Drawing.Point(12, 12);
			this.m_lblStatus.Size = new System.Drawing.Size(260, 48);
			this.m_lblStatus.TabIndex = 0;
			// 
			// m_btnDownLoad
			// 
			this.m_btnDownLoad.Location = new System.Drawing.Point(116, 70);
			this.m_btnDownLoad.Size = new System.Drawing.Size(75, 23);
			this.m_btnDownLoad.TabIndex = 1;
			this.m_btnDownLoad.Click += new System.EventHandler(this.m_btnDownLoad_Click);
			// 
			// m_btnClose
			// 
			this.m_btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnClose.Location = new System.Drawing.Point(197, 70);
			this.m_btnClose.Size = new System.Drawing.Size(75, 23);
			this.m_btnClose.TabIndex = 2;
			this.m_btnClose.Text = "Close";
			// 
			// DialogDownLoad
			// 
			this.AcceptButton = this.m_btnDownLoad;
			this.CancelButton = this.m_btnClose;
			this.ClientSize = new System.Drawing.Size(284, 105);
			this.Controls.Add(this.m_lblStatus);
			this.Controls.Add(this.m_btnDownLoad);
			this.Controls.Add(this.m_btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
