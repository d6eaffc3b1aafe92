/*
 * Toolbar control that maps its buttons and check boxes to EButtons values in both directions. One
 * click handler turns the clicked element into an EButtons value and forwards it to the callback
 * registered with SetEvents. Callers use the same enum to enable, query or locate controls, and
 * they read or set the three check box states through properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Garmerel.AvxPrint
{
  public partial class UcAvxMainToolBar : UserControl
  {
    public enum EButtons
    {
      Null = 0,
      CheckClear,
      IsPrintLooker,
      IsAutoPrintout,
      Printout,
      Delete,
      Looker,
      Save,
      Load,
      IsDispMessage,
      SettingsSave,
    }

    private Action<EButtons> m_onButtonClicked;
    public UcAvxMainToolBar()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Null or any unmapped value gives null; SetEnabled then does nothing, GetEnabled returns
    /// false and GetLeftBottomPoint returns (0,0).
    /// </summary>
    private FrameworkElement GetFrameworkElement(EButtons eb)
    {
      FrameworkElement fe = null;
      switch(eb)
      {
        case EButtons.CheckClear: fe = btnCheckClear; break;
        case EButtons.IsPrintLooker: fe = chkStartStop; break;
        case EButtons.IsAutoPrintout: fe = chkIsAutoPrintout; break;
        case EButtons.Delete: fe = btnDelete; break;
        case EButtons.Load: fe = btnLoad; break;
        case EButtons.Looker: fe = btnLooker; break;
        case EButtons.Printout: fe = btnPrintout; break;
        case EButtons.Save: fe = btnSave; break;
        case EButtons.IsDispMessage: fe = chkIsDispMessage; break;
        case EButtons.SettingsSave: fe = btnSettingsSave; break;
      }
      return fe;
    }

    /// <summary>
    /// Compares against each control in turn; anything else, including null, yields EButtons.Null.
    /// </summary>
    private EButtons GetEButtons(FrameworkElement fe)
    {
      EButtons Result = EButtons.Null;
      if (btnCheckClear.Equals(fe)) { Result = EButtons.CheckClear; }
      else if (chkStartStop.Equals(fe)) { Result = EButtons.IsPrintLooker; }
      else if (chkIsAutoPrintout.Equals(fe)) { Result = EButtons.IsAutoPrintout; }
      else if (btnDelete.Equals(fe)) { Result = EButtons.Delete; }
      else if (btnLoad.Equals(fe)) { Result = EButtons.Load; }
      else if (btnLooker.Equals(fe)) { Result = EButtons.Looker; }
      else if (btnPrintout.Equals(fe)) { Result = EButtons.Printout; }
      else if (btnSave.Equals(fe)) { Result = EButtons.Save; }
      else if (chkIsDispMessage.Equals(fe)) { Result = EButtons.IsDispMessage; }
      else if (btnSettingsSave.Equals(fe)) { Result = EButtons.SettingsSave; }
      return Result;
    }

    public void SetEnabled(EButtons eb, bool bEnabled)
    {
      var fe = GetFrameworkElement(eb);
      if (fe != null)
      {
        fe.IsEnabled = bEnabled;
      }
    }

    public bool GetEnabled(EButtons eb)
    {
      var fe = GetFrameworkElement(eb);
      if (fe == null)
      {
        return false; ;
      }
      else
      {
        return fe.IsEnabled;
      }
    }

    public Point GetLeftBottomPoint(EButtons eb)
    {
      var fe = GetFrameworkElement(eb);
      if (fe == null)
      {
        return new Point (0, 0);
      }
      else
      {
        // Screen coordinates of the point one unit below the control's bottom-left corner.
        return fe.PointToScreen(new Point(0, fe.ActualHeight + 1));
      }
    }

    public void SetEvents(Action<EButtons> onButtonClicked)
    {
      m_onButtonClicked = onButtonClicked;
    }
    
    /// <summary>
    /// Uses e.OriginalSource rather than sender, so a click maps only when it comes from a mapped
    /// control itself. Other clicks, and any click before SetEvents is called, are dropped.
    /// </summary>
    private void toolBarButton_Click(object sender, RoutedEventArgs e)
    {
      if (m_onButtonClicked != null)
      {
        var eb = GetEButtons(e.OriginalSource as FrameworkElement);
        if (eb != EButtons.Null)
        {
          m_onButtonClicked.Invoke(eb);
        }
      }
    }

    private void chkStartStop_CheckChanged(object sender, RoutedEventArgs e)
    {
    }

    public bool IsAutoPrintout
    {
      // An indeterminate check box reads as false.
      get { return chkIsAutoPrintout.IsChecked ?? false; }
      set { chkIsAutoPrintout.IsChecked = value; }
    }

    public bool IsDispMessage
    {
      get { return chkIsDispMessage.IsChecked ?? false; }
      set { chkIsDispMessage.IsChecked = value; }
    }

    public bool IsPrintLooker
    {
      get { return chkStartStop.IsChecked ?? false; }
      set { chkStartStop.IsChecked = value; }
    }
  }
}
