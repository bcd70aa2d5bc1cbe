/*
 * Implements an interactive flowchart editor inside a scrolling Windows Forms control, drawing
 * through a FlowChartDrawer (m_fcd) whose m_fcCurrent is the chart being edited. Mouse events are
 * routed by m_nFlowChartState (selection, connection, adding, running). In selection mode they are
 * routed further by m_nSelectionMode, so one press, move and release make a single gesture such as
 * a click, drag, rubber band or paste drop. Most edits change the chart's item list, next pointers
 * or two selection lists, then regenerate connections and text, repaint and raise ItemChanged.
 * Previews use XOR drawing, which must be started before the first outline and stopped only after
 * the last outline is erased. The Learn methods append a timed chain of items below the start
 * item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using JalreNex;
using System.Diagnostics;

namespace Go
{
    /// <summary>
    /// Many members use m_fcd.m_fcCurrent without a null check, so they expect PointToNewProcedure
    /// to have supplied a chart first. The hit tests, ModifySelections, MouseDown_Selection,
    /// CheckFlowChartLimits, the FCScale setter and painting do check for a missing chart.
    /// </summary>
    public class ScrollableControl_EditFlowChart : ScrollableControl
    {
        // ------------------
        // Public Events
        // ------------------

        // SelectedFlowChartItemStateChange
        //		Sent when the status of the blocks displayed should be updated

        public event delEH SelectedItemStateChanged;

        /// <summary>
        /// Handler shape shared by the plain notification events; every raise in this class checks
        /// for subscribers first and passes a new EventArgs.
        /// </summary>
        public delegate void delEH(object sender, System.EventArgs e);

        // DisplayPrompt
        //		Sent when the display of the status text should be changed

        public event delEH_GenUse DisplayPrompt;

        /// <summary>
        /// Handler shape for events carrying EventArgsGeneralUse: DisplayPrompt fills strP11 with
        /// the prompt, ItemChanged fills fc with the current chart, and SelectNewFlowChart fills
        /// nP0 with a chart index.
        /// </summary>
        public delegate void delEH_GenUse(object sender, EventArgsGeneralUse e);

        // StartChanged
        //		Some of the information shown with the 'start' item has changed
        //

        public event delEH StartChanged;

        /// <summary>
        /// Raised after edits that change the current chart: adding, deleting, moving, pasting,
        /// connecting, learning, accepted parameter edits, decision toggles and breakpoint toggles.
        /// The argument's fc field is the edited chart.
        /// </summary>
        public event delEH_GenUse ItemChanged;

        /// <summary>
        /// Raised only after the user confirms the warning in RequestDeleteEntire; this control
        /// clears its selection but does not remove the chart itself.
        /// </summary>
        public event delEH FlowChartDeleteEntire;

        /// <summary>
        /// Raised each time NotifyParentNewEditState stores a new value in
        /// DS.m_nFlowChartItemDisplayed.
        /// </summary>
        public event delEH FlowChartItemEditChanged;

        /// <summary>
        /// Raised by CheckFlowChartLimits only when the chart's millimetre size had to grow.
        /// </summary>
        public event delEH FlowChartSizeChanged;

        /// <summary>
        /// Raised at the end of every mouse-up handled in selection mode, whichever sub-state the
        /// release ended.
        /// </summary>
        public event delEH PostItemSelected;

        /// <summary>
        /// Raised when a procedure-call box is double-clicked; nP0 is the position in
        /// DS.m_alFlowCharts of the chart whose start item names that procedure.
        /// </summary>
        public event delEH_GenUse SelectNewFlowChart;

        /// <summary>
        /// Raised by ModifySelections after every redraw, including calls that leave the selection
        /// as it was.
        /// </summary>
        public event delEH SelectionsChanged;
        // ------------------
        // Public Interface
        // ------------------
        // -- enums
        
        public enum FlowChartStateType { SelectionMode, Connection, AddingFlowChartItem, Running }
        /// <summary>
        /// SetAddNewFlowChartItem builds an item for AddStop, AddProcess, AddOutput, AddDecision
        /// and AddText; start items are created by AddUntitledStart instead.
        /// </summary>
        public enum FlowChartAddingItemType { AddText, AddStart, AddStop, AddProcess, AddOutput, AddDecision }
        /// <summary>
        /// Sub-states of FlowChartStateType.SelectionMode. ItemSavedForUpSelection defers a
        /// Ctrl-click toggle to mouse-up. ItemSavedForUpSelectionOrDrag defers re-selecting an
        /// already selected item unless a drag begins. TestForDrag waits for a drag after a fresh
        /// selection. InDrag and InPaste move XOR previews. SelectionRect draws the rubber band.
        /// </summary>
        private enum SelectionMode { Normal, ItemSavedForUpSelection, ItemSavedForUpSelectionOrDrag, TestForDrag, InDrag, SelectionRect, InPaste }
        /// <summary>
        /// PointTo1 waits for the source item of a connection, PointTo2 for its target.
        /// </summary>
        private enum ConnectState { PointTo1, PointTo2 }
        /// <summary>
        /// Set replaces both selection lists, Invert toggles the membership of each given entry,
        /// SelectAll selects every item but leaves selected connections alone, and UnSelectAll
        /// clears both lists.
        /// </summary>
        private enum ModifyAction { Set, Invert, SelectAll, UnSelectAll }
        /// <summary>
        /// Stored in DS.m_nFlowChartItemDisplayed to name which kind of single item has its
        /// parameters copied out for editing; None means no editor state is open.
        /// </summary>
        public enum FlowChartItem { None, Decision, Output, Process, Start, Stop, Text, }

        // -- data
        private FlowChartDrawer m_fcd = null;

        // -- member variables
        private FlowChartStateType m_nFlowChartState = FlowChartStateType.SelectionMode;
        /// <summary>
        /// Kind of item being placed; only meaningful while the state is AddingFlowChartItem, and
        /// exposed through FlowChartAddingItem.
        /// </summary>
        private FlowChartAddingItemType m_nFlowChartItemAdding;

        /// <summary>
        /// Changing the scale resizes the scroll area and re-measures everything whose size depends
        /// on it: the per-class XOR outline sizes and each text item's box, which depends on font
        /// metrics at that scale.
        /// </summary>
        public float FCScale
        {
            get { return (m_fScale); }
            set
            {
                // m_fScale must be stored before PositionFlowCharts, which copies it into the
                // drawer and derives the pixel size of the chart from it.
                m_fScale = value;
                PositionFlowCharts();

                Graphics g = this.CreateGraphics();
                // With millimetre page units followed by ScaleTransform, one logical unit is
                // m_fScale millimetres; at 1.2, for example, a 10 mm shape measures as 12 mm on
                // screen.
                g.PageUnit = GraphicsUnit.Millimeter;
                g.PageScale = 1.0f;
                g.ScaleTransform(m_fScale, m_fScale);
                
                // These static calls recompute the outline size of each shape class for the new
                // scale, before any drag or add preview draws with it.
                FlowChartItem_Decision.SetInitialXORSize(g);
                FlowChartItem_Output.SetInitialXORSize(g);
                FlowChartItem_Process.SetInitialXORSize(g);
                FlowChartItem_StartStopBase.SetInitialXORSize(g);

                // The constructor sets the scale before any chart exists, and this check keeps
                // that first call away from the item list.
                if (m_fcd.m_fcCurrent != null)
                    foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alFCI)
                    {
                        FlowChartItem_Text fcit = fcib as FlowChartItem_Text;
                        if (fcit != null)
                            fcit.ResizeSelf(g, this.Font);
                    }

                g.Dispose();
            }
        }

        private SelectionMode m_nSelectionMode = SelectionMode.Normal;
        /// <summary>
        /// Client-pixel point of the last press inside the client area; it is the hit-test point,
        /// the drag threshold centre, the rubber-band anchor and the position of the context menus.
        /// </summary>
        private Point m_ptMouseDown;
        /// <summary>
        /// Captured on a press in Normal mode and read at release, so a rubber band started with
        /// Ctrl inverts the selection instead of replacing it.
        /// </summary>
        private bool m_bControlPressed = false;
        /// <summary>
        /// Holds the item or line and the action that a press postponed; MouseUp_Selection applies
        /// it only if the press did not turn into a drag.
        /// </summary>
        private class SavedForUp
        {
            public SavedForUp(FlowChartItemBase fcibSaveForUp, FlowChart.LineInfo liSaveForUp, ModifyAction nMa)
            { m_fcibSaveForUp = fcibSaveForUp; m_liSaveForUp = liSaveForUp; m_nMa = nMa; }
            public FlowChartItemBase m_fcibSaveForUp = null;
            public FlowChart.LineInfo m_liSaveForUp = null;
            public ModifyAction m_nMa = ModifyAction.Set;
        }
        /// <summary>
        /// Vertical step, in millimetres before grid snapping, between consecutive learned items.
        /// </summary>
        private readonly int m_nLearnYOffset = 20;

        private SavedForUp m_SaveForUp = null;

        /// <summary>
        /// Item being placed. While adding, it trails the mouse as an XOR outline and joins the
        /// chart only on the next click; the Learn methods reuse it for each item they append.
        /// </summary>
        private FlowChartItemBase m_fti_Adding = null;
        /// <summary>
        /// Grid-snapped millimetre position of the mouse at the last drag step; each move shifts
        /// the outlines by the snapped difference from it and then updates it.
        /// </summary>
        private PointF m_ptfDragMouseDown;
        private ConnectState m_nConnectState = ConnectState.PointTo1;
        private FlowChartItemBase m_fciFrom = null;
        private FlowChartItemBase m_fciTo = null;
        private ContextMenuStrip m_menuMainArea = null;
        private ToolStripMenuItem m_smScale = null;
        private ToolStripMenuItem m_smDelete = null;
        private ToolStripMenuItem m_smScale140 = null;
        private ToolStripMenuItem m_smScale120 = null;
        private ToolStripMenuItem m_smScale100 = null;
        private ToolStripMenuItem m_smScale80 = null;
        private ToolStripMenuItem m_smScale60 = null;

        private ContextMenuStrip m_menuRightClick = null;
        private ToolStripMenuItem m_smBreakPoint = null;

        /// <summary>
        /// Item under the right-click that opened the item menu; the breakpoint and delete handlers
        /// act on it.
        /// </summary>
        private FlowChartItemBase m_fciRightClickSelected = null;

        private float m_fScale;

        /// <summary>
        /// True until the first learned action, which only starts the clock and gets no wait placed
        /// in front of it.
        /// </summary>
        private bool m_bLearnFirstTimer;
        /// <summary>
        /// Unsnapped Y in millimetres of the last learned item; the next one goes m_nLearnYOffset
        /// below it.
        /// </summary>
        private int m_nLearnLastY;
        private int m_nLearnXOffset;
        /// <summary>
        /// Time of the previous learned action; the next wait lasts from here until the next
        /// action.
        /// </summary>
        private DateTime m_dtLearnLast;
        private FlowChartItemBase m_fcibLearnLastItem;

        /// <summary>
        /// Win32 handles for the rubber band: the capture window, its DC, the pen and the pen it
        /// replaced. They are valid only between StartXORSelection and StopXORSelection.
        /// </summary>
        private IntPtr m_hXORWnd;
        private IntPtr m_hXORDC;
        private IntPtr m_hXORPen;
        private IntPtr m_hXOROldPen;
        /// <summary>
        /// Rubber-band corners in client pixels: the anchor and the last corner drawn, which must
        /// be known to erase the previous outline.
        /// </summary>
        private Point m_ptStart;
        private Point m_ptLast;

        /// <summary>
        /// Menus are built first, and the drawer is built before FCScale is set, because the scale
        /// setter dereferences m_fcd.
        /// </summary>
        public ScrollableControl_EditFlowChart()
        {
            m_nFlowChartState = FlowChartStateType.SelectionMode;

            CreateMainMenu();
            CreateRightClickMenu();

            m_fcd = new FlowChartDrawer(null, this);
            FCScale = 1.0f;
            m_nSelectionMode = SelectionMode.Normal;
        }

        /// <summary>
        /// Shows another chart by building a new drawer around it, recomputing the scroll size and
        /// repainting; passing the chart already shown does nothing.
        /// </summary>
        public void PointToNewProcedure(FlowChart fcNew)
        {
            if (m_fcd.m_fcCurrent == fcNew)
                return; // no change basically
            // A new drawer starts without this control's scale; PositionFlowCharts copies m_fScale
            // into it before measuring.
            m_fcd = new FlowChartDrawer(fcNew, this);
            PositionFlowCharts();
            this.Invalidate();
        }

        public FlowChartStateType FlowChartState
        {
            get { return (m_nFlowChartState); }
        }
        public FlowChartAddingItemType FlowChartAddingItem
        {
            get { return (m_nFlowChartItemAdding); }
        }

        /// <summary>
        /// True when any item or connection of the current chart is selected; false when no chart
        /// is shown.
        /// </summary>
        public bool ItemsSelected
        {
            get
            {
                if (m_fcd.m_fcCurrent == null) return (false);
                return ((m_fcd.m_fcCurrent.m_alSelectedFCItems.Count != 0) ||
                        (m_fcd.m_fcCurrent.m_alSelectedConnections.Count != 0));
            }
        }

        #region Utility Functions
        private void NotifySelectedItemStateChanged()
        {
            // kind of bad beh for event programming, but cute this way, have to notify form to rebuild image properties and statuses
            if (SelectedItemStateChanged != null) SelectedItemStateChanged(this, new System.EventArgs());
        }
        /// <summary>
        /// The text travels in strP11 of the event argument; an empty string clears the prompt.
        /// </summary>
        private void SetStatusText(String str)
        {
            // kind of bad beh for event programming, but cute this way, have to notify form to rebuild image properties and statuses
            if (DisplayPrompt != null)
            {
                EventArgsGeneralUse e = new EventArgsGeneralUse();
                e.strP11 = str;
                DisplayPrompt(this, e);
            }
        }
        /// <summary>
        /// Places the chart at the control's origin at its pixel size and makes that size the
        /// scroll extent, so scrollbars appear once the chart is larger than the client area.
        /// </summary>
        private void PositionFlowCharts()
        {
            m_fcd.m_fScale = m_fScale;
            Size sz = m_fcd.GetFlowChartSizeInPixels();
            m_fcd.m_rectPosOnParent = new Rectangle(new Point(0, 0), sz);
            
            AutoScrollMinSize = sz;
        }                
        #endregion

        #region General Menu Handlers

        public void SetSelectionMode()
        {
            // kill any present items, clear edit area, reset state, reset cursor,
            //      kill any connection in progress markers (process)
            
            if (m_nFlowChartState == FlowChartStateType.AddingFlowChartItem)
            {
                // The preview is XOR-drawn, so drawing it again at the same place erases it;
                // StopXOR has to come after this final erase.
                m_fti_Adding.DrawXORSelf();
                FlowChartItemBase.StopXOR();
            }
            SetStatusText("");                
            m_nFlowChartState = FlowChartStateType.SelectionMode;
            NotifySelectedItemStateChanged();

            // Repaint only when a connection source was marked, so that the marker disappears.
            if (DS.m_fcibConnectionMarker != null) this.Invalidate();    // kill any connection in progress
            DS.m_fcibConnectionMarker = null;

            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Puts a start item straight into the chart at 40,10 mm rather than by mouse placement.
        /// bIsStart only picks the name format; the item's type is StartType.Start either way.
        /// </summary>
        public void AddUntitledStart(bool bIsStart)
        {
            DS.m_fcibConnectionMarker = null;
            this.Cursor = Cursors.Default;

            m_fti_Adding = new FlowChartItem_Start(new Point(-1, -1));
            m_fcd.m_fcCurrent.m_alFCI.Add(m_fti_Adding);
            String str;
            if (bIsStart)
                str = MT.LU("FC_S1");
            else
                str = MT.LU("FC_S5");
            // Post-increment: the current counter goes into the name and the next start gets the
            // following number. For example, 3 is used here and the counter becomes 4.
            String strName = String.Format(str, DS.m_nStartNumber++);
            (m_fti_Adding as FlowChartItem_Start).m_parameters = new FlowChartItem_Start.StartParameters(FlowChartItem_Start.StartType.Start, strName);

            if (StartChanged != null) StartChanged(this, new EventArgs());
            m_fti_Adding.Location = new PointF(40, 10);
        }
        /// <summary>
        /// Enters adding mode: clears the selection, builds the requested item off-screen at
        /// (-1,-1) and starts XOR so MouseMove_AddingItem can trail its outline. The item joins the
        /// chart only in MouseDown_AddItem.
        /// </summary>
        public void SetAddNewFlowChartItem(FlowChartAddingItemType fciAdd)
        {
            DS.m_fcibConnectionMarker = null;
            this.Cursor = Cursors.Default;

            ModifySelections(null, null, ModifyAction.UnSelectAll);

            m_nFlowChartState = FlowChartStateType.AddingFlowChartItem;
            m_nFlowChartItemAdding = fciAdd;
            NotifySelectedItemStateChanged();

            SetStatusText(MT.LU("FC_S2"));

            switch (m_nFlowChartItemAdding)
            {
                case FlowChartAddingItemType.AddStop: m_fti_Adding = new FlowChartItem_Stop(new Point(-1, -1)); break;
                case FlowChartAddingItemType.AddProcess: m_fti_Adding = new FlowChartItem_Process(new Point(-1, -1)); break;
                case FlowChartAddingItemType.AddOutput: m_fti_Adding = new FlowChartItem_Output(new Point(-1, -1)); break;
                case FlowChartAddingItemType.AddDecision: m_fti_Adding = new FlowChartItem_Decision(new Point(-1, -1)); break;
                case FlowChartAddingItemType.AddText:
                    m_fti_Adding = new FlowChartItem_Text(new Point(-1, -1));
                    // A text box is sized from its text and the font, so it is measured with the
                    // same millimetre transform as in FCScale before its first outline is drawn.
                    Graphics g = this.CreateGraphics();
                    g.PageUnit = GraphicsUnit.Millimeter;
                    g.PageScale = 1.0f;
                    g.ScaleTransform(m_fcd.m_fScale, m_fcd.m_fScale);
                    ((m_fti_Adding as FlowChartItem_Text)).ResizeSelf(g, this.Font);
                    g.Dispose();
                    break;
            }
            // The first mouse move compares the snapped pointer against this point to decide
            // whether to redraw the outline.
            m_fti_Adding.XORLocation = new Point(-1, -1);

            FlowChartItemBase.StartXOR(this);  // look out -> not XOR source HDC and image match !!
        }
        /// <summary>
        /// Acts as a toggle: called while already connecting, it returns to selection mode.
        /// MouseDown_ConnectionMode switches to selection mode first and then calls it, so the next
        /// connection can start at once.
        /// </summary>
        public void SetAddConnectionMode()
        {
            if (m_nFlowChartState == FlowChartStateType.Connection)
            {
                SetSelectionMode();
                return;
            }

            m_nFlowChartState = FlowChartStateType.Connection;
            m_nConnectState = ConnectState.PointTo1;

            SetStatusText(MT.LU("FC_S3"));

            NotifySelectedItemStateChanged();
            this.Cursor = Cursors.Cross;
        }

        /// <summary>
        /// Escape cancels whatever the current state is doing; outside selection mode it falls back
        /// to SetSelectionMode.
        /// </summary>
        public void EscapeKeyPressed()
        {
            switch (m_nFlowChartState)
            {
                case FlowChartStateType.SelectionMode:
                    // A rubber band being dragged is erased and its capture and DC released.
                    if (m_nSelectionMode == SelectionMode.SelectionRect)
                        StopXORSelection(m_ptLast);
                    // Drag and paste previews are erased by XOR-drawing each selected item once
                    // more; the items' real locations were never changed during the preview.
                    if ((m_nSelectionMode == SelectionMode.InDrag) ||
                        (m_nSelectionMode == SelectionMode.InPaste))
                    {
                        foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
                            fcib.DrawXORSelf();
                        FlowChartItemBase.StopXOR();
                    }
                    else
                        ModifySelections(null, null, ModifyAction.UnSelectAll);
                    m_nSelectionMode = SelectionMode.Normal;
                    break;
                case FlowChartStateType.Connection:
                    SetSelectionMode();
                    break;
                case FlowChartStateType.AddingFlowChartItem:
                    SetSelectionMode();
                    break;
            }
        }
        /// <summary>
        /// Replaces the selection with the one given item, or clears it for null; with exactly one
        /// item selected, ModifySelections then opens that item's editor state.
        /// </summary>
        public void SelectExternallyRequestedItems(FlowChartItemBase fcib)
        {
            if (fcib == null)
            {
                ModifySelections(null, null, ModifyAction.UnSelectAll);
                return;
            }
            ArrayList alFcText = new ArrayList();
            alFcText.Add(fcib);
            ModifySelections(alFcText, null, ModifyAction.Set);
        }
        /// <summary>
        /// Adds DS.m_ftiErrorPtr only if it belongs to the chart shown. Unlike ModifySelections it
        /// keeps earlier selections and does not redraw, and SingleSelectChangeOptions does nothing
        /// unless exactly one item is now selected.
        /// </summary>
        public void SelectErrorItem()
        {
            if (!m_fcd.m_fcCurrent.m_alFCI.Contains(DS.m_ftiErrorPtr)) return;
            m_fcd.m_fcCurrent.m_alSelectedFCItems.Add(DS.m_ftiErrorPtr);
            SingleSelectChangeOptions();
        }
        /// <summary>
        /// If any selected item is a start, the whole chart is offered for deletion and nothing
        /// else is removed here.
        /// </summary>
        public void DeleteSelected()
        {
            bool bContainsStart = false;
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
            {
                FlowChartItem_Start fcit = fcib as FlowChartItem_Start;
                if (fcit != null) { bContainsStart = true; break; }
            }
            if (bContainsStart)
            {
                RequestDeleteEntire();
                return;
            }

            // Each selected item is dropped from the item list, then any remaining item's Next1 or
            // Next2 that points at it is cleared, so no surviving item links to a deleted one.
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
            {
                // handles links
                m_fcd.m_fcCurrent.m_alFCI.Remove(fcib);
                foreach (FlowChartItemBase thisFcib in m_fcd.m_fcCurrent.m_alFCI)
                {
                    if (thisFcib.m_fcibNext1 == fcib)
                        thisFcib.m_fcibNext1 = null;
                    if (thisFcib.m_fcibNext2 == fcib)
                        thisFcib.m_fcibNext2 = null;
                }
            }
            m_fcd.m_fcCurrent.m_alSelectedFCItems.Clear();
            if (DS.m_nFlowChartItemDisplayed != FlowChartItem.None)
                NotifyParentNewEditState(FlowChartItem.None);

            // A selected line is removed by clearing whichever of its source's next pointers
            // targets its end item; only lines still in the connection list are handled.
            foreach (FlowChart.LineInfo li in m_fcd.m_fcCurrent.m_alSelectedConnections)
                if (m_fcd.m_fcCurrent.m_alConnections.Contains(li))
                {
                    // need to know who else points to this infos next
                    FlowChartItemBase fcibFrom = li.m_fcibFrom;
                    if (fcibFrom.m_fcibNext1 == li.m_fcibTo) fcibFrom.m_fcibNext1 = null;
                    if (fcibFrom.m_fcibNext2 == li.m_fcibTo) fcibFrom.m_fcibNext2 = null;
                    m_fcd.m_fcCurrent.m_alConnections.Remove(li);
                }
            m_fcd.m_fcCurrent.m_alSelectedConnections.Clear();

            NotifySelectedItemStateChanged();
            // The line list is rebuilt from the next pointers after the edits, and the chart text
            // is regenerated to match.
            FlowChartDrawer.GenerateFCConnections(m_fcd.m_fcCurrent);
            ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);

            this.Invalidate();

            EventArgsGeneralUse e1 = new EventArgsGeneralUse();
            e1.fc = m_fcd.m_fcCurrent;
            if (ItemChanged != null) ItemChanged(this, e1);
            DS.m_bDataDirty = true;
        }
        /// <summary>
        /// Shows an OK/Cancel warning and changes nothing unless OK is chosen. On OK it clears the
        /// selection and any editor state, sets DS.m_bDataDirty and leaves the removal of the chart
        /// to FlowChartDeleteEntire handlers.
        /// </summary>
        private void RequestDeleteEntire()
        {
            if (RTLHelp.RTLMessageBoxShow(MT.LU("FC_E1B"), MT.LU("FC_E1H"),
                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.OK)
                    return;

            m_fcd.m_fcCurrent.m_alSelectedFCItems.Clear();
            NotifySelectedItemStateChanged();

            if (DS.m_nFlowChartItemDisplayed != FlowChartItem.None)
                NotifyParentNewEditState(FlowChartItem.None);
            DS.m_bDataDirty = true;
            if (FlowChartDeleteEntire != null) FlowChartDeleteEntire(this, new EventArgs());
        }
        /// <summary>
        /// Deletes a single item chosen from the right-click menu. Unlike DeleteSelected, it
        /// removes just that item from the selection and keeps the rest; a start item still leads
        /// to the whole-chart request.
        /// </summary>
        private void DeleteIndividualItem(FlowChartItemBase fcib)
        {
            if (fcib is FlowChartItem_Start)
            {
                RequestDeleteEntire();
                return;
            }
            
            m_fcd.m_fcCurrent.m_alFCI.Remove(fcib);
            m_fcd.m_fcCurrent.m_alSelectedFCItems.Remove(fcib);
            foreach (FlowChartItemBase thisFcib in m_fcd.m_fcCurrent.m_alFCI)
            {
                if (thisFcib.m_fcibNext1 == fcib)
                    thisFcib.m_fcibNext1 = null;
                if (thisFcib.m_fcibNext2 == fcib)
                    thisFcib.m_fcibNext2 = null;
            }

            NotifySelectedItemStateChanged();
            if (DS.m_nFlowChartItemDisplayed != FlowChartItem.None)
                NotifyParentNewEditState(FlowChartItem.None);

            FlowChartDrawer.GenerateFCConnections(m_fcd.m_fcCurrent);
            ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);

            this.Invalidate();

            EventArgsGeneralUse e1 = new EventArgsGeneralUse();
            e1.fc = m_fcd.m_fcCurrent;
            if (ItemChanged != null) ItemChanged(this, e1);
            DS.m_bDataDirty = true;
        }
        #endregion

        #region Prepare Flowchart Things
        /// <summary>
        /// Prepares a run: drops any connection marker and the selection and enters Running. In
        /// that state the left button and mouse moves do nothing, but right-clicks still open
        /// menus.
        /// </summary>
        public void PreRunAction()
        {
            DS.m_fcibConnectionMarker = null;
            this.Cursor = Cursors.Default;
            ModifySelections(null, null, ModifyAction.UnSelectAll);
            m_nFlowChartState = FlowChartStateType.Running;

            // add lighting
            Highlight();
        }
        /// <summary>
        /// A full repaint is used when items are selected, otherwise only the highlight is removed;
        /// selection mode resumes in both cases.
        /// </summary>
        public void StopAction()
        {
            if (m_fcd.m_fcCurrent.m_alSelectedFCItems.Count > 0)
                this.Invalidate();
            else
                UnHighlight();
            m_nFlowChartState = FlowChartStateType.SelectionMode;
        }
        #endregion

        #region Process Learning
        /// <summary>
        /// Starts recording. Learned items hang in a chain under the chart's start item, at its X,
        /// with the start's Y minus 5 as the previous position.
        /// </summary>
        public void LearnStart()
        {
            ModifySelections(null, null, ModifyAction.UnSelectAll);
            m_bLearnFirstTimer = true;
            SetStatusText(MT.LU("FC_S6"));

            bool bIsStart;
            FlowChartItem_Start fcs = m_fcd.m_fcCurrent.GetPointerToStart(out bIsStart);
            // For example, a start at Y=10 gives m_nLearnLastY=5, so the first appended item goes
            // to Y=25 before snapping, the next to 45, and so on.
            m_nLearnLastY = (int)fcs.Location.Y - 5;
            m_nLearnXOffset = (int)fcs.Location.X;
            m_fcibLearnLastItem = fcs;
        }
        /// <summary>
        /// Adds a wait for the time since the previous action (none for the first action), then an
        /// output item that switches one motor, and links both into the learned chain.
        /// </summary>
        public void LearnAddMotor(int nMotor, short nPower)
        {
            LearnAddWait();
            
            // now add motor output
            m_fti_Adding = new FlowChartItem_Output(new Point(-1, -1));
            FlowChartItem_Output.OutputParameters fciop = new FlowChartItem_Output.OutputParameters(FlowChartItem_Output.OutputType.SwitchMotor);
            // The incoming motor index is zero-based and the stored expression is one-based, so
            // motor 0 becomes "1".
            nMotor++;
            FlowChartItem_Output.MotorParameter mp = new FlowChartItem_Output.MotorParameter();
            // The sign of the power gives the direction (1, -1 or 0) and its magnitude gives the
            // power text; -75, for example, gives direction -1 and "75".
            if (nPower > 0) mp.m_nDir = 1;
            else if (nPower < 0) mp.m_nDir = -1;
            else mp.m_nDir = 0;
            mp.m_strMotorExpr = nMotor.ToString();
            mp.m_strPowerExpr = Math.Abs(nPower).ToString();
            fciop.m_alMotors.Add(mp);
            (m_fti_Adding as FlowChartItem_Output).m_parameters = fciop;

            LearnAddItem();
            LearnPostAdd();
        }
        public void LearnAddOutput(int nOutput, bool bState)
        {
            LearnAddWait();

            // now add output
            m_fti_Adding = new FlowChartItem_Output(new Point(-1, -1));
            FlowChartItem_Output.OutputParameters fciop = new FlowChartItem_Output.OutputParameters(FlowChartItem_Output.OutputType.SwitchOutput);
            // The output number is stored one-based, like motors. bState chooses whether it is
            // placed in the on list or the off list.
            nOutput++;
            if (bState) fciop.m_alOutputsOn.Add(nOutput.ToString());
            else fciop.m_alOutputsOff.Add(nOutput.ToString());
            (m_fti_Adding as FlowChartItem_Output).m_parameters = fciop;

            LearnAddItem();
            LearnPostAdd();
        }
        /// <summary>
        /// Ends recording with a final wait and a stop item, and clears the prompt.
        /// </summary>
        public void LearnStop()
        {
            SetStatusText("");
            LearnAddWait();
            m_fti_Adding = new FlowChartItem_Stop(new Point(-1, -1));
            FlowChartItem_Stop.StopParameters fcsp = new FlowChartItem_Stop.StopParameters(FlowChartItem_Stop.StopType.Stop);
            (m_fti_Adding as FlowChartItem_Stop).m_parameters = fcsp;

            LearnAddItem();
            LearnPostAdd();
        }

        /// <summary>
        /// The first call only starts the clock; each later call appends a wait process lasting the
        /// seconds elapsed since the previous action.
        /// </summary>
        private void LearnAddWait()
        {
            if (m_bLearnFirstTimer)
            {
                m_bLearnFirstTimer = false;
                m_dtLearnLast = DateTime.Now;
                return;
            }

            // first add wait			
            m_fti_Adding = new FlowChartItem_Process(new Point(-1, -1));

            TimeSpan ts = DateTime.Now - m_dtLearnLast;
            float fTime = (float)ts.TotalSeconds;
            // At level 0 the wait is rounded to whole seconds with a 1 s floor, otherwise to
            // tenths with a 0.1 s floor. For example, 2.5 s gives 3 or 2.5, and 0.04 s gives 1 or
            // 0.1.
            if (LevelOptions.Level == 0)
            {
                fTime = (float)Math.Round(fTime, MidpointRounding.AwayFromZero);
                if (fTime < 1.0) fTime = 1F;
            }
            else
            {
                fTime = (float)Math.Round(fTime, 1, MidpointRounding.AwayFromZero);
                if (fTime < 0.1) fTime = 0.1F;
            }

            FlowChartItem_Process.ProcessParameters fcpp = new FlowChartItem_Process.ProcessParameters(FlowChartItem_Process.ProcessType.Wait);
            fcpp.m_strWait = fTime.ToString();
            (m_fti_Adding as FlowChartItem_Process).m_parameters = fcpp;

            // The clock restarts here, so the next wait is measured from this action.
            m_dtLearnLast = DateTime.Now;
            LearnAddItem();
        }
        /// <summary>
        /// Links the new item as Next1 of the previous learned item, adds it to the chart and
        /// places it one step lower, snapped to the grid.
        /// </summary>
        private void LearnAddItem()
        {
            m_fcibLearnLastItem.m_fcibNext1 = m_fti_Adding;
            m_fcd.m_fcCurrent.m_alFCI.Add(m_fti_Adding);

            PointF pt = new PointF(m_nLearnXOffset, m_nLearnLastY + m_nLearnYOffset);
            // Each coordinate is rounded to the nearest grid multiple, with halves away from zero.
            // With a 5 mm grid, 27.5 becomes 30 and 27 becomes 25.
            pt = new PointF((float)Math.Round(pt.X / DS.m_sizeGrid.Width, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Width,
                            (float)Math.Round(pt.Y / DS.m_sizeGrid.Height, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Height);
            m_fti_Adding.Location = pt;
            // The unsnapped Y is tracked, so snapping does not add up from step to step.
            m_nLearnLastY += m_nLearnYOffset;
            m_fcibLearnLastItem = m_fti_Adding;
        }
        /// <summary>
        /// Finishes one learned action: regenerates text and connections, grows the chart if
        /// needed, redraws it and keeps the newest item in view.
        /// </summary>
        private void LearnPostAdd()
        {
            DS.m_bDataDirty = true;
            ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);

            FlowChartDrawer.GenerateFCConnections(m_fcd.m_fcCurrent);
            CheckFlowChartLimits();
            m_fcd.DrawOnlyFlowChart();
            
            float fX, fY;
            m_fti_Adding.GetMaxXandY(out fX, out fY);
            Graphics g = this.CreateGraphics();
            // The item's far corner is converted to pixels; when it lies below the client height,
            // the view scrolls to the bottom of the scroll range.
            Point pt = m_fcd.DoTranslateMMToPixel(g, new PointF(fX, fY));
            g.Dispose();
            if (pt.Y >= this.ClientRectangle.Height)
                AutoScrollPosition = new Point(AutoScrollPosition.X, AutoScrollMinSize.Height - this.ClientRectangle.Height);

            EventArgsGeneralUse e1 = new EventArgsGeneralUse();
            e1.fc = m_fcd.m_fcCurrent;
            if (ItemChanged != null) ItemChanged(this, e1);
        }

        // this just watch mouse moves
        private void MouseMove_AddingItem(Point pt)
        {
            // Moves outside the client area leave the outline where it is.
            if (!this.ClientRectangle.Contains(pt)) return;

            Graphics g = this.CreateGraphics();
            PointF ptf = m_fcd.DoTranslatePixelToMM(g, pt);
            // The pointer is snapped to the grid in millimetres and converted back to pixels, so
            // the outline moves in grid steps and is redrawn only when it reaches a new grid
            // point.
            ptf = new PointF((float)Math.Round(ptf.X / DS.m_sizeGrid.Width, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Width, (float)Math.Round(ptf.Y / DS.m_sizeGrid.Height, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Height);
            pt = m_fcd.DoTranslateMMToPixel(g, ptf);
            g.Dispose();

            // if now different then normal
            if (pt != m_fti_Adding.XORLocation)
            {
                // Erase at the old point, move, then draw at the new one; with XOR, the second
                // draw of a shape at the same place restores the background.
                m_fti_Adding.DrawXORSelf();
                m_fti_Adding.XORLocation = pt;
                m_fti_Adding.DrawXORSelf();
            }
        }
        // this is when the 'add' item is accepted
        private void MouseDown_AddItem()
        {
            // The last preview is erased before XOR ends. The item is then added, selected and
            // drawn normally at its snapped location.
            m_fti_Adding.DrawXORSelf();
            FlowChartItemBase.StopXOR();

            SetStatusText("");

            // add to list
            m_fcd.m_fcCurrent.m_alFCI.Add(m_fti_Adding);
            m_fcd.m_fcCurrent.m_alSelectedFCItems.Add(m_fti_Adding);

            // set the location
            Graphics g = this.CreateGraphics();
            // The pixel outline position is converted back to millimetres and snapped again, so
            // Location is an exact grid multiple.
            PointF pt = m_fcd.DoTranslatePixelToMM(g, m_fti_Adding.XORLocation);
            pt = new PointF((float)Math.Round(pt.X / DS.m_sizeGrid.Width, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Width, (float)Math.Round(pt.Y / DS.m_sizeGrid.Height, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Height);
            m_fti_Adding.Location = pt;
            m_fcd.DoTransformInCommonWay(g); m_fti_Adding.DrawSelf(g, FlowChartItemBase.FCIBackground.Selected);
            g.Dispose();

            m_nFlowChartState = FlowChartStateType.SelectionMode;
            // notify parent selection changed (drawing state)

            NotifySelectedItemStateChanged();
            SingleSelectChangeOptions();

            // if this item was added on top of a connection, reconnect
            bool bAdjust = false;
            // The new item is spliced into the first Next1 link it lies on. That link must run
            // downward, its ends must be within 10 mm in X, and the item must be within 10 mm of
            // that column and between the two Y values. For example, a link from (40,20) to
            // (40,60) accepts a drop at (45,40).
            foreach (FlowChartItemBase fcibThis in m_fcd.m_fcCurrent.m_alFCI)
                if (fcibThis.m_fcibNext1 != null)
                {
                    FlowChartItemBase fcibNextThis = fcibThis.m_fcibNext1;
                    if (fcibThis.Location.Y > fcibNextThis.Location.Y) continue;
                    if (Math.Abs(fcibThis.Location.X - fcibNextThis.Location.X) > 10.0F) continue;
                    if (m_fti_Adding.Location.X < fcibThis.Location.X - 10.0F) continue;
                    if (m_fti_Adding.Location.X > fcibNextThis.Location.X + 10.0F) continue;
                    if (m_fti_Adding.Location.Y < fcibThis.Location.Y) continue;
                    if (m_fti_Adding.Location.Y > fcibNextThis.Location.Y) continue;

                    // we need to offset some things, and possibly insert a new item
                    m_fti_Adding.m_fcibNext1 = fcibThis.m_fcibNext1;
                    fcibThis.m_fcibNext1 = m_fti_Adding;

                    // no space below... (normally)
                    float fYPos = m_fti_Adding.Location.Y;
                    float fX, fY;
                    fcibThis.GetMaxXandY(out fX, out fY);
                    if (m_fti_Adding.Location.Y < fY + DS.m_sizeGrid.Height)
                        m_fti_Adding.Location = new PointF(m_fti_Adding.Location.X, fY + DS.m_sizeGrid.Height);

                    m_fti_Adding.GetMaxXandY(out fX, out fY);
                    // If the old target is now less than a grid step below the new item's bottom,
                    // every other item lower than the original drop Y moves down by the shortfall.
                    // For example, with a new bottom of 55, a 5 mm grid and the target at 50,
                    // everything below moves 10 mm.
                    if (m_fti_Adding.m_fcibNext1.Location.Y < fY + DS.m_sizeGrid.Height)
                    {
                        float f = fY + DS.m_sizeGrid.Height - m_fti_Adding.m_fcibNext1.Location.Y;
                        foreach (FlowChartItemBase fcibOther in m_fcd.m_fcCurrent.m_alFCI)
                            if ((fcibOther.Location.Y > fYPos) && (fcibOther != m_fti_Adding))
                                fcibOther.Location = new PointF(fcibOther.Location.X, fcibOther.Location.Y + f);
                    }

                    // Only the first matching link is used.
                    bAdjust = true;
                    break;
                }

            DS.m_bDataDirty = true;
            ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);
            // Connections and a full repaint are needed only when links changed; otherwise the
            // item was already painted above.
            if (bAdjust)
            {
                FlowChartDrawer.GenerateFCConnections(m_fcd.m_fcCurrent);
                this.Invalidate();
            }

            CheckFlowChartLimits();

            EventArgsGeneralUse e1 = new EventArgsGeneralUse();
            e1.fc = m_fcd.m_fcCurrent;
            if (ItemChanged != null) ItemChanged(this, e1);
        }
        #endregion

        #region Mouse and PaintEvents
        /// <summary>
        /// Only presses inside the client area act. The left button is routed by the editor state
        /// and the right button opens a context menu; Running has no left-button action.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.ClientRectangle.Contains(e.X, e.Y))
            {
                // Stored before dispatch, because the handlers below read m_ptMouseDown rather
                // than the event.
                m_ptMouseDown = new Point(e.X, e.Y);
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    switch (m_nFlowChartState)
                    {
                        case FlowChartStateType.SelectionMode: MouseDown_Selection(); break;
                        case FlowChartStateType.AddingFlowChartItem: MouseDown_AddItem(); break;
                        case FlowChartStateType.Connection: MouseDown_ConnectionMode(); break;
                    }
                else if (e.Button == MouseButtons.Right)
                    Menu_RightClick();
            }
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Moves are routed wherever the pointer is; only the selection and adding states react.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            switch (m_nFlowChartState)
            {
                case FlowChartStateType.SelectionMode: MouseMove_Selection(new Point(e.X, e.Y)); break;
                case FlowChartStateType.AddingFlowChartItem: MouseMove_AddingItem(new Point(e.X, e.Y)); break;
                default: break;
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (this.ClientRectangle.Contains(e.X, e.Y))
                MouseDoubleClick_Selection(new Point(e.X, e.Y));
            base.OnMouseDoubleClick(e);
        }
        /// <summary>
        /// Only selection mode reacts to a release; it finishes whatever gesture the press started.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (m_nFlowChartState)
            {
                case FlowChartStateType.SelectionMode: MouseUp_Selection(new Point(e.X, e.Y)); break;
                default: break;
            }
            base.OnMouseUp(e);
        }

        #endregion

        #region MouseDown_Selection enterSubFunctions & exitSubFunctions (MouseDown_Selection, MouseMove_Selection, MouseUp_Selection_, MouseDoubleClick_Selection)
        /// <summary>
        /// In Normal mode an item is hit-tested first, a line only if no item was hit, and empty
        /// space starts a rubber band. Without Ctrl, an unselected item is selected at once; an
        /// already selected item is re-selected only at release, so a group drag stays possible.
        /// With Ctrl, the toggle waits for the release.
        /// </summary>
        private void MouseDown_Selection()
        {
            if (m_fcd.m_fcCurrent == null) return;

            this.Focus();
            switch (m_nSelectionMode)
            {
                case SelectionMode.Normal:
                    // Only Ctrl alone counts; Ctrl together with Shift, for example, is treated as
                    // not pressed.
                    m_bControlPressed = Control.ModifierKeys == Keys.Control;

                    FlowChart.LineInfo li = null;

                    FlowChartItemBase fcib = TestHit_FlowChartItem(m_ptMouseDown);
                    if (fcib == null) li = TestHit_LineItem(m_ptMouseDown);
                    if ((fcib == null) && (li == null))
                    {
                        StartXORSelection(m_ptMouseDown);
                        m_nSelectionMode = SelectionMode.SelectionRect;
                        return;
                    }

                    if (fcib != null)
                    {
                        if (m_bControlPressed == false)
                        {
                            if (m_fcd.m_fcCurrent.m_alSelectedFCItems.Contains(fcib))
                            {
                                m_SaveForUp = new SavedForUp(fcib, null, ModifyAction.Set);
                                m_nSelectionMode = SelectionMode.ItemSavedForUpSelectionOrDrag;
                            }
                            else
                            {
                                ArrayList alFcText = new ArrayList();
                                alFcText.Add(fcib);
                                ModifySelections(alFcText, null, ModifyAction.Set);
                                m_nSelectionMode = SelectionMode.TestForDrag;
                            }
                        }
                        else
                        {
                            m_SaveForUp = new SavedForUp(fcib, null, ModifyAction.Invert);
                            m_nSelectionMode = SelectionMode.ItemSavedForUpSelection;
                        }
                    }
                    // A plain click on a line selects it at once and leaves the sub-state at
                    // Normal, so lines are never dragged.
                    if (li != null)
                    {
                        if (m_bControlPressed == false)
                        {
                            ArrayList al = new ArrayList();
                            al.Add(li);
                            ModifySelections(null, al, ModifyAction.Set);
                        }
                        else
                        {
                            m_SaveForUp = new SavedForUp(null, li, ModifyAction.Invert);
                            m_nSelectionMode = SelectionMode.ItemSavedForUpSelection;
                        }
                    }
                    break;
                // MouseUp_Drag still sees InPaste and so commits the pasted copies to the chart
                // before the mode returns to Normal.
                case SelectionMode.InPaste:
                    MouseUp_Drag();
                    m_nSelectionMode = SelectionMode.Normal;
                    break;
            }

        }
        private void MouseMove_Selection(Point pt)
        {
            switch (m_nSelectionMode)
            {
                case SelectionMode.ItemSavedForUpSelectionOrDrag:
                case SelectionMode.TestForDrag:
                    // A drag begins only once the pointer leaves a box of the system drag size
                    // centred on the press point; with a 4x4 drag size, the box starts 2 pixels up
                    // and left of the press.
                    Size sz = SystemInformation.DragSize;
                    Rectangle rect = new Rectangle(new Point(m_ptMouseDown.X - (sz.Width / 2), m_ptMouseDown.Y - (sz.Height / 2)), sz);
                    if (rect.Contains(pt)) break;
                    // The sub-state changes before the drag starts, so later moves go to
                    // MouseMove_DragMove.
                    m_nSelectionMode = SelectionMode.InDrag;
                    MouseMove_DragOn(pt);
                    break;
                case SelectionMode.InDrag:
                case SelectionMode.InPaste:
                    MouseMove_DragMove(pt);
                    break;
                case SelectionMode.SelectionRect:
                    MouseMoveXORSelection(pt);
                    break;
            }
        }
        private void MouseUp_Selection(Point pt)
        {
            switch (m_nSelectionMode)
            {
                // A press that never became a drag now applies its deferred action. For
                // ItemSavedForUpSelectionOrDrag that action is Set, which reduces a
                // multi-selection to the clicked item.
                case SelectionMode.ItemSavedForUpSelection:
                case SelectionMode.ItemSavedForUpSelectionOrDrag:
                    ArrayList alTxt = new ArrayList();
                    ArrayList alLi = new ArrayList();
                    if (m_SaveForUp.m_fcibSaveForUp != null) alTxt.Add(m_SaveForUp.m_fcibSaveForUp);
                    if (m_SaveForUp.m_liSaveForUp != null) alLi.Add(m_SaveForUp.m_liSaveForUp);
                    ModifySelections(alTxt, alLi, m_SaveForUp.m_nMa);
                    m_nSelectionMode = SelectionMode.Normal;
                    break;
                // The item was already selected on press, so nothing more is needed.
                case SelectionMode.TestForDrag:
                    m_nSelectionMode = SelectionMode.Normal;
                    break;
                case SelectionMode.InDrag:
                    MouseUp_Drag();
                    m_nSelectionMode = SelectionMode.Normal;
                    break;
                case SelectionMode.SelectionRect:
                    // The rubber band is converted to millimetres. Lines whose bounding box lies
                    // wholly inside it and items for which IsContainedIn holds are selected,
                    // replacing the selection or, with Ctrl held at the press, toggled.
                    Rectangle rect = StopXORSelection(pt);
                    m_nSelectionMode = SelectionMode.Normal;

                    Graphics g = this.CreateGraphics();
                    PointF pt1 = m_fcd.DoTranslatePixelToMM(g, new Point(rect.X, rect.Y));
                    PointF pt2 = m_fcd.DoTranslatePixelToMM(g, new Point(rect.Right, rect.Bottom));
                    RectangleF rectf = RectangleF.FromLTRB(pt1.X, pt1.Y, pt2.X, pt2.Y);
                    g.Dispose();

                    ArrayList alLI = new ArrayList();
                    foreach (FlowChart.LineInfo li in m_fcd.m_fcCurrent.m_alConnections)
                    {
                        // A line's box comes from its end points, so a horizontal or vertical line
                        // has zero height or width and can still lie inside the band.
                        RectangleF rectfLI = new RectangleF(Math.Min(li.m_ptStart.X, li.m_ptEnd.X), Math.Min(li.m_ptStart.Y, li.m_ptEnd.Y),
                            Math.Abs(li.m_ptEnd.X - li.m_ptStart.X), Math.Abs(li.m_ptEnd.Y - li.m_ptStart.Y));
                        if (rectf.Contains(rectfLI))
                            alLI.Add(li);
                    }

                    ArrayList alText = new ArrayList();
                    foreach (FlowChartItemBase fcibThis in m_fcd.m_fcCurrent.m_alFCI)
                    {
                        if (fcibThis.IsContainedIn(rectf))
                            alText.Add(fcibThis);
                    }

                    if (!m_bControlPressed)
                        ModifySelections(alText, alLI, ModifyAction.Set);
                    else
                        ModifySelections(alText, alLI, ModifyAction.Invert);
                    break;
            }
            if (PostItemSelected != null) PostItemSelected(this, new EventArgs());
        }
        /// <summary>
        /// Starts a drag preview: each selected item's outline begins at its current location in
        /// pixels, and XOR mode starts before the first outline is drawn. The reference is the
        /// point that crossed the drag threshold, not the press point, so the small slack before
        /// the drag is not applied to the items.
        /// </summary>
        private void MouseMove_DragOn(Point pt)
        {
            Graphics g = this.CreateGraphics();
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
                fcib.XORLocation = m_fcd.DoTranslateMMToPixel(g, fcib.Location);

            PointF ptf = m_fcd.DoTranslatePixelToMM(g, pt);
            m_ptfDragMouseDown = new PointF((float)Math.Round(ptf.X / DS.m_sizeGrid.Width, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Width, (float)Math.Round(ptf.Y / DS.m_sizeGrid.Height, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Height);
            g.Dispose();

            FlowChartItemBase.StartXOR(this);

            // start drag, draw XOR values
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
                fcib.DrawXORSelf();
        }
        /// <summary>
        /// The offset is the snapped mouse movement converted to pixels, so every outline moves by
        /// the same whole number of grid steps.
        /// </summary>
        private void MouseMove_DragMove(Point pt)
        {
            // convert current move to sizef
            Graphics g = this.CreateGraphics();
            PointF ptNew = m_fcd.DoTranslatePixelToMM(g, pt);
            ptNew = new PointF((float)Math.Round(ptNew.X / DS.m_sizeGrid.Width, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Width, (float)Math.Round(ptNew.Y / DS.m_sizeGrid.Height, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Height);
            SizeF sz = new SizeF(ptNew.X - m_ptfDragMouseDown.X, ptNew.Y - m_ptfDragMouseDown.Y);
            Size szPixel = m_fcd.DoTranslateMMToPixelSize(g, sz);
            g.Dispose();

            // If the snapped point did not change, nothing is redrawn.
            if (ptNew == m_ptfDragMouseDown) return; // no change

            // remove old XOR items	
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
                fcib.DrawXORSelf();

            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
            {
                Point ptl = fcib.XORLocation;
                ptl += szPixel;
                fcib.XORLocation = ptl;
            }

            // redraw XOR items
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
                fcib.DrawXORSelf();

            // For example, with a 5 mm grid, a reference of 40 and the mouse at 47 mm (snapped to
            // 45), the outlines move by 5 mm and 45 becomes the new reference.
            m_ptfDragMouseDown = ptNew;
        }
        /// <summary>
        /// Ends a drag or paste: erases the outlines, stops XOR, then gives each selected item the
        /// snapped millimetre position of its outline. Pasted copies join the chart only here, and
        /// the chart text is regenerated only for a paste.
        /// </summary>
        private void MouseUp_Drag()
        {
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
                fcib.DrawXORSelf();
            FlowChartItemBase.StopXOR();

            // move all XOR items to flowchart items
            Graphics g = this.CreateGraphics();
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
            {
                PointF ptf = m_fcd.DoTranslatePixelToMM(g, fcib.XORLocation);
                ptf = new PointF((float)Math.Round(ptf.X / DS.m_sizeGrid.Width, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Width,
                    (float)Math.Round(ptf.Y / DS.m_sizeGrid.Height, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Height);
                fcib.Location = ptf;
            }

            g.Dispose();
            if (m_nSelectionMode == SelectionMode.InPaste)
                PasteFinalComit();

            DS.m_bDataDirty = true;
            FlowChartDrawer.GenerateFCConnections(m_fcd.m_fcCurrent);
            if (m_nSelectionMode == SelectionMode.InPaste)
                ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);
            CheckFlowChartLimits();
            this.Invalidate();

            EventArgsGeneralUse e1 = new EventArgsGeneralUse();
            e1.fc = m_fcd.m_fcCurrent;
            if (ItemChanged != null) ItemChanged(this, e1);
        }
        /// <summary>
        /// Any modifier key or connection mode cancels the double-click. Otherwise it resets the
        /// selection sub-state and acts only on decision and process items.
        /// </summary>
        private void MouseDoubleClick_Selection(Point pt)
        {
            if (Control.ModifierKeys != Keys.None) return;
            if (m_nFlowChartState == FlowChartStateType.Connection) return;
            m_nSelectionMode = SelectionMode.Normal;

            FlowChartItemBase fcib = TestHit_FlowChartItem(pt);
            FlowChartItem_Decision fciD = fcib as FlowChartItem_Decision;
            if (fciD != null)
            {
                DoDoubleClickDecision(fciD);
                return;
            }
            FlowChartItem_Process fciP = fcib as FlowChartItem_Process;
            if (fciP != null)
            {
                DoDoubleClickProcess(fciP);
                return;
            }
        }

        /// <summary>
        /// Flips m_bSwitchYN, regenerates the chart text and redraws just this decision as
        /// selected, rather than repainting the whole control.
        /// </summary>
        private void DoDoubleClickDecision(FlowChartItem_Decision fciD)
        {
            // toggle Y/N support
            fciD.m_parameters.m_bSwitchYN = !fciD.m_parameters.m_bSwitchYN;
            ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);
            Graphics g = this.CreateGraphics(); m_fcd.DoTransformInCommonWay(g);
            fciD.DrawSelf(g, FlowChartItemBase.FCIBackground.Selected);
            g.Dispose();
            EventArgsGeneralUse e1 = new EventArgsGeneralUse();
            e1.fc = m_fcd.m_fcCurrent;
            if (ItemChanged != null) ItemChanged(this, e1);
        }
        /// <summary>
        /// Only procedure-call processes react. The charts are searched for a start of type
        /// Procedure whose name equals the called procedure, and that chart's index is sent with
        /// SelectNewFlowChart; no match sends nothing.
        /// </summary>
        private void DoDoubleClickProcess(FlowChartItem_Process fciP)
        {
            // test if procedure attached -> if so get to it
            if (fciP.m_parameters.m_nFCType != FlowChartItem_Process.ProcessType.Procedure) return;
            // get fc
            String strSearchFor = fciP.m_parameters.m_strProcedure;
            int nProcedure = 0;
            foreach (FlowChart fc in DS.m_alFlowCharts)
            {
                foreach (FlowChartItemBase item in fc.m_alFCI)
                {
                    FlowChartItem_Start fciS = item as FlowChartItem_Start;
                    if (fciS == null || fciS.m_parameters.m_nFCType != FlowChartItem_Start.StartType.Procedure || fciS.m_parameters.m_strName != strSearchFor)
                        continue;
                    EventArgsGeneralUse e2 = new EventArgsGeneralUse();
                    e2.nP0 = nProcedure;
                    if (SelectNewFlowChart != null) SelectNewFlowChart(this, e2);
                    return; // quit loop - done
                }
                // The index counts every chart in DS.m_alFlowCharts, so it matches the matching
                // chart's position in that list.
                nProcedure++;
            }
        }
        #endregion

        #region MouseXOR events - used for basically all XOR counting ops
        /// <summary>
        /// Captures the mouse, takes the capture window's DC and selects a one-pixel solid pen with
        /// NOTXORPEN mixing, so drawing the same rectangle twice restores the pixels. The first
        /// outline is drawn at once.
        /// </summary>
        public void StartXORSelection(Point pt)
        {
            this.Capture = true;

            // GetCapture returns the window holding the capture, which is this control only
            // because Capture was set just before.
            m_hXORWnd = Win32.GetCapture();
            m_hXORPen = Win32.CreatePen(Win32.PenStyle.PS_SOLID, 1, 0);
            m_hXORDC = Win32.GetDC(m_hXORWnd);
            m_hXOROldPen = Win32.SelectObject(m_hXORDC, m_hXORPen);
            Win32.SetROP2(m_hXORDC, Win32.ROP.R2_NOTXORPEN);

            m_ptStart = pt;
            m_ptLast = pt;
            DrawXORSelection();
        }
        /// <summary>
        /// Erases the last outline, releases capture, restores the old pen, deletes the band pen
        /// that SelectObject hands back and releases the DC. It returns the normalised rectangle
        /// from the anchor to pt; an anchor of (50,40) and pt of (20,60) give (20,40) with size
        /// 30x20.
        /// </summary>
        public Rectangle StopXORSelection(Point pt)
        {
            DrawXORSelection();

            this.Capture = false;
            Win32.DeleteObject(Win32.SelectObject(this.m_hXORDC, this.m_hXOROldPen));
            Win32.ReleaseDC(m_hXORWnd, m_hXORDC);
            m_hXORWnd = IntPtr.Zero;
            m_hXORDC = IntPtr.Zero;

            Point pt1 = new Point(Math.Min(m_ptStart.X, pt.X), Math.Min(m_ptStart.Y, pt.Y));
            Size sz = new Size(Math.Abs(m_ptStart.X - pt.X), Math.Abs(m_ptStart.Y - pt.Y));
            return (new Rectangle(pt1, sz));
        }
        /// <summary>
        /// A five-point polyline closes the rectangle by returning to the anchor. The array holds
        /// X,Y pairs for the anchor, (last.X, anchor.Y), last, (anchor.X, last.Y) and the anchor
        /// again.
        /// </summary>
        private void DrawXORSelection()
        {
            int[] ia = new int[10];
            ia[0] = m_ptStart.X; ia[1] = m_ptStart.Y;
            ia[2] = m_ptLast.X; ia[3] = m_ptStart.Y;
            ia[4] = m_ptLast.X; ia[5] = m_ptLast.Y;
            ia[6] = m_ptStart.X; ia[7] = m_ptLast.Y;
            ia[8] = m_ptStart.X; ia[9] = m_ptStart.Y;
            Win32.Polyline(m_hXORDC, ia, 5);
        }
        /// <summary>
        /// Erase the old band, move the corner, then draw the new band.
        /// </summary>
        private void MouseMoveXORSelection(Point pt)
        {
            DrawXORSelection();
            m_ptLast = pt;
            DrawXORSelection();
        }
        #endregion

        #region MouseDown_Connect - used to manage connect state and behaviors
        /// <summary>
        /// The first click picks the source, marks it and waits for the target; a stop item is
        /// refused and the state stays PointTo1. The second click ends the attempt: a text or start
        /// target cancels it back to PointTo1, and any other target is linked.
        /// </summary>
        private void MouseDown_ConnectionMode()
        {
            // exclusive to mousedown
            FlowChartItemBase fcib = TestHit_FlowChartItem(m_ptMouseDown);
            if (fcib == null) return;

            if (m_nConnectState == ConnectState.PointTo1)
            {
                m_fciFrom = fcib;
                if (m_fciFrom.GetType() == typeof(FlowChartItem_Stop)) return; // stops can't point out

                DS.m_fcibConnectionMarker = m_fciFrom;
                m_fcd.DrawOnlyFlowChart();

                m_nConnectState = ConnectState.PointTo2;
                SetStatusText(MT.LU("FC_S4"));
                return;
            }
            if (m_nConnectState == ConnectState.PointTo2)
            {
                DS.m_fcibConnectionMarker = null;
                m_fciTo = fcib;
                if (m_fciTo.GetType() == typeof(FlowChartItem_Text) || m_fciTo.GetType() == typeof(FlowChartItem_Start))
                {
                    m_nConnectState = ConnectState.PointTo1;
                    this.Invalidate();
                    return;
                }

                SetStatusText("");
                m_nFlowChartState = FlowChartStateType.SelectionMode;
                // A decision fills slot 0 first and slot 1 once slot 0 is taken, so later
                // connections replace slot 1; other items always replace slot 0.
                if (m_fciFrom.GetType() == typeof(FlowChartItem_Decision))
                {
                    if (m_fciFrom.GetNextItem(0) != null) m_fciFrom.SetNextItem(1, m_fciTo);
                    else m_fciFrom.SetNextItem(0, m_fciTo);
                }
                else m_fciFrom.SetNextItem(0, m_fciTo);
                NotifySelectedItemStateChanged();

                FlowChartDrawer.GenerateFCConnections(m_fcd.m_fcCurrent);
                ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);
                this.Invalidate();

                // new line added, notify changes
                EventArgsGeneralUse e1 = new EventArgsGeneralUse();
                e1.fc = m_fcd.m_fcCurrent;
                if (ItemChanged != null) ItemChanged(this, e1);
                // The chart is changed and announced before the selection is cleared and
                // connection mode restarts.
                ModifySelections(null, null, ModifyAction.UnSelectAll);

                SetAddConnectionMode(); // back into connection mode for the next connection
            }
        }
        #endregion

        #region Hit test ops
        // gets fst item where mouse clicked
        private FlowChartItemBase TestHit_FlowChartItem(Point pt)
        {
            if (m_fcd.m_fcCurrent == null) return (null);

            Graphics g = this.CreateGraphics();
            PointF ptf = m_fcd.DoTranslatePixelToMM(g, pt);
            g.Dispose();
            FlowChartItemBase fcibHit = null;
            // List order decides overlapping hits: the earliest item in m_alFCI wins.
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alFCI)
            {
                if (fcib.HitTest(ptf))
                {
                    fcibHit = fcib;
                    break;
                }
            }
            return (fcibHit);
        }
        private FlowChart.LineInfo TestHit_LineItem(Point pt)
        {
            if (m_fcd.m_fcCurrent == null) return (null);

            Graphics g = this.CreateGraphics();
            PointF ptf = m_fcd.DoTranslatePixelToMM(g, pt);
            g.Dispose();

            FlowChart.LineInfo liHit = null;
            foreach (FlowChart.LineInfo li in m_fcd.m_fcCurrent.m_alConnections)
            {
                // Each line is tested against its bounding box grown by 1 mm on every side, so a
                // vertical or horizontal line can be hit within 1 mm of it.
                RectangleF rectf = new RectangleF(Math.Min(li.m_ptStart.X, li.m_ptEnd.X), Math.Min(li.m_ptStart.Y, li.m_ptEnd.Y), Math.Abs(li.m_ptEnd.X - li.m_ptStart.X), Math.Abs(li.m_ptEnd.Y - li.m_ptStart.Y));
                rectf.Inflate(new SizeF(1.0f, 1.0f));	// test hit tolerence
                if (rectf.Contains(ptf))
                {
                    liHit = li;
                    break;
                }
            }

            return (liHit);
        }
        #endregion

        // selection related changes, called from editable portions
        public void SelectAll()
        {
            // Selects every item; selected connections stay as they were.
            ModifySelections(null, null, ModifyAction.SelectAll);
        }
        #region Other Selection Change Ops, general  wrappers
        /// <summary>
        /// Central selection update: applies the action to the two selection lists, redraws and
        /// raises SelectionsChanged and the state notice. It then copies the lone selected item's
        /// parameters for editing, or closes the editor state.
        /// </summary>
        private void ModifySelections(ArrayList alFci, ArrayList alLi, ModifyAction nMa)
        {
            if (m_fcd.m_fcCurrent == null) return;

            switch (nMa)
            {
                case ModifyAction.Set:
                    m_fcd.m_fcCurrent.m_alSelectedFCItems.Clear();
                    m_fcd.m_fcCurrent.m_alSelectedConnections.Clear();
                    // Set copies the given lists as they are, duplicates included.
                    if (alFci != null)
                        foreach (FlowChartItemBase fcib in alFci)
                            m_fcd.m_fcCurrent.m_alSelectedFCItems.Add(fcib);
                    if (alLi != null)
                        foreach (FlowChart.LineInfo li in alLi)
                            m_fcd.m_fcCurrent.m_alSelectedConnections.Add(li);
                    break;
                case ModifyAction.Invert:
                    // Each given entry is toggled on its own; inverting [A,B] while only A is
                    // selected leaves just B selected.
                    if (alFci != null)
                        foreach (FlowChartItemBase fcib in alFci)
                            if (m_fcd.m_fcCurrent.m_alSelectedFCItems.Contains(fcib)) m_fcd.m_fcCurrent.m_alSelectedFCItems.Remove(fcib);
                            else m_fcd.m_fcCurrent.m_alSelectedFCItems.Add(fcib);
                    if (alLi != null)
                        foreach (FlowChart.LineInfo li in alLi)
                            if (m_fcd.m_fcCurrent.m_alSelectedConnections.Contains(li)) m_fcd.m_fcCurrent.m_alSelectedConnections.Remove(li);
                            else m_fcd.m_fcCurrent.m_alSelectedConnections.Add(li);
                    break;
                case ModifyAction.SelectAll:
                    m_fcd.m_fcCurrent.m_alSelectedFCItems.Clear();
                    foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alFCI)
                        m_fcd.m_fcCurrent.m_alSelectedFCItems.Add(fcib);
                    break;
                case ModifyAction.UnSelectAll:
                    m_fcd.m_fcCurrent.m_alSelectedFCItems.Clear();
                    m_fcd.m_fcCurrent.m_alSelectedConnections.Clear();
                    break;
            }

            // draw, and notify changes
            m_fcd.DrawOnlyFlowChart();
            if (SelectionsChanged != null) SelectionsChanged(this, new EventArgs());

            NotifySelectedItemStateChanged();
            // Exactly one selected item opens its editor state, and zero or several close it;
            // selected connections are not counted.
            if (m_fcd.m_fcCurrent.m_alSelectedFCItems.Count == 1)
                SingleSelectChangeOptions();
            else if (DS.m_nFlowChartItemDisplayed != FlowChartItem.None)
                NotifyParentNewEditState(FlowChartItem.None);
        }
        private void NotifyParentNewEditState(FlowChartItem nFci)
        {
            DS.m_nFlowChartItemDisplayed = nFci;
            if (FlowChartItemEditChanged != null) FlowChartItemEditChanged(this, new System.EventArgs());
        }
        #endregion

        #region Single Selection Change ops, reset single selection windows

        /// <summary>
        /// Clones the lone item's parameters into the matching DS field, so an editor can change
        /// the clone while the item keeps its own. RemoveSelection writes the clone back on OK. The
        /// type tests run in the order start, stop, output, process, decision, text, and the first
        /// match wins.
        /// </summary>
        private void SingleSelectChangeOptions()
        {
            if (m_fcd.m_fcCurrent.m_alSelectedFCItems.Count != 1) return;

            FlowChartItem_Start fcic = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Start;
            if (fcic != null)
            {
                DS.m_fcstParams = (FlowChartItem_Start.StartParameters)fcic.m_parameters.Clone();
                NotifyParentNewEditState(FlowChartItem.Start);
                return;
            }
            FlowChartItem_Stop fcip = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Stop;
            if (fcip != null)
            {
                DS.m_fcspParams = (FlowChartItem_Stop.StopParameters)fcip.m_parameters.Clone();
                NotifyParentNewEditState(FlowChartItem.Stop);
                return;
            }
            FlowChartItem_Output fcio = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Output;
            if (fcio != null)
            {
                DS.m_fcoParams = (FlowChartItem_Output.OutputParameters)fcio.m_parameters.Clone();
                NotifyParentNewEditState(FlowChartItem.Output);
                return;
            }
            FlowChartItem_Process fcipr = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Process;
            if (fcipr != null)
            {
                DS.m_fcpParams = (FlowChartItem_Process.ProcessParameters)fcipr.m_parameters.Clone();
                NotifyParentNewEditState(FlowChartItem.Process);
                return;
            }
            FlowChartItem_Decision fcd = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Decision;
            if (fcd != null)
            {
                DS.m_fcdParams = (FlowChartItem_Decision.DecisionParameters)fcd.m_parameters.Clone();
                NotifyParentNewEditState(FlowChartItem.Decision);
                return;
            }
            FlowChartItem_Text fct = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Text;
            if (fct != null)
            {
                DS.m_fctParams = (FlowChartItem_Text.TextParameters)fct.m_parameters.Clone();
                NotifyParentNewEditState(FlowChartItem.Text);
                return;
            }
        }

        /// <summary>
        /// Called when an editor closes. On OK, the edited clone becomes the selected item's
        /// parameters, a text item is re-measured, and the chart is regenerated and repainted. In
        /// every case the editor state closes, and a single selected item or any selected
        /// connections are unselected.
        /// </summary>
        public void RemoveSelection(DialogResult dr)
        {
            // if here because edit dialog opened
            if (dr == DialogResult.OK)
            {
                // Reads element 0, so a selected item must be present whenever dr is OK.
                FlowChartItem_Start fcis = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Start;
                if (fcis != null)
                {
                    fcis.m_parameters = DS.m_fcstParams;
                    // Only a start item raises StartChanged, since its information is shown
                    // elsewhere.
                    if (StartChanged != null) StartChanged(this, new EventArgs());
                }
                else
                {
                    FlowChartItem_Stop fcip = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Stop;
                    if (fcip != null) fcip.m_parameters = DS.m_fcspParams;
                    else
                    {
                        FlowChartItem_Output fcio = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Output;
                        if (fcio != null) fcio.m_parameters = DS.m_fcoParams;
                        else
                        {
                            FlowChartItem_Process fcipr = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Process;
                            if (fcipr != null) fcipr.m_parameters = DS.m_fcpParams;
                            else
                            {
                                FlowChartItem_Decision fcd = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Decision;
                                if (fcd != null) fcd.m_parameters = DS.m_fcdParams;
                                else
                                {
                                    FlowChartItem_Text fct = m_fcd.m_fcCurrent.m_alSelectedFCItems[0] as FlowChartItem_Text;
                                    if (fct != null)
                                    {
                                        Graphics g = this.CreateGraphics();
                                        g.PageUnit = GraphicsUnit.Millimeter;
                                        g.PageScale = 1.0f;
                                        g.ScaleTransform(m_fcd.m_fScale, m_fcd.m_fScale);
                                        // The parameters are set before ResizeSelf, so the new
                                        // text determines the new size.
                                        fct.m_parameters = DS.m_fctParams;
                                        fct.ResizeSelf(g, this.Font);
                                        g.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }

                FlowChartDrawer.GenerateFCConnections(m_fcd.m_fcCurrent);
                ScrollableControl_Procedure.GenerateFCText(m_fcd.m_fcCurrent, m_fcd.m_fcCurrent.m_alText);
                this.Invalidate();
                EventArgsGeneralUse e1 = new EventArgsGeneralUse();
                e1.fc = m_fcd.m_fcCurrent;
                if (ItemChanged != null) ItemChanged(this, e1);
            }   // otherwise if new state cancelled, just remove

            if (DS.m_nFlowChartItemDisplayed != FlowChartItem.None)
                NotifyParentNewEditState(FlowChartItem.None);

            if ((m_fcd.m_fcCurrent.m_alSelectedFCItems.Count == 1)
                || (m_fcd.m_fcCurrent.m_alSelectedConnections.Count != 0))
                ModifySelections(null, null, ModifyAction.UnSelectAll);
        }
        #endregion

        #region Copy and paste related stuff
        /// <summary>
        /// Works in two passes. First, every selected item except starts is deep-cloned into
        /// DS.m_alCopyList. Then the clones' Next1 and Next2 are rewired to the matching clones,
        /// and links that lead outside the selection become null.
        /// </summary>
        public void CopySelected()
        {
            DS.m_alCopyList.Clear();

            // first make list of all selected items (original list)
            foreach (FlowChartItemBase fcibOrginal in m_fcd.m_fcCurrent.m_alSelectedFCItems)
            {
                Type t = fcibOrginal.GetType();
                if (fcibOrginal.GetType() != typeof(FlowChartItem_Start))
                {
                    FlowChartItemBase fcibNew = null;
                    if (t == typeof(FlowChartItem_Stop)) fcibNew = (FlowChartItem_Stop)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Decision)) fcibNew = (FlowChartItem_Decision)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Output)) fcibNew = (FlowChartItem_Output)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Process)) fcibNew = (FlowChartItem_Process)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Text)) fcibNew = (FlowChartItem_Text)fcibOrginal.DeepClone();
                    DS.m_alCopyList.Add(fcibNew);
                }
            }
            // now make sure our list is properly referenced
            int nCurrent = 0;
            foreach (FlowChartItemBase fcibOrginal in m_fcd.m_fcCurrent.m_alSelectedFCItems)
            {
                if (fcibOrginal.GetType() != typeof(FlowChartItem_Start))
                {
                    FlowChartItemBase fcibNew = (FlowChartItemBase)DS.m_alCopyList[nCurrent];
                    fcibNew.m_fcibNext1 = GetNewPointerToCopyList(fcibOrginal.m_fcibNext1, m_fcd.m_fcCurrent.m_alSelectedFCItems, DS.m_alCopyList);
                    fcibNew.m_fcibNext2 = GetNewPointerToCopyList(fcibOrginal.m_fcibNext2, m_fcd.m_fcCurrent.m_alSelectedFCItems, DS.m_alCopyList);
                    nCurrent++;
                }
            }
        }
        /// <summary>
        /// Finds the original's position among the non-start entries of alSource and returns the
        /// entry at that position in alDest. It returns null for a null input or a target that is
        /// not in alSource. For example, with a source of [Start, A, B], target B has index 1 and
        /// gives the second entry.
        /// </summary>
        private FlowChartItemBase GetNewPointerToCopyList(FlowChartItemBase fcibOriginal, ArrayList alSource, ArrayList alDest)
        {
            if (fcibOriginal == null) return (null);

            int nIndex = -1;
            int nCurrent = 0;
            foreach (FlowChartItemBase fcibThis in alSource)
            {
                if (fcibThis.GetType() != typeof(FlowChartItem_Start))
                {
                    if (fcibThis == fcibOriginal) { nIndex = nCurrent; break; }
                    nCurrent++;
                }
            }

            if (nIndex == -1) return (null);
            else return ((FlowChartItemBase)alDest[nIndex]);
        }
        /// <summary>
        /// Clones the copy list again, so the same copy can be pasted many times. The first copied
        /// item lands on the snapped mouse point and the others keep their offsets from it. The
        /// clones are only selected, not yet added; a drag preview starts in InPaste mode, and the
        /// next click commits them.
        /// </summary>
        public void PasteSelected()
        {
            if (DS.m_alCopyList.Count == 0) return;

            ModifySelections(null, null, ModifyAction.UnSelectAll);
            PointF ptPasteOffset = ((FlowChartItemBase)DS.m_alCopyList[0]).Location;
            Graphics g = this.CreateGraphics();
            Point pt = this.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));
            PointF ptf = m_fcd.DoTranslatePixelToMM(g, pt);
            PointF ptfEnd = new PointF((float)Math.Round(ptf.X / DS.m_sizeGrid.Width, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Width,
                (float)Math.Round(ptf.Y / DS.m_sizeGrid.Height, MidpointRounding.AwayFromZero) * DS.m_sizeGrid.Height);
            g.Dispose();

            // first make list of all selected items (original list)
            foreach (FlowChartItemBase fcibOrginal in DS.m_alCopyList)
            {
                Type t = fcibOrginal.GetType();
                FlowChartItemBase fcibNew = null;
                if (fcibOrginal.GetType() != typeof(FlowChartItem_Start))
                {
                    if (t == typeof(FlowChartItem_Stop)) fcibNew = (FlowChartItem_Stop)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Decision)) fcibNew = (FlowChartItem_Decision)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Output)) fcibNew = (FlowChartItem_Output)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Process)) fcibNew = (FlowChartItem_Process)fcibOrginal.DeepClone();
                    else if (t == typeof(FlowChartItem_Text)) fcibNew = (FlowChartItem_Text)fcibOrginal.DeepClone();
                    // For example, copies at (40,20) and (40,40) with the mouse snapped to
                    // (100,60) land at (100,60) and (100,80).
                    fcibNew.Location = new PointF(fcibNew.Location.X - ptPasteOffset.X + ptfEnd.X,
                        fcibNew.Location.Y - ptPasteOffset.Y + ptfEnd.Y);
                    m_fcd.m_fcCurrent.m_alSelectedFCItems.Add(fcibNew);
                }
            }
            // now make sure our list is properly referenced
            int nCurrent = 0;
            // The selection was emptied first, so each clone sits at the same index in it as its
            // source in the copy list.
            foreach (FlowChartItemBase fcibOrginal in DS.m_alCopyList)
            {
                FlowChartItemBase fcibNew = (FlowChartItemBase)m_fcd.m_fcCurrent.m_alSelectedFCItems[nCurrent];
                fcibNew.m_fcibNext1 = GetNewPointerToCopyList(fcibOrginal.m_fcibNext1, DS.m_alCopyList, m_fcd.m_fcCurrent.m_alSelectedFCItems);
                fcibNew.m_fcibNext2 = GetNewPointerToCopyList(fcibOrginal.m_fcibNext2, DS.m_alCopyList, m_fcd.m_fcCurrent.m_alSelectedFCItems);
                nCurrent++;
            }

            m_nSelectionMode = SelectionMode.InPaste;
            MouseMove_DragOn(pt);
        }
        /// <summary>
        /// Appends the pasted clones, which are already selected, to the chart's items.
        /// </summary>
        private void PasteFinalComit()
        {
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alSelectedFCItems)
                m_fcd.m_fcCurrent.m_alFCI.Add(fcib);
        }
        #endregion

        #region Flowchart size related ops
        /// <summary>
        /// Grows the chart's millimetre size when any item's far edge comes within 20 mm of the
        /// border; it never shrinks the chart.
        /// </summary>
        private void CheckFlowChartLimits()
        {
            if (m_fcd.m_fcCurrent == null) return;

            // find outermost coords
            float fXMax = 0.0F, fYMax = 0.0F, fXThis, fYThis;
            foreach (FlowChartItemBase fcib in m_fcd.m_fcCurrent.m_alFCI)
            {
                fcib.GetMaxXandY(out fXThis, out fYThis);
                fXMax = Math.Max(fXMax, fXThis); fYMax = Math.Max(fYMax, fYThis);
            }

            bool bChange = false;

            if (fXMax > (m_fcd.m_fcCurrent.m_sizeMm.Width - 20.0F))
            {
                bChange = true;
                // The new size is the far edge plus 40 mm, rounded down to a multiple of 20; an
                // edge at 185 gives 225/20 = 11, so 220 mm.
                m_fcd.m_fcCurrent.m_sizeMm.Width = (int)(((fXMax + 40.0F) / 20.0F)) * 20;
            }
            if (fYMax > (m_fcd.m_fcCurrent.m_sizeMm.Height - 20.0F))
            {
                bChange = true;
                m_fcd.m_fcCurrent.m_sizeMm.Height = (int)(((fYMax + 40.0F) / 20.0F)) * 20;
            }

            if (bChange)
            {
                PositionFlowCharts();
                if (FlowChartSizeChanged != null) FlowChartSizeChanged(this, new EventArgs());
            }
        }
        #endregion

        #region Menu Behaviors
        /// <summary>
        /// At level 0 the chart menu is always shown. Above level 0, a right-click on a non-text
        /// item in selection or running state opens the item menu for breakpoints and deletion
        /// instead.
        /// </summary>
        private void Menu_RightClick()
        {
            if (LevelOptions.Level > 0)
                if ((m_nFlowChartState == FlowChartStateType.SelectionMode) ||
                    (m_nFlowChartState == FlowChartStateType.Running))
                {
                    Graphics g = this.CreateGraphics();
                    FlowChartItemBase fcib = TestHit_FlowChartItem(m_ptMouseDown);
                    g.Dispose();
                    if ((fcib != null) && (fcib.GetType() != typeof(FlowChartItem_Text)))
                    {
                        // set menu item
                        m_fciRightClickSelected = fcib;
                        ShowRightClickMenu(m_ptMouseDown);
                        return;
                    }
                }
            ShowMainMenu(m_ptMouseDown);
        }
        /// <summary>
        /// The five entries of the scale submenu share one click handler, which tells them apart by
        /// sender.
        /// </summary>
        private void CreateMainMenu()
        {

            m_menuMainArea = new ContextMenuStrip();
            m_smScale = new ToolStripMenuItem(MT.LU("FC_M1"));
            m_menuMainArea.Items.Add(m_smScale);
            m_menuMainArea.Items.Add(new ToolStripSeparator());
            m_smDelete = new ToolStripMenuItem();
            m_smDelete.Text = MT.LU("FC_M2");
            m_smDelete.Click += m_smDelete_Click;
            m_menuMainArea.Items.Add(m_smDelete);

            m_smScale140 = new ToolStripMenuItem(MT.LU("FC_M3"));
            m_smScale140.Click += m_smScale_Click;
            m_smScale.DropDownItems.Add(m_smScale140);
            m_smScale120 = new ToolStripMenuItem(MT.LU("FC_M4"));
            m_smScale120.Click += m_smScale_Click;
            m_smScale.DropDownItems.Add(m_smScale120);
            m_smScale100 = new ToolStripMenuItem(MT.LU("FC_M5"));
            m_smScale100.Click += m_smScale_Click;
            m_smScale.DropDownItems.Add(m_smScale100);
            m_smScale80 = new ToolStripMenuItem(MT.LU("FC_M6"));
            m_smScale80.Click += m_smScale_Click;
            m_smScale.DropDownItems.Add(m_smScale80);
            m_smScale60 = new ToolStripMenuItem(MT.LU("FC_M7"));
            m_smScale60.Click += m_smScale_Click;
            m_smScale.DropDownItems.Add(m_smScale60);
        }
        private void ShowMainMenu(Point pt)
        {

            if (m_menuMainArea == null) return;

            m_smScale140.Checked = false;
            m_smScale120.Checked = false;
            m_smScale100.Checked = false;
            m_smScale80.Checked = false;
            m_smScale60.Checked = false;
            // The check mark goes to a preset chosen by thresholds; a scale of 1.2 falls between
            // 1.1 and 1.3 and checks m_smScale120, and a scale under 0.5 checks none.
            if (m_fcd.m_fScale >= 1.3)
                m_smScale140.Checked = true;
            else if (m_fcd.m_fScale >= 1.1)
                m_smScale120.Checked = true;
            else if (m_fcd.m_fScale >= 0.9)
                m_smScale100.Checked = true;
            else if (m_fcd.m_fScale >= 0.7)
                m_smScale80.Checked = true;
            else if (m_fcd.m_fScale >= 0.5)
                m_smScale60.Checked = true;

            // Deleting the whole chart is offered only when a chart is shown.
            if (m_fcd.m_fcCurrent == null) m_smDelete.Enabled = false;
            else m_smDelete.Enabled = true;

            m_menuMainArea.Show(this, pt);
        }

        private void m_smDelete_Click(object sender, EventArgs e)
        {
            RequestDeleteEntire();
        }
        /// <summary>
        /// Maps the sender to 1.4, 1.2, 1.0, 0.8 or 0.6, using 1.0 for any other sender, and
        /// applies it through FCScale, which also resizes the scroll area.
        /// </summary>
        private void m_smScale_Click(object sender, EventArgs e)
        {
            float fScale = 1.0F;
            if (sender == m_smScale140)
                fScale = 1.4F;
            else if (sender == m_smScale120)
                fScale = 1.2F;
            else if (sender == m_smScale100)
                fScale = 1.0F;
            else if (sender == m_smScale80)
                fScale = 0.8F;
            else if (sender == m_smScale60)
                fScale = 0.6F;
            FCScale = fScale;
            this.Invalidate();
        }

        private void CreateRightClickMenu()
        {
            m_menuRightClick = new ContextMenuStrip();
            // menu options
            m_smBreakPoint = new ToolStripMenuItem(MT.LU("FC_M8"));
            m_smBreakPoint.Click += m_smToggleBreakPoint;
            m_menuRightClick.Items.Add(m_smBreakPoint);

            ToolStripMenuItem smDelete = new ToolStripMenuItem(MT.LU("FC_M9"));
            smDelete.Click += DeleteItem_Click;
            m_menuRightClick.Items.Add(smDelete);
        }
        /// <summary>
        /// The check mark mirrors the clicked item's current breakpoint state each time the menu
        /// opens.
        /// </summary>
        private void ShowRightClickMenu(Point pt)
        {
            m_smBreakPoint.Checked = m_fciRightClickSelected.BreakPointSet;
            m_menuRightClick.Show(this, pt);
        }
        private void m_smToggleBreakPoint(object sender, EventArgs e)
        {
            // Setting a breakpoint only redraws the chart, while clearing one repaints the whole
            // control.
            m_fciRightClickSelected.BreakPointSet = !m_fciRightClickSelected.BreakPointSet;
            if (m_fciRightClickSelected.BreakPointSet)
                m_fcd.DrawOnlyFlowChart();
            else this.Invalidate();
            EventArgsGeneralUse e1 = new EventArgsGeneralUse();
            e1.fc = m_fcd.m_fcCurrent;
            if (ItemChanged != null) ItemChanged(this, e1);
        }
        private void DeleteItem_Click(object sender, EventArgs e)
        {
            DeleteIndividualItem(m_fciRightClickSelected);
        }
        #endregion

        #region Paint events
        /// <summary>
        /// The background is white when a chart is shown and light grey otherwise. The drawer
        /// paints the grid, items and selection into an area at least as large as the client area
        /// and the scroll size, whichever is larger in each direction.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (m_fcd.m_fcCurrent != null)
                this.BackColor = Color.White;
            else
                this.BackColor = Color.LightGray;

            try
            {
                base.OnPaint(e);

                if (m_fcd.m_fcCurrent == null)
                    return;

                Size szMin;
                szMin = new Size(Math.Max(this.ClientRectangle.Width, this.AutoScrollMinSize.Width),
                                 Math.Max(this.ClientRectangle.Height, this.AutoScrollMinSize.Height));

                m_fcd.DrawFlowChart(e.Graphics, FlowChartDrawer.DrawOptions.GridAndSelect, szMin);
            }
            catch (System.AccessViolationException)
            {
                // Do nothing. Ignore it once in a while.
            }
        }
        /// <summary>
        /// Thin wrappers over the drawer: PreRunAction calls Highlight, and StopAction calls
        /// UnHighlight when nothing is selected.
        /// </summary>
        public void UnHighlight()
        {
            m_fcd.UnHighlight();
        }
        public void Highlight()
        {
            m_fcd.Highlight();
        }
        public void DrawErrorItem()
        {
            m_fcd.DrawErrorItem();
        }
        #endregion

    }
}
