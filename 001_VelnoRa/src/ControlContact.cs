namespace VelnoRa
{
	public class ControlContact : ControlDHGProtocol
	{
		#region Static bits
		private static Capabilities m_Localcaps;

		static ControlContact()
		{
			// 8 inputs, 8 outputs, 4 motors and 4 sensors, all the download instruction set reaches.
			// It connects and downloads, but as the first box (ID 0x01) its download has no IN/OUT
			// binary commands, so a binary output compiles to eight on/off steps.
			m_Localcaps = new Capabilities("Contact", 8, 8, 4, 4, ControlType.Contact, true, true, false);
		}
		
		#endregion

		public ControlContact(string strPort, ControlHandler.PortType nPortType) : base(m_Localcaps, strPort, nPortType) { }
	}
}
