/*
 * Builds a fixed-size About box that closes on OK, Enter or Esc; the constructor fills the version
 * label after layout.
 */
#region	using directives

using System;
using System.Reflection;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace Go
{
	/// <summary>
	/// Shows the program's name and version.
	/// </summary>
	public class DialogAbout : RTLDialog
	{
		private System.Windows.Forms.Label		m_lblName;
		private System.Windows.Forms.Label		m_lblVersion;
		private System.Windows.Forms.Button		m_btnOK;

		public DialogAbout()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which creates m_lblVersion; the version is the
			// running assembly's.
			m_lblVersion.Text = string.Format( MT.LU( "DLGABOUT_VERSION" ), Assembly.GetExecutingAssembly().GetName().Version );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_lblName = new System.Windows.Forms.Label();
			this.m_lblVersion = new System.Windows.Forms.Label();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lblName
			// 
			this.m_lblName.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DialogFont.FontFamily, 12F, System.Drawing.FontStyle.Bold);
			this.m_lblName.Location = new System.Drawing.Point(12, 12);
			this.m_lblName.Size = new System.Drawing.Size(260, 28);
			this.m_lblName.Text = MT.LU("APP_TITLE");
			this.m_lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_lblVersion
			// 
			this.m_lblVersion.Location = new System.Drawing.Point(12, 44);
			this.m_lblVersion.Size = new System.Drawing.Size(260, 20);
			this.m_lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(104, 76);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 0;
			this.m_btnOK.Text = "OK";
			// 
			// DialogAbout
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnOK;
			this.ClientSize = new System.Drawing.Size(284, 111);
			this.Controls.Add(this.m_lblName);
			this.Controls.Add(this.m_lblVersion);
			this.Controls.Add(this.m_btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = MT.LU("DLGABOUT_TITLE");
			this.ResumeLayout(false);
		}
		#endregion
	}
}
