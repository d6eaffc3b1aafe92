/*
 * Shows a set of AVX pages in the embedded viewer and prints them, laying out each page as a table
 * built from the current toolbar settings. SetAvxPrintToolBar must be called to connect the
 * toolbar's callbacks and load saved settings. Until the first OnRender sets m_b1stLoaded,
 * UpdateView and PaperSizeChanged do nothing. Assigning Pages either replaces the page set or, in
 * append mode, adds to it, and then refreshes the viewer. Settings are written back to
 * Variable.Default when the dispatcher shuts down.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using MgCommon;
using MgView;

namespace Garmerel.AvxPrint
{
  /// <summary>
  /// AVXデータをプリント出力するためのビュー
  /// </summary>
  public partial class UcAvxPrintView:UserControl
  {
    public UcAvxPrintToolBar m_avxPrintToolBar;
    private bool m_b1stLoaded=false;
    /// <summary>
    /// Same factor as the toolbar's, used to convert between the saved slider position and the
    /// toolbar's CharSize.
    /// </summary>
    private const double m_cnDefaultCharSizeStd = 0.24;

    /// <summary>
    /// 追記モード
    /// </summary>
    private bool m_bAppendMode;
    /// <summary>
    /// 追記モード(パネル個々に印刷するために使用する)
    /// </summary>
    public bool AppendMode
    {
      get { return m_bAppendMode; }
      set { m_bAppendMode = value; }
    }
    private PL201Pages m_pages;
    /// <summary>
    /// ページのプロパティ
    /// </summary>
    public PL201Pages Pages
    {
      get { return m_pages; }
      set
      {
        if (m_bAppendMode) // 追記モードなら
        {
          // In append mode the incoming pages get keys after the current largest key, e.g.
          // existing keys 0, 1 and 2 give the new pages 3 and 4.
          var inp = value;
          inp.CalcPages();
          if (m_pages != null)
          {
            // m_pagesの現在ページ順位
            int np = 0;
            foreach (int k in m_pages.Keys)
            {
              if (np < k)
                np = k;
            }
            foreach (var v in inp.Values)
            {
              m_pages.Add(++np, v);
            }
            // The merged set keeps the largest column and row counts of either input.
            m_pages.ColCount = Math.Max(m_pages.ColCount, inp.ColCount);
            m_pages.RowCount = Math.Max(m_pages.RowCount, inp.RowCount);
          }
          else
          {
            m_pages = inp;
          }
        }
        else
        {
          m_pages = value;
          m_pages.CalcPages();
        }
        UpdateView(false);
      }
    }
    private string m_strFileName = "";
    public UcAvxPrintView()
    {
      InitializeComponent();

      this.Dispatcher.ShutdownStarted += new EventHandler((o, e) =>
      {
        UpdateVariables(true);
      });

      // ページ選択時の処理
      ucMgViewer1.OnSelectedPageChangedEvent = new Func<object, int, bool>((o, np) =>
      {
        // Draws page np at the viewer's current page size, with the display-only template frame.
        ucMgViewer1.Draw((dc) =>
        {
          var tbl = CreatePage(np, ucMgViewer1.PageWidth, ucMgViewer1.PageHeight);
          if (tbl != null)
            tbl.Draw(dc);
        });
        return true;
      });
    }

    /// <summary>
    /// プロパティ値のupdate
    /// </summary>
    public void UpdateVariables(bool bUpdateVariables)
    {
      if (bUpdateVariables)
      {
        // The cast truncates the fractional part, e.g. CharSize 1.3 / 0.24 ≈ 5.42 is saved as 5.
        Variable.Default.CharSize = (int)(m_avxPrintToolBar.CharSize / m_cnDefaultCharSizeStd);
        Variable.Default.PaperMargin = m_avxPrintToolBar.PaperMargin;
        Variable.Default.IsPaperSizeA4 = m_avxPrintToolBar.IsPaperSizeA4;
        Variable.Default.FontFamilyName = m_avxPrintToolBar.FontFamilyName;
        // Scale is saved per control type because the property name gets the type name added. An
        // unset scale (null) keeps the saved one, which is read back as a double.
        if (ucMgViewer1.Scale.HasValue) Variable.Default[GetPropertyName("ScrollViewerScale")] = ucMgViewer1.Scale.Value;
        Variable.Default.TemplateImageKey = m_avxPrintToolBar.TemplateImageKey;
      }
      else
      {
        // Loading runs in the reverse direction: the saved slider position times 0.24 gives the
        // toolbar size.
        m_avxPrintToolBar.CharSize = Variable.Default.CharSize * m_cnDefaultCharSizeStd;
        m_avxPrintToolBar.PaperMargin = Variable.Default.PaperMargin;
        m_avxPrintToolBar.IsPaperSizeA4 = Variable.Default.IsPaperSizeA4;
        m_avxPrintToolBar.FontFamilyName = Variable.Default.FontFamilyName;
        ucMgViewer1.Scale = (double)Variable.Default[GetPropertyName("ScrollViewerScale")];
        m_avxPrintToolBar.TemplateImageKey = Variable.Default.TemplateImageKey;
      }
    }
    /// <summary>
    /// Displayロード処理
    /// </summary>
    private void UpdateView(bool bRecalcPages)
    {
      if (m_b1stLoaded && Pages != null)
      {
        if (bRecalcPages)
        {
          m_pages.CalcPages();
        }

        // The viewer jumps to the first page, and the handler is called directly so page 0 is
        // redrawn with the current settings.
        ucMgViewer1.PageCount = GetPageCount();
        ucMgViewer1.CurrentPage = 0;
        ucMgViewer1.OnSelectedPageChangedEvent(null, 0);
      }
    }

    /// <summary>
    /// ページ数を取得する
    /// </summary>
    public int GetPageCount()
    {
      if (Pages == null) return 0;
      return Pages.Count;
    }

    /// <summary>
    /// 環境変数の名前
    /// </summary>
    private string GetPropertyName(string strPropertyPreName)
    {
      // For example "ScrollViewerScale" becomes "ScrollViewerScaleUcAvxPrintView"; GetType uses
      // the runtime type, so a subclass would use different keys.
      return strPropertyPreName + GetType().Name;
    }


    /// <summary>
    /// ロード時の初期化
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      // Only the first render does this, which lets the later UpdateView and PaperSizeChanged
      // calls take effect.
      if (!m_b1stLoaded)
      {
        m_b1stLoaded = true;
        // ビューア内のPrintボタンは隠す
        ucMgViewer1.PrintoutButtonVisibility = System.Windows.Visibility.Collapsed;
        PaperSizeChanged();
      }
    }
    /// <summary>
    /// Avx印刷ツールバーを登録する
    /// </summary>
    public void SetAvxPrintToolBar(UcAvxPrintToolBar tb, Action onPaperSizeChanged)
    {
      m_avxPrintToolBar = tb;
      // On a paper change this view resizes first, then the caller's callback runs; on other
      // changes the caller's callback runs before the redraw.
      m_avxPrintToolBar.OnPaperSizeChanged = () =>
      {
        PaperSizeChanged();

        if (onPaperSizeChanged != null) onPaperSizeChanged();
      };
      m_avxPrintToolBar.OnUpdateView = (b) =>
      {
        if (onPaperSizeChanged != null) onPaperSizeChanged();

        UpdateView(b);
      };
      // The saved settings are loaded into the toolbar before the paper size is applied; if
      // nothing has rendered yet, PaperSizeChanged does nothing here.
      UpdateVariables(false);
      PaperSizeChanged();
    }
    /// <summary>
    /// 強制印刷プロパティ
    /// </summary>
    public bool IsForcePrintout { get; set; }
    /// <summary>
    /// プリンタに投げる
    /// </summary>
    public bool DoPrintout(string strPaperSize = "A4")
    {
      bool b = false;

      if (ucMgViewer1.PrintoutPageCount > 0)
      {
        Mouse.OverrideCursor = Cursors.Wait;
        IsEnabled = false;
        // Pumps pending messages so the wait cursor and disabled state show before printing
        // starts.
        CMisc.DoEvents();

        try
        {
          ucProgressPanel1.Start("印刷しています。暫くお待ちください．．．", GetPageCount());
          try
          {
            b = MgViewerPrinting.Printout(
              IsForcePrintout,
              Variable.Default.IsLandscapeAdjustment,
              (m_strFileName.Length > 0) ? m_strFileName : "data1",
              // GetPageSetting関数
              () =>
              {
                // Page settings are saved per paper size, e.g. under
                // "PageSettingsA4UcAvxPrintView"; an empty stored string falls back to the printer
                // defaults.
                string s = Variable.Default[GetPropertyName("PageSettings" + strPaperSize)].ToString();
                if (s.Length == 0)
                {
                  s = MgViewerPrinting.GetDefaultPrintoutProperties();
                }
                return s;
              },
              // SetPageSetting関数
              (property) =>
              {
                Variable.Default[GetPropertyName("PageSettings" + strPaperSize)] = property;
              },
              // DrawStart関数
              (dc, np, w, h) =>
              {
                // Only pages the viewer marks for printout are drawn, and bDispOnly is false so
                // the dotted template frame is left off paper.
                bool bPrintout = ucMgViewer1.IsPrintout(np);
                if (bPrintout)
                {
                  if (dc != null)
                  {
                    TableDefinition tbl = CreatePage(np, w, h, false);
                    if (tbl != null)
                    {
                      tbl.Draw(dc);
                      tbl = null;
                    }
                  }
                }
                return bPrintout;
              },
              // ProgressAct関数
              (np, nPageCount) =>
              {
                try
                {
                // A negative page number is handled as completion: the total is shown and the UI
                // thread pauses 2 s so it can be read.
                if (np < 0)
                {
                  ucProgressPanel1.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                  {
                    ucProgressPanel1.Update(string.Format("{0:#,##0}ページを印刷しました。", nPageCount), nPageCount);
                    System.Threading.Thread.Sleep(2000);
                  }));
                }
                else
                {
                  // The doubled braces put a literal "{0:0}" into the message text passed to
                  // Update.
                  ucProgressPanel1.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { ucProgressPanel1.Update(string.Format("印刷しています ({0:#,##0}/{1:#,##0})\n({{0:0}}%)", np, nPageCount), np); }));
                }
                }catch{
                  Console.WriteLine("***1***");
                }
                return true;
              },
              ucMgViewer1.PageCount);
          }
          finally
          {
            ucProgressPanel1.Stop();
          }

        }
        finally
        {
          Mouse.OverrideCursor = null;
          IsEnabled = true;
        }
      }
      else
      {
        MessageBox.Show("印刷可能なページはありません。", "印刷エラー", MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
      return b;
    }

    /// <summary>
    /// ページを作成する
    /// </summary>
    private TableDefinition CreatePage(int np, double w, double h, bool bDispOnly = true)
    {
      TableDefinition tbl = null;
      if (Pages != null)
      {
        // np is a position in Values, not a dictionary key, so an out-of-range position returns
        // null.
        if (Pages.Count > np)
        {
          var avx = Pages.Values[np];

          tbl = new TableDefinition();
          tbl.DrawTable(new object[] { "define_table", "t1", 0.0, 0.0, w, h });
          Thickness margin = m_avxPrintToolBar.PaperMargin;
          // 印字領域、上下・左右の算区界の幅
          double cw = (w - margin.Left - margin.Right) / avx.ColCount * m_avxPrintToolBar.CharSize;
          // Four columns: left margin, body, one cell of width cw, right margin; the rows reuse cw
          // between the top and bottom margins.
          tbl.DrawTable(new object[] { "table_column", 0, margin.Left, w - margin.Left - margin.Right - cw, cw, margin.Right });
          tbl.DrawTable(new object[] { "table_row", 0, margin.Top, h - margin.Top - margin.Bottom - cw, cw, margin.Bottom });
          // 帳票枠線
          tbl.DrawTable(new object[] { "define_border", "b2", "", "Black", "White", "Solid", 0.0 });
          // テンプレート枠（外枠）
          tbl.DrawTable(new object[] { "define_border", "b1", "LRTB", "Black", "Transparent", "Dot", 0.1 });
          // The font size is cw as well, so text scales with the cell size.
          tbl.DrawTable(new object[] { "define_font", "f1", m_avxPrintToolBar.FontFamilyName, cw, "Black" });
          tbl.DrawTable(new object[] { "define_margin", "m1", 1.0, 0.5, 1.0, 0.5 });
          tbl.DrawTable(new object[] { "current_border", "b2" });
          tbl.DrawTable(new object[] { "table_text", 0, 0, 4, 4, "" });
          tbl.DrawTable(new object[] { "current_font", "f1" });
          // 背景バックスクリーン
          var strBackBitmap= m_avxPrintToolBar.TemplateImageFileName;
          if (!string.IsNullOrEmpty(strBackBitmap))
          {
            var tiKey = m_avxPrintToolBar.TemplateImageKey;
            // A key ending in a space puts the image in the inner cells only; otherwise it covers
            // the whole page.
            if ((tiKey.Length > 0) && (tiKey.Last() == ' '))
            {
              tbl.DrawTable(new object[] { "table_image", 1, 1, 2, 2, strBackBitmap });
            }
            else
            {
              tbl.DrawTable(new object[] { "table_image", 0, 0, 4, 4, strBackBitmap });
            }
          }
          if (bDispOnly)
          {
            tbl.DrawTable(new object[] { "current_border", "b1" });
            tbl.DrawTable(new object[] { "table_text", 1, 1, 2, 2, "" });
          }
          tbl.DrawTable(new object[] { "current_border", "b2" });
          // The page data goes into the single inner cell, drawn last so it sits above the
          // background image.
          tbl.DrawTable(new object[] { "table_text", 1, 1, 1, 1, avx });

        }
      }
      return tbl;
    }

    /// <summary>
    /// タイトルを設定する
    /// </summary>
    public void SetTitle(AvxPrintData apd)
    {
      tbTitle1.Content = apd.ShortName;
      tbTitle2.Content = apd.SizeString0;
      // The page count is read at call time, so Pages must be set before this is called.
      tbTitle3.Content = GetPageCount() + "ページ";
      tbTitle4.Content = apd.Description;
      // The name without its extension becomes the print document name in DoPrintout.
      m_strFileName = System.IO.Path.GetFileNameWithoutExtension(apd.FullName);
    }

    /// <summary>
    /// 用紙サイズが変更されたときの処理
    /// </summary>
    private void PaperSizeChanged()
    {
      if (m_b1stLoaded && m_avxPrintToolBar != null)
      {
        string strPaperSize;
        if (m_avxPrintToolBar.IsPaperSizeA4)
        {
          // Sizes are in millimetres, landscape: A4 is 297 × 210 and B4 is 364 × 257.
          ucMgViewer1.PageWidth = 297;
          ucMgViewer1.PageHeight = 210;
          strPaperSize = "A4";
        }
        else
        {
          ucMgViewer1.PageWidth = 364;
          ucMgViewer1.PageHeight = 257;
          strPaperSize = "B4";
        }
        ucMgViewer1.Scale = (double)Variable.Default[GetPropertyName("ScrollViewerScale")];
        // The print handler is replaced so that it captures this paper size and the matching saved
        // page settings are used.
        ucMgViewer1.OnPrintoutEvent = (ss, ee) => { DoPrintout(strPaperSize); };
        UpdateView(false);
      }
    }
  }
}
