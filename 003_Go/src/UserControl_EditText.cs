using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
	/// <summary>
	/// Edit panel for a Text block (a note on the chart). MainFrame hands it DS.m_fctParams; OK
	/// writes the edited text back there. Enter starts a new line here, so there is no
	/// ActAsIfOKClicked.
	/// </summary>
	public class UserControl_EditText : UserControl
	{
		public delegate void EditFinishedEventHandler(object sender, EventArgsDialogResult e);
		public event EditFinishedEventHandler EditFinished;

		private System.ComponentModel.IContainer components = null;
		private Label m_lblText;
		private TextBox m_tbText;
		private Button m_btnOK;
		private Button m_btnCancel;

		private FlowChartItem_Text.TextParameters m_parameters;

		public UserControl_EditText()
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
			this.m_lblText = new System.Windows.Forms.Label();
			this.m_tbText = new System.Windows.Forms.TextBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// m_lblText
			this.m_lblText.Location = new System.Drawing.Point(8, 8);
			this.m_lblText.Name = "m_lblText";
			this.m_lblText.Size = new System.Drawing.Size(110, 18);
			this.m_lblText.TabIndex = 0;
			this.m_lblText.Text = "Text:";
			// m_tbText
			this.m_tbText.AcceptsReturn = true;
			this.m_tbText.Location = new System.Drawing.Point(8, 28);
			this.m_tbText.Multiline = true;
			this.m_tbText.Name = "m_tbText";
			this.m_tbText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.m_tbText.Size = new System.Drawing.Size(292, 90);
			this.m_tbText.TabIndex = 1;
			// m_btnOK
			this.m_btnOK.Location = new System.Drawing.Point(120, 126);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(85, 25);
			this.m_btnOK.TabIndex = 2;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
			// m_btnCancel
			this.m_btnCancel.Location = new System.Drawing.Point(215, 126);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(85, 25);
			this.m_btnCancel.TabIndex = 3;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// UserControl_EditText
			this.AutoScroll = true;
			this.Controls.Add(this.m_lblText);
			this.Controls.Add(this.m_tbText);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "UserControl_EditText";
			this.Size = new System.Drawing.Size(320, 165);
			this.ResumeLayout(false);
		}
		#endregion

		void InitialiseLanguageStrings()
		{
			m_lblText.Text = MT.LU("PAN_EDTEXT_S1");	// Text:
		}

		/// <summary>
		/// The parameters shown; setting them fills the text box. After OK they hold the edited
		/// text.
		/// </summary>
		public FlowChartItem_Text.TextParameters Param
		{
			get { return m_parameters; }
			set
			{
				m_parameters = value;
				m_tbText.Text = m_parameters.m_strText;
			}
		}

		private void m_btnOK_Click(object sender, EventArgs e)
		{
			// Any text is kept: the block escapes it when it is saved.
			m_parameters.m_strText = m_tbText.Text;
			DS.m_fctParams = m_parameters;

			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.OK));
		}

		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			if (EditFinished != null) EditFinished(this, new EventArgsDialogResult(DialogResult.Cancel));
		}
	}
}
