/*
 * Shows a Decision block's parameters in one of two modes: an input that is on, or a comparison of
 * two operands. Controls are turned back into parameters when OK is pressed. Setting Param or
 * calling SetControlCapabilities refills the controls from m_param through ShowParam, and
 * ShowValue rebuilds an operand box for its operand kind. OK checks the fields of the checked
 * mode, stores the result in m_param and DS.m_fcdParams, then raises EditFinished. A refused value
 * shows a message and returns without raising it.
 */
#region	using directives

using System;
using System.Globalization;
using System.Windows.Forms;
using JalreNex;
using VelnoRa;
#endregion

namespace Go
{
	/// <summary>
	/// The panel under the flowchart that edits a Decision block. It works on the copy of the
	/// block's parameters in DS.m_fcdParams: OK writes the edited values there and raises
	/// EditFinished(OK), after which the flowchart assigns them to the block; Cancel raises
	/// EditFinished(Cancel) and leaves DS.m_fcdParams alone.
	/// </summary>
	public class UserControl_EditDecision : UserControl
	{
		public delegate void EditFinishedEventHandler(object sender, EventArgsDialogResult e);
		public event EditFinishedEventHandler EditFinished;

		private System.Windows.Forms.RadioButton	m_rbInput;
		private System.Windows.Forms.ComboBox		m_cbInput;
		private System.Windows.Forms.RadioButton	m_rbCompare;
		private System.Windows.Forms.ComboBox		m_cbTypeA;
		private System.Windows.Forms.ComboBox		m_cbA;
		private System.Windows.Forms.ComboBox		m_cbCompare;
		private System.Windows.Forms.ComboBox		m_cbTypeB;
		private System.Windows.Forms.ComboBox		m_cbB;
		private System.Windows.Forms.Button			m_btnOK;
		private System.Windows.Forms.Button			m_btnCancel;

		/// <summary>
		/// The parameters last shown or confirmed; the constructor starts them as NotSet, and until
		/// capabilities are set the lists of inputs and sensors stay empty.
		/// </summary>
		private FlowChartItem_Decision.DecisionParameters	m_param;
		/// <summary>
		/// The inputs and sensors of the connected box, offered in the lists.
		/// </summary>
		private int				m_nNumInputs;
		private int				m_nNumSensors;

		public UserControl_EditDecision()
		{
			InitializeComponent();
			m_param = new FlowChartItem_Decision.DecisionParameters(FlowChartItem_Decision.DecisionType.NotSet);
		}

		#region Public methods
		/// <summary>
		/// The parameters shown; setting them fills the controls.
		/// </summary>
		public FlowChartItem_Decision.DecisionParameters Param
		{
			get { return m_param; }
			set
			{
				m_param = value;
				ShowParam();
			}
		}
		/// <summary>
		/// Limits the lists of inputs and sensors to those of the box, and shows the parameters
		/// again with them.
		/// </summary>
		public void SetControlCapabilities(ControlBase.Capabilities caps)
		{
			m_nNumInputs = caps.nNumInputs;
			m_nNumSensors = caps.nNumSensors;
			ShowParam();
		}
		/// <summary>
		/// Runs the same checks as the OK button, so a refused value still shows its message and no
		/// EditFinished is raised.
		/// </summary>
		public void ActAsIfOKClicked()
		{
			m_btnOK_Click(this, EventArgs.Empty);
		}
		#endregion

