using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Go;
using JalreNex;

namespace Go
{
    public class FlowChart
    {
        // All of the items of the flow chart.
        public ArrayList m_alFCI;
        // Those items that are selected.
        public ArrayList m_alSelectedFCItems;
        // The connections between items.
        public ArrayList m_alConnections;
        // The connections that are selected.
        public ArrayList m_alSelectedConnections;
        // The final text of the flow chart, once it has had lines/indentation/etc calculated.
        public ArrayList m_alText;

        // My constructor.
        public FlowChart()
        {
            m_alFCI = new ArrayList();
            m_alSelectedFCItems = new ArrayList();
            m_alConnections = new ArrayList();
            m_alSelectedConnections = new ArrayList();
            m_alText = new ArrayList();

            // Size is a value type, so each new chart holds its own copy of the default and
            // changing one chart's size leaves the others alone.
            m_sizeMm = FlowChart.sizeDefault;
        }

        public static Size sizeDefault = new Size(100, 200);   // mm
        public Size m_sizeMm;       // Width and height in mm in real life.
        /// <summary>
        /// Lets callers ask for a size without a chart; a null chart gives the default of 100 by
        /// 200 mm.
        /// </summary>
        public static Size GetSizeMM(FlowChart fc)
        {
            if (fc == null)
            {
                return sizeDefault;
            }
            return fc.m_sizeMm;
        }

        // The name of the program or procedure taken from the start item.
        // If no start, says so.
        public string ProcName
        {
            get
            {
                string str = null;
                // Every start item is visited and each match overwrites str, so with several start
                // items the last one in m_alFCI gives the name, unlike GetPointerToStart, which
                // takes the first.
                foreach (FlowChartItemBase fcib in m_alFCI)
                {
                    FlowChartItem_Start fcis = fcib as FlowChartItem_Start;
                    if (fcis != null)
                    {
                        if (fcis.m_parameters.m_nFCType == FlowChartItem_Start.StartType.Start)
                        {
                            str = string.Format(JalreNex.MT.LU("FCI_START_S1"), fcis.m_parameters.m_strName);
                        }
                        else if (fcis.m_parameters.m_nFCType == FlowChartItem_Start.StartType.Procedure)
                        {
                            str = string.Format(JalreNex.MT.LU("FCI_START_S2"), fcis.m_parameters.m_strName);
                        }
                    }
                }
                // Reached when no start item exists or none has the Start or Procedure type; the
                // third text then stands in for the name.
                if (str == null)
                {
                    str = JalreNex.MT.LU("FCI_START_S3");
                }
                return str;
            }
        }

        /// <summary>
        /// Returns the first start item found, whichever its type; bIsStart is true only when that
        /// item is a program start rather than a procedure. Returns null with bIsStart false when
        /// the chart has no start item.
        /// </summary>
        public FlowChartItem_Start GetPointerToStart(out bool bIsStart)
        {
            bIsStart = false;
            foreach (FlowChartItemBase fcib in m_alFCI)
            {
                FlowChartItem_Start fcis = fcib as FlowChartItem_Start;
                if (fcis != null)
                {
                    if (fcis.m_parameters.m_nFCType == FlowChartItem_Start.StartType.Start)
                    {   // This is the starting point for the program
                        bIsStart = true;
                    }
                    return fcis;
                }
            }
            return null;
        }

        /// <summary>
        /// One drawn link from one item to another, with its end points in drawing coordinates.
        /// </summary>
        public class LineInfo
        {
            public FlowChartItemBase m_fcibFrom;
            public FlowChartItemBase m_fcibTo;
            public PointF m_ptStart;
            public PointF m_ptEnd;

            public LineInfo(FlowChartItemBase fcibFrom, FlowChartItemBase fcibTo, PointF ptStart, PointF ptEnd)
            {
                m_fcibFrom = fcibFrom;
                m_fcibTo = fcibTo;
                m_ptStart = ptStart;
                m_ptEnd = ptEnd;
            }
        }
        /// <summary>
        /// One generated text line of the chart, as kept in m_alText.
        /// </summary>
        public class TextInfo
        {
            public String m_str;
            public int m_nLineNumber;
            public bool m_bItalic;
            public bool m_bIndent;
            /// <summary>
            /// Lines with no item of their own may leave this null.
            /// </summary>
            public FlowChartItemBase m_fcibThis;        // The one we should goto
            public FlowChartItemBase m_fcibFixUpGoto;   // The one that is overridden by a goto in its slot
            public FlowChartItemBase m_fcibFixUpGoto2;  // The one that is overridden by a goto in its slot
            public TextInfo(String str, int nLineNumber, bool bItalic, bool bIndent, FlowChartItemBase fcibThis)
            {
                m_str = str;
                m_nLineNumber = nLineNumber;
                m_bItalic = bItalic;
                m_bIndent = bIndent;
                m_fcibThis = fcibThis;
            }
        }
    }
}
