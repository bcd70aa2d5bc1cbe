/*
 * Finds language folders under the application directory and decides which one object files are
 * loaded from. Init reads each "objects*" subfolder's Language.txt for a language name and a
 * default flag, then picks the current entry: the remembered "Language" value, else the last
 * folder marked default, else the first. It must run before the other members. GetObjectLocation
 * builds paths inside the current folder, and SetLanguage lets the user switch folders and saves
 * the choice.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace JalreNex
{
	public static class LanguageObjects
	{
		public enum Show { Always, ShowIfProblem };

		#region Static fields

		private static ArrayList m_alOptions = new ArrayList();
		private static int m_nCurrent = -1;
		private static int m_nDefault = 0;
		private static bool m_bRememberNotSet = false;

		#endregion

		private struct Dirs
		{
			public string	m_strSubDir;
			public string	m_strLanguage;

			public Dirs(string strSubDir, string strLanguage)
			{
				m_strSubDir = strSubDir;
				m_strLanguage = strLanguage;
			}
		};
		public static void Init(string strAppLocation)
		{
			string [] astrSubDirs = Directory.GetDirectories(strAppLocation, "objects*");

			// Find last remembered language file
			string strLanguage = AppDataStore.Get("Language");

			foreach (string strSubDir in astrSubDirs)
			{
				string strLangFile = Path.Combine(strSubDir, "Language.txt");
				// Only a missing Language.txt is caught, which skips that folder; other errors,
				// such as a bad Default value, propagate out of Init.
				try
				{
					string		strL = null;
					bool		bDefault = false;

					using (CommaFileReader cfr = new CommaFileReader(
						CommaFileReader.FileType.Equals, strLangFile))
					{
						while (cfr.Peek() >= 0)
						{
							string strCommand;
							string [] astrArgs;
							string strComment;
							cfr.ReadStringParameters(out strCommand, out astrArgs, out strComment);
							if (strCommand != null)
							{
								if (string.Compare(strCommand, "Language", true) == 0)
								{
									strL = astrArgs[0];
									// The exact-match comparison records the index this folder
									// will get when it is added below.
									if (strLanguage == strL)
										m_nCurrent = m_alOptions.Count;
								}
								else if (string.Compare(strCommand, "Default", true) == 0)
								{
									bDefault = bool.Parse(astrArgs[0]);
									// Each later default-marked folder overwrites the index, so
									// the last one wins.
									if (bDefault)
										m_nDefault = m_alOptions.Count;
								}
							}
						}
					}

					if (!string.IsNullOrEmpty(strL))
					{
						Dirs newDirs = new Dirs(strSubDir, strL);
						m_alOptions.Add(newDirs);
					}
				}
				catch (FileNotFoundException)
				{
					// Ignore it, not our directory then
				}
			}
			// Adding a placeholder entry keeps the list non-empty, so GetObjectLocation always has
			// an entry to index.
			if (m_alOptions.Count == 0)
			{
				// None found, add a default dir(!)
				Dirs dl = new Dirs(Path.Combine(strAppLocation, "objects"), "Config Error");
				m_alOptions.Add(dl);
				m_nDefault = 0;
			}
			if (m_nCurrent < 0)
			{
				// Wasn't specified, use the last one marked default, or the first if none
				if (m_nDefault < m_alOptions.Count)
					m_nCurrent = m_nDefault;
				else
					m_nCurrent = 0;
				// With two or more folders and no remembered choice, this flag makes the first
				// SetLanguage(ShowIfProblem) call prompt the user.
				if (m_alOptions.Count < 2)
					m_bRememberNotSet = false;
				else
					m_bRememberNotSet = true;
			}
		}

		//======================================================================
		public static string GetObjectLocation(string strFileName)
		{
			// Path for the given language
			string strPath = ((Dirs)m_alOptions[m_nCurrent]).m_strSubDir;

			return Path.Combine(strPath, strFileName);
		}

		//======================================================================
		public static bool SetLanguage(Show nShow)
		{
			bool bNotSet = m_bRememberNotSet;
			// Clearing the flag means the automatic prompt appears at most once.
			m_bRememberNotSet = false;
			if (nShow == Show.Always)
				bNotSet = true;
			if (!bNotSet)	// Only bother if we haven't set one
				return false;
			DialogAskLanguage dal = new DialogAskLanguage();
			if (nShow == Show.ShowIfProblem)
				dal.StartPosition = FormStartPosition.CenterScreen;
			string [] astrOptions = new string[m_alOptions.Count];
			int i = 0;
			foreach (Dirs dir in m_alOptions)
				astrOptions[i++] = dir.m_strLanguage;
			dal.SetOptions(astrOptions);
			dal.Current = m_nCurrent;
			if (dal.ShowDialog() != DialogResult.OK)
			{
				dal.Dispose();
				return false;
			}
			m_nCurrent = dal.Current;
			dal.Dispose();
			// Saves the language name, which Init matches exactly on the next start.
			AppDataStore.Set("Language", ((Dirs)m_alOptions[m_nCurrent]).m_strLanguage);
			return true;
		}

		//======================================================================
		public static bool ShowLanguageMenu
		{
			get
			{
				// A language menu only helps when there are at least two folders to choose from.
				if (m_alOptions.Count < 2)
					return false;
				return true;
			}
		}
	}
}
