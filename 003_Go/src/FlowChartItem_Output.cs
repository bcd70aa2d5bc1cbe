/*
 * Models a flowchart step that drives outputs: it switches numbered outputs on or off, sets motor
 * direction and power, plays or stops a sound, or writes a number across the outputs bit by bit.
 * One OutputParameters value per item holds the chosen type and its expressions. That same value
 * feeds the label text, the single-step runner, the save and load strings and the compiler.
 * SingleStep evaluates the expressions at run time and writes the shared DS.m_ioMaster arrays; it
 * reports failure by leaving DS.m_strErrorString set and returning null. GetCompileInfo accepts
 * only plain numeric literals and turns them into instruction bytes, while drawing uses the static
 * m_sizeItem in world units and the XOR outline uses m_sizeXOR, which SetInitialXORSize fills.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Resources;
using JalreNex;
using VelnoRa;

namespace Go
{
    /// <summary>
    /// Beyond the base item, each instance holds only m_parameters; sizes come from the shared
    /// statics, so every output item has the same 30 x 15 footprint.
    /// </summary>
    public class FlowChartItem_Output : FlowChartItemBase
    {

        /// <summary>
        /// Class that is one of the Flowchart items.
        /// An Output item has member variables for setting one of the four output types:
        /// 1) Output On/Off
        /// 2) Motors
        /// 3) Sound Output
        /// 4) Binary Output
        /// 
        /// It handles Drawing, Hit Testing, Connectors, Loading/Saving, and interfacing with
        /// EDIF, GOT, and SingleStep simulation via the DHG Controller.
        /// 
        /// While it doesn't derive from IFlowChartItem, the FlowChart object feeds it
        /// the appropriate calls.
        /// </summary>

        public static SizeF m_sizeItem = new Size(30, 15);
        // Cached value of XOR Size
        private static Size m_sizeXOR = new Size();

        // Parameteres for this item.
        public OutputParameters m_parameters;

        /// <summary>
        /// Function that is called before we need to know what
        /// the size of each flowchart item is in the X-OR area.
        /// 
        /// It implements an algorithm to detect if the current
        /// Graphics object has a scale of <> 1.
        /// 
        /// If it has a scale <> 1, then produce sizes that will
        /// line up with the flowchart drawn by the print dialog
        /// box, P&Q and copy to clipboard.
        /// </summary>
        public static void SetInitialXORSize(Graphics g)
        {
            PointF[] pt = new PointF[1];
            pt[0] = new PointF(m_sizeItem.Width, m_sizeItem.Height);
            // Maps the world-space item size through the current transform into device pixels, so
            // the XOR outline matches the scaled drawing; a scale of 2.5 turns 30 x 15 into 75 x
            // 37.5.
            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Device, System.Drawing.Drawing2D.CoordinateSpace.World, pt);
            // Adding 0.5 and then truncating rounds these positive sizes to the nearest pixel: 75
            // stays 75 and 37.5 becomes 38. The result is shared by every output item until the
            // next call.
            m_sizeXOR = new Size((int)(pt[0].X + 0.5f), (int)(pt[0].Y + 0.5f));
        }

        /// <summary>
        /// Convert the paramters to a string that is shown on the
        /// flowchart itelf.
        /// </summary>
        public static String ParameterToString(OutputParameters opp)
        {
            StringBuilder sb = new StringBuilder();

            // Each known type adds its label text and a space before the parameters. NotSet
            // matches no case and gets no prefix, and its parameter text is empty too, so its
            // label is blank.
            switch (opp.m_nFCType)
            {
                case OutputType.SwitchOutput:
                    sb.Append(MT.LU("FCI_OUTP_S1"));
                    sb.Append(" ");
                    break;

                case OutputType.SwitchMotor:
                    sb.Append(MT.LU("FCI_OUTP_S2"));
                    sb.Append(" ");
                    break;

                case OutputType.Sound:
                    sb.Append(MT.LU("FCI_OUTP_S3"));
                    sb.Append(" ");
                    break;

                case OutputType.BinaryOutput:
                    sb.Append(MT.LU("FCI_OUTP_S4"));
                    sb.Append(" ");
                    break;

            }

            sb.Append(ParameterToStringParamsOnly(opp));

            return sb.ToString();
        }

        /// <summary>
        /// Convert the paramters to a string that is shown on the
        /// flowchart itelf. This function only places the actual
        /// parameters in a string.
        /// </summary>
        static public String ParameterToStringParamsOnly(OutputParameters opp)
        {
            StringBuilder sb = new StringBuilder();
            int i;

            switch (opp.m_nFCType)
            {
                // The on list is joined with commas, each entry passed through
                // DS.TranslateExpression_Output. The FCI_OUTP_S5 text follows only if that list is
                // non-empty, and the off list is handled the same way with FCI_OUTP_S6.
                case OutputType.SwitchOutput:
                    i = 0;
                    foreach (string strNum in opp.m_alOutputsOn)
                    {
                        sb.Append(DS.TranslateExpression_Output(strNum));
                        // i counts entries so that the comma goes only between entries; the last
                        // entry gets none.
                        if (i < (opp.m_alOutputsOn.Count - 1))
                        {
                            sb.Append(",");
                        }
                        i++;
                    }

                    if (opp.m_alOutputsOn.Count > 0)
                    {
                        sb.AppendFormat(" {0} ", MT.LU("FCI_OUTP_S5")); // on
                    }

                    i = 0;
                    foreach (string strNum in opp.m_alOutputsOff)
                    {
                        sb.Append(DS.TranslateExpression_Output(strNum));
                        if (i < (opp.m_alOutputsOff.Count - 1))
                        {
                            sb.Append(",");
                        }
                        i++;
                    }

                    if (opp.m_alOutputsOff.Count > 0)
                    {
                        sb.AppendFormat(" {0}", MT.LU("FCI_OUTP_S6")); // off
                    }
                    break;

                case OutputType.SwitchMotor:
                    i = 0;
                    foreach (MotorParameter mp in opp.m_alMotors)
                    {
                        sb.Append(DS.TranslateExpression_Motor(mp.m_strMotorExpr));

                        // A positive m_nDir uses FCI_OUTP_S7 and a negative one uses FCI_OUTP_S8,
                        // each as a format string with the power expression as item {0}. Zero
                        // shows the off text and no power.
                        if (mp.m_nDir > 0)
                        {
                            sb.Append(" ");
                            sb.AppendFormat(MT.LU("FCI_OUTP_S7"), mp.m_strPowerExpr);
                        }
                        else if (mp.m_nDir < 0)
                        {
                            sb.Append(" ");
                            sb.AppendFormat(MT.LU("FCI_OUTP_S8"), mp.m_strPowerExpr);
                        }
                        else
                        {
                            sb.AppendFormat(" {0}", MT.LU("FCI_OUTP_S6"));     // off
                        }

                        if (i < (opp.m_alMotors.Count - 1))
                        {
                            sb.Append(",");
                        }
                        i++;
                    }
                    break;

                case OutputType.Sound:

                    switch (opp.m_nSoundType)
                    {
                        case SoundType.Once:
                            // Only the file name without folder or extension is shown, so
                            // C:\snd\beep.wav appears as beep. The Stop case shows no file at all.
                            sb.AppendFormat("{0} ", Path.GetFileNameWithoutExtension(opp.m_strSound));
                            sb.AppendFormat(MT.LU("FCI_OUTP_S9"));
                            break;

                        case SoundType.OnceWait:
                            sb.AppendFormat("{0} ", Path.GetFileNameWithoutExtension(opp.m_strSound));
                            sb.AppendFormat(MT.LU("FCI_OUTP_S10"));
                            break;

                        case SoundType.Loop:
                            sb.AppendFormat("{0} ", Path.GetFileNameWithoutExtension(opp.m_strSound));
                            sb.AppendFormat(MT.LU("FCI_OUTP_S11"));
                            break;

                        case SoundType.Stop:
                            sb.AppendFormat(MT.LU("FCI_OUTP_S12"));
                            break;

                    }
                    break;

                case OutputType.BinaryOutput:

                    // The binary value is shown as its raw expression text, with no translation.
                    sb.AppendFormat("{0}", opp.m_strBinaryOutput);
                    break;

            }

            return sb.ToString();
        }


        /// <summary>
        /// Function that gets called every time the proceedure
        /// runs through one FlowChart Item.
        /// </summary>
        /// <returns>Item to run next</returns>
        public static FlowChartItemBase SingleStep(ControlThread ct, FlowChartItemBase fcib)
        {
            // The cast assumes an output item is passed. NotSet, or any other type value, changes
            // nothing and moves straight on to m_fcibNext1.
            FlowChartItem_Output fc = (FlowChartItem_Output)fcib;

            if (fc.m_parameters.m_nFCType == OutputType.SwitchOutput)
            {
                return SingleStep_Output(ct, fc);
            }
            else if (fc.m_parameters.m_nFCType == OutputType.SwitchMotor)
            {
                return SingleStep_Motor(ct, fc);
            }
            else if (fc.m_parameters.m_nFCType == OutputType.Sound)
            {
                return SingleStep_Sound(ct, fc);
            }
            else if (fc.m_parameters.m_nFCType == OutputType.BinaryOutput)
            {
                return SingleStep_BinaryOutput(ct, fc);
            }
            else
            {
                return fc.m_fcibNext1;
            }
        }

        /// <summary>
        /// Run the single step debugger on Output FlowChart Item.
        /// </summary>
        /// <returns>Item to run next</returns>
        private static FlowChartItemBase SingleStep_Output(ControlThread ct, FlowChartItem_Output fc)
        {
            float f;                                        // temporary for floating conversion

            // Every on entry is applied before any off entry, so an output listed in both ends up
            // off. A failing entry stops at once, and entries earlier in the lists stay written.
            foreach (string strNum in fc.m_parameters.m_alOutputsOn)
            {
                DS.ExpressionEval(out f, strNum, DS.EvalMode.RunTime);
                // Evaluation failure is seen only through a non-null DS.m_strErrorString.
                // Returning null then tells the caller that the step failed.
                if (DS.m_strErrorString != null)
                {
                    return null;
                }

                // numbers are 1 based
                int nVal = (int)(f + 0.5);
                // Adding 0.5 and truncating maps 2.6 to 3 and 2.4 to 2, while -0.7 becomes 0 and
                // is rejected. Valid numbers run from 1 to the number of output slots, and slot
                // nVal - 1 is the one written.
                if ((nVal < 1) || (nVal > DS.m_ioMaster.abOut.Length))
                {
                    DS.m_strErrorString = String.Format(MT.LU("FCI_OUTP_RTE1"), nVal);
                    return null;
                }

                DS.m_ioMaster.abOut[nVal - 1] = true;
            }

            foreach (string strNum in fc.m_parameters.m_alOutputsOff)
            {
                DS.ExpressionEval(out f, strNum, DS.EvalMode.RunTime);
                if (DS.m_strErrorString != null)
                {
                    return null;
                }

                // numbers are 1 based
                int nVal = (int)(f + 0.5);
                if ((nVal < 1) || (nVal > DS.m_ioMaster.abOut.Length))
                {
                    DS.m_strErrorString = String.Format(MT.LU("FCI_OUTP_RTE1"), nVal);
                    return null;
                }

                DS.m_ioMaster.abOut[nVal - 1] = false;
            }

            return fc.m_fcibNext1;
        }

        /// <summary>
        /// Run the single step debugger on Motor FlowChart Item.
        /// </summary>
        /// <returns>Item to run next</returns>
        private static FlowChartItemBase SingleStep_Motor(ControlThread ct, FlowChartItem_Output fc)
        {
            float f;                                        // temporary for floating conversion

            foreach (MotorParameter mp in fc.m_parameters.m_alMotors)
            {
                DS.ExpressionEval(out f, mp.m_strMotorExpr, DS.EvalMode.RunTime);
                if (DS.m_strErrorString != null)
                {
                    return null;
                }

                // numbers are 1 based
                int nVal = (int)(f + 0.5);
                // The motor number is rounded and range checked against the anMotor slots in the
                // same way as output numbers.
                if ((nVal < 1) || (nVal > DS.m_ioMaster.anMotor.Length))
                {
                    DS.m_strErrorString = String.Format(MT.LU("FCI_OUTP_RTE2"), nVal);
                    return null;
                }

                DS.ExpressionEval(out f, mp.m_strPowerExpr, DS.EvalMode.RunTime);
                if (DS.m_strErrorString != null)
                {
                    return null;
                }

                // Power must lie from 0 to 100 inclusive before rounding, so a value of 100.4 is
                // rejected rather than clamped.
                if ((f < 0) || (f > 100))
                {
                    DS.m_strErrorString = String.Format(MT.LU("FCI_OUTP_RTE3"), f);
                    return null;
                }

                f /= 10;
                // Power snaps to a multiple of ten, with halves rounded up. 47 becomes 4.7, rounds
                // to 5 and stores 50; 45 becomes 4.5 and also stores 50; 44 stores 40.
                short ss = (short)(Math.Round(f, MidpointRounding.AwayFromZero) * 10);

                // The sign of m_nDir gives the sign of the stored value. Zero stores 0, although
                // the power expression has still been evaluated and range checked above.
                if (mp.m_nDir > 0)
                {
                    DS.m_ioMaster.anMotor[nVal - 1] = ss;
                }
                else if (mp.m_nDir < 0)
                {
                    DS.m_ioMaster.anMotor[nVal - 1] = (short)(-ss);
                }
                else
                {
                    DS.m_ioMaster.anMotor[nVal - 1] = 0;
                }
            }

            return fc.m_fcibNext1;
        }

        /// <summary>
        /// Run the single step debugger on Sound FlowChart Item.
        /// </summary>
        /// <returns>Item to run next</returns>
        private static FlowChartItemBase SingleStep_Sound(ControlThread ct, FlowChartItem_Output fc)
        {
            // fcib starts as null, so a sound type that matches no case gives null as the next
            // item.
            FlowChartItemBase fcib = null;
            bool bPlaying;

            switch (fc.m_parameters.m_nSoundType)
            {
                case SoundType.Once:
                    DS.m_formMainFrame.Invoke(DS.m_delSoundPlay, fc.m_parameters.m_strSoundAlias, DS.SoundRepeat.Once);
                    // If DS.m_strErrorString is set once the play call returns, the step fails and
                    // null is returned.
                    if (DS.m_strErrorString != null)
                    {
                        return null;
                    }
                    fcib = fc.m_fcibNext1;
                    break;

                case SoundType.OnceWait:
                    // OnceWait is a two-phase wait kept in m_bSoundWaiting. The first visit starts
                    // the sound, sets the flag and returns this same item as the next one. Each
                    // later visit asks whether the alias is still playing and keeps returning this
                    // item until it stops, then clears the flag and moves on.
                    if (!fc.m_parameters.m_bSoundWaiting)
                    {
                        DS.m_formMainFrame.Invoke(DS.m_delSoundPlay, fc.m_parameters.m_strSoundAlias, DS.SoundRepeat.OnceWait);
                        if (DS.m_strErrorString != null)
                        {
                            return null;
                        }

                        fc.m_parameters.m_bSoundWaiting = true;
                        
                        fcib = fc;
                    }
                    else
                    {
                        bPlaying = (Boolean)DS.m_formMainFrame.Invoke(DS.m_delIsPlaying, fc.m_parameters.m_strSoundAlias);

                        if (bPlaying)
                        {
                            fcib = fc;
                        }
                        else
                        {
                            // Clearing the flag means the next pass through this item starts the
                            // sound afresh instead of polling.
                            fc.m_parameters.m_bSoundWaiting = false;
                            fcib = fc.m_fcibNext1;
                        }
                    }
                    break;

                case SoundType.Loop:
                    // Loop starts continuous playback and moves on at once, without waiting.
                    DS.m_formMainFrame.Invoke(DS.m_delSoundPlay, fc.m_parameters.m_strSoundAlias, DS.SoundRepeat.Continuous);
                    if (DS.m_strErrorString != null)
                    {
                        return null;
                    }
                    fcib = fc.m_fcibNext1;
                    break;

                case SoundType.Stop:
                    // Stop passes no alias to the stop delegate.
                    DS.m_formMainFrame.Invoke(DS.m_delSoundStop);
                    if (DS.m_strErrorString != null)
                    {
                        return null;
                    }
                    fcib = fc.m_fcibNext1;
                    break;
            }

            return fcib;
        }

        /// <summary>
        /// Run the single step debugger on Binary Output FlowChart Item.
        /// </summary>
        /// <returns>Item to run next</returns>
        private static FlowChartItemBase SingleStep_BinaryOutput(ControlThread ct, FlowChartItem_Output fc)
        {
            float f;                                        // temporary for floating conversion

            DS.ExpressionEval(out f, fc.m_parameters.m_strBinaryOutput, DS.EvalMode.RunTime);
            if (DS.m_strErrorString != null)
            {
                return null;
            }

            // The value is rounded and spread over the outputs, lowest bit first. For 5 (binary
            // 101), slot 0 is on, slot 1 off, slot 2 on and every later slot off. Every slot is
            // overwritten, and bits beyond the number of slots are dropped.
            int n = (int)(f + 0.5);

            for (int i = 0; i < DS.m_ioMaster.abOut.Length; i++)
            {
                if ((n & 1) > 0)
                {
                    DS.m_ioMaster.abOut[i] = true;
                }
                else
                {
                    DS.m_ioMaster.abOut[i] = false;
                }
                n /= 2;
            }

            return fc.m_fcibNext1;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public FlowChartItem_Output(Point ptLocation)
            : base(ptLocation)
        {
            // New items start as NotSet with empty lists. GetCompileInfo turns that state into a
            // NOP, and the label stays blank.
            m_parameters = new OutputParameters(OutputType.NotSet);
        }

        /// <summary>
        /// Necessary clone function for interface IFlowChartItem
        /// </summary>
        public override object DeepClone()
        {
            // The clone is placed at (-1, -1). DeepCopyParameters then copies the base fields and
            // gives the clone its own lists.
            FlowChartItem_Output fc = new FlowChartItem_Output(new Point(-1, -1));
            DeepCopyParameters(fc);
            return fc;
        }

        /// <summary>
        /// Copy the parameters for this object.
        /// </summary>
        protected override void DeepCopyParameters(FlowChartItemBase fcib)
        {
            // The base copy runs first. The parameter struct is then cloned so that the new item's
            // on, off and motor lists are separate from this item's.
            base.DeepCopyParameters(fcib);
            ((FlowChartItem_Output)fcib).m_parameters = (OutputParameters)m_parameters.Clone();
        }

        /// <summary>
        /// Get the save string, to be written by DS.SaveProcedure().
        /// </summary>
        public override void GetSaveString(out String str, FlowChart fc)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("FCI_Output=");
            // After the prefix the fields are X, Y, the two next indexes and the type name. Then
            // come the on count and entries, the off count and entries, the motor count and its
            // triples, the sound file and sound type, and the binary expression. The location uses
            // the invariant culture, so a decimal separator can never be a comma that would split
            // the field.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},", m_ptLocation.X, m_ptLocation.Y);

            // Links are saved as positions in the chart's item list, and IndexOf gives -1 when the
            // target is not found there. Example: an item at (10,20) whose next item is at index 3
            // starts "FCI_Output=10,20,3,-1,".
            int nIndex1 = fc.m_alFCI.IndexOf(m_fcibNext1);
            int nIndex2 = fc.m_alFCI.IndexOf(m_fcibNext2);
            sb.AppendFormat("{0},{1},", nIndex1, nIndex2);

            // The enum is written by name, for example SwitchMotor, and SetLoadString parses it
            // back ignoring case.
            sb.AppendFormat("{0},", m_parameters.m_nFCType);

            sb.AppendFormat("{0},", m_parameters.m_alOutputsOn.Count);
            foreach (string strNum in m_parameters.m_alOutputsOn)
            {
                sb.AppendFormat("{0},", strNum);
            }

            sb.AppendFormat("{0},", m_parameters.m_alOutputsOff.Count);
            foreach (string strNum in m_parameters.m_alOutputsOff)
            {
                sb.AppendFormat("{0},", strNum);
            }

            sb.AppendFormat("{0},", m_parameters.m_alMotors.Count);
            foreach (MotorParameter mp in m_parameters.m_alMotors)
            {
                sb.AppendFormat("{0},{1},{2},", mp.m_strMotorExpr, mp.m_strPowerExpr, mp.m_nDir);
            }

            // The sound path is stored in portable form, and FileNamePortable.TranslateToRealName
            // turns it back on load.
            sb.AppendFormat("{0},{1},", FileNamePortable.TranslateToPortableName(m_parameters.m_strSound), m_parameters.m_nSoundType);

            sb.AppendFormat("{0}", m_parameters.m_strBinaryOutput);

            str = sb.ToString();
        }

        /// <summary>
        /// Get the saved data from DS.LoadProcedure.
        /// </summary>
        public override void SetLoadString(String[] strP)
        {
            // strP starts with the X coordinate, so its layout is the save string's fields after
            // the FCI_Output= prefix.
            m_ptLocation.X = float.Parse(strP[0], System.Globalization.CultureInfo.InvariantCulture);
            m_ptLocation.Y = float.Parse(strP[1], System.Globalization.CultureInfo.InvariantCulture);

            // Links are kept here as raw list indexes in the pre-fixup fields, not as item
            // references.
            m_nNext1PreFixup = int.Parse(strP[2]);
            m_nNext2PreFixup = int.Parse(strP[3]);

            m_parameters.m_nFCType = (FlowChartItem_Output.OutputType)
                Enum.Parse(typeof(OutputType), strP[4], true);

            int n;
            // i walks the variable-length part: fields 0 to 4 are fixed, field 5 is the on count,
            // and on entries start at field 6. With one on entry and no off or motor entries, the
            // off count is field 7, the motor count field 8 and the sound file field 9.
            int i = 6;
            n = int.Parse(strP[5]);

            for (int j = 0; j < n; j++)
            {
                // Entries are appended, so loading expects the empty lists that a newly
                // constructed item has.
                m_parameters.m_alOutputsOn.Add(strP[i++]);
            }

            n = int.Parse(strP[i++]);
            for (int j = 0; j < n; j++)
            {
                m_parameters.m_alOutputsOff.Add(strP[i++]);
            }

            n = int.Parse(strP[i++]);
            for (int j = 0; j < n; j++)
            {
                MotorParameter mp = new MotorParameter();
                mp.m_strMotorExpr = strP[i++];
                mp.m_strPowerExpr = strP[i++];
                mp.m_nDir = Int32.Parse(strP[i++]);
                m_parameters.m_alMotors.Add(mp);
            }

            m_parameters.m_strSound = FileNamePortable.TranslateToRealName(strP[i++]);

            // Sound type and binary output are optional at the end. If the array runs out or holds
            // null here, the constructor's values stay: Once and an empty expression.
            if (i >= strP.Length || strP[i] == null)
            {
                return;
            }

            m_parameters.m_nSoundType = (FlowChartItem_Output.SoundType)
                Enum.Parse(typeof(SoundType), strP[i++], true);

            if (i >= strP.Length || strP[i] == null)
            {
                return;
            }

            m_parameters.m_strBinaryOutput = strP[i++];
        }

        /// <summary>
        /// Do the XORing. Does not call base function in 
        /// from from FlowChartItemBase.DrawFrom/ToSelf.
        /// Only draws parallelogram outline.
        /// </summary>
        public override void DrawXORSelf()
        {
            // parallelogram
            if ((m_ptXORLocation.X == -1) || (m_ptXORLocation.Y == -1))
            {
                // A value of -1 on either axis means there is no XOR position, so nothing is
                // drawn.
                return;
            }

            // Five x,y pairs, with the last repeating the first to close the outline. The top edge
            // starts a tenth of the width in and the bottom edge ends at nine tenths. With
            // m_sizeXOR of 75 x 38 at (100, 50), the points are (107,50), (175,50), (167,88),
            // (100,88) and (107,50).
            int[] aPoints = new int[10];

            aPoints[0] = m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.1f);
            aPoints[1] = m_ptXORLocation.Y;

            aPoints[2] = m_ptXORLocation.X + m_sizeXOR.Width;
            aPoints[3] = m_ptXORLocation.Y;

            aPoints[4] = m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.9f);
            aPoints[5] = m_ptXORLocation.Y + m_sizeXOR.Height;

            aPoints[6] = m_ptXORLocation.X;
            aPoints[7] = m_ptXORLocation.Y + m_sizeXOR.Height;

            aPoints[8] = m_ptXORLocation.X + (int)(m_sizeXOR.Width * 0.1f);
            aPoints[9] = m_ptXORLocation.Y;

            // Works in device pixels on the shared m_hXORDC handle, unlike DrawMiddle, which draws
            // in world units through the Graphics transform.
            Win32.Polyline(FlowChartItemBase.m_hXORDC, aPoints, 5);
        }

        
        /// <summary>
        /// Draw the flowchart item. For the middle, calls DrawMiddle(). For From point, calls
        /// class type from base class where applicable.
        /// </summary>
        public override void DrawSelf(Graphics g, FCIBackground nBack)
        {
            Brush b = null;

            // The background state chooses the fill colour. The brush is created on each call and
            // disposed once DrawMiddle returns.
            switch (nBack)
            {
                case FCIBackground.Normal:
                    b = new SolidBrush(DS.m_colSymbolNormal);
                    break;

                case FCIBackground.Running:
                    b = new SolidBrush(DS.m_colSymbolRunning);
                    break;

                case FCIBackground.Selected:
                    b = new SolidBrush(DS.m_colSymbolSelected);
                    break;

                case FCIBackground.Error:
                    b = new SolidBrush(DS.m_colSymbolError);
                    break;
            }

            DrawMiddle(g, b);
            b.Dispose();

            if (m_bBreakPoint)
            {
                // The breakpoint mark is drawn 5 world units left of the item's top-left corner.
                DrawBreakPoint(g, m_ptLocation + new SizeF(-5.0f, 0.0f));
            }

            // connection markers visual aid
            if (DS.m_fcibConnectionMarker == this)
            {
                // When this item is the marked connection source, a blue dot 4 units across marks
                // its exit at the bottom centre.
                PointF pt = GetFromPoint(0);
                g.FillEllipse(Brushes.Blue, pt.X - 2, pt.Y - 2, 4, 4);
            }
        }

        /// <summary>
        /// Draw the middle of the flowchart item.
        ///     This draws a parallelogram with the text inside.
        /// </summary>
        protected override void DrawMiddle(Graphics g, Brush brush)
        {
            Pen blackpen = new Pen(Color.Black, 0.25f);

            PointF[] points = new PointF[5];

            // The same parallelogram as the XOR outline, here in world units. The top edge runs
            // from a tenth of the width to the right side, and the bottom edge from the left side
            // to nine tenths.
            points[0] = new PointF(m_ptLocation.X + m_sizeItem.Width * 0.1f, m_ptLocation.Y);
            points[1] = new PointF(m_ptLocation.X + m_sizeItem.Width, m_ptLocation.Y);
            points[2] = new PointF(m_ptLocation.X + m_sizeItem.Width * 0.9f, m_ptLocation.Y + m_sizeItem.Height);
            points[3] = new PointF(m_ptLocation.X,  m_ptLocation.Y + m_sizeItem.Height);
            points[4] = new PointF(m_ptLocation.X + m_sizeItem.Width * 0.1f, m_ptLocation.Y);

            g.FillPolygon(brush, points);
            g.DrawPolygon(blackpen, points);

            String str = ParameterToString(m_parameters);
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            // The label is centred in a box inset 2 units from each side, and DrawString wraps and
            // clips the text to that box.
            g.DrawString(str, DS.m_fontFCItems, Brushes.Black, new RectangleF(m_ptLocation.X + 2, m_ptLocation.Y, m_sizeItem.Width - 4, m_sizeItem.Height), sf);
            blackpen.Dispose();
            sf.Dispose();
        }

        /// <summary>
        /// Test to see if a point intersects with this object.
        /// </summary>
        public override bool HitTest(PointF pt)
        {
            // Hit testing uses the bounding rectangle, not the slanted outline. A point such as
            // (X+1, Y+1), which lies left of the top-left slant, still counts as a hit.
            RectangleF rectf = new RectangleF(m_ptLocation, m_sizeItem);
            return rectf.Contains(pt);
        }

        /// <summary>
        /// Test to see if this FlowChart item is totally contained in a rectangle.
        /// </summary>
        public override bool IsContainedIn(RectangleF rectf)
        {
            // True only when the item's whole bounding rectangle lies inside rectf; partial
            // overlap is not enough.
            RectangleF rectfItem = new RectangleF(this.Location, m_sizeItem);
            return rectf.Contains(rectfItem);
        }

        /// <summary>
        /// Gets the point to connect a directional line to.
        /// </summary>
        public override PointF GetToPoint()
        {
            // Incoming links attach at the top centre, (X+15, Y) for the 30 x 15 item.
            return new PointF(m_ptLocation.X + m_sizeItem.Width / 2, m_ptLocation.Y);
        }

        /// <summary>
        /// Gets the point to draw a directional line from.
        /// </summary>
        public override PointF GetFromPoint(int nIndex)
        {
            // nIndex is ignored: the single exit is at the bottom centre, (X+15, Y+15), which
            // matches the m_fcibNext1 successor used by SingleStep.
            return new PointF(m_ptLocation.X + m_sizeItem.Width / 2, m_ptLocation.Y + m_sizeItem.Height);
        }

        /// <summary>
        /// Used by the flowchart item for cutting and pasting flowchart sections.
        /// </summary>
        public override string GetProcedureString()
        {
            // Gives the same text as the on-chart label, type prefix included.
            return ParameterToString(m_parameters);
        }

        /// <summary>
        /// Get the Maximium X and Y of this flowchart item.
        /// </summary>
        public override void GetMaxXandY(out float fMaxX, out float fMaxY)
        {
            // These are the right and bottom edges of the item's bounding box.
            fMaxX = m_ptLocation.X + m_sizeItem.Width;
            fMaxY = m_ptLocation.Y + m_sizeItem.Height;
        }

        public override ArrayList GetCompileInfo(ControlDHGProtocol cdhg, bool bIsStart)
        {
            // On failure, a helper sets DS.m_strErrorString and stops. Instructions it already
            // added for earlier entries stay in the list.
            ArrayList alCi = new ArrayList();

            switch (m_parameters.m_nFCType)
            {
                // NotSet compiles to a single NOP. Sound cannot be compiled here and only sets the
                // error, which leaves the list empty.
                case OutputType.NotSet:
                    alCi.Add(new CI_NoFix(CompileInfo.Instr.NOP, this));
                    break;
                case OutputType.SwitchOutput:
                    GetCompileInfo_SwitchOutput(cdhg, alCi);
                    break;
                case OutputType.SwitchMotor:
                    GetCompileInfo_SwitchMotor(cdhg, alCi);
                    break;
                case OutputType.Sound:
                    DS.m_strErrorString = MT.LU("FCI_OUTP_CPE1"); // "flowchart item not supported while compiling"
                    break;
                case OutputType.BinaryOutput:
                    GetCompileInfo_BinaryOutput(cdhg, alCi);
                    break;
            }

            return alCi;
        }

        private void GetCompileInfo_SwitchOutput(ControlDHGProtocol cdhg, ArrayList alCi)
        {
            // On entries are compiled before off entries, and a failure in the on list skips the
            // off list. The second result is not checked because nothing follows it.
            if (false == GetCompileInfo_SwitchOutput_Sub(alCi, cdhg.GetCapabilities().nNumOutputs, (byte)CompileInfo.Instr.OutputOn, m_parameters.m_alOutputsOn))
            {
                return; // error string already set
            }

            GetCompileInfo_SwitchOutput_Sub(alCi, cdhg.GetCapabilities().nNumOutputs, (byte)CompileInfo.Instr.OutputOff, m_parameters.m_alOutputsOff);
        }

        /// <summary>
        /// Each entry must be a plain integer literal, so an expression SingleStep could evaluate,
        /// such as a variable or 2.5, fails TryParse. The 1-based number becomes 0-based and is
        /// added to the base instruction: output 3 with OutputOn gives OutputOn + 2. Valid numbers
        /// run from 1 to nNumOutputs.
        /// </summary>
        private bool GetCompileInfo_SwitchOutput_Sub(ArrayList alCi, int nNumOutputs, byte cInstruction, ArrayList alParse)
        {
            foreach (string strLocation in alParse)
            {
                int nLoc;

                if (false == Int32.TryParse(strLocation, out nLoc))
                {
                    DS.m_strErrorString = MT.LU("FCI_OUTP_CPE2");
                    return false;
                }

                nLoc--;

                if (nLoc < 0 || nLoc >= nNumOutputs)
                {
                    DS.m_strErrorString = String.Format(MT.LU("FCI_OUTP_CPE3"), nNumOutputs);
                    return false;
                }

                // The cast through byte keeps the sum of base instruction and index within one
                // byte.
                alCi.Add(new CI_NoFix((CompileInfo.Instr)(byte)(cInstruction + nLoc), this));
            }

            return true;
        }

        private void GetCompileInfo_SwitchMotor(ControlDHGProtocol cdhg, ArrayList alCi)
        {
            foreach (MotorParameter mp in m_parameters.m_alMotors)
            {
                float f;

                // The motor number must parse as a float literal and is rounded by adding 0.5, so
                // 2.4 becomes motor 2, index 1.
                if (false == float.TryParse(mp.m_strMotorExpr, out f))
                {
                    DS.m_strErrorString = MT.LU("FCI_OUTP_CPE4"); // "compile motor number not a valid float"
                    return;
                }
                int nMotor = (int)(f + 0.5f);

                // convert from 1 based to 0 based
                nMotor--;
                if ((nMotor < 0) || (nMotor >= cdhg.GetCapabilities().nNumMotors))
                {
                    DS.m_strErrorString = String.Format(MT.LU("FCI_OUTP_CPE5"), cdhg.GetCapabilities().nNumMotors);
                    return;
                }


                if (false == float.TryParse(mp.m_strPowerExpr, out f))
                {
                    DS.m_strErrorString = MT.LU("FCI_OUTP_CPE6");
                    return;
                }

                // Power is rounded, checked against 0 to 100, then integer-divided by ten into a
                // level from 0 to 10: 47 becomes level 4, 100 becomes level 10.
                int nPow = (int)(f + 0.5f);
                if ((nPow < 0) || (nPow > 100))
                {
                    DS.m_strErrorString = String.Format(MT.LU("FCI_OUTP_CPE7"));
                    return;
                }
                nPow /= 10;

                // direction: 1 forward, 2 reverse, 0 off
                int nDir;
                // One switch instruction packs motor and direction as nMotor * 4 + nDir. Motor 2
                // in reverse gives index 1, direction 2 and byte 6.
                if (mp.m_nDir > 0)
                {
                    nDir = 1;
                }
                else if (mp.m_nDir < 0)
                {
                    nDir = 2;
                }
                else
                {
                    nDir = 0;
                }

                // switch up the outputs
                alCi.Add(new CI_NoFix((CompileInfo.Instr)(byte)(nMotor * 4 + nDir), this));

                // power
                CompileInfo.Instr nInstr = CompileInfo.Instr.NOP;
                // Motors A to D map to indexes 0 to 3, and the level is added to that motor's
                // power base instruction. An index above 3 that the capabilities still allow
                // leaves NOP as the power instruction.
                switch (nMotor)
                {
                    case 0:
                        nInstr = (CompileInfo.Instr)(byte)((byte)CompileInfo.Instr.MotorAPower + nPow);
                        break;

                    case 1:
                        nInstr = (CompileInfo.Instr)(byte)((byte)CompileInfo.Instr.MotorBPower + nPow);
                        break;

                    case 2:
                        nInstr = (CompileInfo.Instr)(byte)((byte)CompileInfo.Instr.MotorCPower + nPow);
                        break;

                    case 3:
                        nInstr = (CompileInfo.Instr)(byte)((byte)CompileInfo.Instr.MotorDPower + nPow);
                        break;
                }

                alCi.Add(new CI_NoFix(nInstr, this));
            }
        }

        private void GetCompileInfo_BinaryOutput(ControlDHGProtocol cdhg, ArrayList alCi)
        {
            int n;

            // Only a plain integer literal is accepted here; an expression that SingleStep could
            // evaluate fails TryParse.
            if (false == Int32.TryParse(m_parameters.m_strBinaryOutput, out n))
            {
                DS.m_strErrorString = MT.LU("FCI_OUTP_CPE8"); // Compile binary output not integer.
                return;
            }

            // Controllers whose download has no binary commands get eight separate on or off
            // instructions, one per bit with the low bit first. Other controllers take a single
            // OUT instruction with the value as its byte.
            if (!cdhg.GetCapabilities().bDLHasBinaryCommands)
            {
                // Only the low eight bits are used. For 5 the loop emits on for bit 0, off for bit
                // 1, on for bit 2 and off for bits 3 to 7. The byte cast in the single OUT
                // instruction also keeps the low eight bits, so 300 is sent as 44.
                for (int i = 0; i < 8; i++)
                {
                    CompileInfo.Instr instr;

                    if ((n & 1) != 0)
                    {
                        instr = (CompileInfo.Instr)(byte)((byte)CompileInfo.Instr.OutputOn + i); //OUT X On   Binary Output, Output High : 0x10 +8 = 0 0001 xxx 
                    }
                    else
                    {
                        instr = (CompileInfo.Instr)(byte)((byte)CompileInfo.Instr.OutputOff + i); //OUT X Off  Binary Output, Output Low  : 0x18 +8 = 0 0011 xxx
                    }

                    alCi.Add(new CI_NoFix(instr, this));
                    n /= 2;
                }
                
            }
            else
            {
                // single instruction of type OUT (like 'LD HL') with an 8 bit param (like 'LD HL, nn').
                alCi.Add(new CI_NoFix2(CompileInfo.Instr.OUT, (byte)n, this)); //OUT X    Binary Output         : 0x28 + 8
            }
           
        }

        /////////////////////////////////////////////////////////////////////////////
        // Structures, Classes & Enums
        /////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// The paramters for each output item.
        /// </summary>
        public struct OutputParameters : ICloneable
        {
            /// <summary>
            /// A struct: assigning it copies the type, strings and flags but shares the three
            /// lists, so Clone replaces them. Code changes fields in place through the item's
            /// m_parameters field; changing a local copy would change only that copy's flags.
            /// </summary>
            public OutputType m_nFCType;
            public ArrayList m_alOutputsOn;
            public ArrayList m_alOutputsOff;
            public ArrayList m_alMotors;
            public String m_strSound;
            public SoundType m_nSoundType;
            public String m_strSoundAlias;
            public Boolean m_bSoundWaiting;
            public String m_strBinaryOutput;

            public OutputParameters(OutputType nFCType)
            {
                // Every field is set, so no list is ever null. The sound type starts as Once and
                // all strings start empty.
                m_nFCType = nFCType;
                m_alOutputsOn = new ArrayList();
                m_alOutputsOff = new ArrayList();
                m_alMotors = new ArrayList();
                m_strSound = "";
                m_nSoundType = SoundType.Once;
                m_strSoundAlias = "";
                m_bSoundWaiting = false;
                m_strBinaryOutput = "";
            }

            public object Clone()
            {
                // Starts from a field-by-field copy of this value, then gives it shallow copies of
                // the lists. The list objects are new but their entries are shared, and
                // m_bSoundWaiting is copied as it stands.
                OutputParameters opp = this;

                opp.m_alOutputsOn = (ArrayList)(m_alOutputsOn.Clone());
                opp.m_alOutputsOff = (ArrayList)(m_alOutputsOff.Clone());
                opp.m_alMotors = (ArrayList)(m_alMotors.Clone());

                return opp;
            }
        }

        /// <summary>
        /// For the constituent parts of a Motor Outputs FlowChart Item.
        /// </summary>
        public struct MotorParameter
        {
            /// <summary>
            /// Motor number and power are expression strings. SingleStep evaluates them at run
            /// time, while the compiler parses them as literals.
            /// </summary>
            public String m_strMotorExpr;
            public String m_strPowerExpr;
            /// <summary>
            /// Only the sign matters: positive and negative choose the two directions, and zero
            /// means off.
            /// </summary>
            public int m_nDir;
        };

        /// <summary>
        /// Enum for the output types a selection on an FlowChart Output Item.
        /// </summary>
        public enum OutputType
        {
            /// <summary>
            /// NotSet is the value new items start with, and it compiles to a NOP.
            /// </summary>
            NotSet = 0,
            SwitchOutput,
            SwitchMotor,
            Sound,
            BinaryOutput
        }

        /// <summary>
        /// Enum for the Sound types a selection on an FlowChart Output Item.
        /// </summary>
        public enum SoundType
        {
            /// <summary>
            /// Sound types are saved by name, so renaming a member breaks loading of saves that use
            /// the old name.
            /// </summary>
            Once = 0,
            OnceWait,
            Loop,
            Stop
        }
    }
}
