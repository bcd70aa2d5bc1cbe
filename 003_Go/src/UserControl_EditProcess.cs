/*
 * Edits the parameters of a Process block in a panel. Setting Param fills the controls and offers
 * every procedure name found in the Start blocks of all flow charts in DS. The kind combo box
 * picks which of three overlapping panels at the same spot is visible. On OK only the chosen
 * kind's fields are checked, then all fields are copied into m_parameters and DS.m_fcpParams and
 * EditFinished is raised with OK. Cancel raises it with Cancel and copies nothing.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// Edit panel for a Process block: wait some seconds, make X or Y equal an expression, or
	/// call a procedure a number of times. MainFrame hands it DS.m_fcpParams; OK writes the edited
	/// values back there.
	/// </summary>
	public class UserControl_EditProcess : UserControl
	{
		public delegate void EditFinishedEventHandler(object sender, EventArgsDialogResult e);
		/// <summary>
		/// Raised after an OK whose checks pass, or on Cancel; a failed check raises nothing and
		/// leaves the panel open.
		/// </summary>
		public event EditFinishedEventHandler EditFinished;

		private System.ComponentModel.IContainer components = null;
		private Label m_lblType;
		private ComboBox m_cbType;
		private Panel m_pnlWait;
		private Label m_lblWait;
		private TextBox m_tbWait;
		private Panel m_pnlProcedure;
		private Label m_lblProcedure;
		private ComboBox m_cbProcedure;
		private Label m_lblProcRepeat;
		private TextBox m_tbProcRepeat;
		private Panel m_pnlMake;
		private Label m_lblMakeAssign;
		private ComboBox m_cbMakeAssign;
		private Label m_lblEquals;
		private TextBox m_tbMakeExpression;
		private Button m_btnOK;
		private Button m_btnCancel;

		/// <summary>
		/// Working copy set through Param and overwritten field by field on OK.
		/// </summary>
		private FlowChartItem_Process.ProcessParameters m_parameters;

		/// <summary>
		/// The variables a Make block can set: the ones the download compiler knows.
		/// </summary>
		private static readonly string[] m_astrVariables = { "X", "Y" };

		public UserControl_EditProcess()
		{
			InitializeComponent();
			InitialiseLanguageStrings();
			// Item index equals index into m_astrVariables; Param selects by FindIndex and OK
			// reads the name back by index.
			m_cbMakeAssign.Items.AddRange(m_astrVariables);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_lblType = new System.Windows.Forms.Label();
			this.m_cbType = new System.Windows.Forms.ComboBox();
			this.m_pnlWait = new System.Windows.Forms.Panel();
			this.m_lblWait = new System.Windows.Forms.Label();
			this.m_tbWait = new System.Windows.Forms.TextBox();
			this.m_pnlProcedure = new System.Windows.Forms.Panel();
			this.m_lblProcedure = new System.Windows.Forms.Label();
			this.m_cbProcedure = new System.Windows.Forms.ComboBox();
			this.m_lblProcRepeat = new System.Windows.Forms.Label();
			this.m_tbProcRepeat = new System.Windows.Forms.TextBox();
			this.m_pnlMake = new System.Windows.Forms.Panel();
			this.m_lblMakeAssign = new System.Windows.Forms.Label();
			this.m_cbMakeAssign = new System.Windows.Forms.ComboBox();
			this.m_lblEquals = new System.Windows.Forms.Label();
			this.m_tbMakeExpression = new System.Windows.Forms.TextBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_pnlWait.SuspendLayout();
			this.m_pnlProcedure.SuspendLayout();
			this.m_pnlMake.SuspendLayout();
			this.SuspendLayout();
			// m_lblType
			this.m_lblType.Location = new System.Drawing.Point(8, 11);
			this.m_lblType.Name = "m_lblType";
			this.m_lblType.Size = new System.Drawing.Size(110, 18);
			this.m_lblType.TabIndex = 0;
			this.m_lblType.Text = "Kind of process:";
			// m_cbType
			this.m_cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbType.Location = new System.Drawing.Point(120, 8);
			this.m_cbType.Name = "m_cbType";
			this.m_cbType.Size = new System.Drawing.Size(180, 21);
			this.m_cbType.TabIndex = 1;
			this.m_cbType.SelectedIndexChanged += new System.EventHandler(this.m_cbType_SelectedIndexChanged);
			// m_pnlWait
			this.m_pnlWait.Controls.Add(this.m_lblWait);
			this.m_pnlWait.Controls.Add(this.m_tbWait);
			this.m_pnlWait.Location = new System.Drawing.Point(0, 34);
			this.m_pnlWait.Name = "m_pnlWait";
			this.m_pnlWait.Size = new System.Drawing.Size(310, 56);
			this.m_pnlWait.TabIndex = 2;
			// m_lblWait
			this.m_lblWait.Location = new System.Drawing.Point(8, 6);
			this.m_lblWait.Name = "m_lblWait";
			this.m_lblWait.Size = new System.Drawing.Size(110, 18);
			this.m_lblWait.TabIndex = 0;
			this.m_lblWait.Text = "Seconds to wait:";
			// m_tbWait
			this.m_tbWait.Location = new System.Drawing.Point(120, 3);
			this.m_tbWait.Name = "m_tbWait";
			this.m_tbWait.Size = new System.Drawing.Size(180, 20);
			this.m_tbWait.TabIndex = 1;
			// m_pnlProcedure
			this.m_pnlProcedure.Controls.Add(this.m_lblProcedure);
			this.m_pnlProcedure.Controls.Add(this.m_cbProcedure);
			this.m_pnlProcedure.Controls.Add(this.m_lblProcRepeat);
			this.m_pnlProcedure.Controls.Add(this.m_tbProcRepeat);
			this.m_pnlProcedure.Location = new System.Drawing.Point(0, 34);
			this.m_pnlProcedure.Name = "m_pnlProcedure";
			this.m_pnlProcedure.Size = new System.Drawing.Size(310, 56);
			this.m_pnlProcedure.TabIndex = 3;
			// m_lblProcedure
			this.m_lblProcedure.Location = new System.Drawing.Point(8, 6);
			this.m_lblProcedure.Name = "m_lblProcedure";
			this.m_lblProcedure.Size = new System.Drawing.Size(110, 18);
			this.m_lblProcedure.TabIndex = 0;
			this.m_lblProcedure.Text = "Procedure name:";
			// m_cbProcedure
			this.m_cbProcedure.Location = new System.Drawing.Point(120, 3);
			this.m_cbProcedure.Name = "m_cbProcedure";
			this.m_cbProcedure.Size = new System.Drawing.Size(180, 21);
			this.m_cbProcedure.TabIndex = 1;
			// m_lblProcRepeat
			this.m_lblProcRepeat.Location = new System.Drawing.Point(8, 33);
			this.m_lblProcRepeat.Name = "m_lblProcRepeat";
			this.m_lblProcRepeat.Size = new System.Drawing.Size(110, 18);
			this.m_lblProcRepeat.TabIndex = 2;
			this.m_lblProcRepeat.Text = "Times to repeat:";
			// m_tbProcRepeat
			this.m_tbProcRepeat.Location = new System.Drawing.Point(120, 30);
			this.m_tbProcRepeat.Name = "m_tbProcRepeat";
			this.m_tbProcRepeat.Size = new System.Drawing.Size(180, 20);
			this.m_tbProcRepeat.TabIndex = 3;
			// m_pnlMake
			this.m_pnlMake.Controls.Add(this.m_lblMakeAssign);
			this.m_pnlMake.Controls.Add(this.m_cbMakeAssign);
			this.m_pnlMake.Controls.Add(this.m_lblEquals);
			this.m_pnlMake.Controls.Add(this.m_tbMakeExpression);
			this.m_pnlMake.Location = new System.Drawing.Point(0, 34);
			this.m_pnlMake.Name = "m_pnlMake";
			this.m_pnlMake.Size = new System.Drawing.Size(310, 56);
			this.m_pnlMake.TabIndex = 4;
			// m_lblMakeAssign
			this.m_lblMakeAssign.Location = new System.Drawing.Point(8, 6);
			this.m_lblMakeAssign.Name = "m_lblMakeAssign";
			this.m_lblMakeAssign.Size = new System.Drawing.Size(110, 18);
			this.m_lblMakeAssign.TabIndex = 0;
			this.m_lblMakeAssign.Text = "Make:";
			// m_cbMakeAssign
			this.m_cbMakeAssign.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbMakeAssign.Location = new System.Drawing.Point(120, 3);
			this.m_cbMakeAssign.Name = "m_cbMakeAssign";
			this.m_cbMakeAssign.Size = new System.Drawing.Size(50, 21);
			this.m_cbMakeAssign.TabIndex = 1;
			// m_lblEquals
			this.m_lblEquals.Location = new System.Drawing.Point(174, 6);
			this.m_lblEquals.Name = "m_lblEquals";
			this.m_lblEquals.Size = new System.Drawing.Size(14, 18);
			this.m_lblEquals.TabIndex = 2;
			this.m_lblEquals.Text = "=";
			// m_tbMakeExpression
			this.m_tbMakeExpression.Location = new System.Drawing.Point(190, 3);
			this.m_tbMakeExpression.Name = "m_tbMakeExpression";
			this.m_tbMakeExpression.Size = new System.Drawing.Size(110, 20);
			this.m_tbMakeExpression.TabIndex = 3;
			// m_btnOK
			this.m_btnOK.Location = new System.Drawing.Point(120, 96);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(85, 25);
			this.m_btnOK.TabIndex = 5;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			// m_btnCancel
			this.m_btnCancel.Location = new System.Drawing.Point(215, 96);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(85, 25);
			this.m_btnCancel.TabIndex = 6;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// UserControl_EditProcess
			this.AutoScroll = true;
			this.Controls.Add(this.m_lblType);
			this.Controls.Add(this.m_cbType);
			this.Controls.Add(this.m_pnlWait);
			this.Controls.Add(this.m_pnlProcedure);
			this.Controls.Add(this.m_pnlMake);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "UserControl_EditProcess";
			this.Size = new System.Drawing.Size(320, 135);
			this.m_pnlWait.ResumeLayout(false);
			this.m_pnlProcedure.ResumeLayout(false);
			this.m_pnlMake.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		void InitialiseLanguageStrings()
		{
			m_lblType.Text = MT.LU("PAN_EDPROC_S1");			// Kind of process:
			// Items follow ProcessType from Wait on, so item n is ProcessType n + 1.
			m_cbType.Items.Add(MT.LU("PAN_EDPROC_S2"));		// Wait
			m_cbType.Items.Add(MT.LU("PAN_EDPROC_S3"));		// Procedure
			m_cbType.Items.Add(MT.LU("PAN_EDPROC_S4"));		// Make
			m_lblWait.Text = MT.LU("PAN_EDPROC_S5");			// Seconds to wait:
			m_lblProcedure.Text = MT.LU("PAN_EDPROC_S6");		// Procedure name:
			m_lblProcRepeat.Text = MT.LU("PAN_EDPROC_S7");	// Times to repeat:
			m_lblMakeAssign.Text = MT.LU("PAN_EDPROC_S8");	// Make:
		}

		/// <summary>
		/// The parameters shown; setting them fills the controls. After OK they hold the edited
		/// values.
		/// </summary>
		public FlowChartItem_Process.ProcessParameters Param
		{
			get { return m_parameters; }
			set
			{
				m_parameters = value;

				// The procedures that exist now are offered; a name typed in may be one written later.
				m_cbProcedure.Items.Clear();
				// Every item of every flow chart is scanned, and each procedure Start block adds
				// its name as it stands, duplicates included.
				foreach (FlowChart fc in DS.m_alFlowCharts)
				{
					foreach (FlowChartItemBase fcib in fc.m_alFCI)
					{
						FlowChartItem_Start fcis = fcib as FlowChartItem_Start;
						if (fcis != null && fcis.m_parameters.m_nFCType == FlowChartItem_Start.StartType.Procedure)
							m_cbProcedure.Items.Add(fcis.m_parameters.m_strName);
					}
				}

				m_tbWait.Text = m_parameters.m_strWait;
				m_cbProcedure.Text = m_parameters.m_strProcedure;
				m_tbProcRepeat.Text = m_parameters.m_strProcRepeat;
				// The compiler takes the variable in either case.
				m_cbMakeAssign.SelectedIndex = Array.FindIndex(m_astrVariables,
					delegate(string str) { return string.Compare(str, m_parameters.m_strMakeAssign, true) == 0; });
				// An m_strMakeAssign matching neither X nor Y gives FindIndex -1 above, so no
				// variable is selected and OK on a Make block will ask for one.
				m_tbMakeExpression.Text = m_parameters.m_strMakeExpression;
				// NotSet selects nothing and is kept on OK.
				m_cbType.SelectedIndex = (int)m_parameters.m_nFCType - 1;
				// Called directly because SelectedIndexChanged is not raised when the index is
				// unchanged, for example when two blocks of the same kind are edited in turn.
				ShowTypeFields();
			}
		}

		/// <summary>
		/// MainFrame calls this when Enter is pressed while the panel is shown.
		/// </summary>
		public void ActAsIfOKClicked()
		{
			// Runs the same checks as the button, so a bad value only shows its warning and
			// nothing is saved.
			m_btnOK_Click(this, EventArgs.Empty);
		}

		private void m_cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowTypeFields();
		}

		/// <summary>
		/// Only the fields of the chosen kind of process are shown.
		/// </summary>
		private void ShowTypeFields()
		{
			// Items 0 to 2 match Wait, Procedure and Make, so a SelectedIndex of -1 hides all
			// three panels.
			m_pnlWait.Visible = m_cbType.SelectedIndex == (int)FlowChartItem_Process.ProcessType.Wait - 1;
			m_pnlProcedure.Visible = m_cbType.SelectedIndex == (int)FlowChartItem_Process.ProcessType.Procedure - 1;
			m_pnlMake.Visible = m_cbType.SelectedIndex == (int)FlowChartItem_Process.ProcessType.Make - 1;
		}

		/// <summary>
		/// A value passes when DS can work it out as the block does when it runs; a plain number
		/// must also be at least fMin.
		/// </summary>
		private bool CheckValue(Control ctl, float fMin)
		{
			float f;
			string strValue = ctl.Text.Trim();

			string strError = null;
			// The minimum applies only to text that parses as an invariant-culture number; an
			// expression such as X+1 skips it. For example "-2" with fMin 0 parses to -2, below 0,
			// so E2B is shown.
			if (!DS.ExpressionCheck(strValue))
				strError = string.Format(MT.LU("PAN_EDPROC_E1B"), strValue);
			else if (float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && f < fMin)
				strError = string.Format(MT.LU("PAN_EDPROC_E2B"), strValue, fMin);

			if (strError == null)
				return true;
			// The warning plus focus on the failing control lets the caller simply return without
			// saving.
			RTLHelp.RTLMessageBoxShow(strError, MT.LU("PAN_EDPROC_EH"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			ctl.Focus();
			return false;
		}

		private void m_btnOK_Click(object sender, EventArgs e)
		{
			// With nothing selected the cast gives 0, so the stored kind is used instead; if that
			// matches no case below, OK saves without any check.
			FlowChartItem_Process.ProcessType nType = (FlowChartItem_Process.ProcessType)(m_cbType.SelectedIndex + 1);
			if (m_cbType.SelectedIndex < 0)
				nType = m_parameters.m_nFCType;

			// Only the fields of the chosen kind are checked; the block reads no others.
			switch (nType)
			{
				case FlowChartItem_Process.ProcessType.Wait:
					// A negative wait gives no sensible end time.
					if (!CheckValue(m_tbWait, 0)) return;
					break;
				case FlowChartItem_Process.ProcessType.Procedure:
					// The call finds its procedure by name.
					if (m_cbProcedure.Text.Trim().Length == 0)
					{
						RTLHelp.RTLMessageBoxShow(MT.LU("PAN_EDPROC_E3B"), MT.LU("PAN_EDPROC_EH"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						m_cbProcedure.Focus();
						return;
					}
					// An empty repeat means once.
					if (m_tbProcRepeat.Text.Trim().Length != 0 && !CheckValue(m_tbProcRepeat, 1)) return;
					break;
				case FlowChartItem_Process.ProcessType.Make:
					if (m_cbMakeAssign.SelectedIndex < 0)
					{
						RTLHelp.RTLMessageBoxShow(MT.LU("PAN_EDPROC_E4B"), MT.LU("PAN_EDPROC_EH"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						m_cbMakeAssign.Focus();
						return;
					}
					// float.MinValue lets any plain number pass, so only ExpressionCheck can
					// reject a Make expression.
					if (!CheckValue(m_tbMakeExpression, float.MinValue)) return;
					break;
			}

			// Fields of the kinds not chosen are saved unchecked too, so switching kind and back
			// keeps what was typed.
			m_parameters.m_nFCType = nType;
			m_parameters.m_strWait = m_tbWait.Text.Trim();
			m_parameters.m_strProcedure = m_cbProcedure.Text.Trim();
			m_parameters.m_strProcRepeat = m_tbProcRepeat.Text.Trim();
			// With no selection the stored variable is kept, which only happens for kinds other
			// than Make.
			if (m_cbMakeAssign.SelectedIndex >= 0)
				m_parameters.m_strMakeAssign = m_astrVariables[m_cbMakeAssign.SelectedIndex];
			m_parameters.m_strMakeExpression = m_tbMakeExpression.Text.Trim();
			// Stored before EditFinished is raised, so the handler can read the result from DS.
			DS.m_fcpParams = m_parameters;

			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.OK));
		}

		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.Cancel));
		}
	}
}
