using System;
using System.Windows.Forms;
using JalreNex;
using VelnoRa;
using System.Diagnostics;

namespace Go
{
	static class Program
	{
		public enum ProgType
		{
			Normal,
			Demo,
			Connected
		}

		public static string m_strAppStartupPath = null;

		public static ProgType m_nProgType;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			m_nProgType = ProgType.Demo;			// for now

			Application.EnableVisualStyles();
			// This must run before any window is created, or Windows Forms throws.
			Application.SetCompatibleTextRenderingDefault(false);


			// get our startup path.  We need this to locate our language files, so this has to be done first
			m_strAppStartupPath = Application.StartupPath;

			// The data store location is set before any language lookup that may read stored
			// settings.
			AppDataStore.SetLocation("HKEY_LOCAL_MACHINE\\Software\\MIRORIA\\Go Software\\Current Version");



			// init the LanguageObjects class.  We need it to get the language from the selected parameters
			LanguageObjects.Init(m_strAppStartupPath);
			
			// try to initialise the message strings, which we need to display the initial error message
			// if there is an error or the language selector box
			do 
			{
				try
				{
					MT.InitialiseMessageStrings(MessageIDs.m_IDs,
						LanguageObjects.GetObjectLocation( ("message.txt")));
				}
				catch (Exception)
				{
					RTLHelp.RTLMessageBoxShow("Cannot find the translation file.\nThe program will exit.");
					// Without the strings no further messages can be shown in the chosen language,
					// so startup ends here.
					return;
				}

				// get the language to use
				// true is returned if the user makes a change, and then we must reload the MessageIDs strings
			} while (LanguageObjects.SetLanguage(LanguageObjects.Show.ShowIfProblem));
			
			
			// we do now so let's do a splash screen
			// but only if we're not debugging
			if (!Debugger.IsAttached)
			{
				string[] strNoSplash = new string[0];
				SplashScreen.ShowSplashScreen(LanguageObjects.GetObjectLocation("splash.jpg"), strNoSplash);
			}

			string file = null;

			// find out if we have arguments on the command line
			if (args.Length > 0)
			{
				// Only the first argument is used as the file to open; any others are ignored.
				file = args[0];
			}

			// and now run the MainFrame
			// pass in the filename to load on the commandline
			Application.Run(new MainFrame(file));
		}
	}
}
