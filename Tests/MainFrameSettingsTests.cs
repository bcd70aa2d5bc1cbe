/*
 * Tests MainFrame's options, level switch, Ace connection, print preview and demo refusals on the
 * frame shared through MainFrameHarness. A click that opens a dialog returns only when it closes,
 * so timers answer dialogs from inside their modal loops: WhenShown for known dialog types, and
 * MessageFrom for message boxes, whose body it reads by reflection on the library's internal
 * message box form. WithDemoMovie points the frame's Ace location at a new folder holding a chosen
 * DemoAce.swf text, then restores it and disconnects. Settings go to the harness's test registry
 * key through AppDataStore.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Go;
using JalreNex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The settings, Ace, print preview and demo jobs of the real MainFrame (see MainFrameHarness).
	/// </summary>
	[Collection("MainFrame")]
	public class MainFrameSettingsTests
	{
		private MainFrameHarness m_h;
		/// <summary>
		/// Registry key suffixes of the six colours, in the order DSColours returns them.
		/// </summary>
		private static readonly string[] ms_astrColours = { "SymbolStart", "SymbolProcedure", "SymbolNormal", "SymbolSelected", "SymbolRunning", "Line" };

		public MainFrameSettingsTests(MainFrameHarness h)
		{
			m_h = h;
		}

		#region Helpers
		private static Color[] DSColours()
		{
			return new Color[] { DS.m_colSymbolStart, DS.m_colSymbolProcedure, DS.m_colSymbolNormal, DS.m_colSymbolSelected, DS.m_colSymbolRunning, DS.m_colLine };
		}

		/// <summary>
		/// Answers the options dialog with every colour inverted, by OK or Cancel.
		/// </summary>
		private void OptionsWithInvertedColours(bool bOK)
		{
			MainFrameHarness.WhenShown<DialogOptions>(d =>
			{
				// XOR with 0xFFFFFF flips the red, green and blue bits and keeps alpha: red FF0000
				// becomes cyan 00FFFF. The array is assigned back through NewColors before OK or
				// Cancel.
				Color[] colors = d.NewColors;
				for (int n = 0; n < colors.Length; n++)
					colors[n] = Color.FromArgb(colors[n].ToArgb() ^ 0x00FFFFFF);
				d.NewColors = colors;
				(bOK ? d.AcceptButton : d.CancelButton).PerformClick();
			});
			// The click returns only after the dialog has closed.
			m_h.Menu("SOptions");
		}

		/// <summary>
		/// Runs click and returns the caption and text of the message box it shows (null if none).
		/// </summary>
		private static string[] MessageFrom(Action click, int nWaitMs)
		{
			string[] astr = null;
			// Form.Text holds only the caption, so the body comes from the form's private
			// msgbox_text field.
			FieldInfo fiText = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm").GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
					if (f.Visible && fiText.DeclaringType.IsInstanceOfType(f))
					{
						// The timer is stopped here and disposed after the wait, and only the
						// first box found is taken.
						timer.Stop();
						astr = new string[] { f.Text, (string)fiText.GetValue(f) };
						f.Close();
						return;
					}
			};
			timer.Start();
			// The click may show the box modally and return only once the tick closes it;
			// PumpUntil also covers a box shown later, and astr stays null if none comes.
			click();
			MainFrameHarness.PumpUntil(() => astr != null, nWaitMs);
			timer.Dispose();
			return astr;
		}

		/// <summary>
		/// Runs act with the demo movie read from a folder of its own holding strMovie (none if null).
		/// </summary>
		private void WithDemoMovie(string strMovie, Action act)
		{
			string strDir = Path.Combine(m_h.m_strDir, "AceTest");
			// The folder is rebuilt on each call so no earlier movie remains; with strMovie null
			// it stays empty.
			if (Directory.Exists(strDir))
				Directory.Delete(strDir, true);
			Directory.CreateDirectory(strDir);
			if (strMovie != null)
				File.WriteAllText(Path.Combine(strDir, "DemoAce.swf"), strMovie);
			// The Ace location is swapped for the test folder and restored in finally, where a
			// connection left open is also closed.
			string strSaved = m_h.m_mf.m_strOriginalAceLocation;
			m_h.m_mf.m_strOriginalAceLocation = strDir;
			try
			{
				act();
			}
			finally
			{
				m_h.m_mf.m_strOriginalAceLocation = strSaved;
				if ((bool)m_h.Field("m_bAceConnected"))
					m_h.Toolbar("AceDisconnect");
			}
		}

		private static string[] Labels(UserControl_IO uc, string strField)
		{
			Label[] alb = (Label[])typeof(UserControl_IO).GetField(strField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(uc);
			return Array.ConvertAll(alb, lb => lb.Text);
		}

		/// <summary>
		/// Opens the flowchart print preview answering the print options, and returns the pages
		/// MainFrame planned and whether the preview's print button was enabled.
		/// </summary>
		private int[] PreviewPages(DialogPrintOptions.PrintType print, DialogPrintOptions.PageType page, out bool bPrintEnabled)
		{
			// bEnabled stays true if the preview has neither a ToolBar nor a ToolStrip.
			bool bEnabled = true;
			bool bShown = false;
			// The options dialog is answered first; the preview then reports whether its first
			// toolbar button, print, is enabled.
			MainFrameHarness.WhenShown<DialogPrintOptions>(d => { d.Print = print; d.Page = page; d.AcceptButton.PerformClick(); });
			System.Windows.Forms.Timer timer = MainFrameHarness.WhenShown<PrintPreviewDialog>(p =>
			{
				bShown = true;
				foreach (Control c in p.Controls)
					if (c is ToolBar)
						bEnabled = ((ToolBar)c).Buttons[0].Enabled;
					else if (c is ToolStrip)
						bEnabled = ((ToolStrip)c).Items[0].Enabled;
				p.Close();
			});
			m_h.Menu("FPPrintPreviewFC");
			// Menu returns after both dialogs close, so this dispose matters only if the preview
			// never showed.
			timer.Dispose();
			Assert.True(bShown);
			bPrintEnabled = bEnabled;
			// Each print instruction carries the page it goes on, read through its public
			// m_nPageNumber field.
			ArrayList al = (ArrayList)m_h.Field("m_alPrintInstructions");
			int[] an = new int[al.Count];
			for (int n = 0; n < an.Length; n++)
				an[n] = (int)al[n].GetType().GetField("m_nPageNumber").GetValue(al[n]);
			return an;
		}
		#endregion

		[Fact]
		public void OptionsColoursAreUsedStoredAndReadBack()
		{
			Color[] acolBefore = DSColours();
			OptionsWithInvertedColours(true);

			Color[] acolAfter = DSColours();
			for (int n = 0; n < acolAfter.Length; n++)
			{
				// Each DS colour must now be the inverse of the one before, and its stored string
				// must parse to that colour's ARGB int.
				Assert.Equal(acolBefore[n].ToArgb() ^ 0x00FFFFFF, acolAfter[n].ToArgb());
				// as MainFrame's constructor reads them back
				string str = AppDataStore.Get("Colour_" + ms_astrColours[n]);
				Assert.Equal(acolAfter[n], Color.FromArgb(int.Parse(str)));
			}
		}

		[Fact]
		public void OptionsCancelledLeavesTheColours()
		{
			// Cancel must change neither the DS colours nor the stored strings.
			Color[] acolBefore = DSColours();
			string[] astrBefore = Array.ConvertAll(ms_astrColours, s => AppDataStore.Get("Colour_" + s));
			OptionsWithInvertedColours(false);

			Assert.Equal(acolBefore, DSColours());
			Assert.Equal(astrBefore, Array.ConvertAll(ms_astrColours, s => AppDataStore.Get("Colour_" + s)));
		}

		[Fact]
		public void LevelSwitchChangesTheMenusAndIsStored()
		{
			TabPage tpVariable = (TabPage)m_h.Field("m_tpVariable");
			// The harness stores Level 1, so the last main menu item switches 1 to 0 and then 0 to
			// 1 over the two passes.
			Assert.Equal(1, LevelOptions.Level);
			for (int nLevel = 0; nLevel < 2; nLevel++)
			{
				MenuStrip ms = m_h.m_mf.MainMenuStrip;
				ToolStripItem tsiLevel = ms.Items[ms.Items.Count - 1];
				Assert.Equal(MT.LU("MNU_LEVEL"), tsiLevel.Text);
				tsiLevel.PerformClick();
				MainFrameHarness.Pump(100);

				Assert.Equal(nLevel, LevelOptions.Level);
				Assert.Equal(nLevel.ToString(), AppDataStore.Get("Level"));
				// breakpoints and the variables tab are only for level 1
				ToolStripMenuItem[] amenu = (ToolStripMenuItem[])m_h.Field("m_amenuItems");
				// At level 0 the DUseBP entry is null and the variables tab has no parent; each
				// switch builds a new MainMenuStrip.
				Assert.Equal(nLevel > 0, amenu[(int)Enum.Parse(typeof(MainFrame).GetNestedType("MenuID", BindingFlags.NonPublic), "DUseBP")] != null);
				Assert.Equal(nLevel > 0, tpVariable.Parent != null);
				Assert.NotSame(ms, m_h.m_mf.MainMenuStrip);
			}
		}

		[Fact]
		public void AceLabelsReachTheIOPanelAndGoOnDisconnect()
		{
			UserControl_IO uc = (UserControl_IO)m_h.Field("m_ucIO");
			// With the frame's own Ace location, the connection fills the DS label arrays, and the
			// panel shows each with its channel prefix, 1) for inputs and A) for motors.
			m_h.Toolbar("AceConnect");
			Assert.True(MainFrameHarness.PumpUntil(() => (bool)m_h.Field("m_bAceConnected"), 3000));

			Assert.Equal("Start button", DS.m_astrLabelsInputs[0]);
			Assert.Equal("Alarm", DS.m_astrLabelsOutputs[3]);
			Assert.Equal("Water level", DS.m_astrLabelsSensors[1]);
			Assert.Equal("Pump", DS.m_astrLabelsMotors[0]);
			// the panel lists the channels last first
			string[] astrIn = Labels(uc, "m_albInputs");
			Assert.StartsWith("1) Start button ", astrIn[astrIn.Length - 1]);
			string[] astrMot = Labels(uc, "m_albMotors");
			Assert.StartsWith("A) Pump ", astrMot[astrMot.Length - 1]);

			// Disconnecting empties the labels, leaving the prefix and two spaces in the panel.
			m_h.Toolbar("AceDisconnect");
			MainFrameHarness.Pump(100);
			Assert.False((bool)m_h.Field("m_bAceConnected"));
			Assert.Equal("", DS.m_astrLabelsInputs[0]);
			Assert.StartsWith("1)  ", Labels(uc, "m_albInputs")[astrIn.Length - 1]);
		}

		[Fact]
		public void AceMovieMissingIsReported()
		{
			// An empty folder must give the CONACE_E3 box and no connection.
			WithDemoMovie(null, () =>
			{
				string[] astr = MessageFrom(() => m_h.Toolbar("AceConnect"), 3000);
				Assert.Equal(new string[] { MT.LU("CONACE_E3H"), MT.LU("CONACE_E3B") }, astr);
				Assert.False((bool)m_h.Field("m_bAceConnected"));
			});
		}

		[Fact]
		public void AceThatCannotCoExistMakesTheSensorsReadOnlyWhileConnected()
		{
			UserControl_IO uc = (UserControl_IO)m_h.Field("m_ucIO");
			NumericUpDown[] anud = (NumericUpDown[])typeof(UserControl_IO).GetField("m_anudSensors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(uc);
			// The movie text is read as comma-separated properties; CoExist,0 must disable the
			// sensor inputs while connected, and disconnecting must enable them again.
			WithDemoMovie("CoExist,0\nNumSensors,2\nEndOfProperties,\n", () =>
			{
				m_h.Toolbar("AceConnect");
				Assert.True(MainFrameHarness.PumpUntil(() => (bool)m_h.Field("m_bAceConnected"), 3000));
				Assert.All(anud, nud => Assert.False(nud.Enabled));
				m_h.Toolbar("AceDisconnect");
				Assert.All(anud, nud => Assert.True(nud.Enabled));
			});
		}

		[Fact]
		public void AceRequestingAMissingMovieIsDisconnectedAndReported()
		{
			// After its properties the movie asks for a movie that does not exist; the box body
			// must name the missing path under m_strSaveAceLocation, and the connection must be
			// dropped.
			WithDemoMovie("EndOfProperties,\nrequestNewAce,Missing.swf\n", () =>
			{
				string[] astr = MessageFrom(() => m_h.Toolbar("AceConnect"), 3000);
				Assert.Equal(MT.LU("CONACE_E4H"), astr[0]);
				Assert.Equal(MT.LU("CONACE_E4B") + "\n" + Path.Combine(m_h.m_mf.m_strSaveAceLocation, "Missing.swf"), astr[1]);
				Assert.False((bool)m_h.Field("m_bAceConnected"));
			});
		}

		[Fact]
		public void PrintPreviewPlansThePagesAndCannotPrintInDemo()
		{
			// One page per chart with SeperateFit gives pages 1 and 2, AllOnOne puts both charts
			// on page 1, and the demo mode set by the harness must disable printing.
			Assert.Equal(2, DS.m_alFlowCharts.Count);
			bool bPrintEnabled;
			Assert.Equal(new int[] { 1, 2 }, PreviewPages(DialogPrintOptions.PrintType.All, DialogPrintOptions.PageType.SeperateFit, out bPrintEnabled));
			Assert.False(bPrintEnabled);
			Assert.Equal(new int[] { 1, 1 }, PreviewPages(DialogPrintOptions.PrintType.All, DialogPrintOptions.PageType.AllOnOne, out bPrintEnabled));
		}

		[Fact]
		public void PrintSelectedWithNoneTickedFallsBackToCurrent()
		{
			// This timer closes the preview if one opens; the options dialog asks for Selected
			// charts with none ticked, and MessageFrom catches the PRINT_S2 message. The type must
			// fall back to Current, giving one instruction.
			System.Windows.Forms.Timer timer = MainFrameHarness.WhenShown<PrintPreviewDialog>(p => p.Close());
			MainFrameHarness.WhenShown<DialogPrintOptions>(d => { d.Print = DialogPrintOptions.PrintType.Selected; d.AcceptButton.PerformClick(); });
			string[] astr = MessageFrom(() => m_h.Menu("FPPrintPreviewFC"), 2000);
			timer.Dispose();

			Assert.Equal(MT.LU("PRINT_S2"), astr[1]);
			Assert.Equal(DialogPrintOptions.PrintType.Current, m_h.Field("m_nFlowchartPrintType"));
			Assert.Single((ArrayList)m_h.Field("m_alPrintInstructions"));
		}

		[Fact]
		public void DemoRefusesSavePrintConnectAndDownload()
		{
			ToolStripItem[] atsb = (ToolStripItem[])m_h.Field("m_atsb");
			// FSave and FPPrintFC are menu entries; IFConnect and Download are toolbar buttons.
			// Each must bring the APP_E2 demo refusal.
			string[] astrRefused = { "FSave", "FPPrintFC", "IFConnect", "Download" };
			foreach (string strItem in astrRefused)
			{
				Action click;
				if (strItem.StartsWith("F"))
					click = () => m_h.Menu(strItem);
				else
				{
					// the simulated interface greys these out; as with an interface that can connect
					ToolStripItem tsb = atsb[(int)Enum.Parse(typeof(MainFrame).GetNestedType("tsbutton", BindingFlags.NonPublic), strItem)];
					// The button is enabled inside the click so PerformClick is not ignored.
					click = () => { tsb.Enabled = true; m_h.Toolbar(strItem); };
				}
				string[] astr = MessageFrom(click, 2000);
				// The item name is the failure message when no box appeared.
				Assert.True(astr != null, strItem);
				Assert.Equal(MT.LU("APP_E2H"), astr[0]);
				Assert.Equal(MT.LU("APP_E2B"), astr[1]);
			}
			// Sets the toolbar state again after the hand-enabled buttons; no interface may be
			// left connected.
			m_h.m_mf.SetToolbarAndMenuState();
			Assert.False(DS.m_bInterfaceConnected);
		}
	}
}
