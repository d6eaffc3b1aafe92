/*
 * Builds a tree of named tables, plus named fonts, borders and margins, from command-style calls,
 * and then draws that tree through WPF. Every call enters DrawTable, whose first argument selects
 * a command; a lone DrawingContext draws the whole tree instead, and a lone PathGeometry adds a
 * path to the current table. The define_ and current_ commands set shared "current" state (table,
 * font, border, margin, alignment). The content commands table_text, table_image, table_column,
 * table_row and draw_path read that state, so they only work after what they need has been defined
 * or selected. Dotted table names are resolved by walking child tables down from an unnamed root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using MgCommon;

namespace MgView
{
    /// <summary>
    /// Holds the state of one table script: the table tree, the named style collections, and the
    /// selections made by earlier commands.
    /// </summary>
    public class TableDefinition
    {
        /// <summary>
        /// Unnamed root of the tree. Every dotted name is resolved from here, and tables without a
        /// resolvable parent become its direct children.
        /// </summary>
        Table m_tblRoot = null;
        /// <summary>
        /// Named style collections. Redefining an existing name updates the stored object in place
        /// instead of adding a second entry.
        /// </summary>
        TableFontCollection m_tfc;
        TableBorderCollection m_tbc;
        TableMarginCollection m_tmc;

        /// <summary>
        /// Target of table_column, table_row, table_text, table_image and draw_path. It is replaced
        /// by each successful define_table and by current_table.
        /// </summary>
        Table CurrentTable;//Now Building Table
        TableFont CurrentFont;
        TableBorder CurrentBorder;
        TableMargin CurrentMargin;
        /// <summary>
        /// Alignment code given to every table_text and table_image until current_align changes it.
        /// </summary>
        string CurrentAlign;

        /// <summary>
        /// Everything but the alignment starts unselected, so text commands return false until a
        /// table, font, border and margin have each been defined or selected.
        /// </summary>
        public TableDefinition()
        {
            CurrentBorder = null;
            CurrentFont = null;
            CurrentMargin = null;
            CurrentTable = null;
            CurrentAlign = "CC";

            m_tblRoot = new Table();
            m_tfc = new TableFontCollection();
            m_tbc = new TableBorderCollection();
            m_tmc = new TableMarginCollection();
        }

        /// <summary>
        /// Walks the dotted path from the root, taking one step for each segment plus nParent more,
        /// so nParent -1 returns the parent. For "A.B.C" with -1 it resolves A, then B, and returns
        /// B. For a one-segment name with -1 no step is taken and null is returned. Once
        /// SearchChild yields null, the remaining segments are skipped and null is returned.
        /// </summary>
        Table SearchTable(string strTableName, int nParent = 0) {
            string[] strList = strTableName.Split('.');
            if (0 < strList.Length + nParent) {
                Table tbl = m_tblRoot;
                for (int i = 0; i < strList.Length + nParent; i++) {
                    if (tbl == null) break;
                    tbl = tbl.SearchChild(strList[i]);
                }
                return tbl;
            }
            return null;
        }

        /// <summary>
        /// Returns the last dotted segment, which is the name a new table is stored under in its
        /// parent; "A.B.C" gives "C".
        /// </summary>
        string LastChildTableName(string strTableName) {
            string[] strList = strTableName.Split('.');
            if (0 < strList.Length) {
                return strList[strList.Length - 1];
            }
            return "";
        }

        /// <summary>
        /// The context becomes a one-element argument list, which DrawTable routes to drawing the
        /// root table.
        /// </summary>
        public bool Draw(DrawingContext dc) {
            return DrawTable(dc);
        }

        /// <summary>
        /// Not Screen Client Position
        /// Table Position
        /// </summary>
        /// <param name="nColumn"></param>
        /// <param name="nRow"></param>
        /// <returns></returns>
        public Point? GetPosition(int nColumn, int nRow)
        {
            // Coordinates come from the current table's ColumnLeft and RowTop; null means no table
            // is current.
            if (CurrentTable != null) {
                Point p = new Point(
                    CurrentTable.ColumnLeft(nColumn),
                    CurrentTable.RowTop(nRow));
                return p;
            }
            return null;
        }

        /// <summary>
        /// Public entry for every command. An empty or null argument list returns false without
        /// touching any state.
        /// </summary>
        public bool DrawTable(params object[] args) {
            if (args == null || args.Length == 0) return false;
            return DrawTable(args.ToList());
        }

        /// <summary>
        /// These read the current font and table directly, so one must be selected. With none, the
        /// member access is made on null.
        /// </summary>
        public string CurrentFontName { get { return CurrentFont.FamilyName; } }
        public double CurrentFontSize { get { return CurrentFont.Size; } }
        public string CurrentTableFullName { get { return CurrentTable.FullName; } }

        bool DrawTable(IList args) {
            bool bResult = false;
            // A lone null argument is rejected before it could reach the command branch and be
            // turned into a string.
            if (args.Count == 1 && args[0] == null) {
                bResult = false;
            }
            else if(args.Count == 1 && args[0] is DrawingContext){
                // Drawing starts at the root, so every defined table is drawn, whichever table is
                // current.
                m_tblRoot.Draw(args[0] as DrawingContext);
                bResult = true;
            }
            else if (args.Count == 1 && args[0] is PathGeometry)
            {
                // The path gets the current border and a span from cell 0,0 across the current
                // column and row counts, so it covers the whole table; a missing list counts as
                // zero.
                if (CurrentTable != null && CurrentBorder != null)
                {
                    if(CurrentTable.Geometry == null)
                        CurrentTable.Geometry = new List<TableGeometry>();
                    // Without column and row lists the geometry gets the -1 marker and is drawn in
                    // page coordinates.
                    CurrentTable.AddGeometry(CurrentBorder, 0, 0, CurrentTable.Columns?.Count ?? 0, CurrentTable.Rows?.Count ?? 0, (args[0] as PathGeometry).ToString());
                }
                // True is returned even when no table or border was current and nothing was added.
                bResult = true;
            }
            else if (0 < args.Count) {
                // The command name is the first argument's text; any name not handled below throws
                // ApplicationException.
                string cmd = args[0].ToString();

                switch (cmd) {
                    case "define_table":
                        // Eight arguments: name, left, top, width, height, column count, row
                        // count. The name must be new and its parent must already exist; otherwise
                        // nothing changes and false is returned. All numbers are truncated to int.
                        if (args.Count == 8 &&
                            CMisc.IsString(args[1]) && CMisc.IsNumeric(args[2]) && CMisc.IsNumeric(args[3]) && CMisc.IsNumeric(args[4]) &&
                            CMisc.IsNumeric(args[5]) && CMisc.IsNumeric(args[6]) && CMisc.IsNumeric(args[7])) {
                            //define_table("TableData.Parent","Page1",0,0,50,100);
                            string strName = CMisc.StrValue(args[1]);
                            if (SearchTable(strName) == null)
                            {
                                Table tblParent = SearchTable(strName, -1);
                                if (tblParent != null)
                                {
                                    int nLeft = (int)CMisc.NumValue(args[2]);
                                    int nTop = (int)CMisc.NumValue(args[3]);
                                    int nWidth = (int)CMisc.NumValue(args[4]);
                                    int nHeight = (int)CMisc.NumValue(args[5]);
                                    int nColumn = (int)CMisc.NumValue(args[6]);
                                    int nRow = (int)CMisc.NumValue(args[7]);
                                    // The table is stored under its last segment only; its place
                                    // in the tree comes from the parent it is added to.
                                    strName = LastChildTableName(strName);
                                    CurrentTable = new Table(strName, tblParent, nLeft, nTop, nWidth, nHeight);
                                    // Both counts must be positive to get a grid. Each column and
                                    // row then gets weight 1, so 3 columns and 2 rows give {1,1,1}
                                    // and {1,1}. Otherwise the table gets no column or row lists
                                    // here.
                                    if (nColumn > 0 && nRow > 0)
                                    {
                                        double[] CList = new double[nColumn];
                                        // The loop body is empty; the assignment inside the
                                        // increment fills each slot with 1.
                                        for (int c = 0; c < nColumn; CList[c++] = 1) ;
                                        CurrentTable.DefineColumns(CList);

                                        double[] RList = new double[nRow];
                                        for (int r = 0; r < nRow; RList[r++] = 1) ;
                                        CurrentTable.DefineRows(RList);

                                    }
                                    bResult = true;
                                    // The new table also becomes current, ready for table_column,
                                    // table_row and text commands.
                                    tblParent.Add(strName, CurrentTable);
                                }
                            }
                        }
                        else if (args.Count == 6 &&
                            CMisc.IsString(args[1]) && CMisc.IsNumeric(args[2]) && CMisc.IsNumeric(args[3]) && CMisc.IsNumeric(args[4]) &&
                            CMisc.IsNumeric(args[5])) {

                            //define_table( "TableData.Parent.Line", 2,4,5,7 );
                            string strName = CMisc.StrValue(args[1]);
                            // Six arguments: name, left, top, width, height. An existing name is
                            // left alone and false is returned.
                            if (SearchTable(strName) == null)
                            {
                                // When the parent path resolves, the table is stored under its
                                // last segment with int-truncated numbers.
                                Table tblRoot = SearchTable(strName, -1);
                                if (tblRoot != null)
                                {
                                    int nLeft = (int)CMisc.NumValue(args[2]);
                                    int nTop = (int)CMisc.NumValue(args[3]);
                                    int nWidth = (int)CMisc.NumValue(args[4]);
                                    int nHeight = (int)CMisc.NumValue(args[5]);
                                    strName = LastChildTableName(strName);
                                    CurrentTable = new Table(strName, tblRoot, nLeft, nTop, nWidth, nHeight);
                                    tblRoot.Add(strName, CurrentTable);
                                    bResult = true;
                                }
                                else
                                {
                                    // When it does not, which holds for every one-segment name,
                                    // the table goes directly under the root, keeps the full name
                                    // as given and keeps fractional coordinates.
                                    double dLeft = CMisc.NumValue(args[2]);
                                    double dTop = CMisc.NumValue(args[3]);
                                    double dWidth = CMisc.NumValue(args[4]);
                                    double dHeight = CMisc.NumValue(args[5]);
                                    CurrentTable = new Table(strName, dLeft, dTop, dWidth, dHeight);
                                    m_tblRoot.Add(strName, CurrentTable);
                                    bResult = true;
                                }
                            }
                        }
                        else if (args.Count == 4 &&
                            CMisc.IsString(args[1]) && CMisc.IsNumeric(args[2]) && CMisc.IsNumeric(args[3])) {
                            //define_table("TableData.Parent.Page1@",100,50);
                            string strName = CMisc.StrValue(args[1]);
                            // Four arguments: name, width, height. The parent must exist and the
                            // name must be new.
                            Table tblParent = SearchTable(strName, -1);
                            if (tblParent != null && SearchTable(strName) == null)
                            {
                                int nWidth = (int)CMisc.NumValue(args[2]);
                                int nHeight = (int)CMisc.NumValue(args[3]);
                                // Left and top are fixed at 1 in this form.
                                int nLeft = 1;
                                int nTop = 1;
                                strName = LastChildTableName(strName);
                                CurrentTable = new Table(strName, tblParent, nLeft, nTop, nWidth, nHeight);
                                tblParent.Add(strName, CurrentTable);
                                bResult = true;
                            }
                        }
                        break;

					case "current_table":
						if(args.Count==2 && CMisc.IsString(args[1]))
						{
							// Unlike the other current_ commands, an unknown name is not rejected.
							// CurrentTable becomes null, true is returned, and later content
							// commands do nothing until another table is selected.
							CurrentTable = SearchTable(CMisc.StrValue(args[1]));
							bResult = true;
						}
						break;

					case "current_align":
						// Only codes accepted by TableText.IsAlign are stored; anything else keeps
						// the old alignment and returns false.
						if(args.Count==2 && CMisc.IsString(args[1]) && TableText.IsAlign(CMisc.StrValue(args[1])))
						{
							CurrentAlign = CMisc.StrValue(args[1]);
							bResult = true;
						}
						break;

					case "table_column":
						// Arguments: a start column, then widths written to consecutive columns.
						// Writing stops at the first non-numeric argument, and true is returned
						// even if nothing was written.
						if(3 <= args.Count && CMisc.IsNumeric(args[1]) && CurrentTable != null)
						{
							if(CurrentTable.Columns == null)
								CurrentTable.Columns = new List<double>();
							int nColumn = (int)CMisc.NumValue(args[1]);
							int i=2;
							while(i < args.Count && CMisc.IsNumeric(args[i]))
							{
								// The list is padded with weight 1 up to the written index, so on
								// an empty list table_column(2, 30, 40) gives {1, 1, 30, 40}. The
								// start index must not be negative.
								while(nColumn >= CurrentTable.Columns.Count)
								{
									CurrentTable.Columns.Add(1);
								}
								CurrentTable.Columns[nColumn] = CMisc.NumValue(args[i]);
								nColumn++;
								i++;
							}
							bResult = true;
						}
						break;

					case "table_row":
						// Same rules as table_column, applied to row heights: table_row(1, 20) on
						// an empty list gives {1, 20}.
						if(3 <= args.Count && CMisc.IsNumeric(args[1]) && CurrentTable != null)
						{
							if(CurrentTable.Rows == null)
								CurrentTable.Rows = new List<double>();
							int nRow = (int)CMisc.NumValue(args[1]);
							int i=2;
							while(i < args.Count && CMisc.IsNumeric(args[i]))
							{
								while(nRow >= CurrentTable.Rows.Count)
								{
									CurrentTable.Rows.Add(1);
								}
								CurrentTable.Rows[nRow] = CMisc.NumValue(args[i]);
								nRow++;
								i++;
							}
							bResult = true;
						}
						break;

                    case "define_font":
                        // Every define_font form adds the name if it is new, then rewrites that
                        // TableFont and makes it current. Redefining a name changes the one object
                        // already stored.
                        if (args.Count == 5 &&
                            CMisc.IsString(args[1]) && CMisc.IsString(args[2]) &&
                            CMisc.IsNumeric(args[3]) &&
                            CMisc.IsString(args[4]))
                        {
                            //define_font("Font1","MS ゴシック",11.5,"Red");
                            //define_font(Name, FontFamily, Size, Brush)
                            string strName = CMisc.StrValue(args[1]);
                            string strFamilyName = CMisc.StrValue(args[2]);
                            double nSize = CMisc.NumValue(args[3]);
                            string strBrush = CMisc.StrValue(args[4]);
                            
                            bResult = true;
							if(!m_tfc.ContainsKey(strName))
								m_tfc.Add(strName,new TableFont());
							CurrentFont = m_tfc[strName];
                            CurrentFont.SetFont(strName,strFamilyName,nSize,strBrush);
                        }
                        else if (args.Count == 6 &&
                            CMisc.IsString(args[1]) && CMisc.IsString(args[2]) &&
                            CMisc.IsNumeric(args[3]) && CMisc.IsNumeric(args[4]) &&
                            CMisc.IsString(args[5]))
                        {
                            //define_font("Font1","MS ゴシック",400,11.5,"Red");
                            //define_font(Name, FontFamily, Weight, Size, Brush)
                            string strName = CMisc.StrValue(args[1]);
                            string strFamilyName = CMisc.StrValue(args[2]);
                            // The weight is an OpenType weight; the five-argument form uses 400.
                            int nWeight = (int)CMisc.NumValue(args[3]);
                            double nSize = CMisc.NumValue(args[4]);
                            string strBrush = CMisc.StrValue(args[5]);

                            bResult = true;
                            if (!m_tfc.ContainsKey(strName))
                                m_tfc.Add(strName, new TableFont());
                            CurrentFont = m_tfc[strName];
                            CurrentFont.SetFont(strName, strFamilyName, nWeight, nSize, strBrush);
                        }
                        else if (args.Count == 6 &&
                            CMisc.IsString(args[1]) && args[2] is FontFamily &&
                            CMisc.IsNumeric(args[3]) &&
                            CMisc.IsNumeric(args[4]) &&
                            CMisc.IsString(args[5]))
                        {
                            //define_font("Font1",FontFamily, Size, Brush)
                            string strName = CMisc.StrValue(args[1]);
                            FontFamily ff = args[2] as FontFamily;
                            // When text is formatted, the index picks a typeface by its position
                            // in the family's GetTypefaces enumeration. An index past the end
                            // falls back to a fixed family.
                            int nIndex = (int)CMisc.NumValue(args[3]);
                            double nSize = CMisc.NumValue(args[4]);
                            string strBrush = CMisc.StrValue(args[5]);

                            bResult = true;
                            if (!m_tfc.ContainsKey(strName))
                                m_tfc.Add(strName, new TableFont());
                            CurrentFont = m_tfc[strName];
                            CurrentFont.SetFont(strName, ff, nIndex, nSize, strBrush);
                        }
                        else if (args.Count == 7 &&
                            CMisc.IsString(args[1]) && args[2] is FontFamily &&
                            CMisc.IsNumeric(args[3]) && CMisc.IsNumeric(args[4]) &&
                            CMisc.IsNumeric(args[5]) &&
                            CMisc.IsString(args[6]))
                        {
                            //define_font("Font1",FontFamily, Weight, Size, Brush)
                            string strName = CMisc.StrValue(args[1]);
                            FontFamily ff = args[2] as FontFamily;
                            int nIndex = (int)CMisc.NumValue(args[3]);
                            int nWeight = (int)CMisc.NumValue(args[4]);
                            double nSize = CMisc.NumValue(args[5]);
                            string strBrush = CMisc.StrValue(args[6]);

                            bResult = true;
                            if (!m_tfc.ContainsKey(strName))
                                m_tfc.Add(strName, new TableFont());
                            CurrentFont = m_tfc[strName];
                            CurrentFont.SetFont(strName, ff, nIndex, nWeight, nSize, strBrush);
                        }
                        break;

                    case "current_font":
                        // Only an existing name is selected; an unknown one keeps the current font
                        // and returns false.
                        if (args.Count == 2 && CMisc.IsString(args[1]) && 
                            m_tfc.ContainsKey(CMisc.StrValue(args[1])))
                        {
                            CurrentFont = m_tfc[CMisc.StrValue(args[1])];
                            bResult = true;
                        }
                        break;

                    case "define_border":
                        // Seven arguments: name, line style, line brush, background, foreground,
                        // line weight. Like fonts, a border is added if new, overwritten, and made
                        // current.
                        if (args.Count == 7 &&
                            CMisc.IsString(args[1]) && CMisc.IsString(args[2]) && CMisc.IsString(args[3]) &&
                            CMisc.IsString(args[4]) && CMisc.IsString(args[5]) &&
                            CMisc.IsNumeric(args[6]))
                        {
                            //LineStyle,LineBrush,Background,Foreground,
                            //define_border("Border2","Solid","Black","Yellow","Gray",2);
                            //define_border("Border1","Dash","Black","Yellow","Gray",2);
                            string strName = CMisc.StrValue(args[1]);
                            string strLineStyle = CMisc.StrValue(args[2]);
                            string strLineBrush = CMisc.StrValue(args[3]);
                            string strBackground = CMisc.StrValue(args[4]);
                            string strForeground = CMisc.StrValue(args[5]);
                            double nLineWeight = CMisc.NumValue(args[6]);
                            
                            bResult = true;
                            if (!m_tbc.ContainsKey(strName))
                                m_tbc.Add(strName, new TableBorder());
                            CurrentBorder = m_tbc[strName];
                            CurrentBorder.SetBorder(strName, strLineStyle,strLineBrush,strBackground,strForeground,nLineWeight);
                        }
                        else if (args.Count == 6 &&
                            CMisc.IsString(args[1]) && CMisc.IsString(args[2]) &&
                            CMisc.IsString(args[3]) &&
                            CMisc.IsString(args[4]) &&
                            CMisc.IsNumeric(args[5]))
                        {
                            //define_border("Border1","Dash","Black","Background","Buff",2);
                            string strName = CMisc.StrValue(args[1]);
                            string strLineStyle = CMisc.StrValue(args[2]);
                            string strLineBrush = CMisc.StrValue(args[3]);
                            // The six-argument form drops the background and uses Transparent.
                            string strBackground = "Transparent";
                            string strForeground = CMisc.StrValue(args[4]);
                            double nLineWeight = CMisc.NumValue(args[5]);

                            bResult = true;
                            if (!m_tbc.ContainsKey(strName))
                                m_tbc.Add(strName, new TableBorder());
                            CurrentBorder = m_tbc[strName];
                            CurrentBorder.SetBorder(strName, strLineStyle, strLineBrush,
                                strBackground, strForeground, nLineWeight);
                        }
                        else if (args.Count == 5 &&
                            CMisc.IsString(args[1]) && CMisc.IsString(args[2]) &&
                            CMisc.IsString(args[3]) &&
                            CMisc.IsNumeric(args[4]))
                        {
                            //Name,LineStyle,Backgound,LineWeight
                            //define_border("Border2","Solid","Background","Gray",2);

                            string strName = CMisc.StrValue(args[1]);
                            string strLineStyle = CMisc.StrValue(args[2]);
                            // The five-argument form also drops the line brush and uses Black.
                            string strLineBrush = "Black";
                            string strBackground = "Transparent";
                            string strForeground =CMisc.StrValue(args[3]);
                            double nLineWeight = CMisc.NumValue(args[4]);

                            bResult = true;
                            if (!m_tbc.ContainsKey(strName))
                                m_tbc.Add(strName, new TableBorder());
                            CurrentBorder = m_tbc[strName];
                            CurrentBorder.SetBorder(strName, strLineStyle,
                                 strLineBrush, strBackground, strForeground, nLineWeight);
                        }
                        break;

                    case "current_border":
                        // As with fonts, an unknown border or margin name keeps the current one in
                        // place and returns false.
                        if (args.Count == 2 && CMisc.IsString(args[1]) && 
                            m_tbc.ContainsKey(CMisc.StrValue(args[1])))
                        {
                            CurrentBorder = m_tbc[CMisc.StrValue(args[1])];
                            bResult = true;
                        }
                        break;

                    case "define_margin":
                        // Arguments: name, left, top, right, bottom. The margin is added if new,
                        // overwritten, and made current.
                        if (args.Count == 6 &&
                            CMisc.IsString(args[1]) && 
                            CMisc.IsNumeric(args[2]) && CMisc.IsNumeric(args[3]) &&
                            CMisc.IsNumeric(args[4]) && CMisc.IsNumeric(args[5]))
                        {
                            //define_margin("Margin1",left,top,right,bottom);
                            string strName = CMisc.StrValue(args[1]);
                            double nLeftMargin = CMisc.NumValue(args[2]);
                            double nTopMargin = CMisc.NumValue(args[3]);
                            double nRightMargin = CMisc.NumValue(args[4]);
                            double nBottomMargin = CMisc.NumValue(args[5]);
                            bResult = true;
                            if (!m_tmc.ContainsKey(strName))
                                m_tmc.Add(strName, new TableMargin());
                            CurrentMargin = m_tmc[strName];
                            CurrentMargin.SetMargin(strName, nLeftMargin, 
                                nTopMargin, nRightMargin, nBottomMargin);
                        }
                        break;

                    case "current_margin":
                        if (args.Count == 2 && CMisc.IsString(args[1]) && 
                            m_tmc.ContainsKey(CMisc.StrValue(args[1])))
                        {
                            CurrentMargin = m_tmc[CMisc.StrValue(args[1])];
                            bResult = true;
                        }
                        break;

                    case "table_image":
                    case "table_text":
                        // All four selections must exist; if any is missing, the command adds
                        // nothing and returns false.
                        if (CurrentTable != null && CurrentFont != null && CurrentBorder != null && CurrentMargin != null)
                        {
                            // table_image text is wrapped in TableText.TableImageChar at both
                            // ends; apart from that, the two commands share every rule.
                            bool bTableImage = cmd == "table_image";
                            // The text list is created before the arguments are checked, so a call
                            // that matches no form can leave it empty.
                            if (CurrentTable.Text == null)
                                CurrentTable.Text = new List<TableText>();
                            // The forms are tried in order. Column, row and one string fill a
                            // single cell with a 1-by-1 span.
                            if (args.Count == 4 &&
                                CMisc.IsNumeric(args[1]) && CMisc.IsNumeric(args[2]) && CMisc.IsString(args[3]) &&
                                TableText.IsAlign(CurrentAlign))
                            {
                                int nColumn = (int)CMisc.NumValue(args[1]);
                                int nRow = (int)CMisc.NumValue(args[2]);
                                int nWidth = 1;
                                int nHeight = 1;
                                string strText = CMisc.StrValue(args[3]);
                                if (bTableImage)
                                    strText = TableText.TableImageChar.ToString() + strText + TableText.TableImageChar.ToString();
                                bResult = true;
                                CurrentTable.AddText(CurrentFont, CurrentBorder, CurrentMargin, nColumn, nRow, nWidth, nHeight, CurrentAlign, strText);
                            }
                            else if (args.Count == 4 &&
                                CMisc.IsNumeric(args[1]) && CMisc.IsNumeric(args[2]) && args[3] is TableCharArray &&
                                TableText.IsAlign(CurrentAlign))
                            {
                                // A TableCharArray in place of the string is passed through
                                // unchanged, with no image wrapping even for table_image.
                                int nColumn = (int)CMisc.NumValue(args[1]);
                                int nRow = (int)CMisc.NumValue(args[2]);
                                int nWidth = 1;
                                int nHeight = 1;
                                bResult = true;
                                CurrentTable.AddText(CurrentFont, CurrentBorder, CurrentMargin, nColumn, nRow, nWidth, nHeight, CurrentAlign, args[3] as TableCharArray);
                            }
                            else if (args.Count == 6 &&
                                CMisc.IsNumeric(args[1]) && CMisc.IsNumeric(args[2]) && CMisc.IsNumeric(args[3]) && CMisc.IsNumeric(args[4]) &&
                                args[5] is TableCharArray &&
                                TableText.IsAlign(CurrentAlign))
                            {
                                // With four numbers, the third and fourth set the span in columns
                                // and rows.
                                int nColumn = (int)CMisc.NumValue(args[1]);
                                int nRow = (int)CMisc.NumValue(args[2]);
                                int nWidth = (int)CMisc.NumValue(args[3]);
                                int nHeight = (int)CMisc.NumValue(args[4]);
                                bResult = true;
                                CurrentTable.AddText(CurrentFont, CurrentBorder, CurrentMargin, nColumn, nRow, nWidth, nHeight, CurrentAlign, args[5] as TableCharArray);
                            }
                            else if (args.Count == 6 &&
                                CMisc.IsNumeric(args[1]) && CMisc.IsNumeric(args[2]) && CMisc.IsNumeric(args[3]) && CMisc.IsNumeric(args[4]) &&
                                CMisc.IsString(args[5]) &&
                                TableText.IsAlign(CurrentAlign))
                            {
                                int nColumn = (int)CMisc.NumValue(args[1]);
                                int nRow = (int)CMisc.NumValue(args[2]);
                                int nWidth = (int)CMisc.NumValue(args[3]);
                                int nHeight = (int)CMisc.NumValue(args[4]);
                                string strText = CMisc.StrValue(args[5]);
                                if (bTableImage)
                                    strText = TableText.TableImageChar.ToString() + strText + TableText.TableImageChar.ToString();
                                bResult = true;
                                CurrentTable.AddText(CurrentFont, CurrentBorder, CurrentMargin, nColumn, nRow, nWidth, nHeight, CurrentAlign, strText);
                            }
                            else if (4 <= args.Count &&
                                CMisc.IsNumeric(args[1]) && CMisc.IsNumeric(args[2]) &&
                                TableText.IsAlign(CurrentAlign))
                            {
                                // Any other call with a column and row places each later string in
                                // the next column of the same row: table_text(1, 0, "A", "B") puts
                                // A at 1,0 and B at 2,0.
                                int nColumn = (int)CMisc.NumValue(args[1]);
                                int nRow = (int)CMisc.NumValue(args[2]);

                                // Arguments that are not strings are skipped without moving the
                                // column. True is returned only once a string has been added.
                                for (int i = 3; i < args.Count; i++)
                                {
                                    if (CMisc.IsString(args[i]))
                                    {
                                        string strText = CMisc.StrValue(args[i]);
                                        bResult = true;
                                        if (bTableImage)
                                            strText = TableText.TableImageChar.ToString() + strText + TableText.TableImageChar.ToString();
                                        CurrentTable.AddText(CurrentFont, CurrentBorder, CurrentMargin, nColumn++, nRow, 1, 1, CurrentAlign, strText);
                                    }
                                }
                            }
                        }
                        break;
                    case "draw_path":
                        // The arguments are draw_path([col,row[,w,h]], path...). A position is
                        // taken only when at least one path follows it. Without a position, column
                        // and row stay -1.
                        // Without a current table nothing is added and false is returned.
                        if (1 < args.Count && CurrentTable != null)
                        {
                            if (CurrentTable.Geometry == null)
                                CurrentTable.Geometry = new List<TableGeometry>();
                            int nArg = 1;
                            int nColumn = -1;
                            int nRow = -1;
                            int nWidth = 1;
                            int nHeight = 1;

                            // Count greater than 3 makes sure a path follows the column and row,
                            // and greater than 5 does the same for width and height. So
                            // draw_path(1, 2, 3, 4, "P") adds one path at cell 1,2 spanning 3 by
                            // 4, while draw_path(1, 2, "P", "Q") adds two paths at 1,2 with a
                            // 1-by-1 span.
                            if (args.Count > 3 && CMisc.IsNumeric(args[1]) && CMisc.IsNumeric(args[2]))
                            {
                                nColumn = (int)CMisc.NumValue(args[1]);
                                nRow = (int)CMisc.NumValue(args[2]);
                                nArg += 2;
                                if (args.Count > 5 && CMisc.IsNumeric(args[3]) && CMisc.IsNumeric(args[4]))
                                {
                                    nWidth = (int)CMisc.NumValue(args[3]);
                                    nHeight = (int)CMisc.NumValue(args[4]);
                                    nArg += 2;
                                }
                            }

                            // Each remaining argument becomes one geometry through ToString, drawn
                            // with the current border, which this form does not require to be set.
                            for (; nArg < args.Count; nArg++)
                            {
                                CurrentTable.AddGeometry(CurrentBorder, nColumn, nRow, nWidth, nHeight, args[nArg].ToString());
                            }
                            bResult = true;
                        }
                        break;
                    default:
                        // Unknown commands throw rather than return false, so a misspelt command
                        // stops the caller.
                        throw new ApplicationException("Undefined Table function: " + cmd);
                }
            }
            return bResult;
        }
    }
}
