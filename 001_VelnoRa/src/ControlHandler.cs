using System;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using JalreNex;

namespace VelnoRa
{
	/*
	Manages the interfacing to the behavioural hardware. Wraps the generic ControlBase
	protocol. This does all the interfacing to the serial port or other comms device.
	This encapsulates all current possible hardware.
	NOTE: Currently it works itself out the first time, but it might be better for
	the calling application to do this.
	*/
	public class ControlHandler 
	{
		/// <summary>
		/// Values index m_astrPossibleInterfaceMSLU and m_anPossibleInterfaceOptions, so all three
		/// must keep the same order and length.
		/// </summary>
		public enum InterfaceTypes {SimInterface8=0, SimInterface16, SimInterface32, FlowGo, Solo18, Solo28, ContactController, ContactControllerPlus}
		public enum PortType {ComPort=0, USBPort};
		public enum ShowDialogue{ShowAlways=0, ShowIfProblem};

		//List of other stuff
		private String m_strMod;
		//Contains which are desired
		InterfaceTypes[] m_anDesiredInterfaces;
		#region Registry stuff
		private InterfaceTypes m_nRegCopyInterface;
		private PortType m_nRegCopyPortType;
		private string	m_strRegCopyComPort;
		private bool m_bShowIFAtStart;
		private	bool	m_bShowDialogue;
		private string m_strAppStartupPath;
		#endregion
		
		//Used to keep the order of InterfaceTypes, DialogInterface.PortOptions and
		//the MS Dictionary strings in this module consitent		
		private String[] m_astrPossibleInterfaceMSLU = 
		{
			"C_CH_SIMINT8",
			"C_CH_SIMINT16",
			"C_CH_SIMINT32",
			"C_CH_FLOWGO",
			"C_CH_SOLO18",
			"C_CH_SOLO28",
			"C_CH_CC",
			"C_CH_CCP"
		};

		private DialogInterface.PortOptions[] m_anPossibleInterfaceOptions =
		{
			DialogInterface.PortOptions.NoPort,		//Sim interface 8
			DialogInterface.PortOptions.NoPort,		//Sim Interface 16
			DialogInterface.PortOptions.NoPort,		//Sim Interface 32
			DialogInterface.PortOptions.ShowComPort | DialogInterface.PortOptions.ShowUSB,		//Flow Go V3 experimental
			DialogInterface.PortOptions.ShowComPort | DialogInterface.PortOptions.ShowUSB,		//Solo 18
			DialogInterface.PortOptions.ShowComPort | DialogInterface.PortOptions.ShowUSB,		//Solo 28
			DialogInterface.PortOptions.ShowComPort,		//ContactController
			DialogInterface.PortOptions.ShowComPort		//ContactControllerPlus
		};


