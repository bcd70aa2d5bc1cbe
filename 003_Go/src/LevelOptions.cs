/*
 * Holds per-user-level feature switches and integer settings as static tables, with rows indexed
 * by level and columns by the two enums. ReadLevelData first enables every boolean option for
 * every level. It then clears options based on three-character configuration strings.
 * ReadIntegerValues fills the integer table from comma-separated configuration values. Level picks
 * the active row, and b and n read from that row, so Level must be set before reads if the default
 * of 0 is not wanted.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Go
    {
    public struct LevelOptions
        {
        public enum IndexInt  {
            Timing_TimeNDP = 0,
            Timing_DistanceNDP,
            Timing_VelocityNDP,
            Timing_AccelerationNDP,
            Timing_MomentumNDP,
            Timing_KENDP,

            EnumSize
            };

        public enum Index  {
            Open = 0,
            Save,
            SaveAs,
            SaveSetup,
            Print,
            ExportExcel,
            ExportSID,
            MergeFile,
            MergeRetrieve,
            Interface,
            CopyTable,
            CopyGraph,
            CopyWindow,
            TransferGraph,
            Delete,
            EraseDataSet,
            SelectionWizard,
            UseSelection,
            NumGraphs,
            GraphOptions,
            XAxisOptions,
            YAxisOptions,
            DisplayOptions,
            ShowTable,
            Overlay,
            SensorConfig,
            ChangeUnits,
            ShowDataAs,
            Values,
            Interval,
            Difference,
            Area,
            Gradient,
            ShowStats,
            Smoothing,
            PreFunction,
            PostFunction,
            BestFit,
            Notes,
            ResetMinMax,
            ShowCalculation,
            TestMode,
            Help,
            AdvancedWizard,
            Scope,
            GraphTriggers,
            TimingWizardFull,

            TBLevel1,
            TBLevel2,
            Always,

            EnumSize
            };




        /// <summary>
        /// Both table row counts and the valid range of Level depend on this value.
        /// </summary>
        private const int m_nNumLevels = 2;
        private static int m_nLevel = 0;
        /// <summary>
        /// Columns run to EnumSize inclusive, so the EnumSize entry itself also has a slot.
        /// </summary>
        public static bool [,] m_abData = new bool[m_nNumLevels, (int) Index.EnumSize + 1];
        public static int [,] m_anData = new int[m_nNumLevels, (int) IndexInt.EnumSize + 1];


        public static void ReadLevelData()
            {
            int nColumn;
            int nRead;

            // Every flag starts as true, so a feature stays enabled unless its config string turns
            // it off.
            for (nColumn = 0; nColumn < m_nNumLevels; nColumn++)
                {
                for (nRead = 0; nRead <= (int) LevelOptions.Index.EnumSize ; nRead++)
                    {
                    m_abData[nColumn,nRead] = true;
                    }
                }


            StringBuilder sb = new StringBuilder();

            for (nRead = 0; nRead <= (int) LevelOptions.Index.EnumSize ; nRead++)
                {
                sb.Length = 0;
                // Each key is this prefix plus the enum member name, e.g. the key for Index.Print
                // ends in "_Print".
                sb.Append ("DisableFeatureL321_");

                sb.Append (((LevelOptions.Index) nRead).ToString());
                string s = JalreNex.ApplicationConfigStrings.Get (sb.ToString());
                // Any string that is missing or not exactly three characters long leaves the
                // feature enabled at all levels.
                if (null != s && 3 == s.Length)
                    {
                    // The characters map to levels in reverse order: s[0] to level 2, s[1] to
                    // level 1, s[2] to level 0. Any character other than '0' disables the feature.
                    // For example "001" disables it at level 0 only. With two levels the s[0]
                    // check never applies.
                    if ('0' != s[0] && m_nNumLevels > 2)
                        m_abData[2, nRead] = false;

                    if ('0' != s[1])
                        m_abData[1, nRead] = false;

                    if ('0' != s[2])
                        m_abData[0, nRead] = false;
                    }
                }
            }


        private static void ReadIntegerValues (string strID, IndexInt nIndex)
            {
            string s = JalreNex.ApplicationConfigStrings.Get (strID);

            // Values are assigned from the highest level down. With "5,3", level 1 gets 5 and
            // level 0 gets 3. If a string has fewer values than levels, the remaining levels reuse
            // the last value, so "7" gives 7 to both. Values beyond the level count are ignored.
            for (int n = m_nNumLevels - 1; -1 != n; n--)
                {
                string strNum;
                int nComma = s.IndexOf (',');
                if (-1 != nComma)
                    {
                    strNum = s.Substring (0, nComma);
                    s = s.Substring (nComma + 1);
                    }
                else
                    strNum = s;

                // Parsing uses the invariant culture, so number formats do not depend on the
                // machine's locale. A non-numeric entry throws.
                m_anData[n, (int)nIndex] = int.Parse (strNum, System.Globalization.CultureInfo.InvariantCulture);
                }
            }




/////////////////////////////////////////////////////////////////////////
        public static int Level
            {
            get
                {
                return m_nLevel;
                }

            set
                {
                // Only 0 to m_nNumLevels-1 is accepted; anything else throws and leaves the
                // current level unchanged.
                if (value >= 0  &&  value < m_nNumLevels)
                    {
                    m_nLevel = value;
                    return;
                    }

                throw (new System.ArgumentOutOfRangeException (
                                    string.Format ("The Level must be 0 to {0} inclusive", m_nNumLevels - 1)));
                }
            }


        // For Boolean options
        public static bool b (LevelOptions.Index nIndex)
            {
            // These pseudo-options are computed from the current level rather than read from the
            // table: TBLevel1 is true only at level 0, TBLevel2 only at level 1, and Always is
            // true at every level.
            if (nIndex == LevelOptions.Index.TBLevel1)
                return m_nLevel == 0;

            if (nIndex == LevelOptions.Index.TBLevel2)
                return m_nLevel == 1;

            if (nIndex == LevelOptions.Index.Always)
                return true;



            return m_abData[m_nLevel, (int)nIndex];
            }

        // For the "int" options
        public static int n (LevelOptions.IndexInt nIndex)
            {
            // Returns the value for the current level, which is 0 for any setting that was never
            // read.
            return m_anData[m_nLevel, (int)nIndex];
            }

        }
    }
