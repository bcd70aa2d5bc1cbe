namespace VelnoRa
{
	public class ControlSimInterface8 : ControlSimInterfaceBase
	{
		#region Static bits
		private static Capabilities m_Localcaps;

		static ControlSimInterface8()
		{			
			// 8 inputs, 8 outputs, 4 motors and 4 sensors, with no download and no connection.
			m_Localcaps = new Capabilities("NoInterface", 8, 8, 4, 4, ControlType.NoInterface, false, false, false);
		}
		
		#endregion

		public ControlSimInterface8() : base(m_Localcaps) { }
	}
}
