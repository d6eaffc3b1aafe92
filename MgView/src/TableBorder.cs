/*
 * Holds a border's settings as strings and turns them into WPF pens and brushes on demand, parsing
 * colours through TableBrush.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MgView
{
    public class TableBorder
    {
        public string Name;
        public string Position;
        public string LineStyle;
        public double LineWidth;
        public string ForeColor;
        public string BackColor;
        /// <summary>
        /// The parameters come in a different order from the fields, with both colours before the
        /// line style.
        /// </summary>
        public void SetBorder(string strName, string strPosition, string strForeColor, string strBackColor, String strLineStyle, double nLineWidth)
        {
            Name = strName;
            Position = strPosition;
            LineStyle = strLineStyle;
            LineWidth = nLineWidth;
            ForeColor = strForeColor;
            BackColor = strBackColor;
        }

        public Pen ForePen
        {
            get
            {
                // A new pen is built on each read; a LineStyle other than the five names keeps the
                // pen's default dash style.
                Pen rtn = new Pen(ForeBrush, LineWidth);
                switch (LineStyle)
                {
                    case "Solid":
                        rtn.DashStyle = DashStyles.Solid;
                        break;
                    case "Dash":
                        rtn.DashStyle = DashStyles.Dash;
                        break;
                    case "Dot":
                        rtn.DashStyle = DashStyles.Dot;
                        break;
                    case "DashDot":
                        rtn.DashStyle = DashStyles.DashDot;
                        break;
                    case "DashDotDot":
                        rtn.DashStyle = DashStyles.DashDotDot;
                        break;
                }
                return rtn;
            }
        }
        public Brush ForeBrush
        {
            get
            {
                // Parsed again on every read, so colour text that TableBrush cannot read makes
                // this getter throw.
                return new TableBrush(ForeColor).GetBrush;
            }
        }
        public Brush BackBrush
        {
            get
            {
                return new TableBrush(BackColor).GetBrush;
            }
        }
    }

    /// <summary>
    /// Border definitions keyed by string and sorted by key.
    /// </summary>
    public class TableBorderCollection : SortedDictionary<string, TableBorder>
    {
    }
}
