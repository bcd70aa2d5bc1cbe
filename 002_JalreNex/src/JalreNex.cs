/*
 * Provides shared helpers for a Windows Forms program. RTLHelp keeps one process-wide
 * right-to-left flag that its message boxes and bracket handling follow, CommaFileReader splits
 * parameter-file lines into an identifier and comma-separated fields, and FileNamePortable
 * converts between real folder paths and placeholder-prefixed portable ones.
 * ApplicationConfigStrings and MT load text files into static tables sorted by identifier and
 * answer lookups by binary search: the first reads through CommaFileReader, while the second
 * parses tab- or space-separated lines itself and reports unknown or missing identifiers through
 * RTLHelp. PerformanceStats keeps per-channel millisecond timings in static arrays.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;




namespace JalreNex
{
    /// <summary>
    /// Every message box and bracket helper below reads one process-wide flag when it is called, so
    /// setting RTL changes the layout of later calls but not of boxes already shown.
    /// </summary>
    public class RTLHelp
    {
        private static bool m_bRTL = false;

        public static bool RTL
        {
            get { return m_bRTL; }
            set { m_bRTL = value; }
        }

        public static DialogResult RTLMessageBoxShow(String str)
        {
            MessageBoxOptions mbo;
            // With RTL off the options are 0, meaning no flags, and the box keeps its default
            // left-to-right layout. With RTL on, the text is right aligned and read right to left.
            if (m_bRTL)
            {
                mbo = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            else
            {
                mbo = 0;
            }
            // The caption is empty, and the box shows only an OK button with no icon.
            return MessageBox.Show(str, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, mbo);
        }

        public static DialogResult RTLMessageBoxShow(String str, String strTitle)
        {
            MessageBoxOptions mbo;
            if (m_bRTL)
            {
                mbo = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            else
            {
                mbo = 0;
            }
            return MessageBox.Show(str, strTitle, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, mbo);
        }

        /// <summary>
        /// Chooses the same options as the shorter overloads, but lets the caller pick the buttons,
        /// such as Yes/No, and so receive a result other than OK.
        /// </summary>
        public static DialogResult RTLMessageBoxShow(String str, String strTitle, MessageBoxButtons mbb)
        {
            MessageBoxOptions mbo;
            if (m_bRTL)
            {
                mbo = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            else
            {
                mbo = 0;
            }
            return MessageBox.Show(str, strTitle, mbb, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, mbo);
        }

        public static DialogResult RTLMessageBoxShow(String str, String strTitle, MessageBoxButtons mbb, MessageBoxIcon mbi)
        {
            MessageBoxOptions mbo;
            if (m_bRTL)
            {
                mbo = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            else
            {
                mbo = 0;
            }
            return MessageBox.Show(str, strTitle, mbb, mbi, MessageBoxDefaultButton.Button1, mbo);
        }

        /// <summary>
        /// Only in RTL mode, inserts U+200F, the right-to-left mark, just before the first '(' so
        /// that the bracket is laid out in right-to-left order. Any later brackets are left as they
        /// are. For example, "Save (S)" becomes "Save " + U+200F + "(S)".
        /// </summary>
        public static void CheckStringForBrackets(ref string str)
        {
            if (m_bRTL)
            {
                int nBracket = str.IndexOf('(');
                if (nBracket >= 0)
                {
                    str = str.Substring(0, nBracket) + '\u200F' + str.Substring(nBracket);
                }
            }
        }
    }

    /// <summary>
    /// Returns one line per call, and every call hands back the same internal field array after
    /// clearing it. Callers must therefore copy any fields they want to keep before the next call.
    /// </summary>
    public class CommaFileReader : StreamReader
    {
        /// Supports two common forms of parameter files.
        /// The Equals type is typical of application configuration files.  They are of the form:-
        /// // Comment line
        /// Identifier1=Parameters1
        /// Identifier2=Parameters2
        /// Each Identifier, must be unique and appears before a '='  The parameters
        /// are then comma separated.
        /// The GroupedFileWithEnd type adds [Group] lines, which carry no '=' and so read as
        /// comment lines, between Identifier=Parameters lines parsed as in the Equals type.
        public enum FileType
        {
            Equals,
            CommasOnly,
            GroupedFileWithEnd
        };

        public CommaFileReader(FileType nFt, string strFileName)
            : base(strFileName)
        {
            m_nFt = nFt;
            // The field array starts with four slots and grows by four whenever a line has more
            // fields.
            m_strP = new String[4];
        }

        /// <summary>
        /// For Equals and GroupedFileWithEnd, the text before the first '=' becomes strID, and
        /// everything after it becomes strFullParameter and is then split at each comma into strP.
        /// CommasOnly splits the whole line and leaves strID null. For example, "Size=10,20" gives
        /// strID "Size", strFullParameter "10,20" and strP ["10","20",null,null].
        /// </summary>
        public void ReadStringParameters(out string strID, out string[] strP, out string strFullParameter)
        {
            // All outputs are reset first, so a line without '=' comes back with a null strID and
            // an all-null array that the caller can skip as a comment.
            strID = null;
            strP = m_strP;
            strFullParameter = null;
            for (int i = 0; i < strP.Length; i++)
                strP[i] = null;

            int nPos;
            // Callers check Peek before each call, because at end of file ReadLine gives null and
            // the IndexOf below would throw.
            string strLine = ReadLine();

            if (m_nFt == FileType.Equals || m_nFt == FileType.GroupedFileWithEnd)
            {
                nPos = strLine.IndexOf('=');

                if (nPos < 0)
                    return;     // some kind of error

                strID = strLine.Substring(0, nPos);
                // strFullParameter keeps the commas and any escape sequences, for values that are
                // read as one string.
                strFullParameter = strLine.Substring(nPos + 1);
                strLine = strLine.Substring(nPos + 1);
            }

            for (int i = 0; ; i++)
            {
                // When the fields fill the array, it is copied into a new one four slots longer.
                // strP is repointed so that the out parameter returns the larger array, which is
                // then reused for later lines. For example, a fifth field grows the array from 4
                // slots to 8.
                if (i == m_strP.Length)
                {//Need arrays to be bigger
                    String[] strTemp = new String[m_strP.Length + 4];
                    for (int j = 0; j < m_strP.Length; j++)
                    {
                        strTemp[j] = m_strP[j];
                    }
                    m_strP = strTemp;
                    for (int j = i; j < m_strP.Length; j++)
                    {
                        m_strP[j] = null;
                    }
                    strP = m_strP;
                }
                // Each comma ends one field, and the text after the last comma, which may be
                // empty, becomes the final field. For example, "a,,b" gives "a", "" and "b".
                if ((nPos = strLine.IndexOf(',')) >= 0)
                {
                    strP[i] = strLine.Substring(0, nPos);
                    strLine = strLine.Substring(nPos + 1);
                }
                else
                {
                    strP[i] = strLine;
                    break;
                }
            }
        }

        // Convert a string into one in which all commas and returns are changed into their escape equivalents
        public static string StringConvertToEscape(string str)
        {
            // Builds the result one character at a time. A newline becomes backslash-n, a carriage
            // return becomes backslash-r, and a comma becomes backslash-c, so the value can sit in
            // a single comma-separated field on one line.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n')
                {
                    sb.Append("\\n");
                }
                else if (str[i] == '\r')
                {
                    sb.Append("\\r");
                }
                else if (str[i] == ',')
                {
                    sb.Append("\\c");
                }
                else
                {
                    sb.Append(str[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Undoes StringConvertToEscape by replacing every backslash-r, then every backslash-n,
        /// then every backslash-c with its character. After each replacement the search starts
        /// again from the beginning of the string.
        /// </summary>
        public static string StringConvertFromEscape(string str)
        {
            int nPos;
            while (true)
            {
                if ((nPos = str.IndexOf("\\r")) < 0)
                    break;
                str = str.Substring(0, nPos) + "\r" + str.Substring(nPos + 2, str.Length - nPos - 2);
            }

            while (true)
            {
                if ((nPos = str.IndexOf("\\n")) < 0)
                    break;
                str = str.Substring(0, nPos) + "\n" + str.Substring(nPos + 2, str.Length - nPos - 2);
            }

            while (true)
            {
                if ((nPos = str.IndexOf("\\c")) < 0)
                    break;
                str = str.Substring(0, nPos) + "," + str.Substring(nPos + 2, str.Length - nPos - 2);
            }
            return str;
        }

        /// <summary>
        /// Set by the constructor and fixed for the reader's lifetime; it decides whether lines are
        /// split at '=' first.
        /// </summary>
        private FileType m_nFt;
        /// <summary>
        /// Shared with callers through ReadStringParameters and replaced by a larger array when a
        /// line has too many fields.
        /// </summary>
        private String[] m_strP;
    }

    /// <summary>
    /// Swaps the user's documents folder or the Program Files folder for a bracketed placeholder
    /// and back, so the same stored text can be resolved against each machine's own folders.
    /// </summary>
    public static class FileNamePortable
    {
        public const string strProgramFiles = "[ProgramFiles]";
        public const string strMyDocuments = "[MyDocuments]";

        /// <summary>
        /// Tries the documents placeholder before the Program Files one, and returns the input
        /// unchanged when neither prefix matches. For example, "[MyDocuments]\a.txt" becomes the
        /// Personal folder combined with "a.txt".
        /// </summary>
        public static string TranslateToRealName(string strFilename)
        {
            if (TranslateToRealName_Individual(ref strFilename, strMyDocuments, Environment.GetFolderPath(Environment.SpecialFolder.Personal)))
                return strFilename;
            if (TranslateToRealName_Individual(ref strFilename, strProgramFiles, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)))
                return strFilename;
            return strFilename;
        }

        /// <summary>
        /// Performs the same translation using a placeholder and replacement folder supplied by the
        /// caller.
        /// </summary>
        public static string TranslateToRealNameSupplied(string strFilename, string strTestPattern, string strReplace)
        {
            if (TranslateToRealName_Individual(ref strFilename, strTestPattern, strReplace))
                return strFilename;
            return strFilename;
        }

        private static bool TranslateToRealName_Individual(ref string strFilename, string strTestPattern, string strActual)
        {
            // The match ignores case and needs at least one character after the placeholder, so a
            // bare "[MyDocuments]" is returned unchanged.
            if (strFilename.Length > strTestPattern.Length && strFilename.StartsWith(strTestPattern, StringComparison.InvariantCultureIgnoreCase))
            {
                string strRemainder = strFilename.Substring(strTestPattern.Length);
                // A leading separator is removed because Path.Combine would otherwise return the
                // rooted remainder on its own and drop strActual. For example, "\a.txt" becomes
                // "a.txt".
                if (Path.IsPathRooted(strRemainder))
                {
                    strRemainder = strRemainder.Substring(1);
                }
                strFilename = Path.Combine(strActual, strRemainder);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reverses TranslateToRealName, trying the documents folder before Program Files, and
        /// returns the input unchanged when neither folder is a prefix.
        /// </summary>
        public static string TranslateToPortableName(string strFilename)
        {
            if (TranslateToPortableName_Individual(ref strFilename, Environment.GetFolderPath(Environment.SpecialFolder.Personal), strMyDocuments))
                return strFilename;
            if (TranslateToPortableName_Individual(ref strFilename, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), strProgramFiles))
                return strFilename;
            return strFilename;
        }

        public static string TranslateToPortableNameSupplied(string strFilename, string strFind, string strPortablePattern)
        {
            if (TranslateToPortableName_Individual(ref strFilename, strFind, strPortablePattern))
                return strFilename;
            return strFilename;
        }

        private static bool TranslateToPortableName_Individual(ref string strFilename, string strFind, string strPortablePattern)
        {
            // The folder must end at a separator, so "C:\Program FilesX\a" does not match
            // "C:\Program Files".
            if (strFilename.Length > strFind.Length && strFilename.StartsWith(strFind, StringComparison.InvariantCultureIgnoreCase) &&
                (Path.IsPathRooted(strFilename.Substring(strFind.Length)) || strFind.EndsWith(Path.DirectorySeparatorChar.ToString())))
            {
                // The remainder either begins with a separator, which is kept, or strFind ended
                // with one, in which case a separator is added after the placeholder. For example,
                // a strFind of "C:\Program Files\" turns "C:\Program Files\a\b.exe" into
                // "[ProgramFiles]\a\b.exe".
                string strRemainder = strFilename.Substring(strFind.Length);

                strFilename = strPortablePattern;
                if (!Path.IsPathRooted(strRemainder))
                {
                    strFilename +=Path.DirectorySeparatorChar;
                }
                strFilename += strRemainder;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Holds identifier/value pairs from one or more Equals-type files in a static array kept
    /// sorted by identifier, so that Get can use binary search. Before any file is read, Get finds
    /// nothing and returns null.
    /// </summary>
    public class ApplicationConfigStrings
    {
        private class ConfigMember : IComparable
        {
            /// <summary>
            /// Uses string.CompareTo, which is culture-sensitive and case-sensitive. The sort in
            /// ReadInValues and the search in Get both depend on this one ordering.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is ConfigMember)
                {
                    ConfigMember cm = (ConfigMember)obj;
                    return this.m_strIndex.CompareTo(cm.m_strIndex);
                }
                // Comparing against any other type throws, so the searched range must hold only
                // ConfigMember entries.
                throw new Exception("Object is not ConfigMember.");
            }

            public string m_strIndex;
            public string m_strResult;

            public ConfigMember(string strIndex, string strResult)
            {
                m_strIndex = strIndex;
                m_strResult = strResult;
            }
        }

        /// <summary>
        /// Each line containing '=' adds a member holding the trimmed text after the first '=',
        /// commas included, and lines without '=' are skipped. Identifiers are not trimmed, so "Key
        /// =x" is stored under "Key ".
        /// </summary>
        public static void ReadInValues(String strFileName)
        {
            using (CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.Equals, strFileName))
            {
                while (cfr.Peek() >= 0)
                {
                    String strID;
                    String[] strP;
                    String strFullParameter;
                    cfr.ReadStringParameters(out strID, out strP, out strFullParameter);
                    if (strID != null)
                    {
                        // The table holds 130 entries across all the files read, and the
                        // identifier that would need slot 131 throws.
                        if (m_nNextIndex == m_aMembers.Length)
                        {
                            throw new Exception("Make the ApplicationConfigStrings array bigger.");
                        }
                        strFullParameter = strFullParameter.Trim();
                        m_aMembers[m_nNextIndex] = new ConfigMember(strID, strFullParameter);
                        m_nNextIndex++;
                    }
                }
            }
            // Only the filled slots are sorted, so the unused null slots stay at the end, where
            // later calls append before sorting again.
            Array.Sort(m_aMembers, 0, m_nNextIndex);
        }

        /// <summary>
        /// Searches only the filled slots and returns null for an unknown identifier. If the same
        /// identifier was read twice, both entries remain and the search may return either one.
        /// </summary>
        public static string Get(string strIndex)
        {
            ConfigMember cm = new ConfigMember(strIndex, null);
            int nPos = Array.BinarySearch(m_aMembers, 0, m_nNextIndex, cm);
            if (nPos < 0)
                return null;
            else
                return m_aMembers[nPos].m_strResult;
        }

        private static ConfigMember[] m_aMembers;
        private static int m_nNextIndex;
        /// <summary>
        /// Runs before first use, so the table starts empty with 130 slots.
        /// </summary>
        static ApplicationConfigStrings()
        {
            m_nNextIndex = 0;
            m_aMembers = new ConfigMember[130];
        }
    }

    /// <summary>
    /// Keeps timing statistics in whole milliseconds for ten channels, numbered 0 to 9. Any other
    /// channel number throws IndexOutOfRangeException.
    /// </summary>
    public static class PerformanceStats
    {

        static PerformanceStats()
        {
            m_Min = new ulong[size];
            m_Total = new ulong[size];
            m_Max = new ulong[size];
            m_CurrentStart = new ulong[size];
            m_Number = new ulong[size];
            m_LastCalcedValue = new ulong[size];
            Win32.QueryPerformanceFrequency(out m_frequency);
            // Dividing by 1000 turns the counter frequency into ticks per millisecond. For
            // example, at 10,000,000 ticks per second there are 10,000 ticks per millisecond, so
            // 25,000,000 elapsed ticks become 2500 ms.
            m_frequency /= 1000;
        }

        /// <summary>
        /// Resets every channel. Min starts at 0xffffffff so that the first Math.Min in Stop or
        /// RepeatTime takes the measured value.
        /// </summary>
        public static void Clear()
        {
            for (int i = 0; i < size; i++)
            {
                m_Min[i] = 0xffffffff;
                m_Total[i] = 0;
                m_Max[i] = 0;
                m_CurrentStart[i] = 0;
                m_Number[i] = 0;
                m_LastCalcedValue[i] = 0;
            }
        }

        //This measures the length of time between the Start and Stop
        //Start and Stop pairs my be nested, but must follow the First In Last Out rule

        public static void Start(int nChan)
        {
            // Records the start tick for the channel; a second Start on the same channel before
            // Stop overwrites it.
            Win32.QueryPerformanceCounter(out m_CurrentStart[nChan]);
        }

        public static void Stop(int nChan)
        {
            ulong nElapsed;
            Win32.QueryPerformanceCounter(out nElapsed);
            // The division below truncates, so an interval shorter than one millisecond counts as
            // 0 ms.
            nElapsed -= m_CurrentStart[nChan];
            nElapsed = nElapsed / m_frequency;
            m_LastCalcedValue[nChan] = nElapsed;
            m_Number[nChan]++;
            m_Total[nChan] += nElapsed;
            m_Min[nChan] = Math.Min(m_Min[nChan], nElapsed);
            m_Max[nChan] = Math.Max(m_Max[nChan], nElapsed);
        }

        //This measures the time between the calls to this method.
        public static void RepeatTime(int nChan)
        {
            ulong nNow;
            Win32.QueryPerformanceCounter(out nNow);

            // A zero start means the channel has no earlier call, so the first call only records
            // the time and adds no sample. Clear resets a channel to this state.
            if (m_CurrentStart[nChan] == 0)
            {
                m_CurrentStart[nChan] = nNow;
                return;
            }

            ulong nElapsed = nNow - m_CurrentStart[nChan];
            m_CurrentStart[nChan] = nNow;

            nElapsed = nElapsed / m_frequency;

            m_Number[nChan]++;
            m_Total[nChan] += nElapsed;
            m_Min[nChan] = Math.Min(m_Min[nChan], nElapsed);
            m_Max[nChan] = Math.Max(m_Max[nChan], nElapsed);
            m_LastCalcedValue[nChan] = nElapsed;
        }

        /// <summary>
        /// Returns the most recent interval from Stop or RepeatTime, in milliseconds.
        /// </summary>
        public static float GetValue(int nChan)
        {
            return (float)m_LastCalcedValue[nChan];
        }

        public static void Show()
        {
            string str = "";
            for (int i = 0; i < size; i++)
            {
                if (m_Number[i] == 0)
                    continue;
                // The mean is the integer quotient of total by count, so it is rounded down.
                // Channels without samples are skipped, which also avoids dividing by zero.
                str += (i + " Min:" + m_Min[i] + "ms  Mean:" + (m_Total[i] / m_Number[i]) + "ms  Max:" + m_Max[i] + "    Number:" + m_Number[i] + "\n");
            }
            MessageBox.Show(str);
        }

        const int size = 10;
        private static ulong[] m_Min;
        private static ulong[] m_Total;
        private static ulong[] m_Max;
        private static ulong[] m_CurrentStart;
        private static ulong[] m_Number;
        private static ulong[] m_LastCalcedValue;
        private static ulong m_frequency;
    }

    /// <summary>
    /// Maps message identifiers to text. m_References stays index-aligned with m_SortedIDs, and LU
    /// looks up by binary search, so one of the two initialisers must run first or the search on a
    /// null array throws.
    /// </summary>
    public class MT
    {
        const int MAXERRORS = 10;
        private static string[] m_SortedIDs;
        private static string[] m_References;

        public static void InitialiseMessageStrings(string[] IDArray, string strFilename)
        {
            //Create a sorted ID array
            m_SortedIDs = IDArray;
            // m_SortedIDs refers to the caller's own array, so this sort also reorders IDArray.
            Array.Sort(m_SortedIDs);
            // and another to hold strings
            m_References = new string[m_SortedIDs.Length];

            //Read in the file
            string strError1 = "";
            int nErrors = 0;
            string strError2 = "";
            int nMissing = 0;
            //For all the string read in
            try
            {
                using (StreamReader str = new StreamReader(strFilename))
                {
                    char[] sep = new char[] { '\t', ' ' };
                    string strLine;
                    while ((strLine = str.ReadLine()) != null)
                    {
                        // Lines are trimmed, and blank lines and lines starting with ';' are
                        // skipped as comments.
                        strLine = strLine.Trim();
                        if (strLine.Length == 0 || strLine.IndexOf(';') == 0)
                            continue;

                        // The identifier ends at the first tab or space, and the rest of the line,
                        // trimmed, is its text. For example, "Key1\t  Done " gives "Key1" and
                        // "Done", while a line holding only an identifier maps to an empty string.
                        int n = strLine.IndexOfAny(sep);
                        string strIdentifier;
                        string strResult;
                        if (n != -1)
                        {
                            strIdentifier = strLine.Substring(0, n);
                            strResult = strLine.Substring(n).Trim();
                        }
                        else
                        {
                            strIdentifier = strLine;
                            strResult = "";
                        }

                        //if it COMPARES to one identifier then put this string in the corresponding reference
                        int m = Array.BinarySearch(m_SortedIDs, strIdentifier);
                        // A repeated identifier overwrites the earlier text, so the last line in
                        // the file wins.
                        if (m >= 0)
                            m_References[m] = strResult;
                        else
                        {
                            //else error
                            if (nErrors == 0)
                            {
                                strError1 += "The following identifiers were in the file but not required\n\n";
                            }
                            // At most MAXERRORS (10) unknown identifiers are listed. The eleventh
                            // adds one "Only first" line, after which nErrors stays at 11 and
                            // later ones add nothing.
                            if (nErrors < MAXERRORS)
                            {
                                strError1 += strIdentifier + " " + strResult + "\n";
                                nErrors++;
                            }
                            else if (nErrors == MAXERRORS)
                            {
                                strError1 += "Only first " + MAXERRORS + " errors shown......\n";
                                nErrors++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure opening or reading the file is rethrown as an ArgumentException
                // carrying only the message, so the missing-identifier check is never reached.
                throw new ArgumentException(e.Message);
            }
            //For all references
            for (int i = 0; i < m_References.Length; i++)
            {
                //if it is still null
                if (m_References[i] == null)
                {
                    //error
                    if (nMissing == 0)
                    {
                        // The blank lines separate the two lists when both are reported.
                        if (nErrors > 0)
                            strError2 += "\n\n";
                        strError2 += "The following identifiers were not in the file but are required:-\n\n";
                    }
                    if (nMissing < MAXERRORS)
                    {
                        strError2 += m_SortedIDs[i] + "\n";
                        nMissing++;
                    }
                    else if (nMissing == MAXERRORS)
                    {
                        strError2 += "Only first " + MAXERRORS + " errors shown......\n";
                        nMissing++;
                    }
                }
            }
            // Reports all problems in one error box, right-to-left when RTLHelp.RTL is set.
            // Loading still completes, and LU then returns "Message Error" for any missing entry.
            if (nErrors > 0 || nMissing > 0)
                RTLHelp.RTLMessageBoxShow(strError1 + strError2, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns "Message Error" both for identifiers that are not listed and for listed ones
        /// that were never given text.
        /// </summary>
        public static string LU(string strID)
        {
            int n;
            if ((n = Array.BinarySearch(m_SortedIDs, strID)) >= 0)
            {
                if (m_References[n] != null)
                    return m_References[n];
                else
                    return "Message Error";
            }
            else
                return "Message Error";
        }

        public static void InitialiseMessageStringsFromProgram(string[] astrCombined)
        {
            // Entries alternate between identifier and text, so {"A","x","B","y"} gives two
            // entries. An odd trailing element is dropped by the integer halving.
            int nEntries = astrCombined.Length / 2;
            m_SortedIDs = new string[nEntries];
            m_References = new string[nEntries];

            for (int i = 0; i < nEntries; i++)
            {
                m_SortedIDs[i] = astrCombined[i * 2];
                m_References[i] = astrCombined[i * 2 + 1];
            }

            // Sorting the keys together with their items keeps each text at the same index as its
            // identifier, which LU relies on.
            System.Array.Sort(m_SortedIDs, m_References);
        }
    }
}
