/*
 * Turns a list of parsed PL201N print commands into pages of positioned TableChar entries, keyed
 * by page number. The constructor walks the commands once. It keeps a cursor (page, column, row)
 * together with the current scale, spacing and line-height settings. Movement commands update the
 * cursor, while print and line commands call SetChar, which records an entry at the cursor in the
 * current page's TableCharArray and creates that array on first use. CalcPages must run afterwards
 * to give every page one shared width and height and to build Description from the first page.
 */
using MgView;
using MgCommon;
using System.Collections.Generic;
using System;

namespace Garmerel.AvxPrint
{
  /// <summary>
  /// Keys are page numbers, so the sorted order makes Values[0] in CalcPages the lowest-numbered
  /// page.
  /// </summary>
  public class PL201Pages : SortedList<int, TableCharArray>
  {
    private int m_nPage = 0;
    private int m_nColumn = 0;
    private int m_nRowOrgn;
    /// <summary>
    /// Row cursor that wraps: assigning 1560 or more stores 0 and advances m_nPage, and the
    /// overflow is discarded. Example: row 1540 plus a line feed of 20 gives 1560, which becomes
    /// row 0 of the next page.
    /// </summary>
    private int m_nRow {
      get
      {
        return m_nRowOrgn;
      }
      set
      {
        if (value >= 1560)
        {
          m_nRowOrgn = 0;
          m_nPage++;
        }
        else
        {
          m_nRowOrgn = value;
        }
      }
    }

    /// <summary>
    /// Row step for each LF, multiplied by m_nHb; ESC_A resets it to 20, ESC_T sets it directly and
    /// FS_h derives it.
    /// </summary>
    private int m_nKaigyoHeight;
    private int m_nWa = 16;
    private int m_nWk = 32;
    private int m_nWk2 = 32;
    private int m_nDotSpace1;
    private int m_nDotSpace2;
    /// <summary>
    /// Every column advance from print commands is multiplied by m_nWb and every line feed by
    /// m_nHb; SetChar copies both into each entry.
    /// </summary>
    private int m_nWb = 1;
    private int m_nHb = 1;
    /// <summary>
    /// Base value from which FS_A to FS_G derive m_nWk; FS_d160 and FS_d240 switch it between 160
    /// and 240.
    /// </summary>
    private int m_nWkijyun = 160;
    /// <summary>
    /// Set by ESC__1 and ESC__2 and passed with horizontal line markers; in SetChar, 1 moves the
    /// mark down one scaled line.
    /// </summary>
    private int m_nOu = 0;
    /// <summary>
    /// Added to every recorded row without moving the cursor; FS_t sets it.
    /// </summary>
    private int m_nRowOffset = 0;

    public int ColCount;
    public int RowCount;
    /// <summary>
    /// When false (after FS_d240), CalcPages may raise the page extents to fixed minimums.
    /// </summary>
    public bool Is201EMode;
    public string Description = "";

    private const double m_cnPageHeight = 13; // [mm] 

