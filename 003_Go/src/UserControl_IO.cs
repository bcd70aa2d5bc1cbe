/*
 * Builds a panel of live I/O controls for input and output check boxes, motor rows, and numeric
 * sensor boxes, and keeps them in step with DS.m_ioWindow. The constructor measures
 * designer-placed template controls as offsets from each column header and then removes them.
 * SetIOSizes creates, hides or reveals rows to match the array lengths in DS.m_ioWindow, then
 * copies values in from DS.m_ioMaster. User edits flow back through the event handlers into
 * DS.m_ioWindow under DS.m_mutexIOWindow and set bInGroupChanged or bOutGroupChanged. Rows are
 * stored in reverse, so array slot i holds channel count - i - 1, and four ignore flags stop
 * programmatic refreshes from echoing back as user edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using JalreNex;

namespace Go
{
    public class UserControl_IO : UserControl
    {
        private System.ComponentModel.IContainer components;

        private Label label1;
        private CheckBox checkBoxInputTest1;
        private Label labelInputTest1;
        private Label label19;
        private Label label24;
        private CheckBox checkBoxInputTest2;
        private Label label4;
        private Label labelSensorTest1;
        private NumericUpDown numericUpDownTest1;
        private CheckBox checkBoxMotorTest1;
        private CheckBox checkBoxMotorTest2;
        private Label MotorLabelTest1;
        private ComboBox comboBoxMotor1;
        private ComboBox comboBoxMotor2;

        /// <summary>
        /// While true, the output check box handler returns at once, so a refresh from the master
        /// values is not written back or flagged as a user change.
        /// </summary>
        bool m_bIgnoreOutChange;
        /// <summary>
        /// While true, input check box changes are ignored; it is set only around the refresh loop
        /// in UpdateInputsAndSensorsFromMaster.
        /// </summary>
        bool m_bIgnoreInChange;
        /// <summary>
        /// While true, sensor value changes are not copied into DS.m_ioWindow.
        /// </summary>
        bool m_bIgnoreSensorChange;
        /// <summary>
        /// While true, every motor handler returns early; it is used both during master refreshes
        /// and when one direction box clears its partner.
        /// </summary>
        bool m_bIgnoreMotorChange;

        /// <summary>
        /// Row arrays may be longer than the current channel count, because shrinking only hides
        /// trailing rows; only the first m_nNumInputs (or matching count) entries are live.
        /// </summary>
        BMCheckBox[] m_abmInputs;
        BMCheckBox[] m_abmOutputs;

        Label[] m_albOutputs;
        Label[] m_albInputs;

        BMCheckBox[] m_abmMotorRev, m_abmMotorFwd;
        ComboBox[] m_acbMotorPower;
        Label[] m_albMotors;

        NumericUpDown[] m_anudSensors;
        Label[] m_albSensors;

        /// <summary>
        /// Template offsets relative to the column header, captured once in the constructor; with
        /// the designer values the input check box offset is (9,37)-(6,12) = (3,25) and the row
        /// pitch is 54-37 = 17.
        /// </summary>
        Point m_ptCheckBox1Position;
        Size m_szCheckBox1Size;
        int m_nCheckBoxSpacing;
        Point m_ptLabel1Position;
        Size m_szLabel1Size;

        Point m_ptMotorCB1Position;
        Point m_ptMotorCB2Position;
        Point m_ptMotorComboPosition;
        Size m_szMotorComboSize;
        Point m_ptMotorLabelPosition;
        Size m_szMotorLabelSize;

        Point m_ptNumericUpDown1Position;
        Size m_szNumericUpDown1Size;
        /// <summary>
        /// Row pitch shared by motor and sensor rows, taken from the two motor combo templates:
        /// 55-33 = 22.
        /// </summary>
        int m_nMotorAndSensorSpacing;
        Point m_ptSensorLabel1Position;
        Size m_szSensorLabel1Size;

        /// <summary>
        /// Channel counts of the rows currently shown, set by SetIOSizes only after the rows exist;
        /// every channel-to-row mapping uses them as count - index - 1.
        /// </summary>
        int m_nNumInputs, m_nNumOutputs, m_nNumMotors, m_nNumSensors;

        /// <summary>
        /// Disposes the designer container only on an explicit dispose; the dynamically created
        /// rows are children in Controls and are released by the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxInputTest1 = new System.Windows.Forms.CheckBox();
            this.labelInputTest1 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.checkBoxInputTest2 = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.labelSensorTest1 = new System.Windows.Forms.Label();
            this.numericUpDownTest1 = new System.Windows.Forms.NumericUpDown();
            this.checkBoxMotorTest1 = new System.Windows.Forms.CheckBox();
            this.checkBoxMotorTest2 = new System.Windows.Forms.CheckBox();
            this.MotorLabelTest1 = new System.Windows.Forms.Label();
            this.comboBoxMotor1 = new System.Windows.Forms.ComboBox();
            this.comboBoxMotor2 = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTest1)).BeginInit();
            this.SuspendLayout();
            // label1
            this.label1.Location = new System.Drawing.Point(6, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Inputs";
            // checkBoxInputTest1
            this.checkBoxInputTest1.Location = new System.Drawing.Point(9, 37);
            this.checkBoxInputTest1.Name = "checkBoxInputTest1";
            this.checkBoxInputTest1.Size = new System.Drawing.Size(14, 14);
            this.checkBoxInputTest1.TabIndex = 1;
            this.checkBoxInputTest1.UseVisualStyleBackColor = true;
            this.checkBoxInputTest1.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged_Input);
            // labelInputTest1
            this.labelInputTest1.Location = new System.Drawing.Point(26, 36);
            this.labelInputTest1.Name = "labelInputTest1";
            this.labelInputTest1.Size = new System.Drawing.Size(78, 16);
            this.labelInputTest1.TabIndex = 2;
            this.labelInputTest1.Text = "In Label Test 1";
            // label19
            this.label19.Location = new System.Drawing.Point(212, 12);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(100, 18);
            this.label19.TabIndex = 34;
            this.label19.Text = "Motors";
            // label24
            this.label24.Location = new System.Drawing.Point(370, 12);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(100, 18);
            this.label24.TabIndex = 43;
            this.label24.Text = "Sensors";
            // checkBoxInputTest2
            this.checkBoxInputTest2.Location = new System.Drawing.Point(9, 54);
            this.checkBoxInputTest2.Name = "checkBoxInputTest2";
            this.checkBoxInputTest2.Size = new System.Drawing.Size(14, 14);
            this.checkBoxInputTest2.TabIndex = 3;
            this.checkBoxInputTest2.UseVisualStyleBackColor = true;
            // label4
            this.label4.Location = new System.Drawing.Point(112, 12);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 18);
            this.label4.TabIndex = 49;
            this.label4.Text = "Outputs";
            // labelSensorTest1
            this.labelSensorTest1.Location = new System.Drawing.Point(438, 36);
            this.labelSensorTest1.Name = "labelSensorTest1";
            this.labelSensorTest1.Size = new System.Drawing.Size(96, 18);
            this.labelSensorTest1.TabIndex = 38;
            this.labelSensorTest1.Text = "Sns Label Test 1";
            // numericUpDownTest1
            this.numericUpDownTest1.Location = new System.Drawing.Point(373, 34);
            this.numericUpDownTest1.Name = "numericUpDownTest1";
            this.numericUpDownTest1.Size = new System.Drawing.Size(63, 20);
            this.numericUpDownTest1.TabIndex = 36;
            // checkBoxMotorTest1
            this.checkBoxMotorTest1.Location = new System.Drawing.Point(215, 37);
            this.checkBoxMotorTest1.Name = "checkBoxMotorTest1";
            this.checkBoxMotorTest1.Size = new System.Drawing.Size(14, 14);
            this.checkBoxMotorTest1.TabIndex = 50;
            this.checkBoxMotorTest1.UseVisualStyleBackColor = true;
            // checkBoxMotorTest2
            this.checkBoxMotorTest2.Location = new System.Drawing.Point(228, 37);
            this.checkBoxMotorTest2.Name = "checkBoxMotorTest2";
            this.checkBoxMotorTest2.Size = new System.Drawing.Size(14, 14);
            this.checkBoxMotorTest2.TabIndex = 51;
            this.checkBoxMotorTest2.UseVisualStyleBackColor = true;
            // MotorLabelTest1
            this.MotorLabelTest1.Location = new System.Drawing.Point(292, 36);
            this.MotorLabelTest1.Name = "MotorLabelTest1";
            this.MotorLabelTest1.Size = new System.Drawing.Size(78, 18);
            this.MotorLabelTest1.TabIndex = 52;
            this.MotorLabelTest1.Text = "MotorLabelTest1";
            // comboBoxMotor1
            this.comboBoxMotor1.FormattingEnabled = true;
            this.comboBoxMotor1.Location = new System.Drawing.Point(242, 33);
            this.comboBoxMotor1.Name = "comboBoxMotor1";
            this.comboBoxMotor1.Size = new System.Drawing.Size(50, 21);
            this.comboBoxMotor1.TabIndex = 53;
            // comboBoxMotor2
            this.comboBoxMotor2.FormattingEnabled = true;
            this.comboBoxMotor2.Location = new System.Drawing.Point(242, 55);
            this.comboBoxMotor2.Name = "comboBoxMotor2";
            this.comboBoxMotor2.Size = new System.Drawing.Size(50, 21);
            this.comboBoxMotor2.TabIndex = 54;
            // UserControl_IO
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.comboBoxMotor2);
            this.Controls.Add(this.comboBoxMotor1);
            this.Controls.Add(this.MotorLabelTest1);
            this.Controls.Add(this.checkBoxMotorTest2);
            this.Controls.Add(this.checkBoxMotorTest1);
            this.Controls.Add(this.labelSensorTest1);
            this.Controls.Add(this.checkBoxInputTest2);
            this.Controls.Add(this.checkBoxInputTest1);
            this.Controls.Add(this.numericUpDownTest1);
            this.Controls.Add(this.labelInputTest1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label24);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.label1);
            this.Name = "UserControl_IO";
            this.Size = new System.Drawing.Size(545, 262);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTest1)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Order matters: the template controls must exist before their positions are read, and
        /// they must be measured before being removed from Controls.
        /// </summary>
        public UserControl_IO()
        {
            InitializeComponent();
            InitialiseLanguageStrings();

            m_bIgnoreOutChange = false;
            m_bIgnoreInChange = false;
            m_bIgnoreSensorChange = false;
            m_bIgnoreMotorChange = false;

            Size delta;

            // Offsets are taken relative to the header label so new rows can be placed under
            // whichever header is passed to the Set...PanelControls methods.
            delta = new Size(label1.Location);
            m_ptCheckBox1Position = checkBoxInputTest1.Location - delta;
            m_szCheckBox1Size = checkBoxInputTest1.Size;
            m_nCheckBoxSpacing = checkBoxInputTest2.Top - checkBoxInputTest1.Top;
            m_ptLabel1Position = labelInputTest1.Location - delta;
            m_szLabel1Size = labelInputTest1.Size;

            // Motor offsets are relative to the Motors header; with the designer values the
            // reverse box sits at (215,37)-(212,12) = (3,25) and the power combo at (30,21).
            delta = new Size(label19.Location);
            m_ptMotorCB1Position = checkBoxMotorTest1.Location - delta;
            m_ptMotorCB2Position = checkBoxMotorTest2.Location - delta;
            m_ptMotorComboPosition = comboBoxMotor1.Location - delta;
            m_szMotorComboSize = comboBoxMotor1.Size;
            m_ptMotorLabelPosition = MotorLabelTest1.Location - delta;
            m_szMotorLabelSize = MotorLabelTest1.Size;
            m_nMotorAndSensorSpacing = comboBoxMotor2.Top - comboBoxMotor1.Top;

            delta = new Size(label24.Location);
            m_ptNumericUpDown1Position = numericUpDownTest1.Location - delta;
            m_szNumericUpDown1Size = numericUpDownTest1.Size;
            m_ptSensorLabel1Position = labelSensorTest1.Location - delta;
            m_szSensorLabel1Size = labelSensorTest1.Size;

            // The templates only supply geometry; removing them leaves the panel empty until
            // SetIOSizes builds real rows.
            this.Controls.Remove(checkBoxInputTest1);
            this.Controls.Remove(checkBoxInputTest2);
            this.Controls.Remove(labelInputTest1);
            this.Controls.Remove(checkBoxMotorTest1);
            this.Controls.Remove(checkBoxMotorTest2);
            this.Controls.Remove(comboBoxMotor1);
            this.Controls.Remove(comboBoxMotor2);
            this.Controls.Remove(MotorLabelTest1);
            this.Controls.Remove(numericUpDownTest1);
            this.Controls.Remove(labelSensorTest1);

            m_nNumInputs = 0;
            m_nNumOutputs = 0;
            m_nNumMotors = 0;
            m_nNumSensors = 0;
        }

        /// <summary>
        /// Header texts are looked up by key through MT.LU, replacing the designer defaults.
        /// </summary>
        void InitialiseLanguageStrings()
        {
            label1.Text = MT.LU("PAN_IO_S1");	// Inputs
            label19.Text = MT.LU("PAN_IO_S2");	// Motors
            label24.Text = MT.LU("PAN_IO_S3");	// Sensors
            label4.Text = MT.LU("PAN_IO_S4");	// Outputs
        }

        #region SetIOSizes - Handles control creation/deletion and speed controller creation

        /// <summary>
        /// Must be called before SetLabels, SetSensorDetails, the read-only setters or the update
        /// methods, since all of them index the row arrays and the counts set here.
        /// </summary>
        public void SetIOSizes()
        {
            this.SuspendLayout();

            // Each call may reallocate the arrays through the ref parameters, so the fields are
            // updated in place.
            SetCheckBoxPanelControls(label1, DS.m_ioWindow.abIn.Length, ref m_abmInputs, ref m_albInputs, true);
            SetCheckBoxPanelControls(label4, DS.m_ioWindow.abOut.Length, ref m_abmOutputs, ref m_albOutputs, false);
            SetMotorPanelControls(label19, DS.m_ioWindow.anMotor.Length, ref m_abmMotorRev, ref m_abmMotorFwd, ref m_acbMotorPower, ref m_albMotors);
            SetNudSensorPanelControls(label24, DS.m_ioWindow.afSensor.Length, ref m_anudSensors, ref m_albSensors);

            // Layout was suspended so adding or hiding many rows causes only one layout pass.
            this.ResumeLayout(true);

            // Counts are stored after the rows exist, because the refresh calls below map channels
            // with these counts.
            m_nNumInputs = DS.m_ioWindow.abIn.Length;
            m_nNumOutputs = DS.m_ioWindow.abOut.Length;
            m_nNumMotors = DS.m_ioWindow.anMotor.Length;
            m_nNumSensors = DS.m_ioWindow.afSensor.Length;

            // Fills the new rows with the master state so they do not start blank.
            UpdateInputsAndSensorsFromMaster();
            UpdateOutputsAndMotorsFromMaster();
        }

        /// <summary>
        /// Grows, shrinks or restores a column of check box rows so that exactly nNewLength rows
        /// are visible. Rows are never removed from Controls; shrinking only hides the tail, which
        /// is reused on a later grow.
        /// </summary>
        void SetCheckBoxPanelControls(Label label, int nNewLength, ref BMCheckBox[] aCb, ref Label[] aLb, bool bIsInput)
        {
            int i, j, row;

            // Grow branch: for example, with 8 rows of which 4 to 7 are hidden and nNewLength 10,
            // rows 0 to 7 are shown again and rows 8 and 9 are created.
            if ((aCb == null) || (aCb.Length < nNewLength))
            {	// Create new controls (for group may be any one column at a time)
                i = 0;
                if (aCb != null) i = aCb.Length;
                for (j = 0; j < i; ++j)
                {	// Ensure existing are visible
                    aCb[j].Visible = true;
                    aLb[j].Visible = true;
                }

                // Array.Resize keeps the existing controls in their slots and leaves new slots
                // null until the loop below fills them.
                Array.Resize(ref aCb, nNewLength);
                Array.Resize(ref aLb, nNewLength);

                for (row = i; row < nNewLength; ++row)
                {	// Add new
                    if(bIsInput)
                        aCb[row] = new BMCheckBox(BMCheckBox.Colour.Yellow);
                    else
                        aCb[row] = new BMCheckBox(BMCheckBox.Colour.Red);

                    // Row Y is header Y plus the template offset plus pitch times row; with the
                    // designer values row 2 under the Inputs header lands at (9, 12+25+34) =
                    // (9,71).
                    aCb[row].Location = new Point(label.Location.X + m_ptCheckBox1Position.X, label.Location.Y + m_ptCheckBox1Position.Y + m_nCheckBoxSpacing * row);
                    aCb[row].Size = m_szCheckBox1Size;
                    // Inputs and outputs use separate handlers so each writes to its own
                    // DS.m_ioWindow array and change flag.
                    if (bIsInput)
                        aCb[row].CheckedChanged += new BMCheckBox.CheckedChangedEventHandler(this.checkBox_CheckedChanged_Input);
                    else
                        aCb[row].CheckedChanged += new BMCheckBox.CheckedChangedEventHandler(this.checkBox_CheckedChanged_Output);
                    this.Controls.Add(aCb[row]);

                    aLb[row] = new Label();
                    aLb[row].Location = new Point(label.Location.X + m_ptLabel1Position.X, label.Location.Y + m_ptLabel1Position.Y + m_nCheckBoxSpacing * row);
                    aLb[row].Size = m_szLabel1Size;
                    // A plain row number is a placeholder until SetLabels writes the channel
                    // names.
                    aLb[row].Text = (row + 1).ToString();
                    this.Controls.Add(aLb[row]);
                }
            }
            else if (aCb.Length > nNewLength)
            {	// Remove controls from end (ignore deleted from start etc)
                // The shrink branch keeps the array length, so later counts must be used to know
                // how many rows are live.
                for (j = 0; j < nNewLength; ++j)
                {	// Ensure a are visible
                    aCb[j].Visible = true;
                    aLb[j].Visible = true;
                }

                for(j = nNewLength; j < aCb.Length; ++j)
                {	// And delete b onwards
                    aCb[j].Visible = false;
                    aLb[j].Visible = false;
                }
            }
            else
            {   // No changes required - ensure all visible
                // Equal-length branch: this is reached when a column shrinks and then grows back
                // to its old size. For example, 8 rows with 4 to 7 hidden and nNewLength 8 finds
                // the first hidden row at 4 and shows rows 4 to 7.
                int nInvisible = aCb.Length;

                for (j = 0; j < aCb.Length; ++j)
                {	// Find first invisible
                    if (!aCb[j].Visible)
                    {
                        nInvisible = j;
                        break;
                    }
                }

                for (j = nInvisible; j < aCb.Length; ++j)
                {	// Make all of them visible
                    aCb[j].Visible = true;
                    aLb[j].Visible = true;
                }
            }
        }

        /// <summary>
        /// Same grow, hide and reveal scheme as SetCheckBoxPanelControls, applied to numeric sensor
        /// boxes and using the motor row pitch.
        /// </summary>
        void SetNudSensorPanelControls(Label label, int nNewLength, ref NumericUpDown[] aNud, ref Label[] aLb)
        {
            int i, j, row;

            if ((aNud == null) || (aNud.Length < nNewLength))
            {	// Create new multipliers (for group may be any one column at a time)
                i = 0;
                if (aNud != null) i = aNud.Length;
                for (j = 0; j < i; ++j)
                {	// Ensure existing are visible
                    aNud[j].Visible = true;
                    aLb[j].Visible = true;
                }

                Array.Resize(ref aNud, nNewLength);
                Array.Resize(ref aLb, nNewLength);

                for (row = i; row < nNewLength; ++row)
                {	// Add new
                    aNud[row] = new NumericUpDown();
                    aNud[row].Location = new Point(label.Location.X + m_ptNumericUpDown1Position.X, label.Location.Y + m_ptNumericUpDown1Position.Y + m_nMotorAndSensorSpacing * row);
                    aNud[row].Size = m_szNumericUpDown1Size;
                    aNud[row].ValueChanged += new System.EventHandler(this.numericUpDown_Sensor_ValueChanged);
                    // These whole-number limits of -100 to 100 with step 1 are defaults;
                    // SetSensorDetails can override them per channel.
                    aNud[row].DecimalPlaces = 0;
                    aNud[row].Minimum = (decimal)-100.0;
                    aNud[row].Maximum = (decimal)100.0;
                    aNud[row].Increment = (decimal)1.0;
                    this.Controls.Add(aNud[row]);

                    aLb[row] = new Label();
                    aLb[row].Location = new Point(label.Location.X + m_ptSensorLabel1Position.X, label.Location.Y + m_ptSensorLabel1Position.Y + m_nMotorAndSensorSpacing * row);
                    aLb[row].Size = m_szSensorLabel1Size;
                    aLb[row].Text = (row + 1).ToString();
                    this.Controls.Add(aLb[row]);
                }
            }
            else if (aNud.Length > nNewLength)
            {	// Remove controls from end (ignore deleted from start etc)
                for (j = 0; j < nNewLength; ++j)
                {	// Ensure a are visible
                    aNud[j].Visible	= true;
                    aLb[j].Visible = true;
                }

                for(j = nNewLength; j < aNud.Length; ++j)
                {	// And delete b onwards
                    aNud[j].Visible	= false;
                    aLb[j].Visible = false;
                }
            }
            else
            {   // No changes required - ensure all visible
                int nInvisible = aNud.Length;

                for (j = 0; j < aNud.Length; ++j)
                {	// Find first invisible
                    if (!aNud[j].Visible)
                    {
                        nInvisible = j;
                        break;
                    }
                }

                for (j = nInvisible; j < aNud.Length; ++j)
                {	// Make all of them visible
                    aNud[j].Visible = true;
                    aLb[j].Visible = true;
                }
            }
        }

        /// <summary>
        /// Same grow, hide and reveal scheme for motor rows, keeping four parallel arrays at equal
        /// length; the reverse array decides the branch, so the others must never differ from it.
        /// </summary>
        void SetMotorPanelControls(Label label, int nNewLength, ref BMCheckBox[] acbRev, ref BMCheckBox[] acbFwd, ref ComboBox[] acbPower, ref Label[] aLb)
        {
            int i, j, row;

            if ((acbRev == null) || (acbRev.Length < nNewLength))
            {	// Create new controls (for group may be any one column at a time)
                i = 0;
                if (acbRev != null) i = acbRev.Length;
                for (j = 0; j < i; ++j)
                {	// Ensure existing are visible
                    acbRev[j].Visible = true;
                    acbFwd[j].Visible = true;
                    acbPower[j].Visible = true;
                    aLb[j].Visible = true;
                }

                Array.Resize(ref acbRev, nNewLength);
                Array.Resize(ref acbFwd, nNewLength);
                Array.Resize(ref acbPower, nNewLength);
                Array.Resize(ref aLb, nNewLength);

                for (row = i; row < nNewLength; ++row)
                {	// Add new
                    acbRev[row] = new BMCheckBox(BMCheckBox.Colour.Red);
                    acbRev[row].Location = new Point(label.Location.X + m_ptMotorCB1Position.X, label.Location.Y + m_ptMotorCB1Position.Y + m_nMotorAndSensorSpacing * row);
                    // Both direction boxes reuse the input check box template size rather than the
                    // motor template size.
                    acbRev[row].Size = m_szCheckBox1Size;
                    acbRev[row].CheckedChanged += new BMCheckBox.CheckedChangedEventHandler(this.checkBox_CheckedChanged_MotorRev);
                    this.Controls.Add(acbRev[row]);

                    acbFwd[row] = new BMCheckBox(BMCheckBox.Colour.Green);
                    acbFwd[row].Location = new Point(label.Location.X + m_ptMotorCB2Position.X, label.Location.Y + m_ptMotorCB2Position.Y + m_nMotorAndSensorSpacing * row);
                    acbFwd[row].Size = m_szCheckBox1Size;
                    acbFwd[row].CheckedChanged += new BMCheckBox.CheckedChangedEventHandler(this.checkBox_CheckedChanged_MotorFwd);
                    this.Controls.Add(acbFwd[row]);

                    acbPower[row] = new ComboBox();
                    acbPower[row].Location = new Point(label.Location.X + m_ptMotorComboPosition.X, label.Location.Y + m_ptMotorComboPosition.Y + m_nMotorAndSensorSpacing * row);
                    acbPower[row].Size = m_szMotorComboSize;
                    // Item order defines the power mapping used by UpdateMotor and the master
                    // refresh: index 0 is the 100 key and index 9 is the 10 key.
                    acbPower[row].Items.AddRange(new object[] { MT.LU("PAN_IO_MOT100"), MT.LU("PAN_IO_MOT90"), MT.LU("PAN_IO_MOT80"), MT.LU("PAN_IO_MOT70"), 
                                                                MT.LU("PAN_IO_MOT60"), MT.LU("PAN_IO_MOT50"), MT.LU("PAN_IO_MOT40"), MT.LU("PAN_IO_MOT30"), 
                                                                MT.LU("PAN_IO_MOT20"), MT.LU("PAN_IO_MOT10")});
                    acbPower[row].DropDownStyle = ComboBoxStyle.DropDownList;
                    acbPower[row].DropDownHeight = 200; // Just need room - will open below if more than 8 items
                    // The initial selection is set before the handler is attached, so creating a
                    // row does not call UpdateMotor.
                    acbPower[row].SelectedIndex = 0;
                    acbPower[row].SelectedIndexChanged += new System.EventHandler(this.comboBox_motor_SelectedIndexChanged);
                    this.Controls.Add(acbPower[row]);

                    aLb[row] = new Label();
                    aLb[row].Location = new Point(label.Location.X + m_ptMotorLabelPosition.X, label.Location.Y + m_ptMotorLabelPosition.Y + m_nMotorAndSensorSpacing * row);
                    aLb[row].Size = m_szMotorLabelSize;
                    aLb[row].Text = (row + 1).ToString();
                    this.Controls.Add(aLb[row]);
                }
            }
            else if (acbRev.Length > nNewLength)
            {	// Remove controls from end (ignore deleted from start etc)
                for (j = 0; j < nNewLength; ++j)
                {	// Ensure a are visible
                    acbRev[j].Visible = true;
                    acbFwd[j].Visible = true;
                    acbPower[j].Visible = true;
                    aLb[j].Visible = true;
                }

                for (j = nNewLength; j < acbRev.Length; ++j)
                {	// And delete b onwards
                    acbRev[j].Visible = false;
                    acbFwd[j].Visible = false;
                    acbPower[j].Visible = false;
                    aLb[j].Visible = false;
                }
            }
            else
            {   // No changes required - ensure all visible
                int nInvisible = acbRev.Length;

                for (j = 0; j < acbRev.Length; ++j)
                {	// Find first invisible
                    if (!acbRev[j].Visible)
                    {
                        nInvisible = j;
                        break;
                    }
                }

                for (j = nInvisible; j < acbRev.Length; ++j)
                {	// Make all of them visible
                    acbRev[j].Visible = true;
                    acbFwd[j].Visible = true;
                    acbPower[j].Visible = true;
                    aLb[j].Visible = true;
                }
            }
        }
        #endregion SetIOSizes - Handles control creation/deletion and speed controller creation

        /// <summary>
        /// nChan is a channel number, mapped to a row in reverse; with 4 sensors, channel 0 sets
        /// row 3. Needs SetIOSizes first, and nChan must be below m_nNumSensors.
        /// </summary>
        public void SetSensorDetails(int nChan, float fMin, float fMax, int nNdp, float fStep)
        {
            m_anudSensors[m_nNumSensors - nChan - 1].DecimalPlaces = nNdp;
            m_anudSensors[m_nNumSensors - nChan - 1].Minimum = (decimal)fMin;
            m_anudSensors[m_nNumSensors - nChan - 1].Maximum = (decimal)fMax;
            m_anudSensors[m_nNumSensors - nChan - 1].Increment = (decimal)fStep;
        }

        /// <summary>
        /// Writes a numbered caption on each live row. Each DS label array must be no longer than
        /// the matching count, or count - i - 1 goes negative and the indexing throws.
        /// </summary>
        public void SetLabels()
        {
            for (int i = 0; i < DS.m_astrLabelsInputs.Length; ++i)
            {
                // The long dot run after the name pads the caption across the label's width.
                String label = String.Format("{0}) {1} {2}", i + 1, DS.m_astrLabelsInputs[i], ". . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .");
                m_albInputs[m_nNumInputs - i - 1].Text = label;
            }
            for (int i = 0; i < DS.m_astrLabelsOutputs.Length; ++i)
            {
                String label = String.Format("{0}) {1} {2}", i + 1, DS.m_astrLabelsOutputs[i], ". . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .");
                m_albOutputs[m_nNumOutputs - i - 1].Text = label;
            }
            for (int i = 0; i < DS.m_astrLabelsSensors.Length; ++i)
            {
                String label = String.Format("{0}) {1} {2}", i + 1, DS.m_astrLabelsSensors[i], ". . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .");
                m_albSensors[m_nNumSensors - i - 1].Text= label;
            }
            for (int i = 0; i < DS.m_astrLabelsMotors.Length; ++i)
            {
                // Motors are lettered rather than numbered: 65 + i gives 'A' for i = 0, 'B' for i
                // = 1, and so on.
                String label = String.Format("{0}) {1} {2}", Convert.ToString(Convert.ToChar(65 + i)), DS.m_astrLabelsMotors[i], ". . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .");
                m_albMotors[m_nNumMotors - i - 1].Text = label;
            }
        }

        /// <summary>
        /// Loops over whole arrays, so hidden trailing rows are enabled or disabled too; fails if
        /// SetIOSizes has not yet created the arrays.
        /// </summary>
        public void SetInputsAndSensorsReadOnly(bool bReadOnly)
        {
            foreach (BMCheckBox cb in m_abmInputs)
            {	// some are special purposes
                cb.Enabled = !bReadOnly;
            }

            foreach (NumericUpDown nud in m_anudSensors)
            {	// some are special purposes
                nud.Enabled = !bReadOnly;
            }
        }

        /// <summary>
        /// Enables or disables all four motor arrays together with the outputs, so a row's
        /// direction boxes and power list share one state.
        /// </summary>
        public void SetOutputsAndMotorsReadOnly(bool bReadOnly)
        {
            foreach (BMCheckBox cb in m_abmOutputs)
            {	// some are special purposes
                cb.Enabled = !bReadOnly;
            }

            foreach (BMCheckBox cb in m_abmMotorRev)
            {	// some are special purposes
                cb.Enabled = !bReadOnly;
            }

            foreach (BMCheckBox cb in m_abmMotorFwd)
            {	// some are special purposes
                cb.Enabled = !bReadOnly;
            }

            foreach (ComboBox cb in m_acbMotorPower)
            {	// some are special purposes
                cb.Enabled = !bReadOnly;
            }
        }

        /// <summary>
        /// Toggles only the sensor boxes, leaving the inputs unchanged, unlike
        /// SetInputsAndSensorsReadOnly.
        /// </summary>
        public void SetSensorsReadOnly_ForCrapAceProgrammers(bool bReadOnly)
        {
            foreach (NumericUpDown nud in m_anudSensors)
            {	// some are special purposes
                nud.Enabled = !bReadOnly;
            }
        }

        /// <summary>
        /// Writes a user-toggled input into DS.m_ioWindow.abIn under the mutex and flags the input
        /// group as changed.
        /// </summary>
        private void checkBox_CheckedChanged_Input(object sender, EventArgs e)
        {
            if (m_bIgnoreInChange) return;  // Also prevents infinite loop when invalid character returned/reset

            BMCheckBox checkBox = (BMCheckBox)sender;
            // IndexOf finds the row of the sender; a sender not in m_abmInputs gives -1 and is
            // ignored.
            int i = Array.IndexOf(m_abmInputs, sender);
            if (i < 0) return;
            bool bChecked = checkBox.Checked;

            // This assumes one control processes at a time, since we're staying in a GUI thread
            DS.m_mutexIOWindow.WaitOne();
            // Row i maps back to channel count - i - 1; with 8 inputs, row 0 at the top is channel
            // 7.
            DS.m_ioWindow.abIn[m_nNumInputs - i - 1] = bChecked;
            DS.m_ioWindow.bInGroupChanged = true;
            DS.m_mutexIOWindow.ReleaseMutex();
        }

        /// <summary>
        /// Output counterpart of the input handler; it writes abOut and sets bOutGroupChanged
        /// instead.
        /// </summary>
        private void checkBox_CheckedChanged_Output(object sender, EventArgs e)
        {
            if (m_bIgnoreOutChange) return;	// Also prevents infinite loop when invalid character returned/reset

            BMCheckBox checkBox = (BMCheckBox)sender;
            int i = Array.IndexOf(m_abmOutputs, sender);
            if (i < 0) return;
            bool bChecked = checkBox.Checked;

            // This assumes one control processes at a time, since we're staying in a GUI thread
            DS.m_mutexIOWindow.WaitOne();
            DS.m_ioWindow.abOut[m_nNumOutputs - i - 1] = bChecked;
            DS.m_ioWindow.bOutGroupChanged = true;
            DS.m_mutexIOWindow.ReleaseMutex();
        }

        /// <summary>
        /// Snaps the typed value to a whole number of steps before storing it as a sensor reading.
        /// </summary>
        private void numericUpDown_Sensor_ValueChanged(object sender, EventArgs e)
        {
            if (m_bIgnoreSensorChange) return;	// Also prevents infinite loop when invalid character returned/reset

            NumericUpDown numericUpDown = (NumericUpDown)sender;
            int i = Array.IndexOf(m_anudSensors, sender);
            if (i < 0) return;
            // Round up value to nearest step
            float fValue = (float)numericUpDown.Value;
            // Rounds to the nearest multiple of Increment, with halves going away from zero: 2.25
            // with step 0.5 gives 4.5, then 5, then 2.5, and -2.25 gives -2.5. The control's own
            // Value is not changed.
            fValue = (float)(Math.Round((fValue / (float)m_anudSensors[i].Increment), MidpointRounding.AwayFromZero) * (float)m_anudSensors[i].Increment);

            // This assumes one control processes at a time, since we're staying in a GUI thread
            DS.m_mutexIOWindow.WaitOne();
            DS.m_ioWindow.afSensor[m_nNumSensors - i - 1] = fValue;
            // Sensors are flagged through the input group flag, not a separate one.
            DS.m_ioWindow.bInGroupChanged = true;
            DS.m_mutexIOWindow.ReleaseMutex();
        }

        /// <summary>
        /// Makes reverse and forward exclusive: checking reverse clears forward with the ignore
        /// flag raised, so the forward handler does not run, and UpdateMotor then runs once.
        /// </summary>
        private void checkBox_CheckedChanged_MotorRev(object sender, EventArgs e)
        {
            if (m_bIgnoreMotorChange) return;	// Also prevents infinite loop when invalid character returned/reset

            BMCheckBox checkBox = (BMCheckBox)sender;
            int i = Array.IndexOf(m_abmMotorRev, sender);
            if (i < 0) return;

            // Unchecking reverse does not touch forward; UpdateMotor then sees both clear and
            // stores speed 0.
            if (m_abmMotorRev[i].Checked)
            {	// Uncheck Fwd
                m_bIgnoreMotorChange = true;
                m_abmMotorFwd[i].Checked = false;
                m_bIgnoreMotorChange = false;
            }

            UpdateMotor(i);
        }

        /// <summary>
        /// Mirror of the reverse handler for the forward box.
        /// </summary>
        private void checkBox_CheckedChanged_MotorFwd(object sender, EventArgs e)
        {
            if (m_bIgnoreMotorChange) return;	// Also prevents infinite loop when invalid character returned/reset

            BMCheckBox checkBox = (BMCheckBox)sender;
            int i = Array.IndexOf(m_abmMotorFwd, sender);
            if (i < 0) return;

            if (m_abmMotorFwd[i].Checked)
            {	// Uncheck Rev
                m_bIgnoreMotorChange = true;
                m_abmMotorRev[i].Checked = false;
                m_bIgnoreMotorChange = false;
            }

            UpdateMotor(i);
        }

        /// <summary>
        /// A power change is stored at once only when a direction is checked; with neither checked,
        /// UpdateMotor still writes 0.
        /// </summary>
        private void comboBox_motor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bIgnoreMotorChange) return;	// Also prevents infinite loop when invalid character returned/reset

            ComboBox comboBox = (ComboBox)sender;
            int i = Array.IndexOf(m_acbMotorPower, sender);
            if (i < 0) return;

            UpdateMotor(i);
        }

        /// <summary>
        /// Turns a row's boxes and power list into a signed speed in steps of 10 and stores it in
        /// DS.m_ioWindow.anMotor for channel count - nChan - 1.
        /// </summary>
        private void UpdateMotor(int nChan)
        {	// This assumes one control processes at a time, since we're staying in a GUI thread
            short nSpeed;
            if (!m_abmMotorRev[nChan].Checked && !m_abmMotorFwd[nChan].Checked)
                nSpeed = 0;
            else
	        {
                // For example, index 3 gives 10 - 3 = 7, so the speed is 70, or -70 when reverse
                // is checked.
                int nPower = m_acbMotorPower[nChan].SelectedIndex;
                nPower = 10 - nPower;	// List is from 100% downwards so just turn around. Duh :-)
                nSpeed = (short)(nPower * 10);	// Will be in range 0->100

                if (m_abmMotorRev[nChan].Checked)
                    nSpeed = (short)-nSpeed;
            }

            DS.m_mutexIOWindow.WaitOne();
            DS.m_ioWindow.anMotor[m_nNumMotors - nChan - 1] = nSpeed;
            DS.m_ioWindow.bOutGroupChanged = true;
            DS.m_mutexIOWindow.ReleaseMutex();
        }

        /// <summary>
        /// Copies master inputs and sensors into DS.m_ioWindow and onto the rows, with the ignore
        /// flags raised so the handlers do not write them back or set change flags.
        /// </summary>
        public void UpdateInputsAndSensorsFromMaster()
        {
            m_bIgnoreInChange = true;
            for (int i = 0; i < DS.m_ioWindow.abIn.Length; ++i)
            {	// These will send updates back to outputs window
                // The chained assignment stores the master value in the window array first, then
                // shows it on the reversed row.
                m_abmInputs[m_nNumInputs - i - 1].Checked = DS.m_ioWindow.abIn[i] = DS.m_ioMaster.abIn[i];
            }
            m_bIgnoreInChange = false;

            // Ignore limits becauses sensors need to read more than range of possible sensor settings (e.g. out of range is negative)
            m_bIgnoreSensorChange = true;
            // The loop is bounded by the master array length, while the row index uses
            // m_nNumSensors, so both must agree.
            for (int i = 0; i < DS.m_ioMaster.afSensor.Length; ++i)
            {	// These will send updates back to output window
                int c = m_nNumSensors - i - 1;
                DS.m_ioWindow.afSensor[i] = DS.m_ioMaster.afSensor[i];
                // Setting NumericUpDown.Value outside Minimum and Maximum throws, so an
                // out-of-range reading updates only the window array and the box keeps its old
                // value.
                if ((decimal)DS.m_ioMaster.afSensor[i] >= m_anudSensors[c].Minimum && (decimal)DS.m_ioMaster.afSensor[i] <= m_anudSensors[c].Maximum)
                    m_anudSensors[c].Value = (decimal)DS.m_ioMaster.afSensor[i];
            }
            m_bIgnoreSensorChange = false;
        }

        /// <summary>
        /// Copies master outputs and motor speeds into DS.m_ioWindow and sets the rows to match,
        /// with the handlers muted so nothing is written back.
        /// </summary>
        public void UpdateOutputsAndMotorsFromMaster()
        {
            m_bIgnoreOutChange = true;
            for (int i = 0; i < DS.m_ioWindow.abOut.Length; ++i)
            {	// Sets sets check state but doesn't send change back to output window
                m_abmOutputs[m_nNumOutputs - i - 1].Checked = DS.m_ioWindow.abOut[i] = DS.m_ioMaster.abOut[i];
            }
            m_bIgnoreOutChange = false;

            // Ignore range limits because out of range shouldn't show valid motor rev/fwd
            m_bIgnoreMotorChange = true;
            // All row changes below happen with m_bIgnoreMotorChange raised, so the exclusivity
            // logic in the direction handlers does not run and both boxes are set explicitly.
            for (int i = 0; i < DS.m_ioMaster.anMotor.Length; ++i)
            {	// These will send updates back to outputs window
                DS.m_ioWindow.anMotor[i] = DS.m_ioMaster.anMotor[i];
                // Speeds from -5 to +5 count as stopped. The power list is reset to 100% only
                // if a direction was shown, so the list is not touched every refresh.
                if (DS.m_ioWindow.anMotor[i] <= 5 && DS.m_ioWindow.anMotor[i] >= -5)
                {
                    if (m_abmMotorRev[m_nNumMotors - i - 1].Checked || m_abmMotorFwd[m_nNumMotors - i - 1].Checked)
                    {
                        m_acbMotorPower[m_nNumMotors - i - 1].SelectedIndex = 0;
                        m_abmMotorRev[m_nNumMotors - i - 1].Checked = false;
                        m_abmMotorFwd[m_nNumMotors - i - 1].Checked = false;
                    }
                }
                else if (DS.m_ioWindow.anMotor[i] > 0)
                {
                    // Rounds the speed to the nearest tenth and reverses it into a list index: 47
                    // gives 4.7 + 0.5 = 5.2, then 5, then index 5 (the 50 key); 100 gives index 0.
                    int index = (int)((float)DS.m_ioWindow.anMotor[i] / 10.0f + 0.5f);
                    index = 10 - index;	// List is from 100% downwards so just turn around. Duh :-)
                    // Speeds of 105 or more give an index below zero, which is clamped to 0, the
                    // top entry.
                    if (index < 0) index = 0;	// Should never happen
                    m_acbMotorPower[m_nNumMotors - i - 1].SelectedIndex = index;
                    m_abmMotorRev[m_nNumMotors - i - 1].Checked = false;
                    m_abmMotorFwd[m_nNumMotors - i - 1].Checked = true;
                }
                else
                {
                    // Same mapping for negative speeds using their magnitude: -47 gives index 5
                    // with reverse checked.
                    int index = (int)((float)-DS.m_ioWindow.anMotor[i] / 10.0f + 0.5f);
                    index = 10 - index;	// List is from 100% downwards so just turn around. Duh :-)
                    if (index < 0) index = 0;	// Should never happen
                    m_acbMotorPower[m_nNumMotors - i - 1].SelectedIndex = index;
                    m_abmMotorRev[m_nNumMotors - i - 1].Checked = true;
                    m_abmMotorFwd[m_nNumMotors - i - 1].Checked = false;
                }
            }
            // Cleared only after every motor row is set, so partial updates never reach
            // DS.m_ioWindow through UpdateMotor.
            m_bIgnoreMotorChange = false;
        }
    }
}
