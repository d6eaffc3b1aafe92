/*
 * Prints one slice of a paged document as its own job: each page is tested, then drawn in
 * millimetres scaled onto the printable area, and a progress callback can cancel.
 */
using System;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows;
using System.Windows.Media;
using System.Printing;
using System.Windows.Documents.Serialization;

namespace MgView
{
  public partial class MgViewerPrinting
  {
    /// <summary>
    /// ページ範囲の印刷: the pages np .. min(np + nPagesPerDoc, nPageCount) that lie in
    /// nStartPage..nLastPage are sent as one print job named strKeyWords, one page per visual.
    /// </summary>
    /// <param name="bCheck">横向きで印刷する：true</param>
    private static bool PrintoutPageRange(PrintDialog dialog, int np, int nPagesPerDoc, int nPageCount, int nStartPage, int nLastPage, string strKeyWords, bool bCheck, Func<DrawingContext, int, double, double, bool> pagedataFunc, Func<int, int, bool> progressFunc)
    {
      // The collator is created only at the first page that passes the test, so a slice with no
      // printable page opens no job.
      SerializerWriterCollator collator = null;
      try
      {
        // 用紙方向
        if (bCheck) dialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;

        // 用紙サイズ(mm)、横向きは縦横を入れ替える
        PageMediaSize size = dialog.PrintTicket.PageMediaSize;
        double paperWidth = ScrollPrintViewPrinting.ToMm(size.Width.Value);
        double paperHeight = ScrollPrintViewPrinting.ToMm(size.Height.Value);
        // Landscape swaps the millimetre sides so the width matches the page as drawn.
        if (dialog.PrintTicket.PageOrientation == System.Printing.PageOrientation.Landscape)
        {
          double swap = paperWidth;
          paperWidth = paperHeight;
          paperHeight = swap;
        }

        // 印刷可能領域に合わせる (MgViewer.CreatePrintingVisual と同じ変換)
        Size area = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
        // Units per millimetre on each axis; a 794-wide printable area over 210 mm gives about
        // 3.78.
        double dResolutionX = area.Width / paperWidth;
        double dResolutionY = area.Height / paperHeight;

        int nWritten = 0;
        int nEnd = Math.Min(np + nPagesPerDoc, nPageCount);
        // For np 10, nPagesPerDoc 5, nPageCount 12, nStartPage 11 and nLastPage 20, nEnd is 12 and
        // only page 11 is visited.
        for (int p = Math.Max(np, nStartPage); p < nEnd && p <= nLastPage; p++)
        {
          // 印刷対象外のページは飛ばす
          if (!pagedataFunc(null, p, paperWidth, paperHeight)) continue;

          if (collator == null)
          {
            // The description is set before the writer is created, for the job it starts.
            dialog.PrintQueue.CurrentJobSettings.Description = strKeyWords;
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(dialog.PrintQueue);
            collator = writer.CreateVisualsCollator(dialog.PrintTicket, dialog.PrintTicket);
            collator.BeginBatchWrite();
          }

          PagePanel panel = new PagePanel(p);
          panel.OnPageRender = (dc, n) =>
          {
            dc.PushTransform(new ScaleTransform(dResolutionX, dResolutionY));
            pagedataFunc(dc, n, paperWidth, paperHeight);
            dc.Pop();
          };
          // Measure and Arrange give the panel its size before the collator writes it.
          panel.Measure(area);
          panel.Arrange(new Rect(area));
          panel.UpdateLayout();
          collator.Write(panel, dialog.PrintTicket);

          nWritten++;
          // A false return from progressFunc cancels the batch and reports failure.
          if (progressFunc != null && !progressFunc(nWritten, nPageCount))
          {
            collator.Cancel();
            return false;
          }
        }

        if (collator != null) collator.EndBatchWrite();
        return true;
      }
      catch
      {
        // Any exception cancels an open batch and returns false.
        if (collator != null) collator.Cancel();
        return false;
      }
    }
  }
}