    /// <summary>
    /// These resets override the field initializers, so for example m_nWk starts at 24 here rather
    /// than 32.
    /// </summary>
    public PL201Pages(List<PL201N> pln)
    {
      m_nPage = 0;
      m_nColumn = 0;
      m_nRow = 0;
      m_nKaigyoHeight = 20;
      m_nWa = 16;
      m_nWk = 24;
      m_nWk2 = 24;
      m_nDotSpace1 = 0;
      m_nDotSpace2 = 0;
      m_nWb = 1;
      m_nHb = 1;
      m_nWkijyun = 160;
      m_nOu = 0;
      m_nRowOffset = 0;
      foreach (var pn in pln)
      {
        switch (pn.Code)
        {
          // ESC_00 to ESC_08 advance the column by 0 to 8 units, times the width scale.
          case EPL201.ESC_00:
            m_nColumn += 0;
            break;
          case EPL201.ESC_01:
            m_nColumn += m_nWb * 1;
            break;
          case EPL201.ESC_02:
            m_nColumn += m_nWb * 2;
            break;
          case EPL201.ESC_03:
            m_nColumn += m_nWb * 3;
            break;
          case EPL201.ESC_04:
            m_nColumn += m_nWb * 4;
            break;
          case EPL201.ESC_05:
            m_nColumn += m_nWb * 5;
            break;
          case EPL201.ESC_06:
            m_nColumn += m_nWb * 6;
            break;
          case EPL201.ESC_07:
            m_nColumn += m_nWb * 7;
            break;
          case EPL201.ESC_08:
            m_nColumn += m_nWb * 8;
            break;
          case EPL201.ESC_A:
            m_nKaigyoHeight = 20;
            break;
          case EPL201.ESC_T:
            m_nKaigyoHeight = (int)pn.d;
            break;
          case EPL201.ESC_e:
            // Both scales come from one number: the tens digit sets m_nHb and the units digit sets
            // m_nWb, so 21 gives height 2 and width 1.
            m_nHb = pn.d.Value / 10;
            m_nWb = pn.d.Value % 10;
            break;
          case EPL201.CR:
            m_nColumn = 0;
            break;
          case EPL201.LF:
            // Passing the row limit triggers the page wrap in the m_nRow setter.
            m_nRow += m_nKaigyoHeight * m_nHb;
            break;
          case EPL201.FF:
            m_nColumn = 0;
            m_nRow = 0;
            // The row reset through the setter does not wrap, so the page advances only through
            // this increment.
            m_nPage++;
            break;
          case EPL201.US:
            // US with 66 is skipped; any other value feeds that many scaled lines at once.
            if (pn.d != 66)
            {
              m_nRow += m_nKaigyoHeight * m_nHb * (int)pn.d;
            }
            break;
          // The character is recorded after the leading pad. The cursor then advances by m_nWa and
          // the trailing pad, with all amounts scaled by m_nWb.
          case EPL201.PrintA:
            m_nColumn += m_nDotSpace1 * m_nWb;
            SetChar(pn);
            m_nColumn += m_nWa * m_nWb;
            m_nColumn += m_nDotSpace2 * m_nWb;
            break;
          case EPL201.PrintK:
            m_nColumn += m_nDotSpace1 * m_nWb;
            SetChar(pn);
            // With no dot spacing in effect, PrintK advances by m_nWk2 (set by FS_p); otherwise it
            // advances by m_nWk.
            if (m_nDotSpace1 == 0 && m_nDotSpace2 == 0)
            {
              m_nColumn += m_nWk2 * m_nWb;
            }
            else
            {
              m_nColumn += m_nWk * m_nWb;
            }
            m_nColumn += m_nDotSpace2 * m_nWb;
            break;
          case EPL201.PrintH:
            // PrintH uses PrintK's amounts halved after scaling with integer division, so an
            // advance of 24 at width 1 becomes 12 and odd totals lose a unit.
            m_nColumn += (m_nDotSpace1 * m_nWb) / 2;
            SetChar(pn);
            if (m_nDotSpace1 == 0 && m_nDotSpace2 == 0)
            {
              m_nColumn += (m_nWk2 * m_nWb) / 2;
            }
            else
            {
              m_nColumn += (m_nWk * m_nWb) / 2;
            }
            m_nColumn += (m_nDotSpace2 * m_nWb) / 2;
            break;
          case EPL201.FS_m:
            // Expects four numbers split on '/', ',' or '.', read as the ratios h1/h2 and w1/w2;
            // "2/1,1/1" gives m_nHb 2 and m_nWb 1. If any part fails to parse, both scales stay
            // unchanged.
            var ss = pn.s.Split(new char[] { '/', ',', '.' });
            if (ss.Length < 4)
            {
              break;
            }
            int h1, h2, w1, w2;
            if (
              int.TryParse(ss[0], out h1) &&
              int.TryParse(ss[1], out h2) &&
              int.TryParse(ss[2], out w1) &&
              int.TryParse(ss[3], out w2)
            )
            {
              m_nHb = h1 / (h2);
              m_nWb = w1 / (w2);
            }
            break;
          case EPL201.FS_w:
            // TryParse writes straight into the field, so a part that does not parse sets that
            // spacing to 0.
            var ss2 = pn.s.Split(new char[] { ',', '.' });
            if (ss2.Length < 2)
            {
              break;
            }
            int.TryParse(ss2[0], out m_nDotSpace1);
            int.TryParse(ss2[1], out m_nDotSpace2);
            break;
          // These choose the base and m_nWa but leave m_nWk as it is until the next FS_A to FS_G
          // or FS_04S.
          case EPL201.FS_d160:
            m_nWkijyun = 160;
            m_nWa = 16;
            Is201EMode = true;
            break;
          case EPL201.FS_d240:
            m_nWkijyun = 240;
            m_nWa = 18;
            Is201EMode = false;
            break;
          case EPL201.FS_h:
            var ss3 = pn.s.Split(new char[] { '/', '.' });
            int h;
            int bh;
            if (ss3.Length < 2)
            {
              break;
            }
            if (
              int.TryParse(ss3[0], out h) &&
              int.TryParse(ss3[1], out bh)
            )
            {
              // Example: "3/180" gives 3 * 120 / 180 = 2; integer division truncates.
              m_nKaigyoHeight = h * 120 / bh;
            }
            break;
          // ESC_X, FS_3B and ESC_Y record markers at the cursor without moving it; the horizontal
          // markers carry m_nOu so SetChar can pick their row.
          case EPL201.ESC_X:
            {
              PL201N pn2 = new PL201N();
              pn2.Code = EPL201.PrintA;
              pn2.c = TableChar.HorizLineOn;
              pn2.d = m_nOu;
              SetChar(pn2);
            }
          break;
          case EPL201.FS_3B:
            {
              PL201N pn2 = new PL201N();
              pn2.Code = EPL201.PrintA;
              pn2.c = TableChar.VerticalLine;
              SetChar(pn2);
            }
            break;
          case EPL201.ESC_Y:
            {
              PL201N pn2 = new PL201N();
              pn2.Code = EPL201.PrintA;
              pn2.c = TableChar.HorizLineOff;
              pn2.d = m_nOu;
              SetChar(pn2);
            }
            break;
          case EPL201.ESC__1:
          case EPL201.ESC__2:
            m_nOu = (int)pn.d;
            break;
          // Only a first number of 2 changes m_nWk2; "2,16/120" gives 16 * 180 / 120 = 24.
          case EPL201.FS_p:
            var ss1 = pn.s.Split(new char[] { ',', '/', '.' });
            if (ss1.Length < 3)
            {
              break;
            }
            int ss1_1;
            int ss1_2;
            int ss1_3;
            if (
              int.TryParse(ss1[0], out ss1_1) &&
              int.TryParse(ss1[1], out ss1_2) &&
              int.TryParse(ss1[2], out ss1_3) &&
              (ss1_1 == 2)
            )
            {
              m_nWk2 = ss1_2 * 180 / ss1_3;
            }
            break;
          // 105 or 108 sets m_nWk to 24 and 70 or 72 sets it to 16; any other number leaves m_nWk
          // unchanged.
          case EPL201.FS_04S:
            int nWk;
            if (!int.TryParse(pn.s, out nWk))
            {
              break;
            }
            if ((nWk == 105) || (nWk == 108))
            {
              m_nWk = 24;
            }
            else
            {
              if ((nWk == 70) || (nWk == 72))
              {
                m_nWk = 16;       
              }
              else
              {
                break;
              }
            }
            break;
          case EPL201.FS_07S1:
            int nWa;
            if (!int.TryParse(pn.s.Substring(1), out nWa))
            {
              break;
            }
            break;
          case EPL201.FS_A:
            // With base 160, FS_A gives 24, FS_B 32, FS_C and FS_G 26, FS_D 21 and FS_F 16, each
            // by integer division.
            m_nWk = m_nWkijyun * 3 / 20;
            break;
          case EPL201.FS_B:
            m_nWk = m_nWkijyun * 1 / 5;
            break;
          case EPL201.FS_C:
            m_nWk = m_nWkijyun * 1 / 6;
            break;
          case EPL201.FS_D:
            m_nWk = m_nWkijyun * 2 / 15;
            break;
          case EPL201.FS_F:
            m_nWk = m_nWkijyun * 1 / 10;
            break;
          case EPL201.FS_G:
            m_nWk = m_nWkijyun * 1 / 6;
            break;
          case EPL201.ESC_W:
            {
              PL201N pn2 = new PL201N();
              pn2.Code = EPL201.PrintA;
              pn2.c = TableChar.DotRepeate16;
              // Shifts pn.d left 16 bits and ORs in pn.h; SetChar stores the result in Dot. The
              // column then moves by pn.d, unscaled by m_nWb.
              pn2.d = pn.d << 16 | pn.h;
              SetChar(pn2);
            }
            m_nColumn += pn.d.Value;
            break;
          case EPL201.ESC_F:
            // ESC_F moves the column by the raw amount, without scaling.
            m_nColumn += pn.d.Value;
            break;
          case EPL201.FS_t:
            m_nRowOffset = pn.d.Value;
            break;
          case EPL201.FS_b:
            {
              // Accepts only the four comma fields A,0,n,024. and sets the column absolutely to n
              // * 160 / 240, so 300 becomes column 200.
              var ss5 = pn.s.Split(new char[] { ',' });
              if (ss5.Length != 4)
              {
                break;
              }
              if (
                ss5[0] != "A" ||
                ss5[1] != "0" ||
                ss5[3] != "024."
              )
              {
                break;
              }
              int ss5_3;
              if (
                int.TryParse(ss5[2], out ss5_3)
              )
              {
                m_nColumn = ss5_3 * 160 / 240;
              }
            }
            break;
          // These codes are recognised but change no state.
          case EPL201.End:
            break;
          case EPL201.EM:
            break;
          case EPL201.FS_0:
            break;
          case EPL201.FS_f:
            break;
          case EPL201.ESC_H:
            break;
          case EPL201.ESC_c_1:
            break;
          case EPL201.ESC_K:
            break;
          case EPL201.ESC_M:
            break;
          case EPL201.FS_02V:
            break;
          case EPL201.FS_04L:
            break;
          case EPL201.FS_06M:
            break;
          default:
            break;
        }
      }
    }
    
