/*
 * Holds a column's width and grid position for printing, and converts between millimetres and WPF
 * units of 1/96 inch.
 */
using System.Windows;
using System.Windows.Controls;

namespace MgView
{
    public class ScrollPrintViewColumn
    {
        public double ColumnWidth { get; set; }
        public int RowNo { get; set; }
        public int ColumnNo { get; set; }
        public int ColSpan { get; set; }
        public override string ToString()
        {
            return string.Format("{0} / {1} / {2} / {3}", ColumnWidth, RowNo, ColumnNo, ColSpan);
        }
    }

    public class ScrollPrintViewPrinting
    {
        public static double ToEm(double mm)
        {
            // One inch is 25.4 mm and 96 units, so 25.4 mm gives 96.
            return mm * 96.0 / 25.4;
        }

        public static double ToMm(double em)
        {
            return em * 25.4 / 96.0;
        }
    }
}
