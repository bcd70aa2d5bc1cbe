/*
 * Edits an Output block's parameters for one of four kinds of output, showing only the panel of
 * the kind chosen in m_cbType. Setting Param fills the panels from the given parameters and copies
 * the motor list into m_alMotors. The motor list box and fields then edit that copy entry by
 * entry. OK checks only the chosen kind's fields, writes the fields into m_parameters and
 * DS.m_fcoParams, and raises EditFinished(OK). A refused value shows a warning, focuses its field
 * and returns without writing. Cancel raises EditFinished(Cancel).
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// Edit panel for an Output block: outputs switched on and off, motors with power and
	/// direction, a sound and how it plays, or a value put on the outputs as a binary number.
	/// MainFrame hands it DS.m_fcoParams; OK writes the edited values back there.
	/// </summary>
	public class UserControl_EditOutput : UserControl
	{
		public delegate void EditFinishedEventHandler(object sender, EventArgsDialogResult e);
		public event EditFinishedEventHandler EditFinished;

		private System.ComponentModel.IContainer components = null;
		private Label m_lblType;
		private ComboBox m_cbType;
		private Panel m_pnlOutputs;
		private Label m_lblOutputsOn;
		private TextBox m_tbOutputsOn;
		private Label m_lblOutputsOff;
		private TextBox m_tbOutputsOff;
		private Panel m_pnlMotors;
		private ListBox m_lbMotors;
		private Label m_lblMotor;
		private ComboBox m_cbMotor;
		private Label m_lblDirection;
		private ComboBox m_cbDirection;
		private Label m_lblPower;
		private ComboBox m_cbPower;
		private Button m_btnAddMotor;
		private Button m_btnRemoveMotor;
		private Panel m_pnlSound;
		private Label m_lblSound;
		private TextBox m_tbSound;
		private Button m_btnBrowse;
		private Label m_lblSoundType;
		private ComboBox m_cbSoundType;
		private Panel m_pnlBinary;
		private Label m_lblBinary;
		private TextBox m_tbBinary;
		private Button m_btnOK;
		private Button m_btnCancel;

		/// <summary>
		/// The parameters given through Param; OK writes the edited values into it before handing
		/// it to DS.m_fcoParams.
		/// </summary>
		private FlowChartItem_Output.OutputParameters m_parameters;

		/// <summary>
		/// The motors being edited, as MotorParameter entries in the order the list shows them.
		/// </summary>
		private ArrayList m_alMotors = new ArrayList();

		/// <summary>
		/// Set while the code itself fills the motor fields, so they are not written back to the
		/// selected motor.
		/// </summary>
		private bool m_bIgnoreMotorChange;

		/// <summary>
		/// The direction items in order: m_nDir of item n is m_anDirections[n].
		/// </summary>
		private static readonly int[] m_anDirections = { 1, -1, 0 };

		public UserControl_EditOutput()
		{
			// The language strings add the items of the type, direction and sound lists, so they
			// must be in place before Param selects indexes in them.
			InitializeComponent();
			InitialiseLanguageStrings();
			// Power runs from 0 to 100 and the block uses it in steps of ten.
			for (int nPower = 100; nPower >= 0; nPower -= 10)
				m_cbPower.Items.Add(nPower.ToString());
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
			this.m_pnlOutputs = new System.Windows.Forms.Panel();
			this.m_lblOutputsOn = new System.Windows.Forms.Label();
			this.m_tbOutputsOn = new System.Windows.Forms.TextBox();
			this.m_lblOutputsOff = new System.Windows.Forms.Label();
			this.m_tbOutputsOff = new System.Windows.Forms.TextBox();
			this.m_pnlMotors = new System.Windows.Forms.Panel();
			this.m_lbMotors = new System.Windows.Forms.ListBox();
			this.m_lblMotor = new System.Windows.Forms.Label();
			this.m_cbMotor = new System.Windows.Forms.ComboBox();
			this.m_lblDirection = new System.Windows.Forms.Label();
			this.m_cbDirection = new System.Windows.Forms.ComboBox();
			this.m_lblPower = new System.Windows.Forms.Label();
			this.m_cbPower = new System.Windows.Forms.ComboBox();
			this.m_btnAddMotor = new System.Windows.Forms.Button();
			this.m_btnRemoveMotor = new System.Windows.Forms.Button();
			this.m_pnlSound = new System.Windows.Forms.Panel();
			this.m_lblSound = new System.Windows.Forms.Label();
			this.m_tbSound = new System.Windows.Forms.TextBox();
			this.m_btnBrowse = new System.Windows.Forms.Button();
			this.m_lblSoundType = new System.Windows.Forms.Label();
			this.m_cbSoundType = new System.Windows.Forms.ComboBox();
			this.m_pnlBinary = new System.Windows.Forms.Panel();
			this.m_lblBinary = new System.Windows.Forms.Label();
			this.m_tbBinary = new System.Windows.Forms.TextBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_pnlOutputs.SuspendLayout();
			this.m_pnlMotors.SuspendLayout();
			this.m_pnlSound.SuspendLayout();
			this.m_pnlBinary.SuspendLayout();
			this.SuspendLayout();
			// m_lblType
			this.m_lblType.Location = new System.Drawing.Point(8, 11);
			this.m_lblType.Name = "m_lblType";
			this.m_lblType.Size = new System.Drawing.Size(110, 18);
			this.m_lblType.TabIndex = 0;
			this.m_lblType.Text = "Kind of output:";
			// m_cbType
			this.m_cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbType.Location = new System.Drawing.Point(120, 8);
			this.m_cbType.Name = "m_cbType";
			this.m_cbType.Size = new System.Drawing.Size(180, 21);
			this.m_cbType.TabIndex = 1;
			this.m_cbType.SelectedIndexChanged += new System.EventHandler(this.m_cbType_SelectedIndexChanged);
			// m_pnlOutputs
			this.m_pnlOutputs.Controls.Add(this.m_lblOutputsOn);
			this.m_pnlOutputs.Controls.Add(this.m_tbOutputsOn);
			this.m_pnlOutputs.Controls.Add(this.m_lblOutputsOff);
			this.m_pnlOutputs.Controls.Add(this.m_tbOutputsOff);
			this.m_pnlOutputs.Location = new System.Drawing.Point(0, 34);
			this.m_pnlOutputs.Name = "m_pnlOutputs";
			this.m_pnlOutputs.Size = new System.Drawing.Size(420, 112);
			this.m_pnlOutputs.TabIndex = 2;
			// m_lblOutputsOn
			this.m_lblOutputsOn.Location = new System.Drawing.Point(8, 6);
			this.m_lblOutputsOn.Name = "m_lblOutputsOn";
			this.m_lblOutputsOn.Size = new System.Drawing.Size(110, 18);
			this.m_lblOutputsOn.TabIndex = 0;
			this.m_lblOutputsOn.Text = "Switch on:";
			// m_tbOutputsOn
			this.m_tbOutputsOn.Location = new System.Drawing.Point(120, 3);
			this.m_tbOutputsOn.Name = "m_tbOutputsOn";
			this.m_tbOutputsOn.Size = new System.Drawing.Size(180, 20);
			this.m_tbOutputsOn.TabIndex = 1;
			// m_lblOutputsOff
			this.m_lblOutputsOff.Location = new System.Drawing.Point(8, 33);
			this.m_lblOutputsOff.Name = "m_lblOutputsOff";
			this.m_lblOutputsOff.Size = new System.Drawing.Size(110, 18);
			this.m_lblOutputsOff.TabIndex = 2;
			this.m_lblOutputsOff.Text = "Switch off:";
			// m_tbOutputsOff
			this.m_tbOutputsOff.Location = new System.Drawing.Point(120, 30);
			this.m_tbOutputsOff.Name = "m_tbOutputsOff";
			this.m_tbOutputsOff.Size = new System.Drawing.Size(180, 20);
			this.m_tbOutputsOff.TabIndex = 3;
			// m_pnlMotors
			this.m_pnlMotors.Controls.Add(this.m_lbMotors);
			this.m_pnlMotors.Controls.Add(this.m_lblMotor);
			this.m_pnlMotors.Controls.Add(this.m_cbMotor);
			this.m_pnlMotors.Controls.Add(this.m_lblDirection);
			this.m_pnlMotors.Controls.Add(this.m_cbDirection);
			this.m_pnlMotors.Controls.Add(this.m_lblPower);
			this.m_pnlMotors.Controls.Add(this.m_cbPower);
			this.m_pnlMotors.Controls.Add(this.m_btnAddMotor);
			this.m_pnlMotors.Controls.Add(this.m_btnRemoveMotor);
			this.m_pnlMotors.Location = new System.Drawing.Point(0, 34);
			this.m_pnlMotors.Name = "m_pnlMotors";
			this.m_pnlMotors.Size = new System.Drawing.Size(420, 112);
			this.m_pnlMotors.TabIndex = 3;
			// m_lbMotors
			this.m_lbMotors.IntegralHeight = false;
			this.m_lbMotors.Location = new System.Drawing.Point(8, 3);
			this.m_lbMotors.Name = "m_lbMotors";
			this.m_lbMotors.Size = new System.Drawing.Size(160, 104);
			this.m_lbMotors.TabIndex = 0;
			this.m_lbMotors.SelectedIndexChanged += new System.EventHandler(this.m_lbMotors_SelectedIndexChanged);
			// m_lblMotor
			this.m_lblMotor.Location = new System.Drawing.Point(176, 6);
			this.m_lblMotor.Name = "m_lblMotor";
			this.m_lblMotor.Size = new System.Drawing.Size(80, 18);
			this.m_lblMotor.TabIndex = 1;
			this.m_lblMotor.Text = "Motor:";
			// m_cbMotor
			this.m_cbMotor.Location = new System.Drawing.Point(260, 3);
			this.m_cbMotor.Name = "m_cbMotor";
			this.m_cbMotor.Size = new System.Drawing.Size(150, 21);
			this.m_cbMotor.TabIndex = 2;
			this.m_cbMotor.TextChanged += new System.EventHandler(this.MotorField_Changed);
			// m_lblDirection
			this.m_lblDirection.Location = new System.Drawing.Point(176, 33);
			this.m_lblDirection.Name = "m_lblDirection";
			this.m_lblDirection.Size = new System.Drawing.Size(80, 18);
			this.m_lblDirection.TabIndex = 3;
			this.m_lblDirection.Text = "Direction:";
			// m_cbDirection
			this.m_cbDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbDirection.Location = new System.Drawing.Point(260, 30);
			this.m_cbDirection.Name = "m_cbDirection";
			this.m_cbDirection.Size = new System.Drawing.Size(150, 21);
			this.m_cbDirection.TabIndex = 4;
			this.m_cbDirection.SelectedIndexChanged += new System.EventHandler(this.MotorField_Changed);
			// m_lblPower
			this.m_lblPower.Location = new System.Drawing.Point(176, 60);
			this.m_lblPower.Name = "m_lblPower";
			this.m_lblPower.Size = new System.Drawing.Size(80, 18);
			this.m_lblPower.TabIndex = 5;
			this.m_lblPower.Text = "Power:";
			// m_cbPower
			this.m_cbPower.Location = new System.Drawing.Point(260, 57);
			this.m_cbPower.Name = "m_cbPower";
			this.m_cbPower.Size = new System.Drawing.Size(150, 21);
			this.m_cbPower.TabIndex = 6;
			this.m_cbPower.TextChanged += new System.EventHandler(this.MotorField_Changed);
			// m_btnAddMotor
			this.m_btnAddMotor.Location = new System.Drawing.Point(260, 84);
			this.m_btnAddMotor.Name = "m_btnAddMotor";
			this.m_btnAddMotor.Size = new System.Drawing.Size(72, 23);
			this.m_btnAddMotor.TabIndex = 7;
			this.m_btnAddMotor.Text = "Add";
			this.m_btnAddMotor.Click += new System.EventHandler(this.m_btnAddMotor_Click);
			// m_btnRemoveMotor
			this.m_btnRemoveMotor.Location = new System.Drawing.Point(338, 84);
			this.m_btnRemoveMotor.Name = "m_btnRemoveMotor";
			this.m_btnRemoveMotor.Size = new System.Drawing.Size(72, 23);
			this.m_btnRemoveMotor.TabIndex = 8;
			this.m_btnRemoveMotor.Text = "Remove";
			this.m_btnRemoveMotor.Click += new System.EventHandler(this.m_btnRemoveMotor_Click);
			// m_pnlSound
			this.m_pnlSound.Controls.Add(this.m_lblSound);
			this.m_pnlSound.Controls.Add(this.m_tbSound);
			this.m_pnlSound.Controls.Add(this.m_btnBrowse);
			this.m_pnlSound.Controls.Add(this.m_lblSoundType);
			this.m_pnlSound.Controls.Add(this.m_cbSoundType);
			this.m_pnlSound.Location = new System.Drawing.Point(0, 34);
			this.m_pnlSound.Name = "m_pnlSound";
			this.m_pnlSound.Size = new System.Drawing.Size(420, 112);
			this.m_pnlSound.TabIndex = 4;
			// m_lblSound
			this.m_lblSound.Location = new System.Drawing.Point(8, 6);
			this.m_lblSound.Name = "m_lblSound";
			this.m_lblSound.Size = new System.Drawing.Size(110, 18);
			this.m_lblSound.TabIndex = 0;
			this.m_lblSound.Text = "Sound file:";
			// m_tbSound
			this.m_tbSound.Location = new System.Drawing.Point(120, 3);
			this.m_tbSound.Name = "m_tbSound";
			this.m_tbSound.Size = new System.Drawing.Size(210, 20);
			this.m_tbSound.TabIndex = 1;
			// m_btnBrowse
			this.m_btnBrowse.Location = new System.Drawing.Point(336, 2);
			this.m_btnBrowse.Name = "m_btnBrowse";
			this.m_btnBrowse.Size = new System.Drawing.Size(74, 23);
			this.m_btnBrowse.TabIndex = 2;
			this.m_btnBrowse.Text = "Browse...";
			this.m_btnBrowse.Click += new System.EventHandler(this.m_btnBrowse_Click);
			// m_lblSoundType
			this.m_lblSoundType.Location = new System.Drawing.Point(8, 33);
			this.m_lblSoundType.Name = "m_lblSoundType";
			this.m_lblSoundType.Size = new System.Drawing.Size(110, 18);
			this.m_lblSoundType.TabIndex = 3;
			this.m_lblSoundType.Text = "Play:";
			// m_cbSoundType
			this.m_cbSoundType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbSoundType.Location = new System.Drawing.Point(120, 30);
			this.m_cbSoundType.Name = "m_cbSoundType";
			this.m_cbSoundType.Size = new System.Drawing.Size(210, 21);
			this.m_cbSoundType.TabIndex = 4;
			// m_pnlBinary
			this.m_pnlBinary.Controls.Add(this.m_lblBinary);
			this.m_pnlBinary.Controls.Add(this.m_tbBinary);
			this.m_pnlBinary.Location = new System.Drawing.Point(0, 34);
			this.m_pnlBinary.Name = "m_pnlBinary";
			this.m_pnlBinary.Size = new System.Drawing.Size(420, 112);
			this.m_pnlBinary.TabIndex = 5;
			// m_lblBinary
			this.m_lblBinary.Location = new System.Drawing.Point(8, 6);
			this.m_lblBinary.Name = "m_lblBinary";
			this.m_lblBinary.Size = new System.Drawing.Size(110, 18);
			this.m_lblBinary.TabIndex = 0;
			this.m_lblBinary.Text = "Value:";
			// m_tbBinary
			this.m_tbBinary.Location = new System.Drawing.Point(120, 3);
			this.m_tbBinary.Name = "m_tbBinary";
			this.m_tbBinary.Size = new System.Drawing.Size(180, 20);
			this.m_tbBinary.TabIndex = 1;
			// m_btnOK
			this.m_btnOK.Location = new System.Drawing.Point(230, 152);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(85, 25);
			this.m_btnOK.TabIndex = 6;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			// m_btnCancel
			this.m_btnCancel.Location = new System.Drawing.Point(325, 152);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(85, 25);
			this.m_btnCancel.TabIndex = 7;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// UserControl_EditOutput
			this.AutoScroll = true;
			this.Controls.Add(this.m_lblType);
			this.Controls.Add(this.m_cbType);
			this.Controls.Add(this.m_pnlOutputs);
			this.Controls.Add(this.m_pnlMotors);
			this.Controls.Add(this.m_pnlSound);
			this.Controls.Add(this.m_pnlBinary);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "UserControl_EditOutput";
			this.Size = new System.Drawing.Size(430, 190);
			this.m_pnlOutputs.ResumeLayout(false);
			this.m_pnlMotors.ResumeLayout(false);
			this.m_pnlSound.ResumeLayout(false);
			this.m_pnlBinary.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		void InitialiseLanguageStrings()
		{
			m_lblType.Text = MT.LU("PAN_EDOUTP_S1");			// Kind of output:
			// Items follow OutputType from SwitchOutput on, so item n is OutputType n + 1; the
			// texts are the ones the block shows.
			m_cbType.Items.Add(MT.LU("FCI_OUTP_S1"));
			m_cbType.Items.Add(MT.LU("FCI_OUTP_S2"));
			m_cbType.Items.Add(MT.LU("FCI_OUTP_S3"));
			m_cbType.Items.Add(MT.LU("FCI_OUTP_S4"));
			m_lblOutputsOn.Text = MT.LU("PAN_EDOUTP_S2");		// Switch on:
			m_lblOutputsOff.Text = MT.LU("PAN_EDOUTP_S3");	// Switch off:
			m_lblMotor.Text = MT.LU("PAN_EDOUTP_S4");			// Motor:
			m_lblDirection.Text = MT.LU("PAN_EDOUTP_S5");		// Direction:
			// In the order of m_anDirections.
			m_cbDirection.Items.Add(MT.LU("PAN_EDOUTP_S6"));	// Forward
			m_cbDirection.Items.Add(MT.LU("PAN_EDOUTP_S7"));	// Reverse
			m_cbDirection.Items.Add(MT.LU("FCI_OUTP_S6"));	// off
			m_lblPower.Text = MT.LU("PAN_EDOUTP_S8");			// Power:
			m_btnAddMotor.Text = MT.LU("PAN_EDOUTP_S9");		// Add
			m_btnRemoveMotor.Text = MT.LU("PAN_EDOUTP_S10");	// Remove
			m_lblSound.Text = MT.LU("PAN_EDOUTP_S11");		// Sound file:
			m_btnBrowse.Text = MT.LU("PAN_EDOUTP_S12");		// Browse...
			m_lblSoundType.Text = MT.LU("PAN_EDOUTP_S13");	// Play:
			// Items follow SoundType, so item n is SoundType n; the texts are the ones the block shows.
			m_cbSoundType.Items.Add(MT.LU("FCI_OUTP_S9"));
			m_cbSoundType.Items.Add(MT.LU("FCI_OUTP_S10"));
			m_cbSoundType.Items.Add(MT.LU("FCI_OUTP_S11"));
			m_cbSoundType.Items.Add(MT.LU("FCI_OUTP_S12"));
			m_lblBinary.Text = MT.LU("PAN_EDOUTP_S14");		// Value:
		}

		/// <summary>
		/// The parameters shown; setting them fills the controls. After OK they hold the edited
		/// values, in lists of their own.
		/// </summary>
		public FlowChartItem_Output.OutputParameters Param
		{
			get { return m_parameters; }
			set
			{
				m_parameters = value;

				// ToArray(typeof(string)) needs every stored output to be a string; outputs 1 and
				// 3 show as 1,3, the form GetOutputList splits again on OK.
				m_tbOutputsOn.Text = string.Join(",", (string[])m_parameters.m_alOutputsOn.ToArray(typeof(string)));
				m_tbOutputsOff.Text = string.Join(",", (string[])m_parameters.m_alOutputsOff.ToArray(typeof(string)));

				// The motors the interface has now are offered; any number or expression may be typed.
				m_cbMotor.Items.Clear();
				// With four motors on the interface the list offers 1 to 4.
				for (int nMotor = 1; nMotor <= DS.m_ioMaster.anMotor.Length; nMotor++)
					m_cbMotor.Items.Add(nMotor.ToString());
				// A shallow copy: adding and removing motors changes only this list, and edits
				// replace entries with ones built by GetMotorFields, so the parameters' own list
				// is left alone until OK.
				m_alMotors = (ArrayList)m_parameters.m_alMotors.Clone();
				m_lbMotors.Items.Clear();
				foreach (FlowChartItem_Output.MotorParameter mp in m_alMotors)
					m_lbMotors.Items.Add(MotorText(mp));
				// Items.Clear left nothing selected, so selecting the first motor fires
				// m_lbMotors_SelectedIndexChanged, which loads its fields.
				if (m_lbMotors.Items.Count > 0)
					m_lbMotors.SelectedIndex = 0;
				// Needed for an empty list, where no selection event runs to disable the fields.
				EnableMotorFields();

				m_tbSound.Text = m_parameters.m_strSound;
				m_cbSoundType.SelectedIndex = (int)m_parameters.m_nSoundType;
				m_tbBinary.Text = m_parameters.m_strBinaryOutput;

				// NotSet selects nothing and is kept on OK.
				m_cbType.SelectedIndex = (int)m_parameters.m_nFCType - 1;
				ShowTypeFields();
			}
		}

		/// <summary>
		/// MainFrame calls this when Enter is pressed while the panel is shown.
		/// </summary>
		public void ActAsIfOKClicked()
		{
			// Same checks as the button: a refused value shows its warning and EditFinished is not
			// raised.
			m_btnOK_Click(this, EventArgs.Empty);
		}

		private void m_cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowTypeFields();
		}

		/// <summary>
		/// Only the fields of the chosen kind of output are shown.
		/// </summary>
		private void ShowTypeFields()
		{
			// The four panels share one place, so at most one is visible; with index -1 none is.
			m_pnlOutputs.Visible = m_cbType.SelectedIndex == (int)FlowChartItem_Output.OutputType.SwitchOutput - 1;
			m_pnlMotors.Visible = m_cbType.SelectedIndex == (int)FlowChartItem_Output.OutputType.SwitchMotor - 1;
			m_pnlSound.Visible = m_cbType.SelectedIndex == (int)FlowChartItem_Output.OutputType.Sound - 1;
			m_pnlBinary.Visible = m_cbType.SelectedIndex == (int)FlowChartItem_Output.OutputType.BinaryOutput - 1;
		}

		#region Motors

		/// <summary>
		/// The motor's entry in the list reads as the block shows it.
		/// </summary>
		private static string MotorText(FlowChartItem_Output.MotorParameter mp)
		{
			// A one-motor parameter set lets the block's own formatting produce the text for a
			// single entry.
			FlowChartItem_Output.OutputParameters opp = new FlowChartItem_Output.OutputParameters(FlowChartItem_Output.OutputType.SwitchMotor);
			opp.m_alMotors.Add(mp);
			return FlowChartItem_Output.ParameterToStringParamsOnly(opp);
		}

		/// <summary>
		/// A new motor is the one after the last in the list, forward at full power; the fields
		/// then change it.
		/// </summary>
		private FlowChartItem_Output.MotorParameter NewMotor()
		{
			FlowChartItem_Output.MotorParameter mp = new FlowChartItem_Output.MotorParameter();
			// Example: with two motors listed the new one is motor 3, whatever numbers the listed
			// motors carry.
			mp.m_strMotorExpr = (m_alMotors.Count + 1).ToString();
			mp.m_strPowerExpr = "100";
			mp.m_nDir = 1;
			return mp;
		}

		/// <summary>
		/// The fields edit the motor selected in the list, so they are off while none is.
		/// </summary>
		private void EnableMotorFields()
		{
			bool bSelected = m_lbMotors.SelectedIndex >= 0;
			m_cbMotor.Enabled = bSelected;
			m_cbDirection.Enabled = bSelected;
			m_cbPower.Enabled = bSelected;
			m_btnRemoveMotor.Enabled = bSelected;
		}

		private void SetMotorFields(FlowChartItem_Output.MotorParameter mp)
		{
			// Setting Text and SelectedIndex fires MotorField_Changed; without the flag the first
			// assignment would write a motor built from half-updated fields back over the selected
			// entry.
			m_bIgnoreMotorChange = true;
			m_cbMotor.Text = mp.m_strMotorExpr;
			m_cbPower.Text = mp.m_strPowerExpr;
			// Only the sign of m_nDir counts: -50 gives -1 and Reverse at index 1, while 0 gives
			// index 2 and off.
			m_cbDirection.SelectedIndex = Array.IndexOf(m_anDirections, Math.Sign(mp.m_nDir));
			m_bIgnoreMotorChange = false;
		}

		private FlowChartItem_Output.MotorParameter GetMotorFields()
		{
			FlowChartItem_Output.MotorParameter mp = new FlowChartItem_Output.MotorParameter();
			mp.m_strMotorExpr = m_cbMotor.Text.Trim();
			mp.m_strPowerExpr = m_cbPower.Text.Trim();
			// With no direction selected, index -1 is read as 0, so the motor goes forward.
			mp.m_nDir = m_anDirections[Math.Max(m_cbDirection.SelectedIndex, 0)];
			return mp;
		}

		private void m_lbMotors_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_lbMotors.SelectedIndex >= 0)
				SetMotorFields((FlowChartItem_Output.MotorParameter)m_alMotors[m_lbMotors.SelectedIndex]);
			EnableMotorFields();
		}

		/// <summary>
		/// A change to the fields changes the motor selected in the list.
		/// </summary>
		private void MotorField_Changed(object sender, EventArgs e)
		{
			// Also skipped while no motor is selected, since the fields then belong to no entry.
			if (m_bIgnoreMotorChange || m_lbMotors.SelectedIndex < 0)
				return;
			int nIndex = m_lbMotors.SelectedIndex;
			// The entry is replaced whole and its line rebuilt, so the list reads as the block
			// will show the motor.
			m_alMotors[nIndex] = GetMotorFields();
			m_lbMotors.Items[nIndex] = MotorText((FlowChartItem_Output.MotorParameter)m_alMotors[nIndex]);
		}

		private void m_btnAddMotor_Click(object sender, EventArgs e)
		{
			FlowChartItem_Output.MotorParameter mp = NewMotor();
			m_alMotors.Add(mp);
			m_lbMotors.Items.Add(MotorText(mp));
			// Selecting the new line loads its fields and enables them through
			// m_lbMotors_SelectedIndexChanged.
			m_lbMotors.SelectedIndex = m_lbMotors.Items.Count - 1;
		}

		private void m_btnRemoveMotor_Click(object sender, EventArgs e)
		{
			int nIndex = m_lbMotors.SelectedIndex;
			if (nIndex < 0)
				return;
			// The entry and its line are removed at the same index, so list positions keep
			// matching m_alMotors.
			m_alMotors.RemoveAt(nIndex);
			m_lbMotors.Items.RemoveAt(nIndex);
			if (m_lbMotors.Items.Count > 0)
				m_lbMotors.SelectedIndex = Math.Min(nIndex, m_lbMotors.Items.Count - 1);
			// When the list is now empty the fields keep their text but are disabled.
			EnableMotorFields();
		}

		#endregion

		private void m_btnBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = MT.LU("PAN_EDOUTP_S15");		// Sound files (*.wav)|*.wav|All files (*.*)|*.*
			// The dialog opens on the current file when one is typed.
			if (m_tbSound.Text.Length != 0)
				dlg.FileName = m_tbSound.Text;
			if (dlg.ShowDialog(this) == DialogResult.OK)
				m_tbSound.Text = dlg.FileName;
			dlg.Dispose();
		}

		/// <summary>
		/// A value passes when DS can work it out as the block does when it runs; a plain number
		/// must also lie in fMin..fMax.
		/// </summary>
		private bool CheckValue(string strValue, float fMin, float fMax, Control ctl)
		{
			float f;

			string strError = null;
			// The expression check comes first; the range applies only to text that parses as a
			// plain number, so 150 is refused for power 0..100 and 1e2 counts as 100, while other
			// text is not range-checked.
			if (!DS.ExpressionCheck(strValue))
				strError = string.Format(MT.LU("PAN_EDOUTP_E1B"), strValue);
			else if (float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && (f < fMin || f > fMax))
				strError = string.Format(MT.LU("PAN_EDOUTP_E2B"), strValue, fMin, fMax);

			if (strError == null)
				return true;
			RTLHelp.RTLMessageBoxShow(strError, MT.LU("PAN_EDOUTP_EH"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			ctl.Focus();
			return false;
		}

		/// <summary>
		/// The comma separated outputs typed in, each one checked; null when one is refused.
		/// </summary>
		private ArrayList GetOutputList(TextBox tb)
		{
			// Empty pieces are skipped: 1, ,3 gives 1 and 3, and an empty box gives an empty list
			// rather than null.
			ArrayList alRet = new ArrayList();
			foreach (string str in tb.Text.Split(','))
			{
				string strNum = str.Trim();
				if (strNum.Length == 0)
					continue;
				// The number of outputs is the interface's when the block runs, so only the
				// expression is checked here.
				if (!CheckValue(strNum, float.MinValue, float.MaxValue, tb))
					return null;
				alRet.Add(strNum);
			}
			return alRet;
		}

		private void m_btnOK_Click(object sender, EventArgs e)
		{
			// With nothing selected the cast gives 0, so the stored kind is kept instead.
			FlowChartItem_Output.OutputType nType = (FlowChartItem_Output.OutputType)(m_cbType.SelectedIndex + 1);
			if (m_cbType.SelectedIndex < 0)
				nType = m_parameters.m_nFCType;
			FlowChartItem_Output.SoundType nSoundType = (FlowChartItem_Output.SoundType)m_cbSoundType.SelectedIndex;

			// Only the fields of the chosen kind are checked; the block reads no others.
			ArrayList alOn = m_parameters.m_alOutputsOn;
			ArrayList alOff = m_parameters.m_alOutputsOff;
			switch (nType)
			{
				case FlowChartItem_Output.OutputType.SwitchOutput:
					alOn = GetOutputList(m_tbOutputsOn);
					if (alOn == null) return;
					alOff = GetOutputList(m_tbOutputsOff);
					if (alOff == null) return;
					break;
				case FlowChartItem_Output.OutputType.SwitchMotor:
					for (int n = 0; n < m_alMotors.Count; n++)
					{
						FlowChartItem_Output.MotorParameter mp = (FlowChartItem_Output.MotorParameter)m_alMotors[n];
						// Selecting each motor shows it in the fields, so when one is refused its
						// values are on screen and CheckValue focuses the right box.
						m_lbMotors.SelectedIndex = n;
						if (!CheckValue(mp.m_strMotorExpr, float.MinValue, float.MaxValue, m_cbMotor)) return;
						// The block refuses power outside 0 to 100 when it runs.
						if (!CheckValue(mp.m_strPowerExpr, 0, 100, m_cbPower)) return;
					}
					break;
				case FlowChartItem_Output.OutputType.Sound:
					// Stop needs no file; the others play the file.
					if (nSoundType != FlowChartItem_Output.SoundType.Stop && !File.Exists(m_tbSound.Text.Trim()))
					{
						// An empty path fails File.Exists too, so a missing name is refused unless
						// Stop is chosen.
						RTLHelp.RTLMessageBoxShow(MT.LU("PAN_EDOUTP_E3B"), MT.LU("PAN_EDOUTP_EH"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						m_tbSound.Focus();
						return;
					}
					break;
				case FlowChartItem_Output.OutputType.BinaryOutput:
					if (!CheckValue(m_tbBinary.Text.Trim(), float.MinValue, float.MaxValue, m_tbBinary)) return;
					break;
			}

			// The text fields of the other kinds are stored as typed, while the output lists keep
			// their old values unless SwitchOutput was chosen.
			m_parameters.m_nFCType = nType;
			m_parameters.m_alOutputsOn = alOn;
			m_parameters.m_alOutputsOff = alOff;
			// Cloned again so further edits in the panel do not reach the stored list.
			m_parameters.m_alMotors = (ArrayList)m_alMotors.Clone();
			m_parameters.m_strSound = m_tbSound.Text.Trim();
			m_parameters.m_nSoundType = nSoundType;
			m_parameters.m_strBinaryOutput = m_tbBinary.Text.Trim();
			// Set before EditFinished is raised, so listeners reading DS.m_fcoParams see the new
			// values.
			DS.m_fcoParams = m_parameters;

			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.OK));
		}

		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			// Nothing is written back; m_parameters and DS.m_fcoParams keep what they held.
			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.Cancel));
		}
	}
}
