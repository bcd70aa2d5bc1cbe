/*
 * Implements the rectangular Process block of a flowchart, in one of three kinds: Wait, Make
 * (assignment) or Procedure call. The same text parameters drive drawing, a step-by-step
 * interpreter and compilation into CompileInfo entries. Each SingleStep call returns the block to
 * run next. A Wait block returns itself while its deadline, stored in ControlThread.m_lWaitEnd, is
 * still in the future. Any step returns null after setting DS.m_strErrorString when an error
 * occurs. The compile path is stricter than run time: a Wait needs a literal of at most 25.5, a
 * repeat count must be 1 to 255, and Make accepts only X or Y set from one + or - of X, Y or
 * constants.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Text;
using System.Collections;

using JalreNex;
using VelnoRa;

namespace Go
{
    public class FlowChartItem_Process : FlowChartItemBase
    {
        // ---------------------------------------
        // Static Functions
        // ---------------------------------------
        public static SizeF m_sizeItem = new Size(30, 15);

        /// <summary>
        /// Device-pixel size of the drag outline; it stays zero until SetInitialXORSize runs.
        /// </summary>
        static Size m_sizeXOR;

        public static void SetInitialXORSize(Graphics g)
        {
            PointF[] ptf = new PointF[1];
            ptf[0] = new PointF(m_sizeItem.Width, m_sizeItem.Height);
            // Maps the width and height, treated as a point, from world to device space, then
            // rounds them: at a 2x scale with no translation, 30 x 15 becomes 60 x 30.
            g.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, ptf);
            m_sizeXOR = new Size((int)(ptf[0].X + 0.5f), (int)(ptf[0].Y + 0.5f));
        }
        // ---------------------------------------
        // BLOCK TYPES
        // ---------------------------------------
        public enum ProcessType
        {
            /// <summary>
            /// The state of a new block; it steps straight to m_fcibNext1 and compiles to a single
            /// NOP.
            /// </summary>
            NotSet,
            Wait,
            Procedure,
            Make,
        };
        private enum OpType
        {
            /// <summary>
            /// Used only while parsing Make expressions.
            /// </summary>
            Plus,
            Minus,
            None,
        };
        private enum VarType
        {
            /// <summary>
            /// An operand kind in a Make expression: register X, register Y, or an integer
            /// constant.
            /// </summary>
            X,
            Y,
            Const,
        };
        public struct ProcessParameters : ICloneable
        {
            /// <summary>
            /// Selects which of the string fields below are used.
            /// </summary>
            public ProcessType m_nFCType;
            public string m_strWait;                // NOTE: could be a variable or a value
            public string m_strMakeAssign;          // X or Y -- could make this an int to be a variable
            public string m_strMakeExpression;
            public string m_strProcedure;
            public string m_strProcRepeat;          // NOTE: could be a variable or a value

            /// <summary>
            /// Strings start empty, not null, so display and IsNullOrEmpty checks work on an unset
            /// block.
            /// </summary>
            public ProcessParameters(ProcessType nFCType)
            {
                m_nFCType = nFCType;
                m_strWait = "";
                m_strMakeAssign = "";
                m_strMakeExpression = "";
                m_strProcedure = "";
                m_strProcRepeat = "";
            }

            /// <summary>
            /// Assigning this to a local copies every field of the struct. The string references
            /// are shared, which does not matter because strings are immutable. The copy is
            /// returned boxed.
            /// </summary>
            public object Clone()
            {
                ProcessParameters opp = this;
                return opp;
            }
        };

        /// <summary>
        /// Builds display text from localized format strings by kind; NotSet gives an empty string.
        /// A repeat count is added, after one space, only when it is non-empty.
        /// </summary>
        public static string ParameterToString(ProcessParameters opp)
        {
            StringBuilder sb = new StringBuilder();

            switch (opp.m_nFCType)
            {
                case ProcessType.Wait:
                    sb.AppendFormat(MT.LU("FCI_PROC_S1"), opp.m_strWait);
                    break;
                case ProcessType.Make:
                    sb.AppendFormat(MT.LU("FCI_PROC_S2"), opp.m_strMakeAssign, opp.m_strMakeExpression);
                    break;
                case ProcessType.Procedure:
                    sb.AppendFormat(MT.LU("FCI_PROC_S3"), opp.m_strProcedure);
                    if (!string.IsNullOrEmpty(opp.m_strProcRepeat))
                    {
                        sb.Append(" ");
                        sb.AppendFormat(MT.LU("FCI_PROC_S4"), opp.m_strProcRepeat);
                    }
                    break;
            }

            return sb.ToString();
        }

        // ---------------------------------------
        // Public Data
        // ---------------------------------------
        public ProcessParameters m_parameters;

        // ---------------------------------------
        // Single Step
        // ---------------------------------------
        public static FlowChartItemBase SingleStep(ControlThread ct, FlowChartItemBase fcib)
        {
            // Callers must pass a Process block; any other type throws InvalidCastException.
            FlowChartItem_Process fc = (FlowChartItem_Process)fcib;

            if (fc.m_parameters.m_nFCType == ProcessType.Wait)
                return SingleStep_Wait(ct, fc);
            else if (fc.m_parameters.m_nFCType == ProcessType.Make)
                return SingleStep_Make(ct, fc);
            else if (fc.m_parameters.m_nFCType == ProcessType.Procedure)
                return SingleStep_Procedure(ct, fc);

            // NotSet blocks do nothing and pass control on.
            return fc.m_fcibNext1;
        }
        // ---------------------------------------
        // Single Step - Wait
        // ---------------------------------------
        static FlowChartItemBase SingleStep_Wait(ControlThread ct, FlowChartItem_Process fc)
        {
            FlowChartItemBase fcib = null;

            // In single-step mode, or on a block with a breakpoint, the wait is skipped and the
            // step moves on at once.
            if (DS.m_bSingleStep) return fc.m_fcibNext1;
            if (fc.m_bBreakPoint) return fc.m_fcibNext1;

            // ------------------------------
            // Compute end of wait time
            // ------------------------------
            if (ct.m_lWaitEnd == 0)
            {
                // Get seconds to wait
                float fWaitSec;
                // The wait runs at run time, so the expression may use variables; it is evaluated
                // once, when the wait starts.
                DS.ExpressionEval(out fWaitSec, fc.m_parameters.m_strWait, DS.EvalMode.RunTime);
                // Evaluation errors stop the run by returning null.
                if (DS.m_strErrorString != null) return null;

                // Compute CPU clicks to wait
                ulong lStartTime = 0;
                // The current performance-counter count marks the start of the wait.
                Win32.QueryPerformanceCounter(out lStartTime);

                // get core speed
                ulong lClockHz = 0;
                Win32.QueryPerformanceFrequency(out lClockHz);

                // Converts seconds to counter ticks. For example, 1.5 s at a 3,000,000 Hz
                // frequency is 4,500,000 ticks past the start count. A negative wait ends at once.
                if (fWaitSec < 0) fWaitSec = 0;
                ct.m_lWaitEnd = (ulong)(fWaitSec * (float)lClockHz) + lStartTime;

                // Returning this same block makes the next call take the polling branch below,
                // because m_lWaitEnd is now non-zero.
                fcib = fc;
            }

            // ------------------------------
            // check to see if done waiting
            // ------------------------------
            else
            {
                ulong lCurrTime = 0;
                Win32.QueryPerformanceCounter(out lCurrTime);

                // Before the deadline, the block keeps control and the interpreter calls it again.
                if (lCurrTime < ct.m_lWaitEnd)
                {
                    fcib = fc;
                }
                else
                {
                    // Clearing the deadline marks no wait in progress, so the next Wait block
                    // starts afresh.
                    ct.m_lWaitEnd = 0;
                    fcib = fc.m_fcibNext1;
                }
            }

            return fcib;
        }
        // ---------------------------------------
        // Single Step - Make
        // ---------------------------------------
        static FlowChartItemBase SingleStep_Make(ControlThread ct, FlowChartItem_Process fc)
        {
            // Eval right hand side
            float f;
            // Run time uses the full expression evaluator, so expressions that the compile path
            // rejects, such as those using * or /, can still run here.
            DS.ExpressionEval(out f, fc.m_parameters.m_strMakeExpression, DS.EvalMode.RunTime);
            if (DS.m_strErrorString != null) return null;

            // Store into left hand side
            DS.Vars_SetValue(fc.m_parameters.m_strMakeAssign, f);

            // An assignment always continues with the single successor.
            return fc.m_fcibNext1;
        }
        // ---------------------------------------
        // Single Step - Procedure
        // ---------------------------------------
        static FlowChartItemBase SingleStep_Procedure(ControlThread ct, FlowChartItem_Process fc)
        {
            // This stays null unless a matching procedure Start block is found.
            FlowChartItemBase fcib = null;

            // ----------------------------
            // Push "next" onto the stack
            // ----------------------------
            ct.m_stack.Push(fc.m_fcibNext1);

            // ----------------------------
            // Find the start block
            // ----------------------------
            foreach (FlowChart fcTemp in DS.m_alFlowCharts)
            {
                // Scans the blocks of every flowchart for a Procedure-type Start block whose name
                // equals the called name; the == test is case-sensitive. The first match ends both
                // loops.
                foreach (FlowChartItemBase fcibTemp in fcTemp.m_alFCI)
                {
                    FlowChartItem_Start fcs = fcibTemp as FlowChartItem_Start;
                    if (fcs == null) continue;
                    if (fcs.m_parameters.m_nFCType != FlowChartItem_Start.StartType.Procedure) continue;

                    if (fcs.m_parameters.m_strName != fc.m_parameters.m_strProcedure) continue;

                    fcib = fcs;
                    break;
                }
                if (fcib != null) break;
            }

            // No procedure with that name: the step reports a localized error and returns null.
            if (fcib == null)
            {
                DS.m_strErrorString = MT.LU("FCI_PROC_RTE1");
                return null;
            }

            ct.m_fcCurrentProcedure = fcib;

            // ----------------------------
            // procedure repeat count
            // ----------------------------
            if (string.IsNullOrEmpty(fc.m_parameters.m_strProcRepeat))
            {
                // An empty repeat field means one call.
                ct.m_nProcRepeat = 1;
            }
            else
            {
                float f;

                DS.ExpressionEval(out f, fc.m_parameters.m_strProcRepeat, DS.EvalMode.RunTime);
                if (DS.m_strErrorString != null) return null;
                // Adds 0.5, then casts, which truncates: 2.6 becomes 3.1 and then 3, and 2.4
                // becomes 2.9 and then 2.
                ct.m_nProcRepeat = (int)(f + 0.5f);     // Round off any decimals
                // Counts below 1 after rounding are errors, and the message shows the rounded
                // value.
                if (ct.m_nProcRepeat < 1)
                {
                    DS.m_strErrorString = string.Format(MT.LU("FCI_PROC_RTE2"), ct.m_nProcRepeat);
                    return null;
                }
            }

            // Flags that execution moves into another chart; the procedure's Start block becomes
            // the next block to run.
            ct.m_bFlowChartChanged = true;
            return fcib;
        }

        // ---------------------------------------
        // Constructors - Destructors
        // ---------------------------------------
        public FlowChartItem_Process(Point ptLocation)
            : base(ptLocation)
        {
            // A new block has no kind yet.
            m_parameters = new ProcessParameters(ProcessType.NotSet);
        }
        // ---------------------------------------
        // DeepCopy related functions
        // ---------------------------------------
        public override object DeepClone()
        {
            // Builds a fresh block, then copies the base and Process parameters onto it through
            // DeepCopyParameters.
            FlowChartItem_Process fcShape = new FlowChartItem_Process(new Point(-1, -1));

            DeepCopyParameters(fcShape);

            return fcShape;
        }
        protected override void DeepCopyParameters(FlowChartItemBase fcib)
        {
            // Base fields are copied first; the cast assumes fcib is a Process block.
            base.DeepCopyParameters(fcib);
            (fcib as FlowChartItem_Process).m_parameters = (ProcessParameters)m_parameters.Clone();
        }
        // ---------------------------------------
        // Save/Load related functions
        // ---------------------------------------
        public override void GetSaveString(out string str, FlowChart fc)
        {
            // Builds "FCI_Process=x,y,next1,next2,type,wait,assign,expression,procedure,repeat,"
            // with a trailing comma, for example "FCI_Process=10,20,3,-1,Wait,1.5,,,,,".
            StringBuilder sb = new StringBuilder();

            sb.Append("FCI_Process=");
            // Coordinates use the invariant culture, so SetLoadString parses them the same way
            // whatever the locale.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},", m_ptLocation.X, m_ptLocation.Y);

            // Find the index numbers of the "Next" shapes
            int nNext1 = fc.m_alFCI.IndexOf(m_fcibNext1);
            // IndexOf gives -1 when the successor is not in this chart's item list.
            int nNext2 = fc.m_alFCI.IndexOf(m_fcibNext2);
            sb.AppendFormat("{0},{1},", nNext1, nNext2);

            // The enum is written by name, such as Make, and read back by Enum.Parse.
            sb.AppendFormat("{0},", m_parameters.m_nFCType);
            sb.AppendFormat("{0},", m_parameters.m_strWait);
            sb.AppendFormat("{0},{1},", m_parameters.m_strMakeAssign, m_parameters.m_strMakeExpression);
            sb.AppendFormat("{0},{1},", m_parameters.m_strProcedure, m_parameters.m_strProcRepeat);

            str = sb.ToString();
        }
        /// <summary>
        /// Reads the fields in the order GetSaveString writes them, without the prefix: strP[0] is
        /// x and strP[9] is the repeat count. Successor indices stay as integers here, to be turned
        /// into block references later.
        /// </summary>
        public override void SetLoadString(string[] strP)
        {
            m_ptLocation.X = float.Parse(strP[0], System.Globalization.CultureInfo.InvariantCulture);
            m_ptLocation.Y = float.Parse(strP[1], System.Globalization.CultureInfo.InvariantCulture);
            m_nNext1PreFixup = int.Parse(strP[2]);
            m_nNext2PreFixup = int.Parse(strP[3]);

            // FlowChartItem_Process.Parameters
            m_parameters.m_nFCType = (ProcessType)Enum.Parse(typeof(ProcessType), strP[4], true);
            m_parameters.m_strWait = strP[5];
            m_parameters.m_strMakeAssign = strP[6];
            m_parameters.m_strMakeExpression = strP[7];
            m_parameters.m_strProcedure = strP[8];
            m_parameters.m_strProcRepeat = strP[9];
        }
        // ---------------------------------------
        // Drawing
        // ---------------------------------------
        public override void DrawXORSelf()
        {
            // An X or Y of -1 means no outline location is set.
            if (m_ptXORLocation.X == -1 || m_ptXORLocation.Y == -1) return;

            // Five x,y pairs trace the rectangle clockwise and close it back at the first corner,
            // so Polyline gets a point count of 5.
            int[] n = new int[10];
            n[0] = m_ptXORLocation.X;
            n[1] = m_ptXORLocation.Y;
            n[2] = m_ptXORLocation.X + m_sizeXOR.Width;
            n[3] = m_ptXORLocation.Y;
            n[4] = m_ptXORLocation.X + m_sizeXOR.Width;
            n[5] = m_ptXORLocation.Y + m_sizeXOR.Height;
            n[6] = m_ptXORLocation.X;
            n[7] = m_ptXORLocation.Y + m_sizeXOR.Height;
            n[8] = m_ptXORLocation.X;
            n[9] = m_ptXORLocation.Y;

            // Use API - just draw the darn line
            Win32.Polyline(m_hXORDC, n, 5);
        }
        public override void DrawSelf(Graphics g, FCIBackground nBack)
        {
            Brush brushBackground = null;

            switch (nBack)
            {
                // Each background state maps to a colour from DS.
                case FlowChartItemBase.FCIBackground.Normal: brushBackground = new SolidBrush(DS.m_colSymbolNormal); break;
                case FlowChartItemBase.FCIBackground.Running: brushBackground = new SolidBrush(DS.m_colSymbolRunning); break;
                case FlowChartItemBase.FCIBackground.Selected: brushBackground = new SolidBrush(DS.m_colSymbolSelected); break;
                case FlowChartItemBase.FCIBackground.Error: brushBackground = new SolidBrush(DS.m_colSymbolError); break;
            }

            DrawMiddle(g, brushBackground);
            // The brush was created above for this single draw, so it is disposed here.
            brushBackground.Dispose();

            // Breakpoint stuff .. draw it outside and to the left
            if (m_bBreakPoint)
            {
                // The breakpoint mark sits 7.5 world units to the left of the block.
                DrawBreakPoint(g, m_ptLocation + new SizeF(-7.5f, 0.0f));
            }

            // Draw a connecting circle if this block is the connection marker
            if (DS.m_fcibConnectionMarker == this)
            {
                // A 4-unit dot centred on the outgoing connection point shows this block is the
                // connection marker.
                PointF ptf = GetFromPoint(0);
                g.FillEllipse(Brushes.Blue, ptf.X - 2, ptf.Y - 2, 4, 4);
            }
        }
        protected override void DrawMiddle(Graphics g, Brush brush)
        {
            Pen pen = new Pen(Color.Black, 0.25f);

            RectangleF rectf = new RectangleF(m_ptLocation, m_sizeItem);

            g.FillRectangle(brush, rectf);
            g.DrawRectangle(pen, rectf.X, rectf.Y, rectf.Width, rectf.Height);

            // Procedure calls get two inner vertical bars at 5% and 95% of the width: with a width
            // of 30, at x + 1.5 and x + 28.5.
            if (m_parameters.m_nFCType == ProcessType.Procedure)
            {
                g.DrawLine(pen, m_ptLocation.X + m_sizeItem.Width * 0.05f,
                    m_ptLocation.Y, m_ptLocation.X + m_sizeItem.Width * 0.05f,
                    m_ptLocation.Y + m_sizeItem.Height);
                g.DrawLine(pen, m_ptLocation.X + m_sizeItem.Width * 0.95f,
                    m_ptLocation.Y, m_ptLocation.X + m_sizeItem.Width * 0.95f,
                    m_ptLocation.Y + m_sizeItem.Height);
            }

            string str = ParameterToString(m_parameters);
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            // Text is centred both ways within the block's rectangle.
            g.DrawString(str, DS.m_fontFCItems, Brushes.Black, new RectangleF(m_ptLocation, m_sizeItem), sf);
            pen.Dispose();
            sf.Dispose();
        }
        // ---------------------------------------
        // TEST functions
        // ---------------------------------------
        public override bool HitTest(PointF pt)
        {
            RectangleF rect = new RectangleF(m_ptLocation, m_sizeItem);
            // The point must fall inside the block's rectangle in world coordinates.
            return rect.Contains(pt);
        }
        public override bool IsContainedIn(RectangleF rectf)
        {
            // The whole block must lie inside rectf; partial overlap returns false.
            RectangleF rect = new RectangleF(Location, m_sizeItem);
            if (rectf.Contains(rect))
                return true;

            return false;
        }
        // ---------------------------------------
        // Find connection points
        // ---------------------------------------
        public override PointF GetToPoint()
        {
            // The top centre is where incoming links attach; a block at (10,20) gives (25,20).
            return new PointF(m_ptLocation.X + m_sizeItem.Width / 2.0f, m_ptLocation.Y);
        }
        public override PointF GetFromPoint(int nIndex)
        {
            // The bottom centre for any nIndex, since a process block has one exit: a block at
            // (10,20) gives (25,35).
            return new PointF(m_ptLocation.X + m_sizeItem.Width / 2.0f,
                m_ptLocation.Y + m_sizeItem.Height);
        }
        // ---------------------------------------
        // Assembly language stuff
        // ---------------------------------------
        public override string GetProcedureString()
        {
            // Procedure text matches the displayed label.
            return ParameterToString(m_parameters);
        }
        public override void GetMaxXandY(out float fMaxX, out float fMaxY)
        {
            // The bottom-right corner, used to find the drawing's extent.
            fMaxX = m_ptLocation.X + m_sizeItem.Width;
            fMaxY = m_ptLocation.Y + m_sizeItem.Height;
        }
        public override ArrayList GetCompileInfo(ControlDHGProtocol cdhg, bool bIsStart)
        {
            // On a validation error, the list is returned with no entry for this block and
            // DS.m_strErrorString is set.
            ArrayList alCi = new ArrayList();

            switch (m_parameters.m_nFCType)
            {
                case FlowChartItem_Process.ProcessType.NotSet:
                    alCi.Add(new CI_NoFix(CompileInfo.Instr.NOP, this));
                    break;
                case FlowChartItem_Process.ProcessType.Wait:
                    {
                        float fCount;
                        // Only a literal number compiles; a variable or expression that run time
                        // would accept fails here.
                        if (!float.TryParse(m_parameters.m_strWait, out fCount))
                        {
                            DS.m_strErrorString = MT.LU("FCI_PROC_CPE1");
                            break;
                        }
                        // Values above 25.5 seconds are rejected.
                        if (fCount > 25.5f)
                        {
                            DS.m_strErrorString = MT.LU("FCI_PROC_CPE2");
                            break;
                        }

                        // The delay keeps its float value for the Delay fixup kind.
                        CI_Delay ci = new CI_Delay(CompileInfo.Instr.Delay, this, fCount);

                        alCi.Add(ci);
                    } break;
                case FlowChartItem_Process.ProcessType.Procedure:
                    {
                        GetCompileInfo_Procedure(alCi, bIsStart);
                    } break;
                case FlowChartItem_Process.ProcessType.Make:
                    {
                        GetCompileInfo_Make(alCi);
                    } break;
                default:
                    break;
            }

            return alCi;
        }
        void GetCompileInfo_Procedure(ArrayList alCi, bool bIsStart)
        {
            int nRepeat;
            
            // An empty count compiles as one call.
            if (string.IsNullOrEmpty(m_parameters.m_strProcRepeat))
            {
                nRepeat = 1;
            }
            else if (!int.TryParse(m_parameters.m_strProcRepeat, out nRepeat))
            {
                DS.m_strErrorString = MT.LU("FCI_PROC_CPE3");
                return;
            }

            // The range 1 to 255 keeps the count inside the byte cast used for LetBeqConst.
            if (nRepeat < 1 || nRepeat > 255)
            {
                DS.m_strErrorString = MT.LU("FCI_PROC_CPE4");
                return;
            }

            // One call needs only a GoSub and no loop counter.
            if (nRepeat == 1)
            {
                // Single call ... use old code
                alCi.Add(new CI_Gosub(CompileInfo.Instr.GoSub, this, m_parameters.m_strProcedure));
            }
            else
            {
                // Multiple calls, generate new code
                CompileInfo.Instr nZeroVar = CompileInfo.Instr.LetUeq0;
                // The counter is register U when bIsStart is true and V otherwise.
                CompileInfo.Instr nUp1Var = CompileInfo.Instr.LetUeqUp1;
                CompileInfo.Instr nCountVar = CompileInfo.Instr.LetAeqU;
                if (!bIsStart)
                {
                    nZeroVar = CompileInfo.Instr.LetVeq0;
                    nUp1Var = CompileInfo.Instr.LetVeqVp1;
                    nCountVar = CompileInfo.Instr.LetAeqV;
                }

                // Emits counter=0, GoSub, counter+1, B=n, A=counter, then a relative branch taken
                // when A < B. With n = 3, the counter is 1, 2, 3 after successive calls, and the
                // test fails at 3.
                alCi.Add(new CI_NoFix(nZeroVar, this));
                alCi.Add(new CI_Gosub(CompileInfo.Instr.GoSub, this, m_parameters.m_strProcedure));
                alCi.Add(new CI_NoFix(nUp1Var, this));
                alCi.Add(new CI_ConstG2(CompileInfo.Instr.LetBeqConst, this, (byte)nRepeat));
                alCi.Add(new CI_NoFix(nCountVar, this));
                alCi.Add(new CI_BrRel(CompileInfo.Instr.BranchAltB, this, -4));
            }
        }
        /// <summary>
        /// Compiles "assign = A [+|- B]" into register operations. Any error sets
        /// DS.m_strErrorString and returns, leaving whatever was already added to alCi.
        /// </summary>
        void GetCompileInfo_Make(ArrayList alCi)
        {
            // -- Compile the info --
            // assignment variable
            VarType nAssign;
            // The target must be X or Y, in either case.
            if (string.Compare(m_parameters.m_strMakeAssign, "X", true) == 0)
                nAssign = VarType.X;
            else if (string.Compare(m_parameters.m_strMakeAssign, "Y", true) == 0)
                nAssign = VarType.Y;
            else
            {
                DS.m_strErrorString = MT.LU("FCI_PROC_CPE5");
                return;
            }

            // seperator operation (+ - only - No * or / )
            int nOpIndex = m_parameters.m_strMakeExpression.IndexOfAny(new char[] {'+', '-', '*', '/'});
            // Only the first operator is found: "X+Y-3" gives B = "Y-3", which fails the integer
            // parse, and "-5" leaves A empty.
            OpType nOperator;
            if (nOpIndex < 0)
                nOperator = OpType.None;
            else
            {
                // Multiplication and division have no instruction here.
                if (m_parameters.m_strMakeExpression[nOpIndex] == '*' || m_parameters.m_strMakeExpression[nOpIndex] == '/')
                {
                    DS.m_strErrorString = MT.LU("FCI_PROC_CPE6");
                    return;
                }
                if (m_parameters.m_strMakeExpression[nOpIndex] == '+')
                    nOperator = OpType.Plus;
                else
                    nOperator = OpType.Minus;
            }

            // get A value (up to +/- op or end of string)
            string strWord;
            VarType nVarTypeA;
            if (nOperator != OpType.None)
                strWord = m_parameters.m_strMakeExpression.Substring(0, nOpIndex);
            else
                strWord = m_parameters.m_strMakeExpression;
            // Surrounding spaces are allowed, so " X " is read as X.
            strWord = strWord.Trim();
            if (strWord.Length == 0)
            {
                DS.m_strErrorString = MT.LU("FCI_PROC_CPE7");
                return;
            }
            int nConstA=0;
            if (string.Compare(strWord, "X", true) == 0) nVarTypeA = VarType.X;
            else if (string.Compare(strWord, "Y", true) == 0) nVarTypeA = VarType.Y;
            else
            {
                // Interpret as constant
                if (!int.TryParse(strWord, out nConstA))
                {
                    DS.m_strErrorString = MT.LU("FCI_PROC_CPE8");
                    return;
                }
                // Constants above 255 are rejected because they must fit the byte operand.
                if (nConstA > 255)
                {
                    DS.m_strErrorString = MT.LU("FCI_PROC_CPE9");
                    return;
                }
                nVarTypeA = VarType.Const;
            }

            int nConstB=0;
            VarType nVarTypeB=VarType.Const; // To stop compile warnings
            string strB="";
            if (nOperator != OpType.None)
            {
                // A trailing operator, as in "X+", leaves no B operand.
                if (nOpIndex + 1 == m_parameters.m_strMakeExpression.Length)   // Operator is the last char in string
                {
                    DS.m_strErrorString = MT.LU("FCI_PROC_CPE10");
                    return;
                }

                // get B value (operator to eof)
                strB = m_parameters.m_strMakeExpression.Substring(nOpIndex + 1);
                // Catches B made only of spaces, as in "X+  ".
                strB = strB.Trim();
                if (strB.Length == 0)
                {
                    DS.m_strErrorString = MT.LU("FCI_PROC_CPE10");
                    return;
                }
                if (string.Compare(strB, "X", true) == 0) nVarTypeB = VarType.X;
                else if (string.Compare(strB, "Y", true) == 0) nVarTypeB = VarType.Y;
                else
                {
                    // Interpret as constant
                    if (!int.TryParse(strB, out nConstB))
                    {
                        DS.m_strErrorString = MT.LU("FCI_PROC_CPE8");
                        return;
                    }
                    if (nConstB > 255)
                    {
                        DS.m_strErrorString = MT.LU("FCI_PROC_CPE9");
                        return;
                    }
                    nVarTypeB = VarType.Const;
                }
            }

            // -- If operation B is requested, set it first --
            if (nOperator != OpType.None)
            {
                // B is loaded before the target changes, so in "X = 5 + X" B holds the old X
                // before X is set to 5.
                switch (nVarTypeB)
                {
                    case VarType.X: alCi.Add(new CI_NoFix(CompileInfo.Instr.LetBeqX, this)); break;
                    case VarType.Y: alCi.Add(new CI_NoFix(CompileInfo.Instr.LetBeqY, this)); break;
                    case VarType.Const: alCi.Add(new CI_ConstG2(CompileInfo.Instr.LetBeqConst, this, (byte)nConstB)); break;
                }
            }

            // set A into X or Y unless it is already there
            if (nAssign != VarType.X || nVarTypeA != VarType.X)
            {
                // Along with the enclosing test, this skips the load when A is already the target:
                // "X = X + 1" emits only B=1 and X=X+B.
                if (nAssign != VarType.Y || nVarTypeA != VarType.Y)
                {
                    // A constant A is written straight into the target.
                    if (nVarTypeA == VarType.Const)
                    {
                        // set result to constant
                        if (nAssign == VarType.X)
                            alCi.Add(new CI_ConstG1(CompileInfo.Instr.LetXeqConst, this, (byte)nConstA));
                        else
                            alCi.Add(new CI_ConstG1(CompileInfo.Instr.LetYeqConst, this, (byte)nConstA));
                    }
                    else
                    {
                        // set A into X or Y
                        if (nAssign == VarType.X)
                        {
                            // Here A must be Y: the target copies it by clearing X and adding A,
                            // since there is no direct X=Y instruction.
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetAeqY, this));
                            alCi.Add(new CI_ConstG1(CompileInfo.Instr.LetXeqConst, this, 0));
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetXeqXpA, this));
                        }
                        else
                        {
                            // The mirror case: Y = X is done as A=X, Y=0, Y=Y+A. For example, "Y =
                            // X - 2" becomes B=2, A=X, Y=0, Y=Y+A, Y=Y-B.
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetAeqX, this));
                            alCi.Add(new CI_ConstG1(CompileInfo.Instr.LetYeqConst, this, 0));
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetYeqYpA, this));
                        }
                    }
                }
            }

            // do xx op yy if necessary ... 
            if (nOperator != OpType.None)
            {
                // Applies the operator, with B loaded earlier, to the target, which now holds A.
                switch (nAssign)
                {
                    case VarType.X:
                        if (nOperator == OpType.Plus)
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetXeqXpB, this));
                        else
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetXeqXmB, this));
                        break;
                    case VarType.Y:
                        if (nOperator == OpType.Plus)
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetYeqYpB, this));
                        else
                            alCi.Add(new CI_NoFix(CompileInfo.Instr.LetYeqYmB, this));
                        break;
                }
            }
        }
    };
}
