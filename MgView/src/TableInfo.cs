/*
 * Describes table cell contents and draws them into a WPF DrawingContext: path shapes, text with
 * margins, alignment and borders, images, and grids of positioned characters. TableGeometry and
 * TableText each carry a cell position and span, and draw themselves into a cell rectangle
 * supplied by the caller. TableText picks one of three paths in turn: a TableCharArray grid laid
 * out by dividing the rectangle into ColCount by RowCount cells, an image whose URI is wrapped in
 * TableImageChar markers, or formatted text placed by a two- or three-letter alignment code.
 * TableGeometry also has static helpers that turn point lists into polylines and build small
 * markers sized from an area argument, which CreateMarkerPathGeometry repeats at each point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace MgView
{
    /// <summary>
    /// A shape attached to a table cell. Path is parsed again on every Draw, and Border supplies
    /// the fill brush and the outline pen. The static members build geometries from points and need
    /// no instance.
    /// </summary>
    public class TableGeometry
    {
        public TableBorder Border;
        /// <summary>
        /// Path markup in the syntax read by Geometry.Parse; null or empty makes
        /// Draw(DrawingContext, Rect) draw nothing.
        /// </summary>
        public string Path;
        /// <summary>
        /// A value of -1 makes Draw(DrawingContext, Rect) skip clipping to the cell rectangle.
        /// </summary>
        public int Column;  // 0 origin
        public int Row;	// 0 origin
        public int ColSpan;
        public int RowSpan;
        public TableGeometry(TableBorder cBorder, int nColumn, int nRow, int nColSpan, int nRowSpan, string strPath)
        {
            Border = cBorder;
            Column = nColumn;
            Row = nRow;
            ColSpan = nColSpan;
            RowSpan = nRowSpan;

            Path = strPath;
        }
        /// <summary>
        /// Draws the parsed path with the border's brush and pen; markup that Geometry.Parse
        /// rejects raises its exception here.
        /// </summary>
        public void Draw(DrawingContext dc, Rect rect)
        {
            if (Path != null && Path.Length > 0)
            {
                // Column -1 skips the clip, so the shape may extend outside rect.
                if (Column == -1)
                {
                    dc.DrawGeometry(Border.BackBrush, Border.ForePen, System.Windows.Media.Geometry.Parse(Path));
                    return;
                }
                // Every other shape is clipped to the cell rectangle; the Pop below must follow so
                // the clip does not affect later drawing.
                dc.PushClip(new RectangleGeometry(rect));
                dc.DrawGeometry(Border.BackBrush, Border.ForePen, System.Windows.Media.Geometry.Parse(Path));
                dc.Pop();
            }
        }
        /// <summary>
        /// Draws ap as one open polyline through the points in order. ap must hold at least one
        /// point because ap[0] is the start point, and a single point gives a figure with no
        /// segments.
        /// </summary>
        public void Draw(DrawingContext dc, Point[] ap)
        {
            List<LineSegment> plss = new List<LineSegment>();
            for (int i = 1; i < ap.Length; i++)
            {   // i = 1 origin
                plss.Add(new LineSegment(ap[i], true));
            }
            PathFigure pf = new PathFigure(ap[0], plss.ToArray(), false);
            PathGeometry pg = new PathGeometry(new PathFigure[] { pf });

            dc.DrawGeometry(Border.BackBrush, Border.ForePen, pg);
        }
        /// <summary>
        /// Builds the same open polyline as Draw(DrawingContext, Point[]) but returns it, and
        /// returns null rather than failing when ap is null or empty.
        /// </summary>
        static public PathGeometry CreatePathGeometry(Point[] ap)
        {
            if (ap == null || ap.Length == 0) return null;
            List<LineSegment> plss = new List<LineSegment>();
            for (int i = 1; i < ap.Length; i++)
            {   // i = 1 origin
                plss.Add(new LineSegment(ap[i], true));
            }
            PathFigure pf = new PathFigure(ap[0], plss.ToArray(), false);
            return new PathGeometry(new PathFigure[] { pf });
        }

        #region Marker
        /// <summary>
        /// Builds a closed, upward-pointing equilateral triangle centred on p with area nArea. The
        /// circumradius r comes from area = 0.75·√3·r². With the default 6.0, r = √(6 / 1.299) ≈
        /// 2.149, so the apex is 2.149 above p and the base is about 1.075 below it.
        /// </summary>
        static public PathFigureCollection TriangleMarker(Point p, double nArea = 6.0)
        {
            double rt3 = 1.732050808;
            double r = Math.Sqrt(nArea / (0.75 * rt3));	// rt3 = cot(30 deg)
            List<LineSegment> plss = new List<LineSegment>();
            plss.Add(new LineSegment(new Point(p.X - r * 0.5 * rt3, p.Y + r * 0.5), false));
            plss.Add(new LineSegment(new Point(p.X + r * 0.5 * rt3, p.Y + r * 0.5), false));
            return new PathFigureCollection { new PathFigure(new Point(p.X + 0.0, p.Y - r), plss, true) };
        }
        /// <summary>
        /// Builds a closed axis-aligned square centred on p with half-side r = √(nArea/√2)/√2. With
        /// the default 6.0, r ≈ 1.457, giving a side of about 2.91.
        /// </summary>
        static public PathFigureCollection RectangleMarker(Point p, double nArea = 6.0)
        {
            double rt2 = 1.414213562;
            double r = Math.Sqrt(nArea / rt2) / rt2;
            List<LineSegment> plss = new List<LineSegment>();
            plss.Add(new LineSegment(new Point(p.X + r, p.Y - r), false));
            plss.Add(new LineSegment(new Point(p.X - r, p.Y - r), false));
            plss.Add(new LineSegment(new Point(p.X - r, p.Y + r), false));
            return new PathFigureCollection { new PathFigure(new Point(p.X + r, p.Y + r), plss, true) };
        }
        /// <summary>
        /// Builds a circle of area nArea from two clockwise half-circle arcs, top to bottom and
        /// back. Two arcs are needed because a single ArcSegment that ends where it starts draws
        /// nothing. With the default 6.0, r = √(6/π) ≈ 1.382.
        /// </summary>
        static public PathFigureCollection CircleMarker(Point p, double nArea = 6.0)
        {
            // pi * r * r = area
            double r = Math.Sqrt(nArea / 3.141592654);
            List<ArcSegment> plss = new List<ArcSegment>();
            plss.Add(new ArcSegment(new Point(p.X + 0.0, p.Y + r), new Size(r, r), 0, false, SweepDirection.Clockwise, false));
            plss.Add(new ArcSegment(new Point(p.X + 0.0, p.Y - r), new Size(r, r), 0, false, SweepDirection.Clockwise, false));
            return new PathFigureCollection { new PathFigure(new Point(p.X + 0.0, p.Y - r), plss, true) };
        }
        /// <summary>
        /// Builds a closed 12-vertex X-shaped cross centred on p. Four inner corners sit on the
        /// axes at distance r1 = h/√2. Each diagonal arm ends in a pair of vertices such as (h, r2)
        /// and (r2, h), where r2 = h·(1 + 1/√2). With the default 6.0, h = √(6/6.657) ≈ 0.949, r1 ≈
        /// 0.671 and r2 ≈ 1.621.
        /// </summary>
        static public PathFigureCollection CrossMarker(Point p, double nArea = 6.0)
        {
            double h = Math.Sqrt(nArea / 6.656854248);
            double r1 = h / 1.414213562;
            double r2 = h * 1.7071067813730951;
            List<LineSegment> plss = new List<LineSegment>();  // (12 points)
            plss.Add(new LineSegment(new Point(p.X + h, p.Y + r2), false));
            plss.Add(new LineSegment(new Point(p.X + r2, p.Y + h), false));
            plss.Add(new LineSegment(new Point(p.X + r1, p.Y + 0.0), false));
            plss.Add(new LineSegment(new Point(p.X + r2, p.Y - h), false));
            plss.Add(new LineSegment(new Point(p.X + h, p.Y - r2), false));
            plss.Add(new LineSegment(new Point(p.X - 0.0, p.Y - r1), false));
            plss.Add(new LineSegment(new Point(p.X - h, p.Y - r2), false));
            plss.Add(new LineSegment(new Point(p.X - r2, p.Y - h), false));
            plss.Add(new LineSegment(new Point(p.X - r1, p.Y + 0.0), false));
            plss.Add(new LineSegment(new Point(p.X - r2, p.Y + h), false));
            plss.Add(new LineSegment(new Point(p.X - h, p.Y + r2), false));
            return new PathFigureCollection { new PathFigure(new Point(p.X + 0.0, p.Y + r1), plss, true) };
        }
        /// <summary>
        /// Returns the outline of ch in the named typeface at em size nSize, moved so that the
        /// centre of its bounding box lands on p. Returns null when the typeface yields no
        /// GlyphTypeface or the font has no glyph for ch.
        /// </summary>
        static public PathFigureCollection CharMarker(Point p, string strTypefaceName, double nSize, char ch)
        {
            Typeface tf = new Typeface(strTypefaceName);
            GlyphTypeface gtf;
            ushort glyphIndex;
            if (tf.TryGetGlyphTypeface(out gtf) == false)
            {
                return null;
            }
            if (gtf.CharacterToGlyphMap.TryGetValue(ch, out glyphIndex) == false)
            {
                return null;
            }
            PathGeometry pg0 = gtf.GetGlyphOutline(glyphIndex, nSize, nSize).GetOutlinedPathGeometry();
            // Bounds of the unmoved outline. For example, bounds x 1..9, y -12..0 with p = (50,
            // 50) give a shift of (45, 56).
            Rect rect = pg0.Bounds;
            PathGeometry pg1 = TransformPathGeometry(pg0, new TranslateTransform(p.X - (rect.Left + rect.Right) / 2.0, p.Y - (rect.Top + rect.Bottom) / 2.0));

            return pg1.Figures;
        }
        /// <summary>
        /// Rebuilds the geometry figure by figure, mapping every point through tf and keeping each
        /// figure's closed flag; the input geometry is only read.
        /// </summary>
        static PathGeometry TransformPathGeometry(PathGeometry pg, Transform tf)
        {
            PathGeometry pg2 = new PathGeometry();
            foreach (PathFigure pf in pg.Figures)
            {
                PathSegmentCollection psc = new PathSegmentCollection();
                foreach (PathSegment ps in pf.Segments)
                {
                    psc.Add(TransformPathSegment(ps, tf));
                }
                PathFigure pf2 = new PathFigure(tf.Transform(pf.StartPoint), psc, pf.IsClosed);
                pg2.Figures.Add(pf2);
            }
            return pg2;
        }
        /// <summary>
        /// Maps the points of one segment according to its type, carrying over the stroke flag. An
        /// ArcSegment keeps its Size and RotationAngle unchanged, which fits the pure translation
        /// CharMarker applies. A segment of any other type throws.
        /// </summary>
        static PathSegment TransformPathSegment(PathSegment ps, Transform tf)
        {
            if (ps is LineSegment)
            {
                LineSegment ls = ps as LineSegment;
                return new LineSegment(tf.Transform(ls.Point), ls.IsStroked);
            }
            if (ps is PolyLineSegment)
            {
                PolyLineSegment pls = ps as PolyLineSegment;
                List<Point> ap = new List<Point>();
                foreach (Point p in pls.Points)
                {
                    ap.Add(tf.Transform(p));
                }
                return new PolyLineSegment(ap, pls.IsStroked);
            }
            if (ps is ArcSegment)
            {
                ArcSegment ars = ps as ArcSegment;
                return new ArcSegment(tf.Transform(ars.Point), ars.Size, ars.RotationAngle, ars.IsLargeArc, ars.SweepDirection, ars.IsStroked);
            }
            if (ps is BezierSegment)
            {
                BezierSegment bs = ps as BezierSegment;
                return new BezierSegment(tf.Transform(bs.Point1), tf.Transform(bs.Point2), tf.Transform(bs.Point3), bs.IsStroked);
            }
            if (ps is PolyBezierSegment)
            {
                PolyBezierSegment pbs = ps as PolyBezierSegment;
                List<Point> ap = new List<Point>();
                foreach (Point p in pbs.Points)
                {
                    ap.Add(tf.Transform(p));
                }
                return new PolyBezierSegment(ap, pbs.IsStroked);
            }
            if (ps is QuadraticBezierSegment)
            {
                QuadraticBezierSegment qbs = ps as QuadraticBezierSegment;
                return new QuadraticBezierSegment(tf.Transform(qbs.Point1), tf.Transform(qbs.Point2), qbs.IsStroked);
            }
            if (ps is PolyQuadraticBezierSegment)
            {
                PolyQuadraticBezierSegment pqbs = ps as PolyQuadraticBezierSegment;
                List<Point> ap = new List<Point>();
                foreach (Point p in pqbs.Points)
                {
                    ap.Add(tf.Transform(p));
                }
                return new PolyQuadraticBezierSegment(ap, pqbs.IsStroked);
            }
            throw new Exception();
        }

        /// <summary>
        /// Gathers func's figures for every point of ap, in order, into one geometry. For example,
        /// two points with p =&gt; TriangleMarker(p) give two triangle figures. A null func yields
        /// an empty geometry.
        /// </summary>
        public static PathGeometry CreateMarkerPathGeometry(System.Windows.Point[] ap, Func<Point, PathFigureCollection> func)
        {
            List<PathFigure> pfl = new List<PathFigure>();
            if (func != null)
            {
                for (int i = 0; i < ap.Length; i++)
                {
                    pfl.AddRange(func(ap[i]));
                }
            }
            return new PathGeometry(pfl);
        }
        #endregion
    }
    /// <summary>
    /// Named padding, in the units of the cell rectangle, that TableText.Draw subtracts from each
    /// side when placing text.
    /// </summary>
    public class TableMargin
    {
		public string Name;
		public double LeftMargin;
		public double TopMargin;
		public double RightMargin;
		public double BottomMargin;

        public void SetMargin(string strName, double nLeftMargin, double nTopMargin, double nRightMargin, double nBottomMargin)
        {
            this.Name = strName;
            this.LeftMargin = nLeftMargin;
            this.TopMargin = nTopMargin;
            this.RightMargin = nRightMargin;
            this.BottomMargin = nBottomMargin;
        }
    }
    /// <summary>
    /// Margins keyed by string; entries are enumerated in key order, and Add rejects a duplicate
    /// key.
    /// </summary>
    public class TableMarginCollection : SortedDictionary<string, TableMargin>
    {
    }
    /// <summary>
    /// One cell's content together with its font, border, margin and alignment code. Draw renders a
    /// character grid, an image or text, checked in that order.
    /// </summary>
    public class TableText
    {
		public TableFont Font;
		public TableBorder Border;
		public TableMargin Margin;
		public string Align;
		public string Text;
		public int Column;  // 0 origin
		public int Row;  // 0 origin
		public int ColSpan;
		public int RowSpan;
        public TableCharArray CharArray;
        /// <summary>
        /// Marker character that wraps an image URI inside Text.
        /// </summary>
        public static char TableImageChar = (char)255;
        /// <summary>
        /// Accepts, ignoring case, a horizontal letter L, C or R followed by a vertical letter T, C
        /// or B; top and bottom may also take a trailing O. For example, "lt" and "CBO" pass, while
        /// "CCO" and "LTX" fail. A null string throws.
        /// </summary>
        static public bool IsAlign(string strAlign)
        {
            if (strAlign.Length == 2)
            {
                switch (strAlign.ToUpper())
                {
                    case "LT": case "CT": case "RT":
                    case "LC": case "CC": case "RC":
                    case "LB": case "CB": case "RB":
                        return true;
                }
            }
            else if (strAlign.Length == 3)
            {
                switch (strAlign.ToUpper())
                {
                    case "LTO": case "CTO": case "RTO":
                    case "LBO": case "CBO": case "RBO":
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Cell holding text or an image reference; CharArray stays null, so Draw takes the image
        /// or text path.
        /// </summary>
        public TableText(TableFont cFont, TableBorder cBorder, TableMargin cMargin, int nColumn, int nRow, int nColSpan, int nRowSpan, string strAlign, string strText)
        {
            this.Font = cFont;
            this.Border = cBorder;
            this.Margin = cMargin;
            this.Align = strAlign;
            this.Text = strText;
            this.Column = nColumn;
            this.Row = nRow;
            this.ColSpan = nColSpan;
            this.RowSpan = nRowSpan;
        }
        /// <summary>
        /// Cell holding a character grid. Text is set to empty, and Draw renders only the grid
        /// while CharArray is not null.
        /// </summary>
        public TableText(TableFont cFont, TableBorder cBorder, TableMargin cMargin, int nColumn, int nRow, int nColSpan, int nRowSpan, string strAlign, TableCharArray tca)
        {
            this.Font = cFont;
            this.Border = cBorder;
            this.Margin = cMargin;
            this.Align = strAlign;
            this.Text = "";
            this.CharArray = tca;
            this.Column = nColumn;
            this.Row = nRow;
            this.ColSpan = nColSpan;
            this.RowSpan = nRowSpan;
        }

        /// <summary>
        /// Renders the cell into rect. Whenever the text path is reached, Align must have at least
        /// two characters, because Align[0] and Align[1] are read without a length check.
        /// </summary>
        public void Draw(DrawingContext dc, Rect rect)
        {
            // A character grid takes precedence over Text and returns before any background or
            // border is drawn.
            if (CharArray != null)
            {
                // draw WM_CHAR data
                double dx = rect.Width / CharArray.ColCount;
                // Each grid cell is dx by dy; for example, a 200 by 100 rect with 80 columns and
                // 25 rows gives cells of 2.5 by 4.
                double dy = rect.Height / CharArray.RowCount;
                // x0 and y0 carry the point recorded by the latest HorizLineOn to the next
                // HorizLineOff; they start at 0, 0.
                double x0 = 0, y0 = 0;
                // The value returned for a space sets the length of vertical lines and the height
                // of a 16-dot column.
                double glyph_height = Font.GetGlyphHeight(' ');
                Pen pen = new Pen(new SolidColorBrush(Colors.Black), 0.15);
                var fb = Font.GetForeBrush();
                // Distinct text scales found in the grid, keyed by Size.ToString() so that each
                // scale is drawn once.
                SortedList<string, Size> sl = new SortedList<string, Size>();
                foreach (TableChar tc in CharArray)
                {
                    char c = tc.Char;
                    switch (c)
                    {
                        // Records the line start at this cell's top-left corner; nothing is drawn
                        // yet.
                        case TableChar.HorizLineOn:
                            x0 = rect.Left + dx * tc.Column;
                            y0 = rect.Top + dy * tc.Row;
                            break;
                        // Draws a line from the recorded start to this cell's top-left corner.
                        case TableChar.HorizLineOff:
                            double x1 = rect.Left + dx * tc.Column;
                            double y1 = rect.Top + dy * tc.Row;
                            dc.DrawLine(pen, new Point(x0, y0), new Point(x1, y1));
                            break;
                        // Draws a line glyph_height long straight down from this cell's top-left
                        // corner.
                        case TableChar.VerticalLine:
                            double x2 = rect.Left + dx * tc.Column;
                            double y2 = rect.Top + dy * tc.Row;
                            dc.DrawLine(pen, new Point(x2, y2), new Point(x2, y2 + glyph_height));
                            break;
                        // Draws a 16-row dot column. Bit i of DotPattern, lowest bit first, fills
                        // row i from the top; each row is glyph_height/16 tall and DotCount cells
                        // wide. For example, Dot = 0x00030005 gives DotCount 3 and pattern 0x0005,
                        // filling rows 0 and 2 across three cells.
                        case TableChar.DotRepeate16:
                            double x3 = rect.Left + dx * tc.Column;
                            double y3 = rect.Top + dy * tc.Row;
                            double dy3 = glyph_height / 16;
                            double dx3 = dx * tc.DotCount;
                            int dot = tc.DotPattern;
                            for (int i = 0; i < 16; i++)
                            {
                                if ((dot & 1) == 1)
                                {
                                    dc.DrawRectangle(SystemColors.WindowTextBrush, null,
                                        new Rect(x3, y3 + dy3 * i, dx3, dy3));
                                }
                                dot >>= 1;
                            }
                            break;
                        // Ordinary characters are not drawn here; only their scale is collected,
                        // with IsK2 halving the width. For example, ScaleX 2, ScaleY 1 with IsK2
                        // gives 1 by 1.
                        default:
                            Size size;
                            // draw char(or scale)
                            if (tc.IsK2)
                            {
                                size = new Size(0.5 * tc.ScaleX, tc.ScaleY);
                            }
                            else
                            {
                                size = new Size(tc.ScaleX, tc.ScaleY);
                            }
                            if (sl.ContainsKey(size.ToString()) == false)
                            {
                                sl.Add(size.ToString(), size);
                            }
                            break;
                    }
                }

                // Draws one glyph run per distinct scale, built by Font.GetGlyphRun from the whole
                // grid and that scale, under a ScaleTransform about the origin; PushTransform and
                // Pop must stay paired.
                foreach (Size size in sl.Values)
                {
                    dc.PushTransform(new ScaleTransform(size.Width, size.Height, 0, 0));
                    dc.DrawGlyphRun(fb, Font.GetGlyphRun(CharArray, rect, size.Width, size.Height));
                    dc.Pop();
                }

                return;
            }
            // Text of the form marker, URI, marker, longer than three characters and with a second
            // character that is not a marker, is treated as an image reference.
            if (Text.Length > 3 && Text[0] == TableImageChar && Text[1] != TableImageChar && Text[Text.Length - 1] == TableImageChar)
            {
                ImageSource bi = null;
                try
                {
                    // The characters between the markers must form an absolute URI, since
                    // Uri(string) rejects relative ones, and a path ending in / is not loaded. Any
                    // failure leaves bi null, and Draw then draws Text as a string, markers
                    // included.
                    string strPath = Text.Substring(1, Text.Length - 2);
                    if (strPath.EndsWith("/") == false)
                    {
                        bi = new BitmapImage(new Uri(strPath));
                    }
                }
                catch
                {
                    bi = null;
                }
                if (bi != null)
                {
                    dc.DrawImage(bi, rect);
                    return;
                }
            }

            // draw string
            FormattedText ft = Font.GetFormattedText(Text);
            // Lowercase horizontal codes wrap the text at the cell width; uppercase ones leave
            // MaxTextWidth unset.
            switch (Align[0])
            {
                case 'c':
                case 'l':
                case 'r':
                    ft.MaxTextWidth = rect.Width;
                    break;
            }
            // Lowercase vertical codes cap the text at the cell height and truncate what does not
            // fit; uppercase codes are handled by the shrink-to-fit step below.
            switch (Align[1])
            {
                case 'b':
                case 'c':
                case 't':
                    ft.MaxTextHeight = rect.Height;
                    break;
            }

            // The background covers the whole cell, margins included, and is drawn before the
            // borders and text so that they appear on top.
            dc.DrawRectangle(Border.BackBrush, null, rect);
            Pen pen2 = Border.ForePen;
            // Border.Position names the sides to draw with the letters R, L, T and B; IndexOf is
            // case-sensitive, so lowercase letters draw no side.
            if (Border.Position.IndexOf('R') >= 0)
            {
                dc.DrawLine(pen2, rect.TopRight, rect.BottomRight);
            }
            if (Border.Position.IndexOf('L') >= 0)
            {
                dc.DrawLine(pen2, rect.TopLeft, rect.BottomLeft);
            }
            if (Border.Position.IndexOf('T') >= 0)
            {
                dc.DrawLine(pen2, rect.TopLeft, rect.TopRight);
            }
            if (Border.Position.IndexOf('B') >= 0)
            {
                dc.DrawLine(pen2, rect.BottomLeft, rect.BottomRight);
            }

            // x and y become the FormattedText origin. Uppercase horizontal codes set x to an
            // anchor (the left margin edge, the centre of the inner box, or the right margin edge)
            // together with a TextAlignment. Lowercase codes compute the left edge from the
            // measured ft.Width instead. An unrecognised letter leaves x at 0.
            double x = 0, y = 0;
            switch (Align[0])
            {
                case 'L':
                    x = rect.Left + Margin.LeftMargin;
                    ft.TextAlignment = TextAlignment.Left;
                    break;
                case 'l':
                    x = rect.Left + Margin.LeftMargin;
                    break;
                case 'C':
                    x = rect.Left + Margin.LeftMargin + (rect.Width - Margin.LeftMargin - Margin.RightMargin) / 2;
                    ft.TextAlignment = TextAlignment.Center;
                    break;
                case 'c':
                    // For example, rect.Left 10, width 100, margins 5 and 5 and text width 30 give
                    // x = 10 + 5 + (100 - 10 - 30) / 2 = 45.
                    x = rect.Left + Margin.LeftMargin + (rect.Width - Margin.LeftMargin - Margin.RightMargin - ft.Width) / 2;
                    break;
                case 'R':
                    x = rect.Left + rect.Width - Margin.RightMargin;
                    ft.TextAlignment = TextAlignment.Right;
                    break;
                case 'r':
                    x = rect.Left + rect.Width - Margin.RightMargin - ft.Width;
                    break;
            }
            // T and B place the text inside the top or bottom margin, and C centres it in the
            // inner box. A third character O instead centres the text on the top or bottom edge of
            // rect itself, ignoring the margin.
            switch (Align[1])
            {
                case 'T':
                case 't':
                    if (Align.Length == 3 && (Align[2] == 'O' || Align[2] == 'o'))
                    {
                        y = rect.Top - ft.Height / 2;
                    }
                    else
                    {
                        y = rect.Top + Margin.TopMargin;
                    }
                    break;
                case 'C':
                case 'c':
                    // For example, top 100, height 40, margins 2 and 2 and text height 12 give y =
                    // 100 + 2 + (40 - 4 - 12) / 2 = 114.
                    y = rect.Top + Margin.TopMargin + (rect.Height - Margin.TopMargin - Margin.BottomMargin - ft.Height) / 2;
                    break;
                case 'B':
                case 'b':
                    if (Align.Length == 3 && (Align[2] == 'O' || Align[2] == 'o'))
                    {
                        y = rect.Top + rect.Height - ft.Height / 2;
                    }
                    else
                    {
                        y = rect.Top + rect.Height - Margin.BottomMargin - ft.Height;
                    }
                    break;
            }

            // With any uppercase code, text is shrunk to fit instead of wrapped. The widest line
            // and the tallest single line, split on \n with \r trimmed, are measured against the
            // box inside the margins.
            if (Char.IsUpper(Align[0]) || Char.IsUpper(Align[1]))
            {
                double w = 0, h = 0;
                foreach (string s in Text.Split('\n'))
                {
                    FormattedText ft2 = Font.GetFormattedText(s.Trim('\r'));
                    if (w < ft2.Width)
                    {
                        w = ft2.Width;
                    }
                    if (h < ft2.Height)
                    {
                        h = ft2.Height;
                    }
                }

                double w2 = rect.Width - Margin.LeftMargin - Margin.RightMargin;
                double h2 = rect.Height - Margin.TopMargin - Margin.BottomMargin;
                // Only an overflowing axis is scaled, and the scaling is about the centre of the
                // inner box, so x and y are first moved so that the unscaled text is centred on
                // that point.
                if (w > w2 || h > h2)
                {
                    if (w > w2)
                    {
                        switch (Char.ToUpper(Align[0]))
                        {
                            case 'L':
                                // For example, with inner width w2 = 100 and widest line w = 125,
                                // x starts 12.5 left of the margin edge, and scaling by 0.8 about
                                // the centre brings it back to the edge.
                                x = rect.Left + Margin.LeftMargin + w2 / 2 - w / 2;
                                break;
                            case 'R':
                                // Right-aligned text ends at x, so x is placed w/2 to the right of
                                // the centre.
                                x = rect.Left + Margin.LeftMargin + w2 / 2 + w / 2;
                                break;
                        }
                    }
                    if (h > h2)
                    {
                        switch (Char.ToUpper(Align[1]))
                        {
                            case 'T':
                                y = rect.Top + Margin.TopMargin + h2 / 2 - h / 2;
                                break;
                            case 'B':
                                // y is the top edge here too, so after scaling the text fills the
                                // box from top to bottom.
                                y = rect.Top + Margin.TopMargin + h2 / 2 - h / 2;
                                break;
                        }
                    }
                    // Each overflowing axis gets a factor below 1; the other axis keeps 1.
                    double sx = (w > w2) ? w2 / w : 1;
                    double sy = (h > h2) ? h2 / h : 1;
                    dc.PushTransform(new ScaleTransform(sx, sy, rect.Left + Margin.LeftMargin + w2 / 2, rect.Top + Margin.TopMargin + h2 / 2));
                    dc.DrawText(ft, new Point(x, y));
                    dc.Pop();
                }
                else
                {
                    // The text fits inside the margin box, so it is drawn at its aligned position
                    // without scaling.
                    dc.DrawText(ft, new Point(x, y));
                }
            }
            else
            {
                dc.DrawText(ft, new Point(x, y));
            }
        }
    }

    /// <summary>
    /// One entry of a character grid: a character or one of the control codes below, at a grid
    /// column and row, with integer scale factors.
    /// </summary>
    public class TableChar
    {
        public int Column;
        public int Row;
        public char Char;
        public int ScaleX;
        public int ScaleY;
        /// <summary>
        /// When set, Draw halves the horizontal scale of the character.
        /// </summary>
        public bool IsK2;
        /// <summary>
        /// Packed DotRepeate16 data: the high 16 bits give DotCount and the low 16 bits give
        /// DotPattern.
        /// </summary>
        public int Dot;
        /// <summary>
        /// Control codes that TableText.Draw renders as lines and dot columns instead of glyphs.
        /// </summary>
        public const char HorizLineOn = (char)0x01;
        public const char VerticalLine = (char)0x02;
        public const char HorizLineOff = (char)0x03;
        public const char DotRepeate16 = (char)0x04;
        
        public TableChar()
        {
            IsK2 = false;
            ScaleX = 1;
            ScaleY = 1;
        }
        public int DotCount
        {
            get
            {
                // For example, Dot = 0x00030005 gives 3.
                return Dot >> 16;
            }
        }
        public int DotPattern
        {
            get
            {
                return Dot & 0xffff;
            }
        }
        /// <summary>
        /// True when the character is drawn at any scale other than plain 1 by 1.
        /// </summary>
        public bool IsScaling
        {
            get
            {
                return (IsK2 || ScaleX != 1 || ScaleY != 1);
            }
        }
    }
    /// <summary>
    /// Grid contents of one TableText. ColCount and RowCount set how TableText.Draw divides the
    /// cell rectangle, so both must be set before drawing; zero gives non-finite cell sizes.
    /// </summary>
    public class TableCharArray : List<TableChar>
    {
        public int ColCount;
        public int RowCount;
        public int Page;
        public TableCharArray()
        {
            Page = 0;
        }
    }
}
