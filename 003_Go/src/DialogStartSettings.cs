/*
 * Offers a choice between running every start flowchart or only the ticked ones, with a checked
 * list of the starts. SetParameters fills the radios and the list, and GetParameters reads them
 * back in the same order. The list is enabled only while the Selected radio is checked.
 */
#region	using directives

using System;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace Go
{
	/// <summary>
	/// Asks whether a run starts every start flowchart, or only those ticked in the list.
	/// </summary>
	public class DialogStartSettings : RTLDialog
	{
		private System.Windows.Forms.RadioButton		m_rbAll;
		private System.Windows.Forms.RadioButton		m_rbSelected;
		private System.Windows.Forms.CheckedListBox		m_clbStarts;
		private System.Windows.Forms.Button				m_btnOK;
		private System.Windows.Forms.Button				m_btnCancel;

		public DialogStartSettings()
		{
			InitializeComponent();
		}

		#region Public methods
		/// <summary>
		/// bUseSelected: only the ticked starts run; astrNames, abStates: the start flowcharts
		/// and which of them are ticked.
		/// </summary>
		public void SetParameters( bool bUseSelected, string[] astrNames, bool[] abStates )
		{
			m_rbAll.Checked = ! bUseSelected;
			m_rbSelected.Checked = bUseSelected;
			m_clbStarts.Enabled = bUseSelected;
			// Clearing first lets a second call replace the list; abStates needs at least
			// astrNames.Length entries.
			m_clbStarts.Items.Clear();
			for( int n = 0; n < astrNames.Length; n++ )
				m_clbStarts.Items.Add( astrNames[ n ], abStates[ n ] );
		}

		/// <summary>
		/// Whether only the ticked starts run, and which are ticked, in SetParameters' order.
		/// </summary>
		public void GetParameters( out bool bUseSelected, out bool[] abStates )
		{
			bUseSelected = m_rbSelected.Checked;
			// The ticks are returned even when bUseSelected is false, since the list is only
			// disabled, not emptied.
			abStates = new bool[ m_clbStarts.Items.Count ];
			for( int n = 0; n < abStates.Length; n++ )
				abStates[ n ] = m_clbStarts.GetItemChecked( n );
		}
		#endregion

		/// <summary>
		/// Unchecking Selected also raises this event, so the list is disabled again when the user
		/// switches back to All.
		/// </summary>
		private void m_rbSelected_CheckedChanged( object sender, EventArgs e )
		{
			m_clbStarts.Enabled = m_rbSelected.Checked;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_rbAll = new System.Windows.Forms.RadioButton();
			this.m_rbSelected = new System.Windows.Forms.RadioButton();
			this.m_clbStarts = new System.Windows.Forms.CheckedListBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_rbAll
			// 
			this.m_rbAll.Checked = true;
			this.m_rbAll.Location = new System.Drawing.Point(12, 12);
			this.m_rbAll.Size = new System.Drawing.Size(300, 20);
			this.m_rbAll.TabIndex = 0;
			this.m_rbAll.TabStop = true;
			this.m_rbAll.Text = MT.LU("DLGSTART_ALL");
			// 
			// m_rbSelected
			// 
			this.m_rbSelected.Location = new System.Drawing.Point(12, 36);
			this.m_rbSelected.Size = new System.Drawing.Size(300, 20);
			this.m_rbSelected.TabIndex = 1;
			this.m_rbSelected.Text = MT.LU("DLGSTART_SELECTED");
			this.m_rbSelected.CheckedChanged += new System.EventHandler(this.m_rbSelected_CheckedChanged);
			// 
			// m_clbStarts
			// 
			this.m_clbStarts.CheckOnClick = true;
			this.m_clbStarts.Enabled = false;
			this.m_clbStarts.Location = new System.Drawing.Point(30, 60);
			this.m_clbStarts.Size = new System.Drawing.Size(282, 109);
			this.m_clbStarts.TabIndex = 2;
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(156, 180);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 3;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(237, 180);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 4;
			this.m_btnCancel.Text = "Cancel";
			// 
			// DialogStartSettings
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(324, 215);
			this.Controls.Add(this.m_rbAll);
			this.Controls.Add(this.m_rbSelected);
			this.Controls.Add(this.m_clbStarts);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = MT.LU("DLGSTART_TITLE");
			this.ResumeLayout(false);
		}
		#endregion
	}
}