		public ControlHandler(String strModifier, String strAppStartupPath, InterfaceTypes[] anDesiredInterfaces)
		{
			// The first entry is the fallback interface, so at least one is needed.
			if (anDesiredInterfaces.Length == 0)
			{
				throw new Exception("Programming Error. No interfaces specified");
			}

			m_strAppStartupPath = strAppStartupPath;
			m_anDesiredInterfaces = anDesiredInterfaces;

			m_strMod = strModifier;	

			m_bShowDialogue = false;

			//set interface type
			String value = AppDataStore.Get("Interface" + m_strMod);
			try 
			{
				// An unknown or unlisted stored interface falls back to the first desired one and
				// forces the dialog. A null value from the store makes Enum.Parse throw
				// ArgumentNullException, which this catch also handles.
				m_nRegCopyInterface = (InterfaceTypes) Enum.Parse(typeof(InterfaceTypes), value, true);
				//If desired interface is not in list, this will 
				//throw an exception - sends to the catch block
				if (Array.IndexOf(m_anDesiredInterfaces, m_nRegCopyInterface) < 0)
				{
					throw new ArgumentException();
				}
			} 
			catch (ArgumentException)
			{
				m_nRegCopyInterface = m_anDesiredInterfaces[0];
				m_bShowDialogue = true;
			}

			//set com port
			m_strRegCopyComPort = AppDataStore.Get("ComPort" + m_strMod);
			if (m_strRegCopyComPort == null)
			{
				m_strRegCopyComPort = "";
				m_bShowDialogue = true;			
			}			
		
			//set port type
			value = AppDataStore.Get("PortType" + m_strMod);
			try 
			{
				// A missing or unreadable port type defaults to USB and forces the dialog.
				m_nRegCopyPortType = (PortType) Enum.Parse(typeof(PortType), value, true);
			} 
			catch (ArgumentException)
			{
				m_nRegCopyPortType = PortType.USBPort;
				m_bShowDialogue = true;
			}
		
			//Should it be shown next time?
			m_bShowIFAtStart = false;
			value = AppDataStore.Get("ShowIFAtStart" + m_strMod);			
			if (value != null)
			{
				// A stored "Yes" (any case) means the dialog shows on every start.
				if (String.Compare(value, "Yes", true) == 0)
				{
					m_bShowIFAtStart = true;
				}
			}
		}

		public DialogResult SelectInterface(ShowDialogue eSD)
		{
            DialogResult res = System.Windows.Forms.DialogResult.OK;
			String strValue;
			ArrayList devList = new ArrayList();

			IntPtr hDevInfo;
			Win32.SP_DEVINFO_DATA DeviceInfoData;
			hDevInfo = Win32.SetupDiGetClassDevs(ref Win32.GUID_DEVCLASS_PORT, IntPtr.Zero, IntPtr.Zero, Win32.DIGCF_PRESENT);
			DeviceInfoData = new Win32.SP_DEVINFO_DATA();
			DeviceInfoData.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32.SP_DEVINFO_DATA));
			int i = 0;
			StringBuilder szBuffer = new StringBuilder(256);

			//
			// Enumerate all devices and collect all the COM port numbers
			//
			while (Win32.SetupDiEnumDeviceInfo(hDevInfo, i++, ref DeviceInfoData))
			{
				IntPtr hDeviceRegistryKey = Win32.SetupDiOpenDevRegKey(hDevInfo, ref DeviceInfoData, Win32.DICS_FLAG_GLOBAL, 0, Win32.DIREG_DEV, 1);
				// -1 is INVALID_HANDLE_VALUE: there is no registry key for this device, so skip
				// it.
				if (hDeviceRegistryKey == new IntPtr(-1))
				{
					continue;
				}

				uint dwType = 0;
				// Reset for every device, because RegQueryValueEx overwrites it with the bytes
				// returned.
				int nSize = 256;
				if (Win32.RegQueryValueEx(hDeviceRegistryKey, "PortName", 0, ref dwType, szBuffer, ref nSize) != 0)
				{
					Win32.RegCloseKey(hDeviceRegistryKey);
					continue;
				}
				Win32.RegCloseKey(hDeviceRegistryKey);
				strValue = szBuffer.ToString();
				// Only ports named COMn are kept; ComPortHolder.CompareTo relies on that prefix to
				// sort.
				if (!strValue.StartsWith("COM"))
				{
					continue;
				}
				
				ComPortHolder cph = new ComPortHolder();

				cph.DeviceName = @"\\.\" + strValue;

				int nProperty = 0;
				int nPropertyLen = 0;

				if(!Win32.SetupDiGetDeviceRegistryProperty (hDevInfo, ref  DeviceInfoData, Win32.SPDRP_FRIENDLYNAME/* Device description */, 
					ref nProperty, szBuffer, 256, ref nPropertyLen))
				{
					// If there is no friendly name, the entry shows as an empty string rather than
					// as text left over from PortName.
					szBuffer.Length =0;
				}

				cph.FriendlyName = szBuffer.ToString();

				devList.Add(cph);
			}

