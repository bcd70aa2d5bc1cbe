/*
 * Shows an error icon with a message and title from the caller, and three buttons that close the
 * dialog with Retry, Cancel or Yes; Enter retries and Esc gives up, and the caller branches on the
 * returned DialogResult.
 */
#region	using directives

using System;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace Go
{
	/// <summary>
	/// Tells that the interface could not be opened. The answer is Retry (try again), Yes (choose
	/// another interface, then try again) or Cancel (the middle button, Quit or Cancel: give up).
	/// </summary>
	public class DialogConnectError : RTLDialog
	{
		/// <summary>
		/// The text of the middle button, the one that gives up.
		/// </summary>
		public enum MiddleButtonText
		{
			Quit,
			Cancel
		}

		private System.Windows.Forms.PictureBox	m_pbIcon;
		private System.Windows.Forms.Label		m_lblMessage;
		private System.Windows.Forms.Button		m_btnRetry;
		private System.Windows.Forms.Button		m_btnMiddle;
		private System.Windows.Forms.Button		m_btnChooseInterface;

		public DialogConnectError( string strBody, string strTitle, MiddleButtonText nMiddle )
		{
			InitializeComponent();
			m_lblMessage.Text = strBody;
			Text = strTitle;
			// Only the label follows nMiddle; the button returns Cancel either way.
			m_btnMiddle.Text = MT.LU( nMiddle == MiddleButtonText.Quit ? "DLGCONERR_QUIT" : "DLGCONERR_CANCEL" );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_pbIcon = new System.Windows.Forms.PictureBox();
			this.m_lblMessage = new System.Windows.Forms.Label();
			this.m_btnRetry = new System.Windows.Forms.Button();
			this.m_btnMiddle = new System.Windows.Forms.Button();
			this.m_btnChooseInterface = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_pbIcon
			// 
			this.m_pbIcon.Image = System.Drawing.SystemIcons.Error.ToBitmap();
			this.m_pbIcon.Location = new System.Drawing.Point(12, 12);
			this.m_pbIcon.Size = new System.Drawing.Size(32, 32);
			// 
			// m_lblMessage
			// 
			this.m_lblMessage.Location = new System.Drawing.Point(56, 12);
			this.m_lblMessage.Size = new System.Drawing.Size(316, 80);
			// 
			// m_btnRetry
			// 
			this.m_btnRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.m_btnRetry.Location = new System.Drawing.Point(12, 104);
			this.m_btnRetry.Size = new System.Drawing.Size(116, 23);
			this.m_btnRetry.TabIndex = 0;
			this.m_btnRetry.Text = MT.LU("DLGCONERR_RETRY");
			// 
			// m_btnMiddle
			// 
			this.m_btnMiddle.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnMiddle.Location = new System.Drawing.Point(134, 104);
			this.m_btnMiddle.Size = new System.Drawing.Size(116, 23);
			this.m_btnMiddle.TabIndex = 1;
			// 
			// m_btnChooseInterface
			// 
			this.m_btnChooseInterface.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.m_btnChooseInterface.Location = new System.Drawing.Point(256, 104);
			this.m_btnChooseInterface.Size = new System.Drawing.Size(116, 23);
			this.m_btnChooseInterface.TabIndex = 2;
			this.m_btnChooseInterface.Text = MT.LU("DLGCONERR_CHOOSEIF");
			// 
			// DialogConnectError
			// 
			this.AcceptButton = this.m_btnRetry;
			this.CancelButton = this.m_btnMiddle;
			this.ClientSize = new System.Drawing.Size(384, 139);
			this.Controls.Add(this.m_pbIcon);
			this.Controls.Add(this.m_lblMessage);
			this.Controls.Add(this.m_btnRetry);
			this.Controls.Add(this.m_btnMiddle);
			this.Controls.Add(this.m_btnChooseInterface);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
