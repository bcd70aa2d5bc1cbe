/*
 * Lets the user edit three display switches and six flowchart colours, each colour held as the
 * BackColor of a flat swatch button that opens a colour picker when clicked. The properties read
 * and write the controls directly and the dialog keeps no other copy, so a colour picked on a
 * swatch stays in NewColors even when the dialog is cancelled.
 */
#region	using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace Go
{
	/// <summary>
	/// The display options: toolbar icon size and text, the flowchart grid, and the six flowchart
	/// colours, each with its own colour picker. NewColors holds the colours in MainFrame's order:
	/// start, procedure start, symbol, selected, running, line.
	/// </summary>
	public class DialogOptions : RTLDialog
	{
		private System.Windows.Forms.GroupBox	m_gbToolbar;
		private System.Windows.Forms.CheckBox	m_chkSmallIcons;
		private System.Windows.Forms.CheckBox	m_chkToolbarText;
		private System.Windows.Forms.GroupBox	m_gbFlowChart;
		private System.Windows.Forms.CheckBox	m_chkGrid;
		private System.Windows.Forms.GroupBox	m_gbColours;
		private System.Windows.Forms.Label[]	m_albColours;
		private System.Windows.Forms.Button[]	m_abtnColours;
		private System.Windows.Forms.Button		m_btnOK;
		private System.Windows.Forms.Button		m_btnCancel;

		/// <summary>
		/// The ids of the colour names, in NewColors' order.
		/// </summary>
		private static readonly string[]		ms_astrColourIDs = { "DLGOPT_COL_START", "DLGOPT_COL_PROC", "DLGOPT_COL_NORMAL",
													"DLGOPT_COL_SELECTED", "DLGOPT_COL_RUNNING", "DLGOPT_COL_LINE" };

		public DialogOptions()
		{
			InitializeComponent();
		}

		#region Public properties
		public bool SmallToolbarIcons
		{
			get { return m_chkSmallIcons.Checked; }
			set { m_chkSmallIcons.Checked = value; }
		}

		public bool ToolBarText
		{
			get { return m_chkToolbarText.Checked; }
			set { m_chkToolbarText.Checked = value; }
		}

		public bool FlowChartGrid
		{
			get { return m_chkGrid.Checked; }
			set { m_chkGrid.Checked = value; }
		}

		/// <summary>
		/// The six colours: start, procedure start, symbol, selected, running, line.
		/// </summary>
		public Color[] NewColors
		{
			get
			{
				Color[]		colors = new Color[ m_abtnColours.Length ];
				for( int n = 0; n < colors.Length; n++ )
					colors[ n ] = m_abtnColours[ n ].BackColor;
				return colors;
			}
			set
			{
				// value needs at least one entry per swatch; extra entries are ignored, and a
				// shorter array throws.
				for( int n = 0; n < m_abtnColours.Length; n++ )
					m_abtnColours[ n ].BackColor = value[ n ];
			}
		}
		#endregion

		private void m_btnColour_Click( object sender, EventArgs e )
		{
			Button			btn = (Button)sender;
			// Each click gets a new picker, seeded with the swatch's colour and disposed
			// afterwards; cancelling the picker leaves the swatch unchanged.
			ColorDialog		dlg = new ColorDialog();
			dlg.Color = btn.BackColor;
			dlg.FullOpen = true;
			if( dlg.ShowDialog( this ) == DialogResult.OK )
				btn.BackColor = dlg.Color;
			dlg.Dispose();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The colour rows are 28 units apart, and the box, the buttons and the client height
		/// follow their count: six rows give a box 200 high, OK at 358 and a client height of 393.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_gbToolbar = new System.Windows.Forms.GroupBox();
			this.m_chkSmallIcons = new System.Windows.Forms.CheckBox();
			this.m_chkToolbarText = new System.Windows.Forms.CheckBox();
			this.m_gbFlowChart = new System.Windows.Forms.GroupBox();
			this.m_chkGrid = new System.Windows.Forms.CheckBox();
			this.m_gbColours = new System.Windows.Forms.GroupBox();
			this.m_albColours = new System.Windows.Forms.Label[ ms_astrColourIDs.Length ];
			this.m_abtnColours = new System.Windows.Forms.Button[ ms_astrColourIDs.Length ];
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_gbToolbar.SuspendLayout();
			this.m_gbFlowChart.SuspendLayout();
			this.m_gbColours.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_chkSmallIcons
			// 
			this.m_chkSmallIcons.Location = new System.Drawing.Point(12, 20);
			this.m_chkSmallIcons.Size = new System.Drawing.Size(276, 20);
			this.m_chkSmallIcons.TabIndex = 0;
			this.m_chkSmallIcons.Text = MT.LU("DLGOPT_SMALLICONS");
			// 
			// m_chkToolbarText
			// 
			this.m_chkToolbarText.Location = new System.Drawing.Point(12, 44);
			this.m_chkToolbarText.Size = new System.Drawing.Size(276, 20);
			this.m_chkToolbarText.TabIndex = 1;
			this.m_chkToolbarText.Text = MT.LU("DLGOPT_TBTEXT");
			// 
			// m_gbToolbar
			// 
			this.m_gbToolbar.Controls.Add(this.m_chkSmallIcons);
			this.m_gbToolbar.Controls.Add(this.m_chkToolbarText);
			this.m_gbToolbar.Location = new System.Drawing.Point(12, 12);
			this.m_gbToolbar.Size = new System.Drawing.Size(300, 74);
			this.m_gbToolbar.TabIndex = 0;
			this.m_gbToolbar.TabStop = false;
			this.m_gbToolbar.Text = MT.LU("DLGOPT_TOOLBAR");
			// 
			// m_chkGrid
			// 
			this.m_chkGrid.Location = new System.Drawing.Point(12, 20);
			this.m_chkGrid.Size = new System.Drawing.Size(276, 20);
			this.m_chkGrid.TabIndex = 0;
			this.m_chkGrid.Text = MT.LU("DLGOPT_GRID");
			// 
			// m_gbFlowChart
			// 
			this.m_gbFlowChart.Controls.Add(this.m_chkGrid);
			this.m_gbFlowChart.Location = new System.Drawing.Point(12, 92);
			this.m_gbFlowChart.Size = new System.Drawing.Size(300, 50);
			this.m_gbFlowChart.TabIndex = 1;
			this.m_gbFlowChart.TabStop = false;
			this.m_gbFlowChart.Text = MT.LU("DLGOPT_FLOWCHART");
			// 
			// m_albColours, m_abtnColours: a name and a colour swatch (click to pick) for each colour
			// 
			for( int n = 0; n < ms_astrColourIDs.Length; n++ )
			{
				this.m_albColours[ n ] = new System.Windows.Forms.Label();
				this.m_albColours[ n ].Location = new System.Drawing.Point(12, 24 + n * 28);
				this.m_albColours[ n ].Size = new System.Drawing.Size(200, 20);
				this.m_albColours[ n ].Text = MT.LU(ms_astrColourIDs[ n ]);
				this.m_abtnColours[ n ] = new System.Windows.Forms.Button();
				this.m_abtnColours[ n ].FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.m_abtnColours[ n ].Location = new System.Drawing.Point(228, 20 + n * 28);
				this.m_abtnColours[ n ].Size = new System.Drawing.Size(60, 24);
				this.m_abtnColours[ n ].TabIndex = n;
				this.m_abtnColours[ n ].Click += new System.EventHandler(this.m_btnColour_Click);
				this.m_gbColours.Controls.Add(this.m_albColours[ n ]);
				this.m_gbColours.Controls.Add(this.m_abtnColours[ n ]);
			}
			// 
			// m_gbColours
			// 
			this.m_gbColours.Location = new System.Drawing.Point(12, 148);
			this.m_gbColours.Size = new System.Drawing.Size(300, 32 + ms_astrColourIDs.Length * 28);
			this.m_gbColours.TabIndex = 2;
			this.m_gbColours.TabStop = false;
			this.m_gbColours.Text = MT.LU("DLGOPT_COLOURS");
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(156, this.m_gbColours.Bottom + 10);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 3;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(237, this.m_gbColours.Bottom + 10);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 4;
			this.m_btnCancel.Text = "Cancel";
			// 
			// DialogOptions
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(324, this.m_btnOK.Bottom + 12);
			this.Controls.Add(this.m_gbToolbar);
			this.Controls.Add(this.m_gbFlowChart);
			this.Controls.Add(this.m_gbColours);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = MT.LU("DLGOPT_TITLE");
			this.m_gbToolbar.ResumeLayout(false);
			this.m_gbFlowChart.ResumeLayout(false);
			this.m_gbColours.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
