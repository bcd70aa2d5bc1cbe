/*
 * Offers two radio choices of working level, with level 1 preselected; the caller reads Level
 * after OK or Cancel closes the dialog.
 */
#region	using directives

using System;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace Go
{
	/// <summary>
	/// Asks at which level to work. Level is LevelOptions' level: 0 for level 1, 1 for level 2.
	/// </summary>
	public class DialogAskLevel : RTLDialog
	{
		private System.Windows.Forms.Label			m_lblAsk;
		private System.Windows.Forms.RadioButton	m_rbLevel1;
		private System.Windows.Forms.RadioButton	m_rbLevel2;
		private System.Windows.Forms.Button			m_btnOK;
		private System.Windows.Forms.Button			m_btnCancel;

		public DialogAskLevel()
		{
			InitializeComponent();
		}

		#region Public properties
		public int Level
		{
			// Anything but the second button checked, neither included, reads as 0.
			get { return m_rbLevel2.Checked ? 1 : 0; }
			set
			{
				// A value other than 0 or 1 unchecks both buttons, so Level then reads 0.
				m_rbLevel1.Checked = value == 0;
				m_rbLevel2.Checked = value == 1;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_lblAsk = new System.Windows.Forms.Label();
			this.m_rbLevel1 = new System.Windows.Forms.RadioButton();
			this.m_rbLevel2 = new System.Windows.Forms.RadioButton();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lblAsk
			// 
			this.m_lblAsk.Location = new System.Drawing.Point(12, 12);
			this.m_lblAsk.Size = new System.Drawing.Size(220, 20);
			this.m_lblAsk.Text = MT.LU("DLGLEVEL_ASK");
			// 
			// m_rbLevel1
			// 
			this.m_rbLevel1.Checked = true;
			this.m_rbLevel1.Location = new System.Drawing.Point(24, 38);
			this.m_rbLevel1.Size = new System.Drawing.Size(208, 20);
			this.m_rbLevel1.TabIndex = 0;
			this.m_rbLevel1.TabStop = true;
			this.m_rbLevel1.Text = MT.LU("DLGLEVEL_L1");
			// 
			// m_rbLevel2
			// 
			this.m_rbLevel2.Location = new System.Drawing.Point(24, 62);
			this.m_rbLevel2.Size = new System.Drawing.Size(208, 20);
			this.m_rbLevel2.TabIndex = 1;
			this.m_rbLevel2.Text = MT.LU("DLGLEVEL_L2");
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(76, 94);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 2;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(157, 94);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 3;
			this.m_btnCancel.Text = "Cancel";
			// 
			// DialogAskLevel
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(244, 129);
			this.Controls.Add(this.m_lblAsk);
			this.Controls.Add(this.m_rbLevel1);
			this.Controls.Add(this.m_rbLevel2);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = MT.LU("DLGLEVEL_TITLE");
			this.ResumeLayout(false);
		}
		#endregion
	}
}
