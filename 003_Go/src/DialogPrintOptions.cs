/*
 * Collects two print choices, which flowcharts to print and how they go on the pages, and exposes
 * each as an enum read from or written to its group of radio buttons. The constructor picks the
 * title from the use, disables the page group for the text uses, then defaults to the current
 * flowchart all on one page. SetSelectionOption fills the checked list of flowcharts and
 * GetSelectionOptions reads it back by index. The list is enabled only while Selected is chosen,
 * both when the Print property is set and when the user clicks.
 */
#region	using directives

using System;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace Go
{
	/// <summary>
	/// Asks which flowcharts to print (the current one, all, or those ticked in the list) and, when
	/// flowcharts are drawn rather than listed as text, how they go on the pages.
	/// </summary>
	public class DialogPrintOptions : RTLDialog
	{
		/// <summary>
		/// What the dialog is shown for; the text uses have no page layout choice.
		/// </summary>
		public enum DialogueUse
		{
			FlowChart_Print,
			FlowChart_PrintPreview,
			Text_Print,
			Text_PrintPreview
		}

		/// <summary>
		/// Which flowcharts are printed.
		/// </summary>
		public enum PrintType
		{
			Current,
			All,
			Selected
		}

		/// <summary>
		/// How the flowcharts go on the pages: all side by side scaled onto one page, each scaled
		/// to fit its own page, or each at full size tiled over as many pages as it needs.
		/// </summary>
		public enum PageType
		{
			AllOnOne,
			SeperateFit,
			SeperateOneToOne
		}

		private System.Windows.Forms.GroupBox			m_gbPrint;
		private System.Windows.Forms.RadioButton		m_rbCurrent;
		private System.Windows.Forms.RadioButton		m_rbAll;
		private System.Windows.Forms.RadioButton		m_rbSelected;
		private System.Windows.Forms.CheckedListBox		m_clbFlowCharts;
		private System.Windows.Forms.GroupBox			m_gbPage;
		private System.Windows.Forms.RadioButton		m_rbAllOnOne;
		private System.Windows.Forms.RadioButton		m_rbSeperateFit;
		private System.Windows.Forms.RadioButton		m_rbSeperateOneToOne;
		private System.Windows.Forms.Button				m_btnOK;
		private System.Windows.Forms.Button				m_btnCancel;

		public DialogPrintOptions( DialogueUse nUse )
		{
			InitializeComponent();
			switch( nUse )
			{
				case DialogueUse.FlowChart_Print:			Text = MT.LU( "DLGPRINT_TITLE_FCPRINT" );	break;
				case DialogueUse.FlowChart_PrintPreview:	Text = MT.LU( "DLGPRINT_TITLE_FCPREVIEW" );	break;
				case DialogueUse.Text_Print:				Text = MT.LU( "DLGPRINT_TITLE_TXPRINT" );	break;
				case DialogueUse.Text_PrintPreview:			Text = MT.LU( "DLGPRINT_TITLE_TXPREVIEW" );	break;
			}
			// text is printed line by line, page after page
			m_gbPage.Enabled = nUse == DialogueUse.FlowChart_Print || nUse == DialogueUse.FlowChart_PrintPreview;
			// Setting Print also sets the list's enabled state, which the designer code leaves
			// enabled.
			Print = PrintType.Current;
			Page = PageType.AllOnOne;
		}

		#region Public methods
		public PrintType Print
		{
			get
			{
				// The buttons are checked in this order; with none checked the getter falls back
				// to Current.
				if( m_rbAll.Checked )
					return PrintType.All;
				if( m_rbSelected.Checked )
					return PrintType.Selected;
				return PrintType.Current;
			}
			set
			{
				// Each button is set explicitly, so a value outside the enum leaves all three
				// unchecked, and the getter then reports Current.
				m_rbCurrent.Checked = value == PrintType.Current;
				m_rbAll.Checked = value == PrintType.All;
				m_rbSelected.Checked = value == PrintType.Selected;
				m_clbFlowCharts.Enabled = m_rbSelected.Checked;
			}
		}

		public PageType Page
		{
			get
			{
				// A disabled page group does not change what this returns: the constructor's
				// AllOnOne unless it was set otherwise.
				if( m_rbSeperateFit.Checked )
					return PageType.SeperateFit;
				if( m_rbSeperateOneToOne.Checked )
					return PageType.SeperateOneToOne;
				return PageType.AllOnOne;
			}
			set
			{
				m_rbAllOnOne.Checked = value == PageType.AllOnOne;
				m_rbSeperateFit.Checked = value == PageType.SeperateFit;
				m_rbSeperateOneToOne.Checked = value == PageType.SeperateOneToOne;
			}
		}

		/// <summary>
		/// The flowcharts to choose from, and which of them are ticked.
		/// </summary>
		public void SetSelectionOption( string[] astrNames, bool[] abStates )
		{
			// Replaces any earlier list; abStates needs at least as many entries as astrNames, or
			// the loop throws.
			m_clbFlowCharts.Items.Clear();
			for( int n = 0; n < astrNames.Length; n++ )
				m_clbFlowCharts.Items.Add( astrNames[ n ], abStates[ n ] );
		}

		/// <summary>
		/// Which flowcharts are ticked, in the order SetSelectionOption gave them.
		/// </summary>
		public void GetSelectionOptions( out bool[] abStates )
		{
			// Gives one entry per list item, in list order, and an empty array if the list was
			// never filled.
			abStates = new bool[ m_clbFlowCharts.Items.Count ];
			for( int n = 0; n < abStates.Length; n++ )
				abStates[ n ] = m_clbFlowCharts.GetItemChecked( n );
		}
		#endregion

		private void m_rbSelected_CheckedChanged( object sender, EventArgs e )
		{
			m_clbFlowCharts.Enabled = m_rbSelected.Checked;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_gbPrint = new System.Windows.Forms.GroupBox();
			this.m_rbCurrent = new System.Windows.Forms.RadioButton();
			this.m_rbAll = new System.Windows.Forms.RadioButton();
			this.m_rbSelected = new System.Windows.Forms.RadioButton();
			this.m_clbFlowCharts = new System.Windows.Forms.CheckedListBox();
			this.m_gbPage = new System.Windows.Forms.GroupBox();
			this.m_rbAllOnOne = new System.Windows.Forms.RadioButton();
			this.m_rbSeperateFit = new System.Windows.Forms.RadioButton();
			this.m_rbSeperateOneToOne = new System.Windows.Forms.RadioButton();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_gbPrint.SuspendLayout();
			this.m_gbPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_rbCurrent
			// 
			this.m_rbCurrent.Location = new System.Drawing.Point(12, 20);
			this.m_rbCurrent.Size = new System.Drawing.Size(296, 20);
			this.m_rbCurrent.TabIndex = 0;
			this.m_rbCurrent.Text = MT.LU("DLGPRINT_CURRENT");
			// 
			// m_rbAll
			// 
			this.m_rbAll.Location = new System.Drawing.Point(12, 44);
			this.m_rbAll.Size = new System.Drawing.Size(296, 20);
			this.m_rbAll.TabIndex = 1;
			this.m_rbAll.Text = MT.LU("DLGPRINT_ALL");
			// 
			// m_rbSelected
			// 
			this.m_rbSelected.Location = new System.Drawing.Point(12, 68);
			this.m_rbSelected.Size = new System.Drawing.Size(296, 20);
			this.m_rbSelected.TabIndex = 2;
			this.m_rbSelected.Text = MT.LU("DLGPRINT_SELECTED");
			this.m_rbSelected.CheckedChanged += new System.EventHandler(this.m_rbSelected_CheckedChanged);
			// 
			// m_clbFlowCharts
			// 
			this.m_clbFlowCharts.CheckOnClick = true;
			this.m_clbFlowCharts.Location = new System.Drawing.Point(30, 92);
			this.m_clbFlowCharts.Size = new System.Drawing.Size(278, 109);
			this.m_clbFlowCharts.TabIndex = 3;
			// 
			// m_gbPrint
			// 
			this.m_gbPrint.Controls.Add(this.m_rbCurrent);
			this.m_gbPrint.Controls.Add(this.m_rbAll);
			this.m_gbPrint.Controls.Add(this.m_rbSelected);
			this.m_gbPrint.Controls.Add(this.m_clbFlowCharts);
			this.m_gbPrint.Location = new System.Drawing.Point(12, 12);
			this.m_gbPrint.Size = new System.Drawing.Size(320, 212);
			this.m_gbPrint.TabIndex = 0;
			this.m_gbPrint.TabStop = false;
			this.m_gbPrint.Text = MT.LU("DLGPRINT_WHICH");
			// 
			// m_rbAllOnOne
			// 
			this.m_rbAllOnOne.Location = new System.Drawing.Point(12, 20);
			this.m_rbAllOnOne.Size = new System.Drawing.Size(296, 20);
			this.m_rbAllOnOne.TabIndex = 0;
			this.m_rbAllOnOne.Text = MT.LU("DLGPRINT_ALLONONE");
			// 
			// m_rbSeperateFit
			// 
			this.m_rbSeperateFit.Location = new System.Drawing.Point(12, 44);
			this.m_rbSeperateFit.Size = new System.Drawing.Size(296, 20);
			this.m_rbSeperateFit.TabIndex = 1;
			this.m_rbSeperateFit.Text = MT.LU("DLGPRINT_SEPFIT");
			// 
			// m_rbSeperateOneToOne
			// 
			this.m_rbSeperateOneToOne.Location = new System.Drawing.Point(12, 68);
			this.m_rbSeperateOneToOne.Size = new System.Drawing.Size(296, 20);
			this.m_rbSeperateOneToOne.TabIndex = 2;
			this.m_rbSeperateOneToOne.Text = MT.LU("DLGPRINT_SEPFULL");
			// 
			// m_gbPage
			// 
			this.m_gbPage.Controls.Add(this.m_rbAllOnOne);
			this.m_gbPage.Controls.Add(this.m_rbSeperateFit);
			this.m_gbPage.Controls.Add(this.m_rbSeperateOneToOne);
			this.m_gbPage.Location = new System.Drawing.Point(12, 230);
			this.m_gbPage.Size = new System.Drawing.Size(320, 98);
			this.m_gbPage.TabIndex = 1;
			this.m_gbPage.TabStop = false;
			this.m_gbPage.Text = MT.LU("DLGPRINT_PAGE");
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(176, 338);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 2;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(257, 338);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 3;
			this.m_btnCancel.Text = "Cancel";
			// 
			// DialogPrintOptions
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(344, 373);
			this.Controls.Add(this.m_gbPrint);
			this.Controls.Add(this.m_gbPage);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.m_gbPrint.ResumeLayout(false);
			this.m_gbPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
