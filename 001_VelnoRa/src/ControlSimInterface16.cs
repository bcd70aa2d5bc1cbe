namespace VelnoRa
{
	public class ControlSimInterface16 : ControlSimInterfaceBase
	{
		#region Static bits
		private static Capabilities m_Localcaps;

		static ControlSimInterface16()
		{			
			// 16 inputs, 16 outputs, 8 motors and 8 sensors, with no download and no connection.
			m_Localcaps = new Capabilities("NoInterface", 16, 16, 8, 8, ControlType.NoInterface, false, false, false);
		}
		
		#endregion

		public ControlSimInterface16() : base(m_Localcaps) { }
	}
}
