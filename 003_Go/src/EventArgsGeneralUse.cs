/*
 * Event argument made of public slots that senders fill and handlers read by position: six ints,
 * four floats, a further int, a string, a bool, a char, a uint, a FlowChart and a
 * FlowChartItemBase.
 */
using System;

namespace Go
{
    public class EventArgsGeneralUse : EventArgs
    {
        public int nP0;
        public int nP1;
        public int nP2;
        public int nP3;
        public int nP4;
        public int nP5;
        public float fP6;
        public float fP7;
        public float fP8;
        public float fP9;
        public int nP10;
        public string strP11;
        public bool bP12;
        public char cP13;
        public uint uP14;
        public FlowChart fc;
        public FlowChartItemBase fcib;
        /// <summary>
        /// Sets every slot to its type's default, so a handler reading a slot the sender left unset
        /// sees zero, null, false or '\0'.
        /// </summary>
        public EventArgsGeneralUse()
        {
            nP0 = 0;
            nP1 = 0;
            nP2 = 0;
            nP3 = 0;
            nP4 = 0;
            nP5 = 0;
            fP6 = 0;
            fP7 = 0;
            fP8 = 0;
            fP9 = 0;
            nP10 = 0;
            strP11 = null;
            bP12 = false;
            cP13 = '\0';
            uP14 = 0;
            fc = null;
            fcib = null;
        }
    }
}
