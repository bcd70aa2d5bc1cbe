using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Go;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Ace window reading a simulation's properties from its movie (through the Flash
	/// stand-in, which sends the movie's lines as FSCommand), and the I/O panel's on/off box.
	/// </summary>
	public class AceTests
	{
		/// <summary>
		/// Loads the movie and runs the message loop until PropertiesRead reports success or
		/// failure (failure comes from the one-second timer); null if neither came.
		/// </summary>
		private static bool? Load(Form_FlashHolder form, string strFile)
		{
			bool? bResult = null;
			form.PropertiesRead += (s, e) => { bResult = e.bP12; };
			form.LoadAce(strFile);
			DateTime dtStart = DateTime.Now;
			while (bResult == null && (DateTime.Now - dtStart).TotalSeconds < 5)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return bResult;
		}

		private static void AssertCal(Form_FlashHolder form, int nChan, string strName, float fMax)
		{
			string strN, strUnits;
			float fMin, fMaxGot, fStep;
			int nNdp;
			form.GetCalDetails(nChan, out strN, out strUnits, out fMin, out fMaxGot, out nNdp, out fStep);
			Assert.Equal(strName, strN);
			Assert.Equal(fMax, fMaxGot);
		}

		[Fact]
		public void DemoMovie_SizesIOAndGivesLabelsAndCalibration()
		{
			DS.m_ioAce = null;
			using (Form_FlashHolder form = new Form_FlashHolder(false))
			{
				// The file MainFrame loads in demo mode, as the build ships it.
				Assert.True(Load(form, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ace", "DemoAce.swf")));
				Assert.Equal(new Size(640, 480), form.ClientSize);
				Assert.Equal(4, DS.m_ioAce.abIn.Length);
				Assert.Equal(4, DS.m_ioAce.abOut.Length);
				Assert.Equal(2, DS.m_ioAce.afSensor.Length);
				Assert.Equal(1, DS.m_ioAce.anMotor.Length);
				Assert.True(DS.m_ioAce.bInGroupChanged && DS.m_ioAce.bOutGroupChanged);
				Assert.True(form.AceCoExist);

				// Labels go to the channel the movie numbers from 1; slots it leaves out are untouched.
				string[] astrIn = new string[5];
				astrIn[4] = "kept";
				form.GetInputLabels(ref astrIn);
				Assert.Equal(new string[] { "Start button", "Stop button", "Tank full", "Tank empty", "kept" }, astrIn);
				string[] astrMotors = new string[1];
				form.GetMotorLabels(ref astrMotors);
				Assert.Equal("Pump", astrMotors[0]);
				// An array shorter than the channel count is a program bug.
				string[] astrShort = new string[3];
				Assert.Throws<Exception>(() => form.GetOutputLabels(ref astrShort));

				// Sensor 0 is calibrated by the movie; sensor 1 takes the 0-100 percent default.
				AssertCal(form, 0, "Temperature", 50);
				AssertCal(form, 1, "Percent", 100);
				form.UnLoadAce();
			}
		}

		[Fact]
		public void MalformedCommands_AreDroppedOrClamped()
		{
			string strFile = Path.GetTempFileName();
			File.WriteAllLines(strFile, new string[] {
				"NumInputs,two",						// unparsable count becomes 0
				"NumSensors,1",
				"NumMotors,1",
				"SensorCalibration1,Temp C 0 50 1",		// five fields: dropped
				"SensorCalibration1,Temp C low 50 1 0.5",	// not a number: dropped
				"EndOfProperties",
				"requestInput1,1",						// no input 1 now: ignored
				"requestSensor1,120",					// clamped to the default maximum
				"requestMotor1,40000",					// outside Int16: ignored
				"requestMotor,50" });					// no channel number: ignored
			try
			{
				using (Form_FlashHolder form = new Form_FlashHolder(false))
				{
					Assert.True(Load(form, strFile));
					Assert.Empty(DS.m_ioAce.abIn);
					AssertCal(form, 0, "Percent", 100);
					Assert.Equal(100.0f, DS.m_ioAce.afSensor[0]);
					Assert.Equal(0, DS.m_ioAce.anMotor[0]);
					form.UnLoadAce();
				}
			}
			finally
			{
				File.Delete(strFile);
			}
		}

		[Fact]
		public void BMCheckBox_ClickTogglesAndOnlyAChangeIsRaised()
		{
			using (BMCheckBox cb = new BMCheckBox(BMCheckBox.Colour.Green))
			{
				int nRaised = 0;
				cb.CheckedChanged += (s, e) => { nRaised++; };
				cb.Checked = false;
				Assert.Equal(0, nRaised);
				typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(cb, new object[] { EventArgs.Empty });
				Assert.True(cb.Checked);
				Assert.Equal(1, nRaised);
			}
		}
	}
}
