/*
 * A page navigation control that keeps a zero-based current page, shows it as one-based
 * current/total text, and tracks for each page whether it is to be printed. Setting Pages sums
 * per-item page counts into PageCount and moves to page 0; Value clamps each request into range,
 * rewrites the text, raises OnSelectedPageChangeEvent only on a real change and syncs the print
 * check box. The buttons, typed text and check box all go through Value and IsPrintout, whose flag
 * array PageCount resets.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MgView
{
  /// <summary>
  /// PageSelector.xaml の相互作用ロジック
  /// </summary>
  public partial class PageSelector : UserControl
  {
    public SelectedPageChangeEvent OnSelectedPageChangeEvent;

    private int[] m_nPagesIndex = null;
    private int[] m_nPages = null;
    private int m_nPageCount = 0;
    private int m_nValue = -1;

    private bool[] m_bIsPrintout = null;
    public Action<Object> OnUpdateView;

    public PageSelector()
    {
      InitializeComponent();
    }
    public void SetToolTips(string[] strToolTips)
    {
      // Only an array of exactly eight entries is applied; a null entry keeps a built-in default
      // text, except the check box tooltip, which then stays as it was.
      if(strToolTips.Length==8)
      {
        btnFirst.ToolTip = strToolTips[0] != null ? strToolTips[0] : "最初のページ";
        btnPrev.ToolTip = strToolTips[2] != null ? strToolTips[2] : "前のページ";
        if(strToolTips[3]!=null) chkIsPrintout.ToolTip = strToolTips[3];
        txtPage.ToolTip = strToolTips[4] != null ? strToolTips[4] : "現在のページ番号／総ページ数";
        btnNext.ToolTip = strToolTips[5] != null ? strToolTips[5] : "次のページ";
        btnLast.ToolTip = strToolTips[7] != null ? strToolTips[7] : "最後のページ";
      }
    }
    /// <summary>
    /// 表示するページ
    /// </summary>
    public int[] Pages
    {
      set
      {
        m_nPages = value;
        int nPageCount = 0;
        // For Pages = {3, 2, 4} this gives m_nPagesIndex {0, 3, 5} and PageCount 9.
        m_nPagesIndex = new int[m_nPages.Length];
        for (int i = 0; i < m_nPages.Length; i++)
        {
          m_nPagesIndex[i] = nPageCount;
          nPageCount += m_nPages[i];
        }
        PageCount = nPageCount;

        Value = 0;
      }
      get
      {
        return m_nPages;
      }
    }
    /// <summary>
    /// 印刷するページ
    /// </summary>
    public bool[] IsPrintout
    {
      get
      {
        // Flags are created on first read, all true; if PageCount grew since, the array is
        // enlarged with old flags kept and new pages set to true. The stored array itself is
        // returned, so writes through it change the flags.
        if (m_bIsPrintout == null)
        {
          m_bIsPrintout = new bool[m_nPageCount];
          for (int n = 0; n < m_bIsPrintout.Length; n++)
            m_bIsPrintout[n] = true;
        }
        else if (m_bIsPrintout.Length < m_nPageCount)
        {
          bool[] tempbIsPrintout = m_bIsPrintout;
          m_bIsPrintout = new bool[m_nPageCount];
          for (int n = 0; n < tempbIsPrintout.Length; n++)
            m_bIsPrintout[n] = tempbIsPrintout[n];
          for (int n = tempbIsPrintout.Length; n < m_bIsPrintout.Length; n++)
            m_bIsPrintout[n] = true;
        }
        return m_bIsPrintout;
      }
    }
    private int Maximum { get { return m_nPageCount - 1; } }
    private int Minimum { get { return 0; } }
    /// <summary>
    /// 現在のページ
    /// </summary>
    public int Value
    {
      set
      {
        // With no pages the text is cleared and the current index stays as it was.
        if (PageCount <= 0)
        {
          txtPage.Clear();
          return;
        }
        int nPage = value;
        if (nPage < Minimum)
        {
          nPage = Minimum;
        }
        else if (nPage > Maximum)
        {
          nPage = Maximum;
        }
        // The text is rewritten in both branches, but the event fires only when the clamped page
        // differs, so Value++ on the last page raises nothing.
        if (nPage != m_nValue)
        {
          m_nValue = nPage;
          txtPage.Text = string.Format("{0:#,##0}/{1:#,##0}", m_nValue + 1, PageCount);
          if (OnSelectedPageChangeEvent != null) OnSelectedPageChangeEvent(this,m_nValue);
        }
        else
        {
          txtPage.Text = string.Format("{0:#,##0}/{1:#,##0}", m_nValue + 1, PageCount);
        }

        /* 印刷オプション */
        chkIsPrintout.IsChecked = IsPrintout[m_nValue];
      }
      get
      {
        return m_nValue;
      }
    }
    /// <summary>
    /// 表示ページ数を設定する
    /// </summary>
    public int PageCount
    {
      set
      {
        // Changing the count marks every page as printed again, with flags made for the new count.
        m_nPageCount = value;
        if (m_bIsPrintout != null)
        {
          m_bIsPrintout = new bool[m_nPageCount];
          for (int n = 0; n < m_bIsPrintout.Length; n++)
            m_bIsPrintout[n] = true;
        }
      }
      get
      {
        return m_nPageCount;
      }
    }
    public int PrintoutPageCount
    {
      get
      {
        int nPrintPage = 0;
        // Returns 0 until IsPrintout has been read once, since the flags are created lazily.
        if (m_bIsPrintout != null)
          for (int n = 0; n < m_bIsPrintout.Length; n++)
            nPrintPage += m_bIsPrintout[n] ? 1 : 0;
        return nPrintPage;
      }
    }
    /* Event Handler */
    private void txtPage_TextChanged(object sender, TextChangedEventArgs e)
    {
      int nPage;
      // Reads the part before the slash with separators removed, so 1,234/2,000 selects index
      // 1233.
      if (int.TryParse(txtPage.Text.Split('/')[0].Trim().Replace(",", ""), out nPage))
      {
        Value = nPage - 1;
        return;
      }
      // Putting m_nValue below the range makes the following Value = Minimum count as a change, so
      // the text is rewritten and the event fires even when page 0 was already current.
      m_nValue = Minimum - 1;
      Value = Minimum;
    }
    private void repeatButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Controls.Primitives.RepeatButton rb = e.Source as System.Windows.Controls.Primitives.RepeatButton;
      // Clicks do nothing until Pages has been set; Prev and Next rely on the Value setter to
      // clamp at the ends.
      if (rb != null && m_nPages != null)
      {
        if (btnFirst.Equals(rb))
        {
          Value = Minimum;
        }
        else if (btnPrev.Equals(rb))
        {
          Value--;
        }
        else if (btnNext.Equals(rb))
        {
          Value++;
        }
        else if (btnLast.Equals(rb))
        {
          Value = Maximum;
        }
        e.Handled = true;
      }
    }
    public void UpdateView(Object sender)
    { }
    /** Event Handlers **/
    private void chkIsPrintout_CheckedChanged(object sender, RoutedEventArgs e)
    {
      // Skipped while no page is selected and Value is still -1.
      if(Value>=0)
      {
        IsPrintout[Value] = chkIsPrintout.IsChecked == true;
      }
    }
  }
}
