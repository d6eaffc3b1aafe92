/*
 * Page navigator that holds a zero-based current page across groups of pages, shows it as
 * "current/total" in a text box, and keeps one print flag per page in step with a check box.
 * Setting Pages works out where each group starts and how many pages there are in total, then
 * moves to the first page. Every page move, whether from the repeat buttons or typed into the text
 * box, ends in the private Value setter. That setter clamps the page, rewrites the text, raises
 * OnSelectedPageChangeEvent on a real change and loads that page's print flag into the check box.
 * The print flags are built on first read, grown with true entries and reset when the page count
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalleRix
{
    public delegate bool SelectedPageChangeEvent(Object sender, int nPage);

    /// <summary>
    /// PageSelect.xaml の相互作用ロジック
    /// </summary>
    public partial class PageSelect : UserControl
    {
        public SelectedPageChangeEvent OnSelectedPageChangeEvent;
        int m_nValue = -1;   //現在のページ番号
        private int[] m_nPagesIndex;   //各シートの先頭インデックス
        private int m_nPageCount;     //ページ数
        private int[] m_nPages;         //ページ毎のフィールドの数
        private bool[] m_bIsPrintout;   //印刷のあり＝true,印刷無し＝fals

        public Action<Object> OnUpdateView;

        public PageSelect()
        {
            InitializeComponent();
        }

        public void SetToolTips(string[] strToolTips)
        {
            // Only an array of exactly eight entries is applied. Null entries fall back to the
            // built-in text, except entries 1 and 6, which are assigned as given, and entry 3,
            // which leaves the check box tooltip as it was.
            if (strToolTips.Length == 8)
            {
                btnFirst.ToolTip     = strToolTips[0]??"最初のページ";
                btnPrevItem.ToolTip  = strToolTips[1];
                btnPrev.ToolTip      = strToolTips[2]??"前のページ";
                if (strToolTips[3] != null)
                {
                    chkIsPrintout.ToolTip = strToolTips[3];   //無かったら変更しない
                }
                txtPage.ToolTip      = strToolTips[4]??"現在のページ番号／総ページ数";
                btnNext.ToolTip      = strToolTips[5]??"次のページ";
                btnNextItem.ToolTip  = strToolTips[6];
                btnLast.ToolTip      = strToolTips[7]??"最後のページ";
            }
        }

        public int[] Pages
        {
            get { return m_nPages; }
            // Builds running start indices. For {3, 2, 4} the starts are {0, 3, 5} and the total
            // is 9. PageCount is set before Value so that the clamp in the Value setter uses the
            // new range.
            set
            {
                int i = 0;
                m_nPages = value;
                m_nPagesIndex = new int[m_nPages.Length];
                for (int k = 0; k < m_nPages.Length; k++) {
                    m_nPagesIndex[k] = i;
                    i += m_nPages[k];
                }
                PageCount = i;
                Value = 0;
            }
        }

        /// <summary>
        /// 印刷を行うページ
        /// </summary>
        public bool[] IsPrintout
        {
            get
            {
                if (m_bIsPrintout == null)
                {
                    m_bIsPrintout = new bool[m_nPageCount];
                    for (int i = 0; i < m_bIsPrintout.Length; i++)
                    {
                        m_bIsPrintout[i] = true;
                    }
                }
                else if (m_bIsPrintout.Length < m_nPageCount)
                {
                    bool[] tmp = m_bIsPrintout;
                    m_bIsPrintout = new bool[m_nPageCount];

                    for (int i = 0; i < tmp.Length; i++)
                    {
                        m_bIsPrintout[i] = tmp[i];
                    }
                    for (int i = tmp.Length; i < m_bIsPrintout.Length; i++)
                    {
                        m_bIsPrintout[i] = true;
                    }
                }
                return m_bIsPrintout;
            }
        }

        private int Maximum { get { return m_nPageCount - 1; } }
        private int Minimum { get { return 0; } }

        public int Value
        {
            get { return m_nValue; }
            private set
            {
                // With no pages, m_nValue keeps its old value. The Clear raises TextChanged, which
                // comes back here through the parse-failure path and stops at this same check.
                if (PageCount <= 0)
                {
                    txtPage.Clear();
                    return;
                }

                int v = value;
                if (v < Minimum) { v = Minimum; }
                else if (v > Maximum) { v = Maximum; }

                // m_nValue is stored before txtPage.Text is written because that write raises
                // txtPage_TextChanged, which parses the text and re-enters this setter. On
                // re-entry it finds the same page, takes the else branch and does not raise the
                // event a second time.
                if (v != m_nValue)
                {
                    m_nValue = v;
                    txtPage.Text = String.Format("{0:#,##0}/{1:#,##0}", m_nValue + 1, PageCount);

                    if (OnSelectedPageChangeEvent != null)
                    {
                        OnSelectedPageChangeEvent(this, m_nValue);
                    }
                }
                else
                {
                    // Typed text is still normalised here. For example, "99" with 9 pages already
                    // at the last page is clamped to index 8 and shown again as "9/9".
                    txtPage.Text = String.Format("{0:#,##0}/{1:#,##0}", m_nValue + 1, PageCount);
                }

                // Reading IsPrintout here also creates the flag array the first time a page is
                // shown.
                chkIsPrintout.IsChecked = this.IsPrintout[m_nValue];
            }
        }

        private int PageCount
        {
            get { return m_nPageCount; }
            set {
                // A null flag array is left null here; the IsPrintout getter builds it at the
                // right size on first read.
                m_nPageCount = value;

                // Resetting every flag to true means a new page layout discards earlier print
                // selections; the flags are made again for the new page count.
                if (m_bIsPrintout != null)
                {
                    m_bIsPrintout = new bool[m_nPageCount];
                    for (int i = 0; i < m_bIsPrintout.Length; i++)
                    {
                        m_bIsPrintout[i] = true;
                    }
                }
            }
        }

        public int PrintoutPageCount {
            get { 
                // Stays 0 until IsPrintout has been read once, because only that getter creates
                // the array.
                int nc = 0;
                if (m_bIsPrintout != null)
                {
                    for (int i = 0; i < m_bIsPrintout.Length; i++) {
                        nc += (m_bIsPrintout[i] ? 1 : 0);
                    }
                }
                return nc;
            }
        }

        private void txtPage_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            string[] tmp = txtPage.Text.Split('/');
            // Uses only the part before '/' and drops thousands separators, so "1,234/2,000" gives
            // page index 1233, which the setter then clamps.
            if (int.TryParse(tmp[0].Trim().Replace(",", ""), out value))
            {
                Value = value - 1;
            }
            else
            {
                // Forcing m_nValue below Minimum makes Minimum count as a change. The text is then
                // rewritten to "1/total" and the event is raised even if the page was already 0.
                m_nValue = Minimum - 1;
                Value = Minimum;
            }
        }

        private void repeatButton_Click(object sender, RoutedEventArgs e)
        {
            RepeatButton b = e.Source as RepeatButton;
            if (b != null)
            {
                if (m_nPages == null) return;

                if (btnFirst.Equals(b))
                {
                    Value = Minimum;
                }
                else if (btnPrevItem.Equals(b))
                {
                    // Jumps to the nearest group start before the current page. With starts {0, 3,
                    // 5}, page 4 goes to 3 and page 3 goes to 0; at page 0 nothing matches and the
                    // page stays.
                    for (int i = m_nPagesIndex.Length - 1; i >= 0; i--)
                    {
                        if (m_nPagesIndex[i] < Value)
                        {
                            Value = m_nPagesIndex[i];
                            break;
                        }
                    }
                }
                else if (btnPrev.Equals(b))
                {
                    // Steps past either end are clamped by the Value setter, so this stays at 0
                    // when already on page 0.
                    Value--;
                }
                else if (btnNext.Equals(b))
                {
                    Value++;
                }
                else if (btnNextItem.Equals(b))
                {
                    // Jumps to the first group start after the current page. With starts {0, 3,
                    // 5}, page 1 goes to 3; from page 5 onward no start is larger and the page
                    // stays.
                    for (int i = 0; i < m_nPagesIndex.Length; i++)
                    {
                        if (m_nPagesIndex[i] > Value)
                        {
                            Value = m_nPagesIndex[i];
                            break;
                        }
                    }
                }
                else if (btnLast.Equals(b))
                {
                    Value = Maximum;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// UI結合処理を行います。
        /// </summary>
        public void UpdateView(object sender)
        {
        }

        private void chkIsPrintout_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (Value >= 0)
            {
                // A null check state counts as false. When the Value setter loads a flag into the
                // check box, this handler runs and writes the same flag back.
                IsPrintout[Value] = chkIsPrintout.IsChecked ?? false;
            }
        }
    }
}