			//Clean up house			
			Win32.SetupDiDestroyDeviceInfoList(hDevInfo);
			
			//
			// If no ports are available, fake the existance of a com1 port.
			//
			if(devList.Count == 0)
			{
				// With no ports, COM1 is listed so that the dialog and the index into devList
				// always have at least one entry.
				ComPortHolder cph = new ComPortHolder();
				cph.FriendlyName = @"(COM1)";
				cph.DeviceName = @"\\.\COM1";
				devList.Add(cph);
			}

			// Sorts by port number, so COM2 comes before COM10.
			devList.Sort();

			int nPortSelection;
			//Now lets see if the selected com port is available, C-Level here
			//Find the current port
			int p;
			nPortSelection = 0;	//Default assumption
			for(p = 0; p < devList.Count; p++)
			{
				if (m_strRegCopyComPort == ((ComPortHolder)devList[p]).DeviceName)
				{
					break;
				}
				nPortSelection++;
			}

			//If the port is not in here, we need to do something about it...
			if (nPortSelection >= devList.Count)
			{
				m_bShowDialogue = true;
				nPortSelection = 0;
			}
			
			//If the option isn't offered, show the dialogue now
			int nType = (int)m_anPossibleInterfaceOptions[(int)m_nRegCopyInterface];
			// A stored USB choice for an interface that offers only a COM port is changed to COM
			// and the dialog is forced.
			if (nType != (int)DialogInterface.PortOptions.NoPort  && 
				((nType & (int)DialogInterface.PortOptions.ShowUSB) == 0 ) &&
				m_nRegCopyPortType == PortType.USBPort)
			{
				m_bShowDialogue = true;
				m_nRegCopyPortType = PortType.ComPort;
			}

