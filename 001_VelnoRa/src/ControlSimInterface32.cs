/*
 * Simulated interface with no hardware, built from one static Capabilities: 32 inputs, 32 outputs,
 * 16 motors, 16 sensors.
 */
namespace VelnoRa
{
	public class ControlSimInterface32 : ControlSimInterfaceBase
	{
		#region Static bits
		private static Capabilities m_Localcaps;

		static ControlSimInterface32()
		{			
			m_Localcaps = new Capabilities("NoInterface", 32, 32, 16, 16, ControlType.NoInterface, false, false, false);
		}
		
		#endregion

		public ControlSimInterface32() : base(m_Localcaps) { }
	}
}
