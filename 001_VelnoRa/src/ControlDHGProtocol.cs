namespace VelnoRa
{
	/// <summary>
	/// The base of the real control boxes. They all speak one protocol and run the downloaded
	/// program of one instruction set, so a box gives only its Capabilities; the sensor
	/// calibration works as the simulated boxes' does. The link members (Open, Close,
	/// GetActualID, ReadInputs, SetOutputs, SetMotors, ReadAllAnalogues and DownLoad) are the
	/// other half of this class, in stubs/VelnoRa.
	/// </summary>
	public partial class ControlDHGProtocol : ControlSimInterfaceBase
	{
		#region Private data
		/// <summary>
		/// The port as ControlHandler keeps it, e.g. \\.\COM1.
		/// </summary>
		private string					m_strPort;
		#endregion

		#region Constructor
		public ControlDHGProtocol(Capabilities caps, string strPort, ControlHandler.PortType nPortType) : base(caps)
		{
			m_strPort = strPort;
		}
		#endregion
	}
}