    /// <summary>
    /// Records one entry at the cursor on page m_nPage, so any wrap done by the row setter has
    /// already taken effect. Entries whose pn.c text trims to empty are dropped and never reach a
    /// page.
    /// </summary>
    public void SetChar(PL201N pn)
    {
      if (!ContainsKey(m_nPage))
      {
        base.Add(m_nPage, new TableCharArray());
      }
      if (pn.c.Value.ToString().Trim().Length > 0)
      {
        TableChar tc = new TableChar();
        tc.Char = pn.c.Value;
        tc.Column = m_nColumn;
        if (tc.Char != TableChar.DotRepeate16)
        {
          int nKaigyoHeight = 0;
          // For horizontal line markers, a value of 1 places the mark one scaled line below the
          // cursor row; any other value keeps it on the row.
          if (tc.Char == TableChar.HorizLineOn || tc.Char == TableChar.HorizLineOff)
          {
            if (pn.d == 1)
            {
              nKaigyoHeight = (m_nKaigyoHeight * m_nHb);
            }
            else if (pn.d == 2)
            {
              nKaigyoHeight = 0;
            }
          }
          tc.Row = m_nRow + m_nRowOffset + nKaigyoHeight;
        }
        else
        {
          // Dot-repeat entries skip that shift and keep the packed value in Dot.
          tc.Row = m_nRow + m_nRowOffset;
          tc.Dot = pn.d.Value;
        }
        tc.IsK2 = (pn.Code == EPL201.PrintH);
        tc.ScaleX = m_nWb;
        tc.ScaleY = m_nHb;
        this[m_nPage].Add(tc);
      }
    }

