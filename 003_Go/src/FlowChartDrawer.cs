/*
 * Renders a flow chart with GDI+ in millimetre units and routes the right-angled connector lines
 * between its items. GenerateFCConnections has to run before drawing. It first records a straight
 * line for every item-to-next-item link, then splits each link into horizontal and vertical
 * segments, using those straight lines and the vertical legs placed so far to pick free columns
 * for lines that run back upward. Draw and DrawNoGrid paint the items, then the connections with
 * midpoint arrowheads, then the text items last. An instance binds one chart to a scrollable
 * control and converts between control pixels and chart millimetres through m_fScale,
 * m_rectPosOnParent and the control's AutoScrollPosition.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Linq;
using System.Windows.Forms;

namespace Go
{
    class FlowChartDrawer
    {
        /// <summary>
        /// Chart that the instance methods draw and convert for; the static methods take their
        /// chart as a parameter instead.
        /// </summary>
        public FlowChart m_fcCurrent;
        /// <summary>
        /// Zoom factor applied with ScaleTransform on top of the millimetre page unit; the
        /// constructor sets it to 0, so callers set it before any drawing or conversion.
        /// </summary>
        public float m_fScale;
        /// <summary>
        /// Pixel offset of the chart inside the drawing control; the drawing setups shift by its X
        /// only, while the pixel and millimetre conversions use both X and Y.
        /// </summary>
        public Rectangle m_rectPosOnParent;

        /// <summary>
        /// Control whose CreateGraphics and AutoScrollPosition the instance methods use.
        /// </summary>
        ScrollableControl m_scDrawingSurface;

        /// <summary>
        /// A vertical leg already placed by TestXAndOfferNextBest: its column, its Y span sorted
        /// low to high, and the item it leads to. Later routes avoid that column over that span
        /// unless they lead to the same item.
        /// </summary>
        struct LineClashInfo
        {
            public int m_nX;
            public int m_nYFrom;
            public int m_nYTo;
            public FlowChartItemBase m_fcibTo;

            public LineClashInfo(int nX, int nYFrom, int nYTo, FlowChartItemBase fcibTo)
            {
                m_nX = nX;
                m_nYFrom = nYFrom;
                m_nYTo = nYTo;
                m_fcibTo = fcibTo;
            }
        }
        /// <summary>
        /// Flag that controls whether Draw paints the grid and whether DrawNoGrid gives selected
        /// items the Selected background; None turns both off.
        /// </summary>
        public enum DrawOptions
        {
            None = 0,
            GridAndSelect = 1
        }
        /// <summary>
        /// Straight from-point to to-point of one link, truncated to whole units and recorded
        /// before routing, so TestXAndOfferNextBest knows where the horizontal middle legs of
        /// downward routes will lie.
        /// </summary>
        struct BasicLine
        {
            public int m_nXFrom;
            public int m_nYFrom;
            public int m_nXTo;
            public int m_nYTo;

            public BasicLine(PointF ptfFrom, PointF ptfTo)
            {
                m_nXFrom = (int)ptfFrom.X;
                m_nYFrom = (int)ptfFrom.Y;
                m_nXTo = (int)ptfTo.X;
                m_nYTo = (int)ptfTo.Y;
            }
        }

        /// <summary>
        /// Shared by every chart and every call. GenerateFCConnections clears both lists first and
        /// TestXAndOfferNextBest reads them while routing, so they hold the state of the most
        /// recent generation pass.
        /// </summary>
        static ArrayList m_alClashList = new ArrayList();
        static ArrayList m_alBasicList = new ArrayList();

        /// <summary>
        /// When both the flag and the global grid setting are on, paints grid lines from 0 up to
        /// rectOn's width and height in steps of DS.m_sizeGrid. The chart is drawn afterwards, so
        /// the grid stays beneath the items and lines.
        /// </summary>
        public static void Draw(FlowChart fcThis, Graphics g, RectangleF rectOn, DrawOptions nDrawOptions = DrawOptions.GridAndSelect)
        {
            if ((nDrawOptions & DrawOptions.GridAndSelect)>0)
            {
                if (DS.m_bFlowChartGrid)
                {
                    Pen pn = new Pen(Color.LightBlue, 0.25f);
                    for (int nX = 0; nX <= rectOn.Width; nX += DS.m_sizeGrid.Width)
                    {
                        g.DrawLine(pn, nX, 0, nX, rectOn.Height);
                    }
                    for (int nY = 0; nY <= rectOn.Height; nY += DS.m_sizeGrid.Height)
                    {
                        g.DrawLine(pn, 0, nY, rectOn.Width, nY);
                    }
                    pn.Dispose();
                }
            }

            DrawNoGrid(fcThis, g, rectOn, nDrawOptions);
        }

        /// <summary>
        /// Draws in three layers: non-text items with a state background, then every connection
        /// segment with an arrowhead, then text items, so text sits on top of the lines.
        /// </summary>
        public static void DrawNoGrid(FlowChart fcThis, Graphics g, RectangleF rectOn, DrawOptions nDrawOptions)
        {
            foreach (FlowChartItemBase fcib in fcThis.m_alFCI)
            {
                if (fcib.GetType() != typeof(FlowChartItem_Text))
                {
                    FlowChartItemBase.FCIBackground nB;
                    // Background priority: the error item comes first, then an item that a control
                    // thread is currently on (only while no error is set), then selection (only
                    // when nDrawOptions is not None), otherwise Normal.
                    if (fcib == DS.m_ftiErrorPtr)
                    {
                        nB = FlowChartItemBase.FCIBackground.Error;
                    }
                    else
                    {
                        // Any one control thread whose current item is this item marks it as
                        // running.
                        bool bRunning = false;
                        foreach (ControlThread ct in DS.m_alControlThreads)
                        {
                            if (ct.CurrentItem == fcib)
                            {
                                bRunning = true;
                                break;
                            }
                        }
                        if (bRunning && DS.m_ftiErrorPtr == null)
                        {
                            nB = FlowChartItemBase.FCIBackground.Running;
                        }
                        else if (fcThis.m_alSelectedFCItems.Contains(fcib) && nDrawOptions != DrawOptions.None)
                        {
                            nB = FlowChartItemBase.FCIBackground.Selected;
                        }
                        else
                        {
                            nB = FlowChartItemBase.FCIBackground.Normal;
                        }
                    }
                    fcib.DrawSelf(g, nB);
                }
            }

            // These pens and brushes are created on every call and disposed once the lines are drawn.
            Pen pnNormal = new Pen(DS.m_colLine, 0.5f);
            Brush brushNormal = new SolidBrush(DS.m_colLine);
            Pen pnSelected = new Pen(DS.m_colSymbolSelected, 0.5f);
            Brush brushSelected = new SolidBrush(DS.m_colSymbolSelected);

            PointF[] pts = new PointF[3];
            // Half-width of the arrowhead in world units.
            float fOffset = 1.5f;
            foreach (FlowChart.LineInfo li in fcThis.m_alConnections)
            {
                Pen pnUse;
                Brush brushUse;
                // Connection colour follows selection whatever nDrawOptions is.
                if (fcThis.m_alSelectedConnections.Contains(li))
                {
                    pnUse = pnSelected;
                    brushUse = brushSelected;
                }
                else
                {
                    pnUse = pnNormal;
                    brushUse = brushNormal;
                }
                g.DrawLine(pnUse, li.m_ptStart, li.m_ptEnd);
                // The arrowhead is a small triangle at the segment's midpoint. Example for (0,0)
                // to (10,0): middle (5,0), offset +1.5, points (5,0), (3.5,-1.5), (3.5,1.5). Each
                // X then moves by 0.75, giving (5.75,0) and (4.25,±1.5), so the tip leads along
                // the line and the triangle is centred on the midpoint.
                PointF ptLineMiddle = new PointF((li.m_ptEnd.X + li.m_ptStart.X) / 2, (li.m_ptEnd.Y + li.m_ptStart.Y) / 2);
                pts[0] = ptLineMiddle;
                // Ties go to the vertical branch, and so does a zero-length segment; there
                // Math.Sign gives 0 and the triangle collapses to a flat line.
                if(Math.Abs(li.m_ptEnd.X - li.m_ptStart.X) > Math.Abs(li.m_ptEnd.Y - li.m_ptStart.Y))
                {
                    float fOffsetT = Math.Sign(li.m_ptEnd.X - li.m_ptStart.X)*fOffset;
                    pts[1] = new PointF(ptLineMiddle.X - fOffsetT, ptLineMiddle.Y - fOffset);
                    pts[2] = new PointF(ptLineMiddle.X - fOffsetT, ptLineMiddle.Y + fOffset);
                    for (int nPointIdx = 0; nPointIdx<pts.Length; nPointIdx++)
                    {
                        pts[nPointIdx].X += fOffsetT / 2;
                    }
                }
                else
                {
                    // Same construction along Y; the tip points the way the segment runs, downward
                    // when the end Y is larger.
                    float fOffsetT = Math.Sign(li.m_ptEnd.Y - li.m_ptStart.Y)*fOffset;
                    pts[1] = new PointF(ptLineMiddle.X - fOffset, ptLineMiddle.Y - fOffsetT);
                    pts[2] = new PointF(ptLineMiddle.X + fOffset, ptLineMiddle.Y - fOffsetT);
                    for (int nPointIdx = 0; nPointIdx<pts.Length; nPointIdx++)
                    {
                        pts[nPointIdx].Y += fOffsetT / 2;
                    }
                }
                // pts is reused for every segment; all three points are overwritten before each
                // fill.
                g.FillPolygon(brushUse, pts);
            }
            pnNormal.Dispose();
            brushNormal.Dispose();
            pnSelected.Dispose();
            brushSelected.Dispose();

            // Second pass over the items, so text items are painted over the connection lines.
            foreach (FlowChartItemBase fcib in fcThis.m_alFCI)
            {
                if (fcib.GetType() == typeof(FlowChartItem_Text))
                {
                    fcib.DrawSelf(g, FlowChartItemBase.FCIBackground.Normal);
                }
            }
        }

        /// <summary>
        /// Rebuilds m_alConnections from the items' next-item links, and both passes skip text
        /// items. The first pass must finish before the second, because routing an upward link
        /// checks it against every straight link in the chart, not only the links routed so far.
        /// </summary>
        public static void GenerateFCConnections(FlowChart fcThis)
        {
            fcThis.m_alConnections.Clear();
            m_alClashList.Clear();
            m_alBasicList.Clear();

            foreach(FlowChartItemBase fcib in fcThis.m_alFCI)
            {
                //text items are already connected
                if (fcib.GetType() != typeof(FlowChartItem_Text))
                {
                    // Decisions record both outputs and other items only output 0; a null next
                    // item adds nothing.
                    if (fcib.GetType() == typeof(FlowChartItem_Decision))
                    {
                        FlowChartItemBase fcibCheck;
                        fcibCheck = fcib.GetNextItem(0);
                        if (fcibCheck != null)
                        {
                            BasicLine blT = new BasicLine(fcib.GetFromPoint(0), fcibCheck.GetToPoint());
                            m_alBasicList.Add(blT);
                        }
                        fcibCheck = fcib.GetNextItem(1);
                        if (fcibCheck != null)
                        {
                            BasicLine blT = new BasicLine(fcib.GetFromPoint(1), fcibCheck.GetToPoint());
                            m_alBasicList.Add(blT);
                        }
                    }
                    else
                    {
                        FlowChartItemBase fcibNext;
                        fcibNext = fcib.GetNextItem(0);
                        if (fcibNext != null)
                        {
                            BasicLine blT = new BasicLine(fcib.GetFromPoint(0), fcibNext.GetToPoint());
                            m_alBasicList.Add(blT);
                        }
                    }
                }
            }

            // Routing follows the order of m_alFCI, and each upward route claims its column in
            // m_alClashList, so items earlier in the list get the columns nearest to them.
            foreach(FlowChartItemBase fcib in fcThis.m_alFCI)
            {
                //text items are already connected
                if (fcib.GetType() != typeof(FlowChartItem_Text))
                {
                    // Decision output 0 is routed from below with AddBasicConnection, output 1
                    // from the side with AddSideConnection.
                    if (fcib.GetType() == typeof(FlowChartItem_Decision))
                    {
                        FlowChartItemBase fcibCheck;
                        fcibCheck = fcib.GetNextItem(0);
                        if (fcibCheck != null)
                        {
                            AddBasicConnection(fcThis, fcib, fcibCheck, fcib.GetFromPoint(0), fcibCheck.GetToPoint());
                        }
                        fcibCheck = fcib.GetNextItem(1);
                        if (fcibCheck != null)
                        {
                            AddSideConnection(fcThis, fcib, fcibCheck, fcib.GetFromPoint(1), fcibCheck.GetToPoint());
                        }
                    }
                    else
                    {
                        FlowChartItemBase fcibNext;
                        fcibNext = fcib.GetNextItem(0);
                        if (fcibNext != null)
                        {
                            AddBasicConnection(fcThis, fcib, fcibNext, fcib.GetFromPoint(0), fcibNext.GetToPoint());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the segments of a link that leaves from an item's bottom point. Y grows downward,
        /// so ptStart.Y &lt; ptEnd.Y means the target lies below.
        /// </summary>
        static void AddBasicConnection(FlowChart fcThis, FlowChartItemBase fcibFrom, FlowChartItemBase fcibTo, PointF ptStart, PointF ptEnd)
        {
            FlowChart.LineInfo li;
            if (ptStart.Y < ptEnd.Y)
            {
                // Same column: one straight segment.
                if (ptStart.X == ptEnd.X)
                {
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStart, ptEnd);
                    fcThis.m_alConnections.Add(li);
                }
                else
                {
                    // Otherwise the line runs down to the halfway Y, across, then down. Example:
                    // (10,20) to (30,40) gives (10,20)-(10,30), (10,30)-(30,30) and
                    // (30,30)-(30,40).
                    float fYMiddle = (ptStart.Y + ptEnd.Y) / 2;
                    PointF ptStartM = new PointF(ptStart.X, fYMiddle);
                    PointF ptEndM = new PointF(ptEnd.X, fYMiddle);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStart, ptStartM);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStartM, ptEndM);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptEndM, ptEnd);
                    fcThis.m_alConnections.Add(li);
                }
            }
            else
            {
                // Target level or above: go 5 down, then sideways to a free column at or right of
                // both points, climb to 5 above the target, cross back and drop 5 into it.
                // Example: (20,100) to (20,40) probes column 20 over Y 35..105 and gives
                // (20,100)-(20,105)-(nX,105)-(nX,35)-(20,35)-(20,40).
                int nX = (int)Math.Max(ptStart.X, ptEnd.X);
                nX = TestXAndOfferNextBest(fcThis, nX, (int)(ptStart.Y + 5), (int)(ptEnd.Y - 5), fcibTo);
                PointF ptStartM = new PointF(ptStart.X, ptStart.Y + 5);
                PointF ptCornerStart = new PointF(nX, ptStart.Y + 5);
                PointF ptCornerEnd = new PointF(nX, ptEnd.Y - 5);
                PointF ptEndM = new PointF(ptEnd.X, ptEnd.Y - 5);
                li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStart, ptStartM);
                fcThis.m_alConnections.Add(li);
                li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStartM, ptCornerStart);
                fcThis.m_alConnections.Add(li);
                li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptCornerStart, ptCornerEnd);
                fcThis.m_alConnections.Add(li);
                li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptCornerEnd, ptEndM);
                fcThis.m_alConnections.Add(li);
                li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptEndM, ptEnd);
                fcThis.m_alConnections.Add(li);
            }
        }

        /// <summary>
        /// Builds the segments of a link that leaves from an item's side point; ptStartM is 5 units
        /// to the right of that point.
        /// </summary>
        static void AddSideConnection(FlowChart fcThis, FlowChartItemBase fcibFrom, FlowChartItemBase fcibTo, PointF ptStart, PointF ptEnd)
        {
            FlowChart.LineInfo li;
            PointF ptStartM = new PointF(ptStart.X + 5, ptStart.Y);
            if (ptStartM.Y < ptEnd.Y)
            {
                // Target below and directly under ptStartM: 5 to the right, then straight down.
                if (ptStartM.X == ptEnd.X)
                {
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStart, ptStartM);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStartM, ptEnd);
                    fcThis.m_alConnections.Add(li);
                }
                else
                {
                    // Target below elsewhere: a horizontal at the start's Y to the target's X,
                    // then down; the horizontal runs left when the target lies to the left.
                    PointF ptCorner = new PointF(ptEnd.X, ptStart.Y);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStart, ptCorner);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptCorner, ptEnd);
                    fcThis.m_alConnections.Add(li);
                }
            }
            else
            {
                // Target level or above and right of ptStartM: climb along ptStartM.X to 5 above
                // the target, cross, then drop 5 into it. No free-column search runs on this path.
                if (ptStartM.X < ptEnd.X)
                {
                    PointF ptCornerStart = new PointF(ptStartM.X, ptEnd.Y - 5);
                    PointF ptCornerEnd = new PointF(ptEnd.X, ptEnd.Y - 5);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStart, ptStartM);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStartM, ptCornerStart);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptCornerStart, ptCornerEnd);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptCornerEnd, ptEnd);
                    fcThis.m_alConnections.Add(li);
                }
                else
                {
                    // Target level or above and at or left of ptStartM: run right at the start's Y
                    // to a free column, climb to 5 above the target, cross back and drop 5 into
                    // it.
                    int nX = (int)Math.Max(ptStartM.X, ptEnd.X);
                    nX = TestXAndOfferNextBest(fcThis, nX, (int)(ptStart.Y + 5), (int)(ptEnd.Y - 5), fcibTo);
                    PointF ptCornerTop = new PointF(nX, ptStart.Y);
                    PointF ptCornerBot = new PointF(nX, ptEnd.Y - 5);
                    PointF ptEndM = new PointF(ptEnd.X, ptEnd.Y - 5);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptStart, ptCornerTop);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptCornerTop, ptCornerBot);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptCornerBot, ptEndM);
                    fcThis.m_alConnections.Add(li);
                    li = new FlowChart.LineInfo(fcibFrom, fcibTo, ptEndM, ptEnd);
                    fcThis.m_alConnections.Add(li);
                }
            }
        }

        /// <summary>
        /// Returns the first column at or right of nX where a vertical leg over the span misses
        /// items, the middle legs of straight links and earlier legs to other targets, and records
        /// that leg in m_alClashList. nRet only ever grows.
        /// </summary>
        private static int TestXAndOfferNextBest(FlowChart fcThis, int nX, int nYFrom, int nYTo, FlowChartItemBase fcibTo)
        {
            int nRet = nX;
            // Sorts the span so callers can pass it top-down or bottom-up.
            int nYFromT = Math.Min(nYFrom, nYTo);
            int nYToT = Math.Max(nYFrom, nYTo);
            nYFrom = nYFromT;
            nYTo = nYToT;

            bool bRecheck;
            // Repeats until a full scan moves nothing. Each move puts nRet past the item or line
            // that blocked it, so that obstacle cannot match again.
            do
            {
                bRecheck = false;
                foreach (FlowChartItemBase fcib in fcThis.m_alFCI)
                {
                    float fMaxX, fMaxY;
                    fcib.GetMaxXandY(out fMaxX, out fMaxY);
                    PointF fcPos = fcib.Location;
                    // An item blocks only when the column lies within its X range and the item
                    // fits strictly inside the span; items only partly inside the span do not
                    // push.
                    if (nRet >= fcPos.X && nRet <= fMaxX)
                    {
                        if (fcPos.Y > nYFrom && fMaxY < nYTo)
                        {
                            // Steps 5 past the item's right edge; an item spanning X 30..50 moves
                            // column 40 to 55.
                            nRet = (int)Math.Max(nRet, fMaxX + 5);
                            bRecheck = true;
                            break;
                        }
                    }
                }
                if (bRecheck)
                    continue;

                // Only non-vertical straight links count, tested at their midpoint Y, which is
                // where AddBasicConnection puts the horizontal middle leg of a route to a target
                // below.
                foreach (BasicLine bl in m_alBasicList)
                {
                    if (bl.m_nXTo != bl.m_nXFrom)
                    {
                        int X1 = Math.Min(bl.m_nXFrom, bl.m_nXTo);
                        int X2 = Math.Max(bl.m_nXFrom, bl.m_nXTo);
                        int nMidY = (bl.m_nYFrom + bl.m_nYTo) / 2;
                        if (nRet >= X1 && nRet <= X2)
                        {
                            if (nYFrom < nMidY && nYTo > nMidY)
                            {
                                // Jumps 5 past the line's right end; an X range of 10..30 gives
                                // 35.
                                nRet = X2 + 5;
                                bRecheck = true;
                                break;
                            }
                        }
                    }
                }
            } while (bRecheck);

            // Second search: shift right in steps of 5 while the column shares a Y overlap with an
            // earlier leg to a different target; legs to the same target may share a column.
            do
            {
                bRecheck = false;
                // The Rectangle height is the span length, so each tested span ends at nYTo.
                Rectangle rectCurr = new Rectangle(nRet, nYFrom, 1, nYTo - nYFrom);
                foreach (LineClashInfo lci in m_alClashList)
                {
                    // With width 1 at integer X, two rectangles intersect only at the same X, and
                    // spans that merely touch at an end do not intersect. Example: an existing leg
                    // at 40 over 100..150 to another item overlaps a new span of 35..105, so the
                    // column becomes 45.
                    Rectangle rect2 = new Rectangle(lci.m_nX, lci.m_nYFrom, 1, lci.m_nYTo - lci.m_nYFrom);
                    if (rect2.IntersectsWith(rectCurr))
                    {
                        if (fcibTo != lci.m_fcibTo)
                        {
                            nRet += 5;
                            bRecheck = true;
                            break;
                        }
                    }
                }
            } while (bRecheck);

            // Recorded so that later searches in this pass avoid this leg.
            LineClashInfo lciT = new LineClashInfo(nRet, nYFrom, nYTo, fcibTo);
            m_alClashList.Add(lciT);

            return nRet;
        }

        /// <summary>
        /// Binds a chart to a control; the position offset starts empty.
        /// </summary>
        public FlowChartDrawer(FlowChart fc, ScrollableControl crtl)
        {
            this.m_fcCurrent = fc;
            this.m_scDrawingSurface = crtl;
            this.m_fScale = 0;
            this.m_rectPosOnParent = Rectangle.Empty;
        }
        
        /// <summary>
        /// Converts the chart's millimetre size to pixels at the current scale and the control's
        /// DPI. Example: 100 mm wide at scale 1 and 96 DPI gives about 378 pixels.
        /// </summary>
        public Size GetFlowChartSizeInPixels()
        {
            Size szFc = FlowChart.GetSizeMM(m_fcCurrent);

            Graphics g = m_scDrawingSurface.CreateGraphics();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            // The size is passed through as a point; the transform holds only scaling here, so no
            // offset is added.
            Point[] pt = new Point[] { new Point(szFc) };
            TransformPoints(g, CoordinateSpace.Device, CoordinateSpace.World, pt);

            g.Dispose();

            return new Size(pt[0].X, pt[0].Y);
        }

        public void Highlight() 
        {
            CommonHighlight(true);
        }
        public void UnHighlight() 
        {
            CommonHighlight(false);
        }
        /// <summary>
        /// For each control thread whose current item is in this chart, draws straight onto the
        /// control; threads on items of other charts are skipped. Each item gets its own Graphics,
        /// set up by DoTransformInCommonWay and disposed afterwards.
        /// </summary>
        private void CommonHighlight(bool bHighlight)
        {
            foreach (ControlThread ctrl in DS.m_alControlThreads)
            {
                FlowChartItemBase fcib = ctrl.CurrentItem;
                if (m_fcCurrent.m_alFCI.Contains(fcib))
                {
                    Graphics g = m_scDrawingSurface.CreateGraphics();
                    DoTransformInCommonWay(g);
                    if (bHighlight)
                        fcib.RunHighlight(g);
                    else
                        fcib.RunUnHighlight(g);
                    g.Dispose();
                }
            }
        }

        /// <summary>
        /// Repaints only the error item with the Error background, and only when that item belongs
        /// to this chart.
        /// </summary>
        public void DrawErrorItem()
        {
            if (!m_fcCurrent.m_alFCI.Contains(DS.m_ftiErrorPtr))
                return;

            Graphics g = m_scDrawingSurface.CreateGraphics();
            DoTransformInCommonWay(g);

            DS.m_ftiErrorPtr.DrawSelf(g, FlowChartItemBase.FCIBackground.Error);

            g.Dispose();
        }

        /// <summary>
        /// Sets up g for millimetres at m_fScale, shifts it by the scroll position and the
        /// horizontal offset, then draws with the options given. An empty sizeDrawArea sizes rectOn
        /// to the chart itself; otherwise the given pixel size is converted to world units for the
        /// grid extent.
        /// </summary>
        public void DrawFlowChart(Graphics g, DrawOptions nDO = DrawOptions.GridAndSelect, Size sizeDrawArea = new Size())
        {
            g.ResetTransform();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            // Both points go through the device-to-world inverse, and with only scaling in the
            // transform the pixel values become world units. Example: AutoScrollPosition (-96,0)
            // at scale 1 and 96 DPI gives -25.4, and translating by that moves the drawing 96
            // pixels left.
            PointF[] pt = new PointF[] { (PointF)m_scDrawingSurface.AutoScrollPosition, new PointF(sizeDrawArea.Width, sizeDrawArea.Height) };

            pt[0].X = pt[0].X + m_rectPosOnParent.X;
            // The destination comes first: World here, so pixels are turned into world units.
            TransformPoints(g, CoordinateSpace.World, CoordinateSpace.Device, pt);
            g.TranslateTransform(pt[0].X, pt[0].Y);

            SizeF szDest;
            if (sizeDrawArea.IsEmpty)
            {
                szDest = FlowChart.GetSizeMM(m_fcCurrent);
            }
            else
            {
                szDest = new SizeF(pt[1].X, pt[1].Y);
            }
            RectangleF rectOn = new RectangleF(new PointF(0, 0), szDest);
            Draw(m_fcCurrent, g, rectOn, nDO);
        }

        /// <summary>
        /// Redraws items and connections over the control's current content without the grid, using
        /// the same transform as DoTransformInCommonWay; selection shows because GridAndSelect is
        /// passed.
        /// </summary>
        public void DrawOnlyFlowChart()
        {
            Graphics g = m_scDrawingSurface.CreateGraphics();
            g.ResetTransform();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            PointF[] pt = new PointF[] { (PointF)m_scDrawingSurface.AutoScrollPosition };
            pt[0].X = pt[0].X + m_rectPosOnParent.X;
            TransformPoints(g, CoordinateSpace.World, CoordinateSpace.Device, pt);
            g.TranslateTransform(pt[0].X, pt[0].Y);

            RectangleF rectOn = new RectangleF(new PointF(0, 0), FlowChart.GetSizeMM(m_fcCurrent));
            DrawNoGrid(m_fcCurrent, g, rectOn, DrawOptions.GridAndSelect);

            g.Dispose();
        }

        /// <summary>
        /// Shared transform for drawing straight onto the control: millimetre page unit and
        /// m_fScale, then the scroll position and horizontal offset converted to world units.
        /// </summary>
        public void DoTransformInCommonWay(Graphics g)
        {
            g.ResetTransform();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            PointF[] pt = new PointF[] { (PointF)m_scDrawingSurface.AutoScrollPosition };
            pt[0].X = pt[0].X + m_rectPosOnParent.X;
            TransformPoints(g, CoordinateSpace.World, CoordinateSpace.Device, pt);
            g.TranslateTransform(pt[0].X, pt[0].Y);
        }
        /// <summary>
        /// Turns a control pixel point, such as a mouse position, into chart millimetres, and
        /// overwrites g's page unit and transform. Example: point (200,100), zero offset,
        /// AutoScrollPosition (-96,0), scale 1 and 96 DPI give 296 pixels, then 296·25.4/96 ≈ 78.3
        /// and 100·25.4/96 ≈ 26.5.
        /// </summary>
        public PointF DoTranslatePixelToMM(Graphics g, Point pt)
        {
            g.ResetTransform();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            PointF[] pts = new PointF[] { pt };
            // AutoScrollPosition is zero or negative when the control is scrolled, so negating it
            // adds the distance scrolled away.
            pts[0].X = pts[0].X - m_rectPosOnParent.X + -m_scDrawingSurface.AutoScrollPosition.X;
            pts[0].Y = pts[0].Y - m_rectPosOnParent.Y + -m_scDrawingSurface.AutoScrollPosition.Y;

            TransformPoints(g, CoordinateSpace.World, CoordinateSpace.Device, pts);
            return pts[0];

        }

        /// <summary>
        /// Reverse of DoTranslatePixelToMM: millimetres go through world-to-device, then the offset
        /// and AutoScrollPosition are added. Example: 25.4 mm at scale 1 and 96 DPI is 96 pixels,
        /// and with AutoScrollPosition X at -96 it lands at 0.
        /// </summary>
        public Point DoTranslateMMToPixel(Graphics g, PointF ptf)
        {
            g.ResetTransform();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            PointF[] pts = new PointF[] { ptf };
            TransformPoints(g, CoordinateSpace.Device, CoordinateSpace.World, pts);
            pts[0].X = pts[0].X + m_rectPosOnParent.X - -m_scDrawingSurface.AutoScrollPosition.X;
            pts[0].Y = pts[0].Y + m_rectPosOnParent.Y - -m_scDrawingSurface.AutoScrollPosition.Y;

            // Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3.
            return new Point((int)Math.Round((double)pts[0].X, MidpointRounding.AwayFromZero), (int)Math.Round((double)pts[0].Y, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Same as DoTranslateMMToPixel but without the scroll term.
        /// </summary>
        public Point DoTranslateMMToPixel_IgnoreAutoScroll(Graphics g, PointF ptf)
        {
            g.ResetTransform();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            PointF[] pts = new PointF[] { ptf };
            TransformPoints(g, CoordinateSpace.Device, CoordinateSpace.World, pts);
            pts[0].X = pts[0].X + m_rectPosOnParent.X;
            pts[0].Y = pts[0].Y + m_rectPosOnParent.Y;

            return new Point((int)Math.Round((double)pts[0].X, MidpointRounding.AwayFromZero), (int)Math.Round((double)pts[0].Y, MidpointRounding.AwayFromZero));
        }
        /// <summary>
        /// Converts a millimetre size to pixels with no offsets, since a size has no position.
        /// </summary>
        public Size DoTranslateMMToPixelSize(Graphics g, SizeF szf)
        {
            g.ResetTransform();
            g.PageUnit = System.Drawing.GraphicsUnit.Millimeter;
            g.PageScale = 1;
            g.ScaleTransform(m_fScale, m_fScale);

            PointF[] pts = new PointF[] { (PointF)szf };
            TransformPoints(g, CoordinateSpace.Device, CoordinateSpace.World, pts);

            return new Size((int)Math.Round((double)pts[0].X, MidpointRounding.AwayFromZero), (int)Math.Round((double)pts[0].Y, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Graphics.TransformPoints between world and device space, worked out from the world
        /// transform, the page scale and the millimetre page unit every caller here sets (Mono's
        /// libgdiplus does not transform the points).
        /// </summary>
        private static Matrix WorldToDevice(Graphics g, CoordinateSpace csDest)
        {
            // Appends the millimetre-to-pixel factor after the world transform. Example: at scale
            // 2, page scale 1 and 96 DPI, 1 world unit becomes 2·96/25.4 ≈ 7.56 pixels. Only
            // csDest picks the direction; World inverts the matrix so pixels map back.
            Matrix m = g.Transform;
            m.Scale(g.PageScale * g.DpiX / 25.4f, g.PageScale * g.DpiY / 25.4f, MatrixOrder.Append);
            if (csDest == CoordinateSpace.World)
                m.Invert();
            return m;
        }
        /// <summary>
        /// csSrc is not read; the arguments follow Graphics.TransformPoints order, destination
        /// first, and the using block disposes the matrix.
        /// </summary>
        private static void TransformPoints(Graphics g, CoordinateSpace csDest, CoordinateSpace csSrc, PointF[] pts)
        {
            using (Matrix m = WorldToDevice(g, csDest))
                m.TransformPoints(pts);
        }
        /// <summary>
        /// Integer-point overload of the same conversion.
        /// </summary>
        private static void TransformPoints(Graphics g, CoordinateSpace csDest, CoordinateSpace csSrc, Point[] pts)
        {
            using (Matrix m = WorldToDevice(g, csDest))
                m.TransformPoints(pts);
        }
    }
}
