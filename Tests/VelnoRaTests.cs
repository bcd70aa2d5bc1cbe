/*
 * Tests how ControlHandler picks an interface from the choice kept in AppDataStore, how
 * DialogInterface enables port buttons, and how the simulated boxes report capabilities,
 * calibrations and sensor labels. Each test writes the stored keys with suffix "0" through Store,
 * matching the id "0" passed to ControlHandler. Dialogs are answered by callbacks registered with
 * JalreNexTests.WhenShown, so no user input is needed. xUnit builds a new instance per test, so
 * the constructor's set-up runs before each one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JalreNex;
using VelnoRa;
using Xunit;

namespace Tests
{
	public class VelnoRaTests
	{
		static readonly ControlHandler.InterfaceTypes[] s_anSims = { ControlHandler.InterfaceTypes.SimInterface8, ControlHandler.InterfaceTypes.SimInterface16 };

		public VelnoRaTests()
		{
			// Pairs of key then text; the texts are the sensor names later read back as labels and
			// calibration names.
			MT.InitialiseMessageStringsFromProgram(new string[] { "SENS_PER", "Percent", "SENS_TEMP", "Temperature", "SENS_ROT", "Rotation" });
			AppDataStore.SetLocation("HKEY_CURRENT_USER\\Software\\GoTests\\VelnoRa");
		}

		/// <summary>
		/// Writes the four settings that ControlHandler "0" reads, so each test starts from a known
		/// stored choice.
		/// </summary>
		static void Store(string strInterface, string strPortType, string strShow)
		{
			AppDataStore.Set("Interface0", strInterface);
			AppDataStore.Set("ComPort0", @"\\.\COM1");
			AppDataStore.Set("PortType0", strPortType);
			AppDataStore.Set("ShowIFAtStart0", strShow);
		}

		[Fact]
		public void StoredChoiceIsRestoredWithoutDialog()
		{
			Store("ContactController", "ComPort", "No");
			bool bShown = false;
			ControlHandler ch = new ControlHandler("0", "", new[] { ControlHandler.InterfaceTypes.SimInterface8, ControlHandler.InterfaceTypes.ContactController });

			// The callback would cancel the dialog, so an OK result together with bShown staying
			// false shows that the stored ContactController was accepted without asking.
			using (JalreNexTests.WhenShown<DialogInterface>(d => { bShown = true; d.DialogResult = DialogResult.Cancel; }))
				Assert.Equal(DialogResult.OK, ch.SelectInterface(ControlHandler.ShowDialogue.ShowIfProblem));
			Assert.False(bShown);
			ControlBase cb = ch.NewInterface();
			Assert.IsType<ControlContact>(cb);
			ControlBase.Capabilities caps = cb.GetCapabilities();
			// Compares all eight capability fields at once, in the order listed in the second
			// array.
			Assert.Equal(new object[] { 8, 8, 4, 4, ControlBase.ControlType.Contact, true, true, false },
				new object[] { caps.nNumInputs, caps.nNumOutputs, caps.nNumMotors, caps.nNumSensors, caps.nCorrectID, caps.bSupportsDownLoad, caps.bCanConnect, caps.bDLHasBinaryCommands });
		}

		[Fact]
		public void UnlistedStoredInterfaceShowsDialogAndStoresChoice()
		{
			Store("Solo28", "ComPort", "No");
			int nFirst = -1;
			JalreNexTests.WhenShown<DialogInterface>(d => { nFirst = d.InterfaceSelection; d.InterfaceSelection = 1; d.bShowIFAtStartup = true; d.DialogResult = DialogResult.OK; });
			ControlHandler ch = new ControlHandler("0", "", s_anSims);

			Assert.Equal(DialogResult.OK, ch.SelectInterface(ControlHandler.ShowDialogue.ShowIfProblem));
			// "Solo28" is not in s_anSims, so the dialog is shown, and it opens on the first
			// entry, index 0.
			Assert.Equal(0, nFirst);
			// Selection 1 is the second entry of s_anSims, which is SimInterface16; the choice and
			// the "show at start" flag are then written back to the store.
			Assert.IsType<ControlSimInterface16>(ch.NewInterface());
			Assert.Equal("SimInterface16", AppDataStore.Get("Interface0"));
			Assert.Equal("Yes", AppDataStore.Get("ShowIFAtStart0"));

			// "show at start" brings the dialog back on the next start; changes cancelled there are not stored
			bool bShown = false;
			JalreNexTests.WhenShown<DialogInterface>(d => { bShown = true; d.InterfaceSelection = 0; d.bShowIFAtStartup = false; d.DialogResult = DialogResult.Cancel; });
			// ShowIFAtStart0 is now "Yes", so the dialog appears even though the stored interface
			// is valid.
			new ControlHandler("0", "", s_anSims).SelectInterface(ControlHandler.ShowDialogue.ShowIfProblem);
			Assert.True(bShown);
			Assert.Equal("SimInterface16", AppDataStore.Get("Interface0"));
			Assert.Equal("Yes", AppDataStore.Get("ShowIFAtStart0"));
		}

		[Fact]
		public void ForcedDialogCancelledStillSavesUsbTurnedToCom()
		{
			Store("ContactController", "USBPort", "No");
			int nPort = -1;
			JalreNexTests.WhenShown<DialogInterface>(d => { nPort = d.PortSelection; d.DialogResult = DialogResult.Cancel; });
			ControlHandler ch = new ControlHandler("0", "", new[] { ControlHandler.InterfaceTypes.SimInterface8, ControlHandler.InterfaceTypes.ContactController });

			// The stored USB port on ContactController shows the dialog even with ShowIfProblem,
			// and the Cancel is passed back.
			Assert.Equal(DialogResult.Cancel, ch.SelectInterface(ControlHandler.ShowDialogue.ShowIfProblem));
			Assert.Equal(0, nPort);
			// PortType0 is rewritten to ComPort although the dialog was cancelled.
			Assert.Equal("ComPort", AppDataStore.Get("PortType0"));
			Assert.Equal("No", AppDataStore.Get("ShowIFAtStart0"));
		}

		[Fact]
		public void PickingAnInterfaceEnablesOnlyItsPorts()
		{
			DialogInterface dlg = new DialogInterface();
			dlg.AddInterfaceList("sim", DialogInterface.PortOptions.NoPort);
			dlg.AddInterfaceList("com", DialogInterface.PortOptions.ShowComPort);
			dlg.AddInterfaceList("both", DialogInterface.PortOptions.ShowComPort | DialogInterface.PortOptions.ShowUSB);
			dlg.PortSelection = 1;
			// Joins the Enabled flag of every child of every top-level control, in collection
			// order, into a string of 1s and 0s.
			Func<string> fnEnabled = () =>
			{
				string str = "";
				foreach (Control c in dlg.Controls)
					foreach (Control cc in c.Controls)
						str += cc.Enabled ? "1" : "0";
				return str;
			};

			dlg.InterfaceSelection = 0;
			Assert.Equal("000", fnEnabled());
			dlg.InterfaceSelection = 2;
			Assert.Equal("111", fnEnabled());
			// Port 1 stays selected because "both" still allows it.
			Assert.Equal(1, dlg.PortSelection);
			dlg.InterfaceSelection = 1;
			Assert.Equal("110", fnEnabled());
			// "com" disables the second port, so the selection moves back to port 0.
			Assert.Equal(0, dlg.PortSelection);
		}

		[Fact]
		public void SimBoxCapabilitiesCalibrationAndLabels()
		{
			ControlSimInterface16 sim = new ControlSimInterface16();
			ControlBase.Capabilities caps = sim.GetCapabilities();
			Assert.Equal(new object[] { 16, 16, 8, 8, ControlBase.ControlType.NoInterface, false, false },
				new object[] { caps.nNumInputs, caps.nNumOutputs, caps.nNumMotors, caps.nNumSensors, caps.nCorrectID, caps.bSupportsDownLoad, caps.bCanConnect });

			JalreNexTests.WhenShown<DialogSetSensors>(d =>
			{
				List<ComboBox> alcb = new List<ComboBox>();
				foreach (Control c in d.Controls)
					if (c is ComboBox) alcb.Add((ComboBox)c);
				// Sensor 0 becomes index 2, sensor 1 index 4, sensor 5 index 2; the others keep
				// their default, which the labels below show as Percent.
				alcb[0].SelectedIndex = 2;
				alcb[1].SelectedIndex = 4;
				alcb[5].SelectedIndex = 2;
				d.DialogResult = DialogResult.OK;
			});
			Assert.True(sim.SetCalibrations());

			string strName, strUnits; float fMin, fMax, fStep; int nNdp;
			sim.GetCalDetails(0, out strName, out strUnits, out fMin, out fMax, out nNdp, out fStep);
			Assert.Equal(new object[] { "Temperature", -10f, 110f }, new object[] { strName, fMin, fMax });
			string[] astrLabels = new string[10];
			sim.GetSensorLabels(ref astrLabels);
			// Only the eight sensors are filled, so slots 8 and 9 stay null.
			Assert.Equal(new string[] { "Temperature", "Rotation", "Percent", "Percent", "Percent", "Temperature", "Percent", "Percent", null, null }, astrLabels);
		}

		[Fact]
		public void CancelledCalibrationKeepsTypes()
		{
			ControlSimInterface8 sim = new ControlSimInterface8();
			JalreNexTests.WhenShown<DialogSetSensors>(d => d.DialogResult = DialogResult.Cancel);
			// A cancelled dialog makes SetCalibrations return false, and sensor 0 keeps its
			// Percent label.
			Assert.False(sim.SetCalibrations());
			string[] astrLabels = new string[1];
			sim.GetSensorLabels(ref astrLabels);
			Assert.Equal("Percent", astrLabels[0]);
		}

		[Fact]
		public void HandlerNeedsAnInterface()
		{
			Assert.Throws<Exception>(() => new ControlHandler("0", "", new ControlHandler.InterfaceTypes[0]));
		}

		[Fact]
		public void CalDetailsBeyondSensorsThrow()
		{
			string s; float f; int n;
			// Index 4 is past the last sensor of SimInterface8, so a plain Exception is thrown.
			Assert.Throws<Exception>(() => new ControlSimInterface8().GetCalDetails(4, out s, out s, out f, out f, out n, out f));
		}
	}
}