    /// <summary>
    /// Finds the largest row and column over all pages so every page gets one shared extent. It
    /// reads the filled pages and overwrites Description, so it must run after construction.
    /// </summary>
    public void CalcPages()
    {
      int c = 0;
      int r = 0;
      foreach (var value in this.Values)
      {
        for (int j = 0; j < value.Count; j++)
        {
          var tc = value[j];
          if (r < tc.Row)
          {
            r = tc.Row;
          }
          if (c < tc.Column)
          {
            c = tc.Column;
          }
          // Dot-repeat entries extend the width to their starting column plus DotCount.
          if (tc.Char == TableChar.DotRepeate16)
          {
            var w = tc.DotCount;
            if (c < tc.Column + w)
            {
              c = tc.Column + w;
            }
          }
        }
      }
      // When the settings ask for it, and only outside 201E mode, extents are raised to at least
      // 2100 columns and 1100 rows; larger content keeps its size.
      if (!Is201EMode)
      {
        if (c < 210 * 10 &&
          Variable.Default.IsHorizontalAdjustment)
        {
          c = 210 * 10;
        }
        if (r < 110 * 10 && 
          Variable.Default.IsVerticalAdjustment)
        {
          r = 110 * 10;
        }
      }
      foreach (var value in this.Values)
      {
        value.ColCount = c;
        value.RowCount = r;
      }
      Description = "";
      // Scans the first page's entries in insertion order. A nonprinting entry seen before any
      // text resets the chosen row, so the next entry picks the row. Printable characters are
      // collected until an entry on another row appears.
      if (Values.Count > 0)
      {
        int nCenterRowY = -1;
        string s = "";
        foreach (var tc in this.Values[0])
        {
          if (nCenterRowY == -1)
          {
            nCenterRowY = tc.Row;
          }
          if (nCenterRowY != tc.Row)
          {
            break;
          }
          if (tc.Char > ' ')
          {
            s += tc.Char.ToString();
          }
          else
          {
            if (s.Length == 0)
            {
              nCenterRowY = -1;
            }
          }
        }
        // 前後の空白を消去し、中間の空白を１つにあわせる。
        s = s.Trim();
        while (s.IndexOf("  ") > 0)
        {
          s = s.Replace("  ", " ");
        }
        Description = s;
      }
    }

    // 印字可能かどうか
    public bool IsPrintable
    {
      get
      {
        // Returns true at the first entry whose Char is nonzero; with no pages or only zero
        // entries it returns false.
        foreach (var values in this)
        {
          for (int j = 0; j < values.Value.Count; j++)
          {
            if (values.Value[j].Char != 0)
            {
              return true;
            }
          }
        }
        return false;
      }
    }
  }
}