		#region Showing
		private void ShowParam()
		{
			m_cbInput.Items.Clear();
			for (int i = 1; i <= m_nNumInputs; i++)
				m_cbInput.Items.Add(i.ToString());
			// After Clear nothing is selected, so an input the box does not have, say 5 on a box
			// with 4 inputs, leaves the list without a selection.
			m_cbInput.SelectedItem = m_param.m_strInput;

			m_rbInput.Checked = m_param.m_nFCType == FlowChartItem_Decision.DecisionType.InputOn;
			m_rbCompare.Checked = m_param.m_nFCType == FlowChartItem_Decision.DecisionType.Compare;

			// List items line up with OperandType by position, as both this line and OK cast
			// between index and enum. Setting the kind fires m_cbTypeA_SelectedIndexChanged with
			// the box's old text; the explicit ShowValue after it then puts in the stored value,
			// and also covers an unchanged index, where no event fires.
			m_cbTypeA.SelectedIndex = (int)m_param.m_nTypeA;
			ShowValue(m_cbA, m_param.m_nTypeA, m_param.m_strA);
			m_cbCompare.SelectedIndex = (int)m_param.m_nCompare;
			m_cbTypeB.SelectedIndex = (int)m_param.m_nTypeB;
			ShowValue(m_cbB, m_param.m_nTypeB, m_param.m_strB);

			EnableControls();
		}
		/// <summary>
		/// A number is typed; a variable (X or Y) or a sensor of the box is chosen from the list.
		/// </summary>
		private void ShowValue(ComboBox cb, FlowChartItem_Decision.OperandType nType, string str)
		{
			cb.Items.Clear();
			if (nType == FlowChartItem_Decision.OperandType.Number)
			{
				// A number box is editable, so the stored text is put straight in and the list
				// stays empty.
				cb.DropDownStyle = ComboBoxStyle.DropDown;
				cb.Text = str;
				return;
			}

			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			if (nType == FlowChartItem_Decision.OperandType.Variable)
				cb.Items.AddRange(new string[] { "X", "Y" });
			else
				for (int i = 1; i <= m_nNumSensors; i++)
					cb.Items.Add(i.ToString());
			// With an empty or unknown str nothing is selected and Text reads empty, which OK then
			// refuses through CheckValue.
			cb.SelectedItem = str;
		}
		private void EnableControls()
		{
			// Each mode's fields are usable only while its radio button is checked; with neither
			// checked, as for NotSet, all of them are off.
			m_cbInput.Enabled = m_rbInput.Checked;
			m_cbTypeA.Enabled = m_rbCompare.Checked;
			m_cbA.Enabled = m_rbCompare.Checked;
			m_cbCompare.Enabled = m_rbCompare.Checked;
			m_cbTypeB.Enabled = m_rbCompare.Checked;
			m_cbB.Enabled = m_rbCompare.Checked;
		}
		private void m_rb_CheckedChanged(object sender, EventArgs e)
		{
			EnableControls();
		}
		private void m_cbTypeA_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The current text is carried over: switching from Sensor with 2 chosen to Number
			// leaves 2 typed, while switching to Variable finds no 2 among X and Y and selects
			// nothing.
			ShowValue(m_cbA, (FlowChartItem_Decision.OperandType)m_cbTypeA.SelectedIndex, m_cbA.Text);
		}
		private void m_cbTypeB_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowValue(m_cbB, (FlowChartItem_Decision.OperandType)m_cbTypeB.SelectedIndex, m_cbB.Text);
		}
		#endregion

		#region OK / Cancel
		/// <summary>
		/// Refuses, with a message, a value the block could not use: an input or value not
		/// chosen, or a number that is not a number.
		/// </summary>
		private void m_btnOK_Click(object sender, EventArgs e)
		{
			FlowChartItem_Decision.DecisionParameters	dp = m_param;

			// Only the fields of the checked mode are read; the other mode's stored values are
			// kept as they were.
			if (m_rbInput.Checked)
			{
				if (m_cbInput.SelectedIndex < 0)
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("UCED_E1"), MT.LU("MES_TB_FCDEC"));
					return;
				}
				dp.m_nFCType = FlowChartItem_Decision.DecisionType.InputOn;
				dp.m_strInput = (string)m_cbInput.SelectedItem;
			}
			else if (m_rbCompare.Checked)
			{
				dp.m_nFCType = FlowChartItem_Decision.DecisionType.Compare;
				dp.m_nTypeA = (FlowChartItem_Decision.OperandType)m_cbTypeA.SelectedIndex;
				dp.m_strA = m_cbA.Text.Trim();
				dp.m_nCompare = (FlowChartItem_Decision.CompareType)m_cbCompare.SelectedIndex;
				dp.m_nTypeB = (FlowChartItem_Decision.OperandType)m_cbTypeB.SelectedIndex;
				dp.m_strB = m_cbB.Text.Trim();
				// Both operands are checked before DS.m_fcdParams is set and EditFinished is
				// raised.
				if (!CheckValue(dp.m_nTypeA, dp.m_strA) || !CheckValue(dp.m_nTypeB, dp.m_strB))
					return;
			}

			// With neither mode checked, as for a NotSet block, the parameters pass through
			// unchanged and OK is still reported.
			m_param = dp;
			DS.m_fcdParams = dp;
			if (EditFinished != null)
				EditFinished(this, new EventArgsDialogResult(DialogResult.OK));
		}
		private bool CheckValue(FlowChartItem_Decision.OperandType nType, string str)
		{
			// An empty text means nothing was typed or chosen, whatever the operand kind.
			if (str.Length == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("UCED_E1"), MT.LU("MES_TB_FCDEC"));
				return false;
			}
			// A number as the expressions read it: digits with a decimal point, and a sign.
			float		f;
			// Example: -2.5 passes, while 1e3 and 1,5 are refused, since exponents and group
			// separators are not allowed.
			if (nType == FlowChartItem_Decision.OperandType.Number &&
				!float.TryParse(str, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out f))
			{
				RTLHelp.RTLMessageBoxShow(string.Format(MT.LU("UCED_E2"), str), MT.LU("MES_TB_FCDEC"));
				return false;
			}
			return true;
		}
		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			// Nothing is written back; only the listeners learn of the cancel.
			if (EditFinished != null)
				EditFinished(this, new EventArgsDialogResult(DialogResult.Cancel));
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_rbInput = new System.Windows.Forms.RadioButton();
			this.m_cbInput = new System.Windows.Forms.ComboBox();
			this.m_rbCompare = new System.Windows.Forms.RadioButton();
			this.m_cbTypeA = new System.Windows.Forms.ComboBox();
			this.m_cbA = new System.Windows.Forms.ComboBox();
			this.m_cbCompare = new System.Windows.Forms.ComboBox();
			this.m_cbTypeB = new System.Windows.Forms.ComboBox();
			this.m_cbB = new System.Windows.Forms.ComboBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// m_rbInput
			//
			this.m_rbInput.Name = "m_rbInput";
			this.m_rbInput.Location = new System.Drawing.Point(8, 8);
			this.m_rbInput.Size = new System.Drawing.Size(180, 24);
			this.m_rbInput.TabIndex = 0;
			this.m_rbInput.Text = MT.LU("UCED_RB1");
			this.m_rbInput.CheckedChanged += new System.EventHandler(this.m_rb_CheckedChanged);
			//
			// m_cbInput
			//
			this.m_cbInput.Name = "m_cbInput";
			this.m_cbInput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbInput.Location = new System.Drawing.Point(192, 8);
			this.m_cbInput.Size = new System.Drawing.Size(60, 21);
			this.m_cbInput.TabIndex = 1;
			//
			// m_rbCompare
			//
			this.m_rbCompare.Name = "m_rbCompare";
			this.m_rbCompare.Location = new System.Drawing.Point(8, 40);
			this.m_rbCompare.Size = new System.Drawing.Size(180, 24);
			this.m_rbCompare.TabIndex = 2;
			this.m_rbCompare.Text = MT.LU("UCED_RB2");
			this.m_rbCompare.CheckedChanged += new System.EventHandler(this.m_rb_CheckedChanged);
			//
			// m_cbTypeA
			//
			this.m_cbTypeA.Name = "m_cbTypeA";
			this.m_cbTypeA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbTypeA.Items.AddRange(new object[] { MT.LU("UCED_T1"), MT.LU("UCED_T2"), MT.LU("UCED_T3") });
			this.m_cbTypeA.Location = new System.Drawing.Point(8, 72);
			this.m_cbTypeA.Size = new System.Drawing.Size(90, 21);
			this.m_cbTypeA.TabIndex = 3;
			this.m_cbTypeA.SelectedIndexChanged += new System.EventHandler(this.m_cbTypeA_SelectedIndexChanged);
			//
			// m_cbA
			//
			this.m_cbA.Name = "m_cbA";
			this.m_cbA.Location = new System.Drawing.Point(102, 72);
			this.m_cbA.Size = new System.Drawing.Size(70, 21);
			this.m_cbA.TabIndex = 4;
			//
			// m_cbCompare
			//
			this.m_cbCompare.Name = "m_cbCompare";
			this.m_cbCompare.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbCompare.Items.AddRange(new object[] { "=", "<", ">" });
			this.m_cbCompare.Location = new System.Drawing.Point(176, 72);
			this.m_cbCompare.Size = new System.Drawing.Size(45, 21);
			this.m_cbCompare.TabIndex = 5;
			//
			// m_cbTypeB
			//
			this.m_cbTypeB.Name = "m_cbTypeB";
			this.m_cbTypeB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbTypeB.Items.AddRange(new object[] { MT.LU("UCED_T1"), MT.LU("UCED_T2"), MT.LU("UCED_T3") });
			this.m_cbTypeB.Location = new System.Drawing.Point(225, 72);
			this.m_cbTypeB.Size = new System.Drawing.Size(90, 21);
			this.m_cbTypeB.TabIndex = 6;
			this.m_cbTypeB.SelectedIndexChanged += new System.EventHandler(this.m_cbTypeB_SelectedIndexChanged);
			//
			// m_cbB
			//
			this.m_cbB.Name = "m_cbB";
			this.m_cbB.Location = new System.Drawing.Point(319, 72);
			this.m_cbB.Size = new System.Drawing.Size(70, 21);
			this.m_cbB.TabIndex = 7;
			//
			// m_btnOK
			//
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Location = new System.Drawing.Point(8, 108);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 8;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			//
			// m_btnCancel
			//
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Location = new System.Drawing.Point(89, 108);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 9;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			//
			// UserControl_EditDecision
			//
			this.Controls.Add(this.m_rbInput);
			this.Controls.Add(this.m_cbInput);
			this.Controls.Add(this.m_rbCompare);
			this.Controls.Add(this.m_cbTypeA);
			this.Controls.Add(this.m_cbA);
			this.Controls.Add(this.m_cbCompare);
			this.Controls.Add(this.m_cbTypeB);
			this.Controls.Add(this.m_cbB);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "UserControl_EditDecision";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
