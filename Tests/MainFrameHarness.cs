using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Go;
using JalreNex;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the real MainFrame once, the way Program.Main does (language folder, message
	/// strings, demo mode), with the settings of a first run already stored so that no dialog
	/// asks for them. ApplicationConfigStrings keeps every AppConfig read, so one MainFrame
	/// serves all the tests of the collection.
	/// </summary>
	public class MainFrameHarness : IDisposable
	{
		public MainFrame	m_mf;
		public string		m_strShownAtStart;
		public string		m_strDir = AppDomain.CurrentDomain.BaseDirectory;
		public string		m_strExample;

		public MainFrameHarness()
		{
			AppDataStore.SetLocation("HKEY_CURRENT_USER\\Software\\GoTests\\MainFrame");
			AppDataStore.Set("Interface0", "SimInterface8");
			AppDataStore.Set("ComPort0", "\\\\.\\COM1");
			AppDataStore.Set("PortType0", "ComPort");
			AppDataStore.Set("ShowIFAtStart0", "No");
			AppDataStore.Set("Level", "1");
			AppDataStore.Set("Language", "English");

			ResetLanguages();
			Directory.SetCurrentDirectory(m_strDir);
			// As Program.Main sets them: the start folder, and the demo setting.
			Type typeProgram = typeof(MainFrame).Assembly.GetType("Go.Program");
			typeProgram.GetField("m_strAppStartupPath").SetValue(null, m_strDir);
			typeProgram.GetField("m_nProgType").SetValue(null, Enum.Parse(typeProgram.GetNestedType("ProgType"), "Demo"));
			LanguageObjects.Init(m_strDir);

			m_strExample = Path.Combine(m_strDir, "Lights.Go");
			File.Copy(Path.Combine(m_strDir, "../../../../examples/Lights.Go"), m_strExample, true);

			// Any message box during the start is recorded and closed.
			System.Windows.Forms.Timer timer = WhenShown<Form>(f => { m_strShownAtStart = f.Text; f.Close(); });
			MT.InitialiseMessageStrings(MessageIDs.m_IDs, LanguageObjects.GetObjectLocation("message.txt"));
			m_mf = new MainFrame(m_strExample);
			m_mf.Show();
			Pump(3000);
			timer.Dispose();
		}

		public void Dispose()
		{
			Stop();
			// Mono does not close owned forms with their owner: the Ace window would stay open.
			((Form)Field("m_formFlash")).Dispose();
			m_mf.Close();
			Pump(200);
		}

		/// <summary>
		/// LanguageObjects keeps what Init found; start from no folders, as a new program does.
		/// </summary>
		public static void ResetLanguages()
		{
			typeof(LanguageObjects).GetField("m_alOptions", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ArrayList());
			typeof(LanguageObjects).GetField("m_nCurrent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
		}

		#region Driving the program
		/// <summary>
		/// Lets the program's messages, timers and invokes run for a while.
		/// </summary>
		public static void Pump(int nMs)
		{
			DateTime dtEnd = DateTime.Now.AddMilliseconds(nMs);
			while (DateTime.Now < dtEnd)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		public static bool PumpUntil(Func<bool> fnDone, int nMs)
		{
			DateTime dtEnd = DateTime.Now.AddMilliseconds(nMs);
			while (!fnDone() && DateTime.Now < dtEnd)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return fnDone();
		}

		/// <summary>
		/// Calls act on the first visible form of type T that opens (a modal dialog or message box).
		/// </summary>
		public static System.Windows.Forms.Timer WhenShown<T>(Action<T> act) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
					if (f is T && f.Visible && f.Modal)
					{
						timer.Dispose();
						act((T)f);
						return;
					}
			};
			timer.Start();
			return timer;
		}

		public object Field(string strName)
		{
			return typeof(MainFrame).GetField(strName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(m_mf);
		}

		/// <summary>
		/// Clicks a toolbar button, named as MainFrame's tsbutton enum names it.
		/// </summary>
		public void Toolbar(string strButton)
		{
			int n = (int)Enum.Parse(typeof(MainFrame).GetNestedType("tsbutton", BindingFlags.NonPublic), strButton);
			((ToolStripItem[])Field("m_atsb"))[n].PerformClick();
		}

		/// <summary>
		/// Clicks a menu item, named as MainFrame's MenuID enum names it.
		/// </summary>
		public void Menu(string strItem)
		{
			int n = (int)Enum.Parse(typeof(MainFrame).GetNestedType("MenuID", BindingFlags.NonPublic), strItem);
			((ToolStripMenuItem[])Field("m_amenuItems"))[n].PerformClick();
		}

		public void Open(string strFile)
		{
			typeof(MainFrame).GetMethod("GeneralOpen", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_mf, new object[] { strFile });
			Pump(100);
		}

		/// <summary>
		/// Stops a run that goes on or is paused (paused, DS.m_bRunning is false).
		/// </summary>
		public void Stop()
		{
			if (Field("m_nProgState").ToString() != "Stopped")
				Toolbar("Stop");
			PumpUntil(() => !DS.m_bRunning, 2000);
		}
		#endregion
	}

	[CollectionDefinition("MainFrame")]
	public class MainFrameCollection : ICollectionFixture<MainFrameHarness>
	{
	}
}
