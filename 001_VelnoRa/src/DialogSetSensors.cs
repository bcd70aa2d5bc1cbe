#region	using directives

using System;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace VelnoRa
{
	/// <summary>
	/// Asks the type of each sensor: one choice of astrPossTypes per sensor, the index of each
	/// type as in anTypes.
	/// </summary>
	public class DialogSetSensors : RTLDialog
	{
		private System.Windows.Forms.Button		m_btnOK;
		private System.Windows.Forms.Button		m_btnCancel;
		/// <summary>
		/// One list per sensor, in sensor order.
		/// </summary>
		private ComboBox[]	m_acbTypes;

		public DialogSetSensors(string[] astrPossTypes, int[] anTypes)
		{
			InitializeComponent();

			this.Text = MT.LU("C_DS_TITLE");
			m_acbTypes = new ComboBox[anTypes.Length];
			for (int i = 0; i < m_acbTypes.Length; i++)
			{
				Label lbl = new Label();
				lbl.Location = new System.Drawing.Point(12, 15 + i * 27);
				lbl.Size = new System.Drawing.Size(90, 16);
				lbl.Text = string.Format(MT.LU("C_DS_SENSOR"), i + 1);

				m_acbTypes[i] = new ComboBox();
				m_acbTypes[i].DropDownStyle = ComboBoxStyle.DropDownList;
				m_acbTypes[i].Location = new System.Drawing.Point(108, 12 + i * 27);
				m_acbTypes[i].Size = new System.Drawing.Size(140, 21);
				m_acbTypes[i].Items.AddRange(astrPossTypes);
				m_acbTypes[i].SelectedIndex = anTypes[i];

				this.Controls.Add(lbl);
				this.Controls.Add(m_acbTypes[i]);
			}
			// The buttons go below the last sensor.
			m_btnOK.Top = 20 + m_acbTypes.Length * 27;
			m_btnCancel.Top = m_btnOK.Top;
			this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, m_btnOK.Bottom + 12);
		}

		#region Public methods
		public void GetNewSensors(out int[] anTypes)
		{
			anTypes = new int[m_acbTypes.Length];
			for (int i = 0; i < m_acbTypes.Length; i++)
			{
				anTypes[i] = m_acbTypes[i].SelectedIndex;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(92, 20);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 100;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(173, 20);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 101;
			this.m_btnCancel.Text = "Cancel";
			// 
			// DialogSetSensors
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(260, 55);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sensors";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
