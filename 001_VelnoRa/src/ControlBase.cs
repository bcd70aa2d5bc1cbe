using System;

namespace VelnoRa
{
	public abstract class ControlBase
	{
		#region Type definitions
		/// <summary>
		/// IDs are the values GetActualID reports; NoInterface is also what the simulated boxes
		/// return.
		/// </summary>
		public enum ControlType { NoInterface=0x00, Contact=0x01, Solo18=0x20, Solo28=0x28, FlowGo=0x40, ContactPlus = 0x80, Unknown=0xff }
		
		public struct Capabilities
		{
			#region Public data
			public string	strName;
			public int		nNumInputs;
			public int		nNumOutputs;
			public int		nNumMotors;
			public int		nNumSensors;
			public ControlType nCorrectID;
			public  bool		bSupportsDownLoad;
			public bool			bCanConnect;
			public bool			bDLHasBinaryCommands;
			#endregion
			
			#region Constructor
			public Capabilities(string strP1, int nP2, int nP3, int nP4, 
				int nP5, ControlType nP6, bool bP7, bool bP8, bool bP9)
			{
				strName = strP1;
				nNumInputs = nP2;
				nNumOutputs = nP3;
				nNumMotors = nP4;
				nNumSensors = nP5;
				nCorrectID = nP6;
				bSupportsDownLoad = bP7;	
				bCanConnect = bP8;
				bDLHasBinaryCommands = bP9;
			}
			#endregion
		}


		/// <summary>
		/// WriteIfDifferent lets an implementation skip a write when the hardware already holds
		/// that value.
		/// </summary>
		public enum CommandAction { WriteAlways = 0, WriteIfDifferent = 1 };
		#endregion
		
		#region Public data
		/// <summary>
		/// Filled once from the constructor argument. Being a struct, GetCapabilities returns a
		/// copy.
		/// </summary>
		public Capabilities m_caps;
		#endregion
		
		#region Constructor
		public ControlBase(Capabilities caps)
		{
			m_caps= caps;
		}
		#endregion
		
		#region Utility functions
		public Capabilities GetCapabilities()
		{
			return m_caps;
		}
		#endregion
		
		#region Abstract functions
		
		public abstract bool Open();
		public abstract void Close();

		/// <summary>
		/// Reports the box actually found, to be compared with m_caps.nCorrectID.
		/// </summary>
		public abstract ControlType GetActualID();
		public abstract bool ReadInputs(ref bool[] abData);
		public abstract bool SetOutputs(bool[] abData, CommandAction nAction);
		public abstract bool SetMotors(short[] anPower, CommandAction nAction);
		public abstract bool ReadAllAnalogues(ref float[] afAnalogue);
		public abstract bool SetCalibrations();
		/// <summary>
		/// Gives the display range and precision of one sensor channel: nNdp is decimal places and
		/// fStep the increment.
		/// </summary>
		public abstract void GetCalDetails(int nChan, out string strName, out string strUnits, 
			out float fMin, out float fMax, out int nNdp, out float fStep);		
		public abstract void GetSensorLabels(ref String []astrLabels);
		#endregion
	}
}
