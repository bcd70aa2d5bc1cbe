namespace VelnoRa
{
	public class ControlContactPlus : ControlDHGProtocol
	{
		#region Static bits
		private static Capabilities m_Localcaps;

		static ControlContactPlus()
		{
			// 8 inputs, 8 outputs, 4 motors and 4 sensors, all the download instruction set reaches.
			// It connects, downloads, and its download has the IN/OUT binary commands.
			m_Localcaps = new Capabilities("ContactPlus", 8, 8, 4, 4, ControlType.ContactPlus, true, true, true);
		}
		
		#endregion

		public ControlContactPlus(string strPort, ControlHandler.PortType nPortType) : base(m_Localcaps, strPort, nPortType) { }
	}
}
