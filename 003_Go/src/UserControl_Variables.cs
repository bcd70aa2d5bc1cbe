using System;
using System.Globalization;
using System.Windows.Forms;
using JalreNex;

namespace Go
{
    /// <summary>
    /// Panel of the Variables tab: one row per variable that DS holds (DS.m_slVars, in its name
    /// order) with its value. Outside a run a value can be typed in; it goes straight into DS, so
    /// it is what the flowchart reads.
    /// </summary>
    public class UserControl_Variables : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        private DataGridView m_dgvVars;
        private DataGridViewTextBoxColumn m_colName;
        private DataGridViewTextBoxColumn m_colValue;

        /// <summary>
        /// Set while the code itself fills a cell, so the change handler does not write it back to
        /// DS.
        /// </summary>
        bool m_bIgnoreChange;

        public UserControl_Variables()
        {
            InitializeComponent();

            m_colName.HeaderText = MT.LU("PAN_VARS_S1");
            m_colValue.HeaderText = MT.LU("PAN_VARS_S2");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Public methods
        /// <summary>
        /// Refills the rows from the variables DS holds.
        /// </summary>
        public void UpdateData()
        {
            m_bIgnoreChange = true;
            m_dgvVars.Rows.Clear();
            foreach (string strName in DS.m_slVars.Keys)
            {
                m_dgvVars.Rows.Add(strName, ValueText(DS.m_slVars[strName]));
            }
            m_bIgnoreChange = false;
        }

        /// <summary>
        /// Shows the values as the run has set them; a variable the run has made refills the rows.
        /// </summary>
        public void RunUpdateData()
        {
            if (m_dgvVars.Rows.Count != DS.m_slVars.Count)
            {
                UpdateData();
                return;
            }

            m_bIgnoreChange = true;
            for (int n = 0; n < DS.m_slVars.Count; n++)
            {
                DataGridViewRow row = m_dgvVars.Rows[n];
                string strValue = ValueText(DS.m_slVars.Values[n]);
                if ((string)row.Cells[0].Value != DS.m_slVars.Keys[n])
                    row.Cells[0].Value = DS.m_slVars.Keys[n];
                if ((string)row.Cells[1].Value != strValue)
                    row.Cells[1].Value = strValue;
            }
            m_bIgnoreChange = false;
        }

        /// <summary>
        /// Locks the values against editing (during a run) or frees them.
        /// </summary>
        public void SetReadOnly(bool bReadOnly)
        {
            m_colValue.ReadOnly = bReadOnly;
        }

        /// <summary>
        /// Ends a value edit in progress, taking what has been typed.
        /// </summary>
        public void StopAction()
        {
            m_dgvVars.EndEdit();
        }
        #endregion

        private static string ValueText(float f)
        {
            return f.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A typed value that is a number goes into DS; anything else puts back the value DS has.
        /// </summary>
        private void m_dgvVars_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_bIgnoreChange || e.RowIndex < 0 || e.ColumnIndex != 1)
                return;

            DataGridViewRow row = m_dgvVars.Rows[e.RowIndex];
            string strName = (string)row.Cells[0].Value;
            float f;
            if (float.TryParse(Convert.ToString(row.Cells[1].Value), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                DS.Vars_SetValue(strName, f);

            m_bIgnoreChange = true;
            row.Cells[1].Value = ValueText(DS.m_slVars[strName]);
            m_bIgnoreChange = false;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.m_dgvVars = new System.Windows.Forms.DataGridView();
            this.m_colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvVars)).BeginInit();
            this.SuspendLayout();
            // m_colName
            this.m_colName.Name = "m_colName";
            this.m_colName.ReadOnly = true;
            this.m_colName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.m_colName.Width = 120;
            // m_colValue
            this.m_colValue.Name = "m_colValue";
            this.m_colValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.m_colValue.Width = 120;
            // m_dgvVars
            this.m_dgvVars.AllowUserToAddRows = false;
            this.m_dgvVars.AllowUserToDeleteRows = false;
            this.m_dgvVars.AllowUserToResizeRows = false;
            this.m_dgvVars.BackgroundColor = System.Drawing.SystemColors.Window;
            this.m_dgvVars.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                this.m_colName,
                this.m_colValue});
            this.m_dgvVars.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_dgvVars.Name = "m_dgvVars";
            this.m_dgvVars.RowHeadersVisible = false;
            this.m_dgvVars.TabIndex = 0;
            this.m_dgvVars.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_dgvVars_CellValueChanged);
            // UserControl_Variables
            this.Controls.Add(this.m_dgvVars);
            this.Name = "UserControl_Variables";
            this.Size = new System.Drawing.Size(260, 200);
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvVars)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
