using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// Edit panel for a Stop block: stop this chart (or return from the procedure) or stop every
	/// chart. MainFrame hands it DS.m_fcspParams; OK writes the edited value back there.
	/// </summary>
	public class UserControl_EditStop : UserControl
	{
		public delegate void EditFinishedEventHandler(object sender, EventArgsDialogResult e);
		public event EditFinishedEventHandler EditFinished;

		private System.ComponentModel.IContainer components = null;
		private Label m_lblType;
		private ComboBox m_cbType;
		private Button m_btnOK;
		private Button m_btnCancel;

		private FlowChartItem_Stop.StopParameters m_parameters;

		public UserControl_EditStop()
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
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// m_lblType
			this.m_lblType.Location = new System.Drawing.Point(8, 11);
			this.m_lblType.Name = "m_lblType";
			this.m_lblType.Size = new System.Drawing.Size(110, 18);
			this.m_lblType.TabIndex = 0;
			this.m_lblType.Text = "Kind of stop:";
			// m_cbType
			this.m_cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbType.Location = new System.Drawing.Point(120, 8);
			this.m_cbType.Name = "m_cbType";
			this.m_cbType.Size = new System.Drawing.Size(180, 21);
			this.m_cbType.TabIndex = 1;
			// m_btnOK
			this.m_btnOK.Location = new System.Drawing.Point(120, 41);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(85, 25);
			this.m_btnOK.TabIndex = 2;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			// m_btnCancel
			this.m_btnCancel.Location = new System.Drawing.Point(215, 41);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(85, 25);
			this.m_btnCancel.TabIndex = 3;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// UserControl_EditStop
			this.AutoScroll = true;
			this.Controls.Add(this.m_lblType);
			this.Controls.Add(this.m_cbType);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "UserControl_EditStop";
			this.Size = new System.Drawing.Size(320, 80);
			this.ResumeLayout(false);
		}
		#endregion

		void InitialiseLanguageStrings()
		{
			m_lblType.Text = MT.LU("PAN_EDSTOP_S1");	// Kind of stop:
			// Items follow StopType from Stop on, so item n is StopType n + 1; the texts are the
			// ones the block shows.
			m_cbType.Items.Add(MT.LU("FCI_STOP_S1"));
			m_cbType.Items.Add(MT.LU("FCI_STOP_S2"));
		}

		/// <summary>
		/// The parameters shown; setting them fills the controls. After OK they hold the edited
		/// value.
		/// </summary>
		public FlowChartItem_Stop.StopParameters Param
		{
			get { return m_parameters; }
			set
			{
				m_parameters = value;
				m_cbType.SelectedIndex = (int)m_parameters.m_nFCType - 1;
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
			// A stop left NotSet is a run-time error when the block is reached.
			if (m_cbType.SelectedIndex < 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("PAN_EDSTOP_E1B"), MT.LU("PAN_EDSTOP_EH"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			m_parameters.m_nFCType = (FlowChartItem_Stop.StopType)(m_cbType.SelectedIndex + 1);
			DS.m_fcspParams = m_parameters;

			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.OK));
		}

		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.Cancel));
		}
	}
}
