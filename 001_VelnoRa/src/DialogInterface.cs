#region	using directives

using System;
using System.Collections;
using System.Windows.Forms;
using JalreNex;
#endregion

namespace VelnoRa
{
	/// <summary>
	/// Asks which interface to use and on which port: the interfaces ControlHandler lists, the COM
	/// ports, COM or USB, and whether to ask again at every start. Picking an interface enables
	/// only the port choices its PortOptions allow.
	/// </summary>
	public class DialogInterface : RTLDialog
	{
		/// <summary>
		/// The port choices an interface offers; NoPort for the simulated ones.
		/// </summary>
		[Flags]
		public enum PortOptions { NoPort = 0, ShowComPort = 1, ShowUSB = 2 };

		private System.Windows.Forms.Label			m_lblInterface;
		private System.Windows.Forms.ListBox		m_lbInterfaces;
		private System.Windows.Forms.GroupBox		m_gbPort;
		private System.Windows.Forms.RadioButton	m_rbComPort;
		private System.Windows.Forms.ComboBox		m_cbComPorts;
		private System.Windows.Forms.RadioButton	m_rbUSB;
		private System.Windows.Forms.CheckBox		m_chkShowAtStart;
		private System.Windows.Forms.Button			m_btnOK;
		private System.Windows.Forms.Button			m_btnCancel;

		/// <summary>
		/// The PortOptions of each listed interface, in list order.
		/// </summary>
		private ArrayList	m_alPortOptions = new ArrayList();

		public DialogInterface()
		{
			InitializeComponent();

			this.Text = MT.LU("C_DI_TITLE");
			m_lblInterface.Text = MT.LU("C_DI_INTERFACE");
			m_gbPort.Text = MT.LU("C_DI_PORT");
			m_rbComPort.Text = MT.LU("C_DI_COMPORT");
			m_rbUSB.Text = MT.LU("C_DI_USB");
			m_chkShowAtStart.Text = MT.LU("C_DI_SHOWATSTART");
		}

		#region Public methods
		public void AddInterfaceList(string strName, PortOptions nOptions)
		{
			m_alPortOptions.Add(nOptions);
			m_lbInterfaces.Items.Add(strName);
		}

		public void AddComPortList(string strName)
		{
			m_cbComPorts.Items.Add(strName);
		}

		public int InterfaceSelection
		{
			get { return m_lbInterfaces.SelectedIndex; }
			set { m_lbInterfaces.SelectedIndex = value; }
		}

		public int ComPortSelection
		{
			get { return m_cbComPorts.SelectedIndex; }
			set { m_cbComPorts.SelectedIndex = value; }
		}

		/// <summary>
		/// 0 is COM, 1 is USB, as ControlHandler.PortType.
		/// </summary>
		public int PortSelection
		{
			get { return m_rbUSB.Checked ? 1 : 0; }
			set
			{
				m_rbComPort.Checked = (value == 0);
				m_rbUSB.Checked = (value != 0);
			}
		}

		public bool bShowIFAtStartup
		{
			get { return m_chkShowAtStart.Checked; }
			set { m_chkShowAtStart.Checked = value; }
		}
		#endregion

		private void m_lbInterfaces_SelectedIndexChanged(object sender, EventArgs e)
		{
			PortOptions nOptions = (PortOptions)m_alPortOptions[m_lbInterfaces.SelectedIndex];

			m_rbComPort.Enabled = (nOptions & PortOptions.ShowComPort) != 0;
			m_cbComPorts.Enabled = m_rbComPort.Enabled;
			m_rbUSB.Enabled = (nOptions & PortOptions.ShowUSB) != 0;
			// A USB choice the interface does not offer turns into COM.
			if (m_rbUSB.Checked && !m_rbUSB.Enabled && m_rbComPort.Enabled)
			{
				m_rbComPort.Checked = true;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_lblInterface = new System.Windows.Forms.Label();
			this.m_lbInterfaces = new System.Windows.Forms.ListBox();
			this.m_gbPort = new System.Windows.Forms.GroupBox();
			this.m_rbComPort = new System.Windows.Forms.RadioButton();
			this.m_cbComPorts = new System.Windows.Forms.ComboBox();
			this.m_rbUSB = new System.Windows.Forms.RadioButton();
			this.m_chkShowAtStart = new System.Windows.Forms.CheckBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_gbPort.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_lblInterface
			// 
			this.m_lblInterface.Location = new System.Drawing.Point(12, 9);
			this.m_lblInterface.Size = new System.Drawing.Size(260, 16);
			this.m_lblInterface.TabIndex = 0;
			this.m_lblInterface.Text = "Interface";
			// 
			// m_lbInterfaces
			// 
			this.m_lbInterfaces.Location = new System.Drawing.Point(12, 28);
			this.m_lbInterfaces.Size = new System.Drawing.Size(260, 108);
			this.m_lbInterfaces.TabIndex = 1;
			this.m_lbInterfaces.SelectedIndexChanged += new System.EventHandler(this.m_lbInterfaces_SelectedIndexChanged);
			// 
			// m_gbPort
			// 
			this.m_gbPort.Controls.Add(this.m_rbComPort);
			this.m_gbPort.Controls.Add(this.m_cbComPorts);
			this.m_gbPort.Controls.Add(this.m_rbUSB);
			this.m_gbPort.Location = new System.Drawing.Point(12, 144);
			this.m_gbPort.Size = new System.Drawing.Size(260, 76);
			this.m_gbPort.TabIndex = 2;
			this.m_gbPort.TabStop = false;
			this.m_gbPort.Text = "Port";
			// 
			// m_rbComPort
			// 
			this.m_rbComPort.Location = new System.Drawing.Point(10, 20);
			this.m_rbComPort.Size = new System.Drawing.Size(80, 20);
			this.m_rbComPort.TabIndex = 0;
			this.m_rbComPort.Text = "COM";
			// 
			// m_cbComPorts
			// 
			this.m_cbComPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_cbComPorts.Location = new System.Drawing.Point(96, 19);
			this.m_cbComPorts.Size = new System.Drawing.Size(154, 21);
			this.m_cbComPorts.TabIndex = 1;
			// 
			// m_rbUSB
			// 
			this.m_rbUSB.Location = new System.Drawing.Point(10, 46);
			this.m_rbUSB.Size = new System.Drawing.Size(80, 20);
			this.m_rbUSB.TabIndex = 2;
			this.m_rbUSB.Text = "USB";
			// 
			// m_chkShowAtStart
			// 
			this.m_chkShowAtStart.Location = new System.Drawing.Point(12, 228);
			this.m_chkShowAtStart.Size = new System.Drawing.Size(260, 20);
			this.m_chkShowAtStart.TabIndex = 3;
			this.m_chkShowAtStart.Text = "Show at start";
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(116, 258);
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 4;
			this.m_btnOK.Text = "OK";
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(197, 258);
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 5;
			this.m_btnCancel.Text = "Cancel";
			// 
			// DialogInterface
			// 
			this.AcceptButton = this.m_btnOK;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(284, 293);
			this.Controls.Add(this.m_lblInterface);
			this.Controls.Add(this.m_lbInterfaces);
			this.Controls.Add(this.m_gbPort);
			this.Controls.Add(this.m_chkShowAtStart);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Interface";
			this.m_gbPort.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