			//Now do dialogue if needed; m_bShowDialogue marks a configuration problem only
			if (eSD == ShowDialogue.ShowAlways || m_bShowDialogue || m_bShowIFAtStart)
			{
				DialogInterface dlg = new DialogInterface();

				//Populate the controls
				foreach(InterfaceTypes it in m_anDesiredInterfaces)
				{
					dlg.AddInterfaceList(MT.LU(m_astrPossibleInterfaceMSLU[(int)it]), 
						m_anPossibleInterfaceOptions[(int)it]);
				}
				// The dialog lists only the desired interfaces, so its index is a position in
				// m_anDesiredInterfaces, not an InterfaceTypes value.
				dlg.InterfaceSelection = Array.IndexOf(m_anDesiredInterfaces, m_nRegCopyInterface);
			
				foreach(ComPortHolder cph in devList)
				{
					dlg.AddComPortList(cph.FriendlyName);
				}
				dlg.ComPortSelection = nPortSelection;

				//Selection is just the value of the enum
				if (m_nRegCopyPortType == PortType.ComPort)
				{
					// The radio index matches the PortType values: 0 is COM, 1 is USB.
					dlg.PortSelection = 0;
				}
				else
				{
					dlg.PortSelection = 1;
				}

				//populate the checkbox
				dlg.bShowIFAtStartup = m_bShowIFAtStart;

				//Now actually show the dialogue, and collect info
				res = dlg.ShowDialog();

				// When the dialog was forced by a problem, the values are saved even if it was
				// cancelled, so settings stay consistent.
				if (res == DialogResult.OK || m_bShowDialogue)
				{
                    m_nRegCopyInterface = m_anDesiredInterfaces[dlg.InterfaceSelection];
					AppDataStore.Set("Interface" + m_strMod, m_nRegCopyInterface.ToString());
                                    
					ComPortHolder cph = (ComPortHolder)devList[dlg.ComPortSelection];
					m_strRegCopyComPort = cph.DeviceName;
					AppDataStore.Set("ComPort" + m_strMod, m_strRegCopyComPort);
                        
					if (dlg.PortSelection == (int)PortType.ComPort)
					{
						m_nRegCopyPortType = PortType.ComPort;
					}
					else
					{
						m_nRegCopyPortType = PortType.USBPort;
					}
					AppDataStore.Set("PortType" + m_strMod, m_nRegCopyPortType.ToString());
                    
					if (!dlg.bShowIFAtStartup)
					{
						strValue = "No";
						m_bShowIFAtStart = false;
					}
					else 
					{
						strValue = "Yes";
						m_bShowIFAtStart = true;
					}

                        
					AppDataStore.Set("ShowIFAtStart" +  m_strMod, strValue);
				}
				dlg.Dispose();
			}			
			return res;
		}

		/* 
		This is the rather messy interface to the actual control interface. It sorts
		out which to launch based on the parameters. The details of which are in
		the registry.
		*/	
		public ControlBase NewInterface()
		{
			PortType pt;

			if (m_nRegCopyPortType == PortType.ComPort)
			{
				pt = PortType.ComPort;
			}
			else
			{
				pt = PortType.USBPort;
			}

			// The simulated types ignore the port settings. Any other value gives null.
			switch(m_nRegCopyInterface)
			{
				case InterfaceTypes.FlowGo:
					return new ControlFlowGo(m_strRegCopyComPort, pt);
				case InterfaceTypes.Solo18:
					return new ControlSolo18(m_strRegCopyComPort, pt);
				case InterfaceTypes.Solo28:
					return new ControlSolo28(m_strRegCopyComPort, pt);
				case InterfaceTypes.ContactController:
					return new ControlContact(m_strRegCopyComPort, pt);
				case InterfaceTypes.ContactControllerPlus:
					return new ControlContactPlus(m_strRegCopyComPort, pt);
				case InterfaceTypes.SimInterface8:
					return new ControlSimInterface8();
				case InterfaceTypes.SimInterface16:
					return new ControlSimInterface16();
				case InterfaceTypes.SimInterface32:
					return new ControlSimInterface32();
				default:
					return(null);
			}
		}

		/// <summary>
		/// Always builds a FlowGo on the stored port, whatever interface is selected.
		/// </summary>
		public ControlBase NewTestConnectedInterface()
		{
			PortType pt;

			if (m_nRegCopyPortType == PortType.ComPort)
			{
				pt = PortType.ComPort;
			}
			else
			{
				pt = PortType.USBPort;
			}

			return( new ControlFlowGo(m_strRegCopyComPort, pt));
		}

	}

	/* This class makes the sorting of the comm ports into a user friendly ordering
	possible */
	public class ComPortHolder : IComparable
	{
		private String m_strFriendlyName;
		private String m_strDeviceName;

		/// <summary>
		/// Compares by the number after "COM" in DeviceName, for example "\\.\COM3" gives 3. Any
		/// name without a parseable number throws ArgumentException, and so does comparing with a
		/// different type.
		/// </summary>
		public int CompareTo(Object obj)
		{
			if (obj is ComPortHolder)
			{
				ComPortHolder x = (ComPortHolder) obj;
				int npos;
				String val;
				int n1,n2;
				//We must convert the strings to integers to compare sensibly
				try
				{
					npos = m_strDeviceName.IndexOf("COM");
					val = m_strDeviceName.Substring(npos+3);
					n1 = int.Parse(val);

					npos = x.m_strDeviceName.IndexOf("COM");
					val = x.m_strDeviceName.Substring(npos+3);
					n2 = int.Parse(val);					
				}
				catch
				{
					throw new ArgumentException("Invalid comparison data");
				}

				return(n1.CompareTo(n2));
			}
			throw new ArgumentException("Object is not a ComPortHolder");
		}
		public String FriendlyName
		{
			get {return m_strFriendlyName;}
			set {m_strFriendlyName = value;}
		}
		public String DeviceName
		{
			get {return m_strDeviceName;}
			set {m_strDeviceName = value;}
		}
	}
}
