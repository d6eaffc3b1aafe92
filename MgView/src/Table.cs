/*
 * A tree of named tables, each child kept in its parent's dictionary sorted by name. A root has an
 * absolute Left, Top, Width and Height. A child covers a span of its parent's grid, whose Columns
 * and Rows hold relative weights, so its box is derived on every read by asking the parent,
 * recursively up to the root. Text and geometry items sit in cells of their own table's grid. Draw
 * walks the children in key order, painting each child's geometry, then its text, then its own
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MgView
{
    public class Table : SortedDictionary<string, Table>
    {
        public string Name;
        public Table Parent;
        public string FullName
        {
            get
            {
                // Dotted path of names from the root, e.g. "root.header.title"; the root adds its
                // name with no leading dot.
                return (Parent == null ? "" : Parent.FullName + ".") + Name;
            }
        }

        public List<TableText> Text;
        public List<TableGeometry> Geometry;
        public Table()
        {
            Text = new List<TableText>();
            Geometry = new List<TableGeometry>();
        }

        public void AddText(TableFont cFont, TableBorder cBorder, TableMargin cMargin, int nColumn, int nRow, int nColSpan, int nRowSpan, string strAlign, String strText)
        {
            // A cell must start inside the grid and its span must end at or before the last column
            // or row; with 3 columns, column 2 with span 2 needs 4 and throws.
            if (Columns != null && Rows != null
                && Columns.Count > nColumn && Columns.Count >= nColumn + nColSpan
                && Rows.Count > nRow && Rows.Count >= nRow + nRowSpan)
            {
                Text.Add(new TableText(cFont, cBorder, cMargin, nColumn, nRow, nColSpan, nRowSpan, strAlign, strText));
            }
            else
            {
                throw new Exception("AddText Error");
            }
        }

        public void AddText(TableFont cFont, TableBorder cBorder, TableMargin cMargin, int nColumn, int nRow, int nColSpan, int nRowSpan, string strAlign, TableCharArray tca)
        {
            if (Columns != null && Rows != null
                && Columns.Count > nColumn && Columns.Count >= nColumn + nColSpan
                && Rows.Count > nRow && Rows.Count >= nRow + nRowSpan)
            {
                Text.Add(new TableText(cFont, cBorder, cMargin, nColumn, nRow, nColSpan, nRowSpan, strAlign, tca));
            }
            else
            {
                throw new Exception("AddText Error");
            }
        }

        public void AddGeometry(TableBorder cBorder, int nColumn, int nRow, int nColSpan, int nRowSpan, string strPath)
        {
            if (Columns != null && Rows != null
                && Columns.Count > nColumn && Columns.Count >= nColumn + nColSpan
                && Rows.Count > nRow && Rows.Count >= nRow + nRowSpan)
            {
                Geometry.Add(new TableGeometry(cBorder, nColumn, nRow, nColSpan, nRowSpan, strPath));
            }
            else
            {
                // Out-of-range geometry is still kept, marked with -1, so Draw paints it with a
                // NaN rectangle instead of a cell.
                Geometry.Add(new TableGeometry(cBorder, -1, -1, -1, -1, strPath));
            }
        }

        double m_nLeft, m_nTop, m_nWidth, m_nHeight;
        public double Left
        {
            get
            {
                // A child's position and size come from the parent's grid and cannot be set; only
                // a root stores its own.
                return Parent == null ? m_nLeft : Parent.ColumnLeft(Column);
            }
            set
            {
                if (Parent == null)
                {
                    m_nLeft = value;
                }
                else
                {
                    throw new Exception("Left Error!");
                }
            }
        }
        public double Top
        {
            get
            {
                return Parent == null ? m_nTop : Parent.RowTop(Row);
            }
            set
            {
                if (Parent == null)
                {
                    m_nTop = value;
                }
                else
                {
                    throw new Exception("Top Error!");
                }
            }
        }
        public double Width
        {
            get
            {
                return Parent == null ? m_nWidth : Parent.ColumnWidth(Column, ColSpan);
            }
            set
            {
                if (Parent == null)
                {
                    m_nWidth = value;
                }
                else
                {
                    throw new Exception("Width Error!");
                }
            }
        }
        public double Height
        {
            get
            {
                return Parent == null ? m_nHeight : Parent.RowHeight(Row, RowSpan);
            }
            set
            {
                if (Parent == null)
                {
                    m_nHeight = value;
                }
                else
                {
                    throw new Exception("Height Error!");
                }
            }
        }

        public Rect TextRect(TableText txt)
        {
            return new Rect(ColumnLeft(txt.Column), RowTop(txt.Row), ColumnWidth(txt.Column, txt.ColSpan), RowHeight(txt.Row, txt.RowSpan));
        }
        public Rect GeometryRect(TableGeometry gm)
        {
            return new Rect(ColumnLeft(gm.Column), RowTop(gm.Row), ColumnWidth(gm.Column, gm.ColSpan), RowHeight(gm.Row, gm.RowSpan));
        }

        public double ColumnWidth(int nColumn, int nColSpan)
        {
            double rtn = 0;
            for (int i = 0; i < nColSpan; i++)
            {
                rtn += Columns[nColumn + i];
            }
            // Weights are scaled by their total: Columns {1, 2, 1} and Width 200 give column 1 a
            // width of 2 / 4 * 200 = 100. A total of zero yields NaN or infinity.
            return (rtn / Columns.Sum()) * Width;
        }
        public double RowHeight(int nRow, int nRowSpan)
        {
            double rtn = 0;
            for (int i = 0; i < nRowSpan; i++)
            {
                rtn += Rows[nRow + i];
            }
            return (rtn / Rows.Sum()) * Height;
        }
        public double ColumnLeft(int nColumn)
        {
            double rtn = 0;
            for (int i = 0; i < nColumn; i++)
            {
                rtn += Columns[i];
            }
            // The offset is the share of the weights before nColumn; with {1, 2, 1} and Width 200,
            // ColumnLeft(2) is Left + 3 / 4 * 200 = Left + 150.
            return Left + (rtn / Columns.Sum()) * Width;
        }
        public double RowTop(int nRow)
        {
            double rtn = 0;
            for (int i = 0; i < nRow; i++)
            {
                rtn += Rows[i];
            }
            return Top + (rtn / Rows.Sum()) * Height;
        }

        public Table(string strName, double nLeft, double nTop, double nWidth, double nHeight)
            : this()
        {
            // Parent is null here, so the property setters store these values instead of throwing.
            Name = strName;
            Parent = null;
            Left = nLeft;
            Top = nTop;
            Width = nWidth;
            Height = nHeight;
        }

        public void DefineColumns(double[] columns)
        {
            // Replaces any earlier definition; AddText and child tables throw, and AddGeometry
            // stores unplaced geometry, while Columns or Rows is still null.
            Columns = new List<double>();
            Columns.AddRange(columns);
        }

        public void DefineRows(double[] rows)
        {
            Rows = new List<double>();
            Rows.AddRange(rows);
        }

        public Table(string strName, Table tParent, int nColumn, int nRow, int nColSpan, int nRowSpan)
            : this()
        {
            // The child does not add itself to tParent; the caller must insert it under its name
            // for Draw and SearchChild to reach it.
            if (tParent.Columns != null && tParent.Rows != null
                && tParent.Columns.Count > nColumn && tParent.Columns.Count >= nColumn + nColSpan
                && tParent.Rows.Count > nRow && tParent.Rows.Count >= nRow + nRowSpan)
            {
                Name = strName;
                Parent = tParent;
                Column = nColumn;
                Row = nRow;
                ColSpan = nColSpan;
                RowSpan = nRowSpan;
            }
            else
            {
                throw new Exception("子テーブル定義エラー");
            }
        }

        public Table SearchChild(string strName)
        {
            // Gives null rather than throwing when no direct child has the name; deeper
            // descendants are not searched.
            return ContainsKey(strName) ? this[strName] : null;
        }

        public void Draw(DrawingContext dc)
        {
            // A table's own Text and Geometry are painted by its parent's Draw, so a root's own
            // items are never drawn; geometry comes before text, so text lies on top.
            foreach (var child in Values)
            {
                if (child.Geometry != null)
                {
                    foreach (var g in child.Geometry)
                    {
                        g.Draw(dc,
                            g.Column != -1 ?
                            child.GeometryRect(g) :
                            new Rect(Double.NaN, Double.NaN, Double.NaN, Double.NaN));
                    }
                }
                if (child.Text != null)
                {
                    foreach (var t in child.Text)
                    {
                        t.Draw(dc, child.TextRect(t));
                    }
                }
                child.Draw(dc);
            }
        }

        public int Column;
        public int Row;
        public int ColSpan;
        public int RowSpan;

        /// <summary>
        /// Relative weights, not sizes; only their ratios to the total matter.
        /// </summary>
        public List<double> Columns;
        public List<double> Rows;
    }
}
