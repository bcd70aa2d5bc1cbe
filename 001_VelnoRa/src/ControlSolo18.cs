namespace VelnoRa
{
	public class ControlSolo18 : ControlDHGProtocol
	{
		#region Static bits
		private static Capabilities m_Localcaps;

		static ControlSolo18()
		{
			// 8 inputs, 8 outputs, 4 motors and 4 sensors, all the download instruction set reaches.
			// It connects, downloads, and its download has the IN/OUT binary commands.
			m_Localcaps = new Capabilities("Solo18", 8, 8, 4, 4, ControlType.Solo18, true, true, true);
		}
		
		#endregion

		public ControlSolo18(string strPort, ControlHandler.PortType nPortType) : base(m_Localcaps, strPort, nPortType) { }
	}
}
