/*
 * STAND-IN for the control boxes' link: the link half of VelnoRa.ControlDHGProtocol. The boxes are
 * devices not attached here and their wire protocol is not in these files. This half opens the
 * named serial port (System.IO.Ports.SerialPort) and takes the first byte the box sends within half
 * a second as its ID (a ControlBase.ControlType value); when no box answers, Open closes the port
 * and reports failure. With no protocol to speak, every read, write and download reports failure,
 * which the program treats as a comms error. The port type is not looked at: a box on USB is
 * opened as the serial port it shows as.
 */
using System;
using System.IO.Ports;

namespace VelnoRa
{
	public partial class ControlDHGProtocol
	{
		#region Link data
		private SerialPort	m_port;
		private ControlType	m_nActualID;
		#endregion

		#region Overridden functions
		public override bool Open()
		{
			try
			{
				// SerialPort does not take the \\.\ prefix that ControlHandler keeps.
				m_port = new SerialPort(m_strPort.Replace(@"\\.\", ""));
				m_port.ReadTimeout = 500;
				m_port.Open();
				m_nActualID = (ControlType)m_port.ReadByte();
				return true;
			}
			catch (Exception)
			{
				Close();
				return false;
			}
		}
		public override void Close()
		{
			if (m_port != null)
			{
				m_port.Close();
				m_port = null;
			}
		}
		public override ControlType GetActualID()
		{
			return m_nActualID;
		}
		public override bool ReadInputs(ref bool[] abData)
		{
			return false;
		}
		public override bool SetOutputs(bool[] abData, CommandAction nAction)
		{
			return false;
		}
		public override bool SetMotors(short[] anPower, CommandAction nAction)
		{
			return false;
		}
		public override bool ReadAllAnalogues(ref float[] afAnalogue)
		{
			return false;
		}
		#endregion

		#region Download
		/// <summary>
		/// Sends a compiled program's bytes to the box; true when the box took it.
		/// </summary>
		public bool DownLoad(byte[] abProgram)
		{
			return false;
		}
		#endregion
	}
}
