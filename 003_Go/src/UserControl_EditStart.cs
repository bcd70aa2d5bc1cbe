using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// Edit panel for a Start block: whether it starts the program or a procedure, and its name.
	/// MainFrame hands it DS.m_fcstParams; OK writes the edited values back there.
	/// </summary>
	public class UserControl_EditStart : UserControl
	{
		public delegate void EditFinishedEventHandler(object sender, EventArgsDialogResult e);
		public event EditFinishedEventHandler EditFinished;

		private System.ComponentModel.IContainer components = null;
		private Label m_lblType;
		private ComboBox m_cbType;
		private Label m_lblName;
		private TextBox m_tbName;
		private Button m_btnOK;
		private Button m_btnCancel;

		private FlowChartItem_Start.StartParameters m_parameters;

		public UserControl_EditStart()
		{
			InitializeComponent();
			InitialiseLanguageStrings();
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
			this.m_lblName = new System.Windows.Forms.Label();
			this.m_tbName = new System.Windows.Forms.TextBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// m_lblType
			this.m_lblType.Location = new System.Drawing.Point(8, 11);
			this.m_lblType.Name = "m_lblType";
			this.m_lblType.Size = new System.Drawing.Size(110, 18);
			this.m_lblType.TabIndex = 0;
			this.m_lblType.Text = "Kind of start:";
			// m_cbType
			this.m_cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbType.Location = new System.Drawing.Point(120, 8);
			this.m_cbType.Name = "m_cbType";
			this.m_cbType.Size = new System.Drawing.Size(180, 21);
			this.m_cbType.TabIndex = 1;
			// m_lblName
			this.m_lblName.Location = new System.Drawing.Point(8, 40);
			this.m_lblName.Name = "m_lblName";
			this.m_lblName.Size = new System.Drawing.Size(110, 18);
			this.m_lblName.TabIndex = 2;
			this.m_lblName.Text = "Name:";
			// m_tbName
			this.m_tbName.Location = new System.Drawing.Point(120, 37);
			this.m_tbName.Name = "m_tbName";
			this.m_tbName.Size = new System.Drawing.Size(180, 20);
			this.m_tbName.TabIndex = 3;
			// m_btnOK
			this.m_btnOK.Location = new System.Drawing.Point(120, 70);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(85, 25);
			this.m_btnOK.TabIndex = 4;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			// m_btnCancel
			this.m_btnCancel.Location = new System.Drawing.Point(215, 70);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(85, 25);
			this.m_btnCancel.TabIndex = 5;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// UserControl_EditStart
			this.AutoScroll = true;
			this.Controls.Add(this.m_lblType);
			this.Controls.Add(this.m_cbType);
			this.Controls.Add(this.m_lblName);
			this.Controls.Add(this.m_tbName);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "UserControl_EditStart";
			this.Size = new System.Drawing.Size(320, 110);
			this.ResumeLayout(false);
		}
		#endregion

		void InitialiseLanguageStrings()
		{
			m_lblType.Text = MT.LU("PAN_EDSTART_S1");	// Kind of start:
			m_lblName.Text = MT.LU("PAN_EDSTART_S2");	// Name:
			// Items follow StartType from Start on, so item n is StartType n + 1.
			m_cbType.Items.Add(MT.LU("PAN_EDSTART_S3"));	// Program start
			m_cbType.Items.Add(MT.LU("PAN_EDSTART_S4"));	// Procedure
		}

		/// <summary>
		/// The parameters shown; setting them fills the controls. After OK they hold the edited
		/// values.
		/// </summary>
		public FlowChartItem_Start.StartParameters Param
		{
			get { return m_parameters; }
			set
			{
				m_parameters = value;
				// NotSet selects nothing and is kept on OK.
				m_cbType.SelectedIndex = (int)m_parameters.m_nFCType - 1;
				m_tbName.Text = m_parameters.m_strName;
			}
		}

		/// <summary>
		/// MainFrame calls this when Enter is pressed while the panel is shown.
		/// </summary>
		public void ActAsIfOKClicked()
		{
			m_btnOK_Click(this, EventArgs.Empty);
		}

		private void m_btnOK_Click(object sender, EventArgs e)
		{
			// Procedure calls find their procedure by this name, and the program list shows it.
			string strName = m_tbName.Text.Trim();
			if (strName.Length == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("PAN_EDSTART_E1B"), MT.LU("PAN_EDSTART_EH"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				m_tbName.Focus();
				return;
			}

			if (m_cbType.SelectedIndex >= 0)
				m_parameters.m_nFCType = (FlowChartItem_Start.StartType)(m_cbType.SelectedIndex + 1);
			m_parameters.m_strName = strName;
			DS.m_fcstParams = m_parameters;

			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.OK));
		}

		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.Cancel));
		}
	}
}
