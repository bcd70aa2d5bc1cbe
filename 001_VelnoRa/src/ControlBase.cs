/*
 * Abstract base for every hardware control interface: a subclass passes its fixed Capabilities to
 * the constructor, and the base keeps them in m_caps and returns them from GetCapabilities. Each
 * subclass implements opening and closing the device, reading digital inputs and analogue
 * channels, driving outputs and motors, and describing sensor calibration per channel.
 */
using System;

namespace VelnoRa
{
	public abstract class ControlBase
	{
		#region Type definitions
		public enum ControlType { NoInterface=0x00, Contact=0x01, Solo18=0x20, Solo28=0x28, FlowGo=0x40, ContactPlus = 0x80, Unknown=0xff }
		
		/// <summary>
		/// Capabilities is a struct, so GetCapabilities and every assignment hand out a copy;
		/// changing a copy leaves m_caps unchanged.
		/// </summary>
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
			public Capabilities(string strNameIn, int nInputs, int nOutputs, int nMotors, 
				int nSensors, ControlType nID, bool bDownLoad, bool bConnect, bool bBinaryCommands)
			{
				strName = strNameIn;
				nNumInputs = nInputs;
				nNumOutputs = nOutputs;
				nNumMotors = nMotors;
				nNumSensors = nSensors;
				nCorrectID = nID;
				bSupportsDownLoad = bDownLoad;	
				bCanConnect = bConnect;
				bDLHasBinaryCommands = bBinaryCommands;
			}
			#endregion
		}


		public enum CommandAction { WriteAlways = 0, WriteIfDifferent = 1 };
		#endregion
		
		#region Public data
		/// <summary>
		/// Subclass constructors read this right after base construction; ControlSimInterfaceBase
		/// sizes its calibration array from nNumSensors.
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

		public abstract ControlType GetActualID();
		public abstract bool ReadInputs(ref bool[] abData);
		/// <summary>
		/// SetOutputs and SetMotors take a CommandAction that says whether to write every value or
		/// only changed ones.
		/// </summary>
		public abstract bool SetOutputs(bool[] abData, CommandAction nAction);
		public abstract bool SetMotors(short[] anPower, CommandAction nAction);
		public abstract bool ReadAllAnalogues(ref float[] afAnalogue);
		public abstract bool SetCalibrations();
		public abstract void GetCalDetails(int nChan, out string strName, out string strUnits, 
			out float fMin, out float fMax, out int nNdp, out float fStep);		
		public abstract void GetSensorLabels(ref String []astrLabels);
		#endregion
	}
}
