/*
 * Base for simulated interfaces with no device attached. It keeps one calibration type per sensor,
 * which starts as Percent and can be changed by the user through a sensor dialog. GetCalDetails
 * and GetSensorLabels turn each stored type into a localized name, units and range. Open, Close
 * and all input, output, motor and analogue calls throw, and GetActualID reports NoInterface.
 */
using System;
using JalreNex;

namespace VelnoRa
{
	public class ControlSimInterfaceBase : ControlBase
	{		
		public ControlSimInterfaceBase(Capabilities caps) : base(caps) 
		{
			// The array length comes from the capabilities, so ControlSimInterface32 gets 16
			// entries, all set to Percent.
			m_anCalType = new CalTypes[m_caps.nNumSensors];
			for(int i = 0; i < m_anCalType.Length; i++)
			{
				m_anCalType[i] = CalTypes.Percent;
			}
		}
		#region Overridden functions		
		public override bool Open()
		{
			throw new Exception("This should not be called");
		}
		public override void Close()
		{
			throw new Exception("This should not be called");
		}

		public override ControlType GetActualID()
		{
			return ControlType.NoInterface;
		}
		public override bool ReadInputs(ref bool[] abData)
		{
			throw new Exception("This should not be called");			
		}
		public override bool SetOutputs(bool[] abData, CommandAction nAction)
		{
			throw new Exception("This should not be called");			
		}
		public override bool SetMotors(short[] anPower, CommandAction nAction)
		{
			throw new Exception("This should not be called");			
		}
		public override bool ReadAllAnalogues(ref float[] afAnalogue)
		{
			throw new Exception("This should not be called");			
		}
		public override bool SetCalibrations()
		{
			// The order must match the CalTypes values, Voltage through Rotation, because the
			// dialog works with indexes into this list and they are cast straight back to
			// CalTypes.
			String []astrPossTypes = {MT.LU("SENS_VOLT"), MT.LU("SENS_PER"), 
										 MT.LU("SENS_TEMP"), MT.LU("SENS_LIGHT"),
										 MT.LU("SENS_ROT")};
			int []anTypes = new int[m_anCalType.Length];

			//convert data to object
			for(int i = 0; i < m_anCalType.Length; i++)
			{
				anTypes[i] = (int)m_anCalType[i];
			}			

			DialogSetSensors dlg = new DialogSetSensors(astrPossTypes, anTypes);

			// On cancel, m_anCalType stays unchanged and the method returns false.
			if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;

			//get back data from object
			dlg.GetNewSensors(out anTypes);

			//Number to transfer across is minimum of sim interface & available sensors
			for(int i = 0; i < Math.Min(m_anCalType.Length, anTypes.Length); i++)
			{
				// Only the first min(sensor count, returned count) entries are copied. With 16
				// sensors and 10 returned values, entries 10 to 15 keep their old types.
				m_anCalType[i] = (CalTypes)anTypes[i];
			}
			return true;
		}
 		public override void GetCalDetails(int nChan, out string strName, out string strUnits, 
			out float fMin, out float fMax, out int nNdp, out float fStep)
		{
			// Only the upper bound is checked here; a negative nChan fails on the array index
			// below with IndexOutOfRangeException.
			if (nChan >= m_anCalType.Length) throw new Exception("Program bug. The channel is greater than the number of sensors");

			switch(m_anCalType[nChan])
			{
				case CalTypes.Percent:
					strName = MT.LU("SENS_PER");
					strUnits = MT.LU("SENS_PER_UNIT");
					fMin = 0.0f; fMax = 100.0f; nNdp = 0; fStep = 1.0f;
					break;
				case CalTypes.Light:
					strName = MT.LU("SENS_LIGHT");
					strUnits = MT.LU("SENS_LIGHTUNIT");
					fMin = 0.0f; fMax = 100.0f; nNdp = 0; fStep = 1.0f;
					break;
				case CalTypes.Temperature:
					strName = MT.LU("SENS_TEMP");
					strUnits = MT.LU("SENS_TEMP_UNIT");
					fMin = -10f; fMax = 110.0f; nNdp = 0; fStep = 1.0f;
					break;
				case CalTypes.Rotation:
					strName = MT.LU("SENS_ROT");
					strUnits = MT.LU("SENS_ROT_UNIT");
					fMin = 0.0f; fMax = 360.0f; nNdp = 0; fStep = 1.0f;
					break;
				// Voltage falls through to this branch, and so does any integer cast to CalTypes
				// outside the named values: range 0 to 2.55, two decimals, step 0.01.
				default:
					strName = MT.LU("SENS_VOLT");
					strUnits = MT.LU("SENS_VOLT_UNIT");
					fMin = 0f; fMax = 2.55f; nNdp = 2; fStep = 0.01f;
					break;
			}
		}		
		public override void GetSensorLabels(ref String []astrLabels)
		{
			// Entries of astrLabels beyond the sensor count are left as they were.
			for(int i = 0; i < Math.Min(m_anCalType.Length, astrLabels.Length); i++)
			{
				switch (m_anCalType[i])
				{
					case CalTypes.Percent:
						astrLabels[i] = MT.LU("SENS_PER");
						break;
					case CalTypes.Light:
						astrLabels[i] = MT.LU("SENS_LIGHT");
						break;
					case CalTypes.Temperature:
						astrLabels[i] = MT.LU("SENS_TEMP");
						break;
					case CalTypes.Rotation:
						astrLabels[i] = MT.LU("SENS_ROT");
						break;
					default:
						astrLabels[i] = MT.LU("SENS_VOLT");
						break;
				}
			}
		}
		#endregion
		#region Other private data
		protected enum CalTypes { Voltage=0, Percent, Temperature, Light, Rotation }
		/// <summary>
		/// Written by the constructor and SetCalibrations, and read by GetCalDetails and
		/// GetSensorLabels.
		/// </summary>
		protected CalTypes[] m_anCalType;
		#endregion
	}
}
