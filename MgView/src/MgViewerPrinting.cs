/*
 * Prints pages drawn by the caller through a WPF PrintDialog, and keeps the printer choice between
 * runs as one tab-separated string that the caller loads and stores through delegates. Printout
 * calls LoadPrintoutProperties to put the saved queue, paper size, orientation, color and
 * duplexing on the dialog, shows the dialog unless forced, passes the result to
 * SavePrintoutProperties when something differs, and then prints in chunks through
 * PrintoutPageRange. GetDefaultPrintoutProperties and SavePrintoutProperties write the fields in
 * the same order that LoadPrintoutProperties parses. PagePanel hands its drawing to a callback
 * together with its page number.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Documents.Serialization;
using System.Text.RegularExpressions;

namespace MgView
{
  public partial class MgViewerPrinting
  {
    /// <summary>
    /// 印刷用レンダラ
    /// </summary>
    private class PagePanel : Panel
    {
      /// <summary>
      /// Called from OnRender with the drawing context and this panel's page number, before the
      /// base Panel renders; when null, the panel adds no drawing of its own.
      /// </summary>
      public Action<DrawingContext, int> OnPageRender;
      public int PageNum = -1;

      public PagePanel(int nPageNum)
      {
        PageNum = nPageNum;
      }
      protected override void OnRender(DrawingContext dc)
      {
        if (OnPageRender != null) OnPageRender(dc, PageNum);

        base.OnRender(dc);
      }
    }

    /// <summary>
    /// 印刷処理
    /// </summary>
    /// <param name="bForce">ユーザ操作なしで印刷する：true</param>
    public static bool Printout(bool bForce, bool bCheck, string strDescription, Func<string> loadProperties, Action<string> saveProperties, Func<DrawingContext, int, double, double, bool> pagedataFunc, Func<int, int, bool> progressFunc, int nPageCount = 1)
    {
      // Stays false when the dialog has no queue or the user cancels; becomes true once printing
      // starts, even if a chunk is later stopped.
      bool ret = false;

      System.Windows.Controls.PrintDialog dialog = new PrintDialog();

      // Whether any queue could be set shows up below as dialog.PrintQueue being null or not.
      LoadPrintoutProperties(dialog, loadProperties);

      if (dialog.PrintQueue != null)
      {
        // Queue name, size, orientation and duplexing are captured before the dialog so the later
        // comparison can tell whether the user changed them.
        string pqName = dialog.PrintQueue.Name;
        PageMediaSize pmsPrev = dialog.PrintQueue.UserPrintTicket.PageMediaSize;
        System.Printing.PageOrientation? poPrev = dialog.PrintQueue.UserPrintTicket.PageOrientation;
        Duplexing? dpPrev = dialog.PrintQueue.UserPrintTicket.Duplexing;

        dialog.PrintQueue.DefaultPrintTicket.PageMediaSize = dialog.PrintTicket.PageMediaSize;
        dialog.UserPageRangeEnabled = true;

        bool bPrint = bForce ? true : dialog.ShowDialog() == true;

        // 印刷設定を記録する
        if (!bForce)
        {
          // Settings are recorded whenever the dialog was shown, whether the user pressed OK or
          // cancelled; each further test runs only while no change has been found.
          bool bChanged = false;
          // A size reported under an Unknown name is replaced by one looked up by width and height
          // (0 when missing), and this always counts as a change.
          if (dialog.PrintTicket.PageMediaSize.PageMediaSizeName.ToString().ToLower().StartsWith("unknown"))
          {
            dialog.PrintTicket.PageMediaSize = MediaSizeDictionary.GetPageMediaSize(dialog.PrintTicket.PageMediaSize.Width ?? 0.0, dialog.PrintTicket.PageMediaSize.Height ?? 0.0);
            bChanged = true;
          }
          if (!bChanged) bChanged = dialog.PrintQueue.Name != pqName || !dialog.PrintTicket.PageMediaSize.PageMediaSizeName.Equals(pmsPrev.PageMediaSizeName);
          // Orientation and duplexing are compared only when the ticket holds a value; a null
          // value counts as unchanged.
          if (!bChanged) { if (dialog.PrintTicket.PageOrientation.HasValue) bChanged = !dialog.PrintTicket.PageOrientation.Value.Equals(poPrev); }
          if (!bChanged) { if (dialog.PrintTicket.Duplexing.HasValue) bChanged = !dialog.PrintTicket.Duplexing.Value.Equals(dpPrev); }
          if (bChanged) SavePrintoutProperties(dialog, saveProperties);
        }

        if (bPrint)
        {
          int nStartPage;
          int nLastPage;
          // The dialog's one-based page numbers become zero-based indexes: pages 3 to 5 give
          // nStartPage 2 and nLastPage 4. Otherwise the whole range 0 to nPageCount - 1 is used.
          if (dialog.PageRangeSelection == PageRangeSelection.UserPages)
          {
            nStartPage = dialog.PageRange.PageFrom - 1;
            nLastPage = dialog.PageRange.PageTo - 1;
          }
          else
          {
            nStartPage = 0;
            nLastPage = nPageCount - 1;
          }
          // Output is split into jobs of at most 500 pages: for nPageCount 1200 the loop runs with
          // np 0, 500 and 1000, and the keyword strings end in _0_500, _500_1000 and _1000_1200.
          int nPagesPerDoc = 500;

          bool bMessage = true;
          for (int np = 0; np < nPageCount; np += nPagesPerDoc)
          {
            string strKeyWords = string.Format("{0}_{1}_{2}", strDescription, np, Math.Min(np + nPagesPerDoc, nPageCount));

            // Each chunk also receives the selected page range; a false return stops the remaining
            // chunks and shows a warning.
            if (!PrintoutPageRange(dialog, np, nPagesPerDoc, nPageCount, nStartPage, nLastPage, strKeyWords, bCheck, pagedataFunc, progressFunc))
            {
              bMessage = false;
              MessageBox.Show("印刷を中断しました。", "印刷中断", MessageBoxButton.OK, MessageBoxImage.Warning);
              break;
            }
          }

          // Only when no chunk was stopped is progressFunc called once more, with the negated page
          // count as its first argument.
          if (bMessage && progressFunc != null) progressFunc(-nPageCount, nPageCount);

          ret = true;
        }
      }
      else
      {
        MessageBox.Show("使用できるプリンタがありません。", "プリンタエラー", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
      return ret;
    }

    /// <summary>
    /// デフォルトの印刷設定を取得
    /// </summary>
    public static string GetDefaultPrintoutProperties()
    {
      string p_printQueueName;
      PageMediaSizeName p_pageMediaSizeName;
      System.Printing.PageOrientation p_pageOrientation;
      Duplexing p_duplexing;
      System.Printing.OutputColor p_outputColor;

      // With no default queue, or a null ticket field, the fallbacks are A4, portrait, one-sided
      // and monochrome.
      PrintQueue pq = LocalPrintServer.GetDefaultPrintQueue();
      if (pq == null)
      {
        p_printQueueName = "";
        p_pageMediaSizeName = PageMediaSizeName.ISOA4;
        p_pageOrientation = System.Printing.PageOrientation.Portrait;
        p_duplexing = Duplexing.OneSided;
        p_outputColor = System.Printing.OutputColor.Monochrome;
      }
      else
      {
        p_printQueueName = pq.FullName;
        p_pageMediaSizeName = pq.DefaultPrintTicket.PageMediaSize.PageMediaSizeName ?? PageMediaSizeName.ISOA4;
        p_pageOrientation = pq.DefaultPrintTicket.PageOrientation ?? System.Printing.PageOrientation.Portrait;
        p_duplexing = pq.DefaultPrintTicket.Duplexing ?? Duplexing.OneSided;
        p_outputColor = pq.DefaultPrintTicket.OutputColor ?? System.Printing.OutputColor.Monochrome;
      }
      // Fields are queue, size name, orientation, color and duplexing, with enums written by name
      // so the loader's Enum.TryParse reads them back; this method writes the queue's FullName,
      // while SavePrintoutProperties writes its Name.
      return String.Format("{0}\t{1}\t{2}\t{3}\t{4}", p_printQueueName, p_pageMediaSizeName, p_pageOrientation, p_outputColor, p_duplexing);
    }

    /// <summary>
    /// 印刷設定をロードして印刷設定を初期化する
    /// </summary>
    /// <param name="loadProperties">String.Format("{0}\t{1}\t{2}\t{3}\t{4}", p_printQueueName, p_pageMediaSizeName, p_pageOrientation, p_outputColor, p_duplexing)</param>
    private static bool LoadPrintoutProperties(PrintDialog pd, Func<string> loadProperties)
    {
      string p_printQueueName;
      PageMediaSizeName p_pageMediaSizeName;
      System.Printing.PageOrientation p_pageOrientation;
      System.Printing.OutputColor p_outputColor;
      Duplexing p_duplexing;

      PrintQueue pq = LocalPrintServer.GetDefaultPrintQueue();
      if (pq == null )
      {
        p_printQueueName = "";
        p_pageMediaSizeName = PageMediaSizeName.ISOA4;
        p_pageOrientation = System.Printing.PageOrientation.Portrait;
        p_duplexing = Duplexing.OneSided;
        p_outputColor = System.Printing.OutputColor.Monochrome;
      }
      else
      {
        p_printQueueName = pq.FullName;
        p_pageMediaSizeName = pq.DefaultPrintTicket.PageMediaSize.PageMediaSizeName ?? PageMediaSizeName.ISOA4;
        p_pageOrientation = pq.DefaultPrintTicket.PageOrientation ?? System.Printing.PageOrientation.Portrait;
        p_duplexing = pq.DefaultPrintTicket.Duplexing ?? Duplexing.OneSided;
        p_outputColor = pq.DefaultPrintTicket.OutputColor ?? System.Printing.OutputColor.Monochrome;
      }

      string strProperties = "";
      // A null loader leaves the string empty; splitting it yields one item, so every default
      // stays.
      if(loadProperties != null) strProperties = loadProperties();

      PageMediaSize pms = null;
      string[] items = strProperties.Split('\t');
      // The saved string is used only with exactly five fields; a field that fails to parse keeps
      // its default while the other fields still apply.
      if (items.Length == 5)
      {
        p_printQueueName = items[0];

        System.Printing.PageMediaSizeName psn;
        if (System.Enum.TryParse(items[1],out psn))
        {
          p_pageMediaSizeName = psn;
        }
        else
        {
          // A size field that is no enum name may hold a custom size as (width x height) with
          // non-negative decimals: for (793.7x1122.5), groups 1 and 2 give 793.7 and groups 3 and
          // 4 give 1122.5; the five groups are the whole match plus four captures.
          Match match = Regex.Match(items[1], @"\(([1-9]\d*|0)(\.\d+)?x([1-9]\d*|0)(\.\d+)?\)");           //正・０小数
          double w, h;
          if (match.Success && match.Groups.Count == 5 && double.TryParse(match.Groups[1].Value + match.Groups[2].Value, out w) && double.TryParse(match.Groups[3].Value + match.Groups[4].Value, out h))
          {
            pms = new PageMediaSize(PageMediaSizeName.Unknown, w, h);
          }
        }

        System.Printing.PageOrientation po;
        if (System.Enum.TryParse(items[2], out po))
        {
          p_pageOrientation = po;
        }

        System.Printing.OutputColor oc;
        if (System.Enum.TryParse(items[3], out oc))
        {
          p_outputColor = oc;
        }

        Duplexing dp;
        if (System.Enum.TryParse(items[4], out dp))
        {
          p_duplexing = dp;
        }
      }

      // プリンタ設定
      LocalPrintServer localPrinterServer = new LocalPrintServer();
      try
      {
        // The saved queue is looked up by name; if that throws, the default queue is tried, and if
        // that also throws the method returns false before the ticket is touched. The finally
        // block disposes the server on all three paths.
        pd.PrintQueue = localPrinterServer.GetPrintQueue(p_printQueueName);
      }
      catch
      {
        try
        {
          pd.PrintQueue = localPrinterServer.DefaultPrintQueue;
        }
        catch
        {
          return false;
        }
      }
      finally
      {
        localPrinterServer.Dispose();
      }

      // 用紙サイズ
      if (pms != null)
      {
        pd.PrintTicket.PageMediaSize = pms;
      }
      else
      {
        pd.PrintTicket.PageMediaSize = MediaSizeDictionary.GetPageMediaSize(p_pageMediaSizeName);
      }

      // 用紙方向
      pd.PrintTicket.PageOrientation = p_pageOrientation;
      // モノクロカラー
      pd.PrintTicket.OutputColor = p_outputColor;
      // 両面印刷
      pd.PrintTicket.Duplexing = p_duplexing;

      return true;
    }

    /// <summary>
    /// 印刷設定を保存する
    /// </summary>
    /// <param name="saveProperties">String.Format("{0}\t{1}\t{2}\t{3}\t{4}", p_printQueueName, p_pageMediaSizeName, p_pageOrientation, p_outputColor, p_duplexing)</param>
    private static void SavePrintoutProperties(PrintDialog pd, Action<string> saveProperties)
    {
      // 用紙サイズ
      PageMediaSizeName p_pageMediaSizeName = pd.PrintTicket.PageMediaSize.PageMediaSizeName ?? PageMediaSizeName.ISOA4;
      // bChanged becomes true only when the ticket has a size name and the queue's capabilities
      // list a size with that same name; it then chooses writing the name instead of the
      // dimensions.
      bool bChanged = false;
      PrintCapabilities pdc = pd.PrintQueue.GetPrintCapabilities();
      Console.WriteLine(pd.PrintQueue.FullName);
      foreach (PageMediaSize pms in pdc.PageMediaSizeCapability)
      {
        // A size without a name (a custom one) is saved by its width and height.
        if(pd.PrintTicket.PageMediaSize.PageMediaSizeName.HasValue && pms.PageMediaSizeName.ToString() == p_pageMediaSizeName.ToString())
        {
          bChanged = true;
          break;
        }
      }
      // プリンタ名
      string p_printQueueName = pd.PrintQueue.Name;
      // 用紙方向
      System.Printing.PageOrientation p_pageOrientation = pd.PrintTicket.PageOrientation ?? System.Printing.PageOrientation.Portrait;
      // 両面印刷
      Duplexing p_duplexing = pd.PrintTicket.Duplexing ?? Duplexing.OneSided;
      // モノクロカラー
      System.Printing.OutputColor p_outputColor = pd.PrintTicket.OutputColor ?? System.Printing.OutputColor.Monochrome;

      if(saveProperties != null)
      {
        if (bChanged)
        {
          saveProperties(String.Format("{0}\t{1}\t{2}\t{3}\t{4}", p_printQueueName, p_pageMediaSizeName, p_pageOrientation, p_outputColor, p_duplexing));
        }
        else
        {
          // Arguments 5 and 6 put the ticket's width and height into the size field as (width x
          // height), the form the regex in LoadPrintoutProperties parses back.
          saveProperties(String.Format("{0}\t({5}x{6})\t{2}\t{3}\t{4}", p_printQueueName, p_pageMediaSizeName, p_pageOrientation, p_outputColor, p_duplexing,pd.PrintTicket.PageMediaSize.Width,pd.PrintTicket.PageMediaSize.Height));
        }
      }
    }
  }
}
