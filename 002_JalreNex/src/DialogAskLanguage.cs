#region	using directives

using System;
using System.Windows.Forms;
#endregion

namespace JalreNex
{
	/// <summary>
	/// Asks which of the installed languages to use. The options are the languages of the
	/// objects* folders, in LanguageObjects' order; Current is the index chosen.
	/// </summary>
	public class DialogAskLanguage : RTLDialog
	{
		private System.Windows.Forms.ListBox	m_lbLanguages;
		private System.Windows.Forms.Button		m_btnOK;
		private System.Windows.Forms.Button		m_btnCancel;

		public DialogAskLanguage()
		{
			InitializeComponent();
		}

		#region Public methods
		public void SetOptions(string[] astrOptions)
		{
			m_lbLanguages.Items.Clear();
			m_lbLanguages.Items.AddRange(astrOptions);
		}

		public int Current
		{
			get { return m_lbLanguages.SelectedIndex; }
			set { m_lbLanguages.SelectedIndex = value; }
		}
		#endregion

		private void m_lbLanguages_DoubleClick(object sender, EventArgs e)
		{
			if (m_lbLanguages.SelectedIndex >= 0)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_lbLanguages = new System.Windows.Forms.ListBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lbLanguages
			// 
			this.m_lbLanguages.Location = new System.Drawing.Point(12, 12);
			this.m_lbLanguages.Size = new System.Drawing.Size(200, 108);
			this.m_lbLanguages.TabIndex = 0;
			this.m_lbLanguages.DoubleClick += new System.EventHandler(this.m_lbLanguages_DoubleClick);
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(56, 130);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 1;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(137, 130);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 2;
			this.m_btnCancel.Text = "Cancel";
			// 
			// DialogAskLanguage
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(224, 165);
			this.Controls.Add(this.m_lbLanguages);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Language";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
