/*
 * Exercises the JalreNex helpers that work without the main window: message strings, comma files
 * and their escapes, the choice of language folder, portable file names, config strings,
 * multimedia timers, performance stats, right-to-left bracket marks and the settings store. A call
 * that opens a modal box returns only after that box closes, so such tests first arm WhenShown,
 * whose WinForms timer ticks inside the modal loop and closes the box. Several helpers keep static
 * state (the store location, language lists, config arrays, the RTL switch), which the tests reset
 * or restore themselves.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JalreNex;
using Xunit;

namespace Tests
{
	public class JalreNexTests
	{
		/// <summary>
		/// Hands the first visible form of type T to act once a modal loop shows it (act closes
		/// it); dispose the timer returned when the form may never show.
		/// </summary>
		internal static System.Windows.Forms.Timer WhenShown<T>(Action<T> act) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			// Polls every 50 ms; the Tick only runs while a message loop is pumping, such as the
			// modal loop of the box being waited for.
			timer.Interval = 50;
			timer.Tick += (s, e) =>
			{
				// Unlike the harness's version this does not require Modal, so with T = Form the
				// first visible form of any kind is taken.
				foreach (Form f in Application.OpenForms)
					if (f is T && f.Visible)
					{
						// Disposing before act stops further ticks, so the same form is never
						// handed over twice while act closes it.
						timer.Dispose();
						act((T)f);
						return;
					}
			};
			timer.Start();
			return timer;
		}

		static string TempFile(string strText)
		{
			// GetTempFileName creates an empty file with a unique name, and the text then becomes
			// its whole content; the file is left in place afterwards.
			string strFile = Path.GetTempFileName();
			File.WriteAllText(strFile, strText);
			return strFile;
		}

		[Fact]
		public void MessageStringsLoadReportingUnknownAndMissingIds()
		{
			// The file has a comment, HELLO with a tab, EMPTY with no value, STRAY (not requested)
			// and HELLO again with spaces; the asserts expect the later HELLO to win, EMPTY to
			// give "", and both GONE (requested, absent) and STRAY to give "Message Error".
			string strFile = TempFile("; comment\nHELLO\tHello world\nEMPTY\nSTRAY text\nHELLO  Hello again\n");
			string strShown = null;
			// An error box is expected while loading; its caption is kept and the box closed so
			// InitialiseMessageStrings can return.
			WhenShown<Form>(f => { strShown = f.Text; f.Close(); });
			MT.InitialiseMessageStrings(new string[] { "HELLO", "GONE", "EMPTY" }, strFile);

			Assert.Equal("Error", strShown);
			Assert.Equal("Hello again", MT.LU("HELLO"));
			Assert.Equal("", MT.LU("EMPTY"));
			Assert.Equal("Message Error", MT.LU("GONE"));
			Assert.Equal("Message Error", MT.LU("STRAY"));
		}

		[Fact]
		public void MissingMessageFileThrowsArgumentException()
		{
			// A file that cannot be found is expected to surface as ArgumentException.
			Assert.Throws<ArgumentException>(() => MT.InitialiseMessageStrings(new string[] { "A" }, "/nonexistent/message.txt"));
		}

		[Fact]
		public void CommaFileReaderFileTypes()
		{
			// Read as grouped, the [Group] line gives a null id and null first parameter, then
			// Key=a,b,c gives id Key, full text "a,b,c" and three parameters with a null fourth
			// slot; read as commas only, the numeric line gives no id and eight slots, the last
			// two null.
			string strFile = TempFile("[Group]\nKey=a,b,c\n1,2,3,4,5,6\n");
			string strID, strFull;
			string[] astrP;
			using (CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.GroupedFileWithEnd, strFile))
			{
				cfr.ReadStringParameters(out strID, out astrP, out strFull);
				Assert.Equal(new object[] { null, null }, new object[] { strID, astrP[0] });
				cfr.ReadStringParameters(out strID, out astrP, out strFull);
				Assert.Equal(new object[] { "Key", "a,b,c" }, new object[] { strID, strFull });
				Assert.Equal(new string[] { "a", "b", "c", null }, astrP);
			}
			using (CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.CommasOnly, strFile))
			{
				// The two ReadLine calls skip the header and the Key line so the next read meets
				// 1,2,3,4,5,6.
				cfr.ReadLine();
				cfr.ReadLine();
				cfr.ReadStringParameters(out strID, out astrP, out strFull);
				Assert.Null(strID);
				Assert.Equal(new string[] { "1", "2", "3", "4", "5", "6", null, null }, astrP);
			}
		}

		[Fact]
		public void CommaFileEscapesRoundTrip()
		{
			// A comma becomes \c and CR, LF become \r, \n, so the escaped text holds no field
			// separator or line break; converting back restores the original.
			string strEsc = CommaFileReader.StringConvertToEscape("a,b\r\nc");
			Assert.Equal("a\\cb\\r\\nc", strEsc);
			Assert.Equal("a,b\r\nc", CommaFileReader.StringConvertFromEscape(strEsc));
		}

		[Fact]
		public void LanguageChosenAmongFolders()
		{
			// Earlier Init results sit in static fields, so they are cleared, and the stored
			// Language is emptied so no earlier choice applies.
			MainFrameHarness.ResetLanguages();
			AppDataStore.SetLocation("HKEY_CURRENT_USER\\Software\\GoTests\\JalreNex");
			AppDataStore.Set("Language", "");
			// Three folders under a random temp folder: objects_c with no Language.txt, objects_a
			// declaring English, and objects_b declaring French with Default=true.
			string strDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(strDir, "objects_c"));	// no Language.txt: skipped
			// Each entry is the folder letter, a separator, then the Language.txt body after
			// "Language=".
			foreach (string str in new string[] { "a|English", "b|French\nDefault=true" })
			{
				string strSub = Path.Combine(strDir, "objects_" + str[0]);
				Directory.CreateDirectory(strSub);
				File.WriteAllText(Path.Combine(strSub, "Language.txt"), "Language=" + str.Substring(2) + "\n");
			}

			// Two usable folders make the language menu show, and until a choice is made objects
			// come from the default folder b.
			LanguageObjects.Init(strDir);
			Assert.True(LanguageObjects.ShowLanguageMenu);
			Assert.Equal(Path.Combine(strDir, "objects_b", "message.txt"), LanguageObjects.GetObjectLocation("message.txt"));

			// The dialog's current entry is flipped between the two (1 - n) and accepted; the
			// asserts expect English, folder a, to result and to be stored.
			WhenShown<DialogAskLanguage>(d => { d.Current = 1 - d.Current; d.DialogResult = DialogResult.OK; });
			Assert.True(LanguageObjects.SetLanguage(LanguageObjects.Show.ShowIfProblem));
			Assert.Equal("English", AppDataStore.Get("Language"));
			Assert.Equal(Path.Combine(strDir, "objects_a", "message.txt"), LanguageObjects.GetObjectLocation("message.txt"));
			// asked once only
			Assert.False(LanguageObjects.SetLanguage(LanguageObjects.Show.ShowIfProblem));
		}

		[Fact]
		public void FileNamesTranslateBothWays()
		{
			// The bracketed token is matched without regard to case and replaced by the Personal
			// folder; translating back writes it as [MyDocuments].
			string strReal = FileNamePortable.TranslateToRealName("[mydocuments]/Go/a.go");
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Go/a.go"), strReal);
			Assert.Equal("[MyDocuments]/Go/a.go", FileNamePortable.TranslateToPortableName(strReal));
			// The Supplied forms take token and folder as arguments; a separator is added between
			// folder and name when the portable name has none after the token, and kept after the
			// token on the way back.
			Assert.Equal("/r/a", FileNamePortable.TranslateToRealNameSupplied("[X]a", "[X]", "/r"));
			Assert.Equal("[X]/a", FileNamePortable.TranslateToPortableNameSupplied("/r/a", "/r", "[X]"));
			// A sibling folder whose name starts with the same text is not the folder.
			Assert.Equal("/rX/a", FileNamePortable.TranslateToPortableNameSupplied("/rX/a", "/r", "[X]"));
		}

		[Fact]
		public void BareTokenIsNotTranslated()
		{
			// A name that is only the token, with nothing after it, is expected to come back
			// unchanged.
			Assert.Equal("[MyDocuments]", FileNamePortable.TranslateToRealName("[MyDocuments]"));
		}

		[Fact]
		public void ConfigStringsReadKeepingWholeValue()
		{
			// The // line is a comment; spaces round the value are trimmed but the inner comma
			// stays, as the value is kept whole.
			ApplicationConfigStrings.ReadInValues(TempFile("// config\nJNTest_Key= a, b \n"));
			Assert.Equal("a, b", ApplicationConfigStrings.Get("JNTest_Key"));
			Assert.Null(ApplicationConfigStrings.Get("JNTest_None"));

			// A second file read after a first of 65 entries (as many as AppConfig.txt holds) keeps them all.
			FieldInfo fiMembers = typeof(ApplicationConfigStrings).GetField("m_aMembers", BindingFlags.NonPublic | BindingFlags.Static);
			// The private array and next index are saved and replaced by an empty 130-slot array
			// from 0, so only this test's entries count; finally puts the shared state back.
			FieldInfo fiNext = typeof(ApplicationConfigStrings).GetField("m_nNextIndex", BindingFlags.NonPublic | BindingFlags.Static);
			object aSaved = fiMembers.GetValue(null), nSaved = fiNext.GetValue(null);
			fiMembers.SetValue(null, Array.CreateInstance(fiMembers.FieldType.GetElementType(), 130));
			fiNext.SetValue(null, 0);
			try
			{
				string strFirst = "";
				// Builds 65 lines, K00=0 through K64=64.
				for (int n = 0; n < 65; n++)
					strFirst += "K" + n.ToString("00") + "=" + n + "\n";
				ApplicationConfigStrings.ReadInValues(TempFile(strFirst));
				// The second read must add L after the first 65 entries, 66 in all, with K00 still
				// found.
				ApplicationConfigStrings.ReadInValues(TempFile("L=x\n"));
				Assert.Equal("0", ApplicationConfigStrings.Get("K00"));
				Assert.Equal("x", ApplicationConfigStrings.Get("L"));
			}
			finally
			{
				fiMembers.SetValue(null, aSaved);
				fiNext.SetValue(null, nSaved);
			}
		}

		[Fact]
		public void TimerCallsBackAndCounterAdvances()
		{
			int nCalls = 0;
			// The callback runs on the multimedia timer's own thread, so the count goes up with
			// Interlocked.
			Win32.TIMECALLBACK cb = (id, msg, user, dw1, dw2) => Interlocked.Increment(ref nCalls);
			ulong uFreq, uStart, uEnd;
			Win32.QueryPerformanceFrequency(out uFreq);
			Win32.QueryPerformanceCounter(out uStart);
			// Periodic event every 10 ms at 5 ms resolution: about 20 calls fit in the 200 ms
			// sleep, and 5 to 25 allows for scheduling.
			uint uID = Win32.timeSetEvent(10, 5, cb, IntPtr.Zero, Win32.EVENT_TYPE.TIME_PERIODIC);
			Thread.Sleep(200);
			Win32.timeKillEvent(uID);
			Win32.QueryPerformanceCounter(out uEnd);
			// Comparing the count at kill with the count 50 ms later shows no calls arrive after
			// timeKillEvent.
			int nAtKill = nCalls;
			Thread.Sleep(50);

			Assert.InRange(nAtKill, 5, 25);
			Assert.Equal(nAtKill, nCalls);
			// Counter ticks times 1000 over ticks per second gives milliseconds; after a 200 ms
			// sleep at least 190 is expected.
			Assert.InRange((uEnd - uStart) * 1000 / uFreq, 190UL, 2000UL);
			// Native code holds only a pointer to the delegate, so it is kept reachable until
			// after the event is killed.
			GC.KeepAlive(cb);
		}

		[Fact]
		public void PerformanceStatsTimeInMilliseconds()
		{
			// Clear resets the slots; slot 3 is timed round a 30 ms sleep and is expected in
			// milliseconds, between 25 and 1000.
			PerformanceStats.Clear();
			PerformanceStats.Start(3);
			Thread.Sleep(30);
			PerformanceStats.Stop(3);
			Assert.InRange(PerformanceStats.GetValue(3), 25f, 1000f);
		}

		[Fact]
		public void RightToLeftMarksFirstBracketOnly()
		{
			string str = "Total (kg) (x)";
			// RTL is a static switch, turned off again in finally so other tests run left to
			// right.
			RTLHelp.RTL = true;
			try
			{
				RTLHelp.CheckStringForBrackets(ref str);
			}
			finally
			{
				RTLHelp.RTL = false;
			}
			// Only the first opening bracket gets a right-to-left mark, U+200F, before it; "(x)"
			// is left alone.
			Assert.Equal("Total \u200F(kg) (x)", str);
		}

		[Fact]
		public void StoreWithBadLocationGivesNull()
		{
			// NOHIVE is no registry hive, so Set is expected to store nothing and Get to give null
			// rather than throw.
			AppDataStore.SetLocation("NOHIVE\\Software\\GoTests");
			AppDataStore.Set("A", "1");
			Assert.Null(AppDataStore.Get("A"));
		}
	}
}
