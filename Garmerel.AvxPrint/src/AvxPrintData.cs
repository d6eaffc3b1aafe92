using System;
using System.ComponentModel;
using System.IO;

namespace Garmerel.AvxPrint
{
  /// <summary>
  /// One captured job file in the list.
  /// </summary>
  public class AvxPrintData : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public AvxPrintData(string fullPath)
    {
      FullName = fullPath;
    }

    public string FullName { get; private set; }

    public string ShortName
    {
      get { return Path.GetFileName(FullName); }
    }

    /// <summary>
    /// ファイルサイズ, e.g. "1,234 バイト".
    /// </summary>
    public string SizeString0
    {
      get { return string.Format("{0:#,##0} バイト", new FileInfo(FullName).Length); }
    }

    private string m_strDescription = null;
    /// <summary>
    /// 説明: the caption PL201Pages finds in the job, worked out when first read; empty when the
    /// file does not parse.
    /// </summary>
    public string Description
    {
      get
      {
        if (m_strDescription == null)
        {
          try
          {
            PL201 p2 = new PL201(File.ReadAllBytes(FullName));
            PL201N pn;
            do
            {
              pn = p2.Parse();
              p2.dt.Add(pn);
            } while (pn.Code != EPL201.End);
            PL201Pages pages = new PL201Pages(p2.dt);
            pages.CalcPages();
            m_strDescription = pages.Description;
          }
          catch (Exception)
          {
            m_strDescription = "";
          }
        }
        return m_strDescription;
      }
    }

    private bool m_bIsChecked;
    public bool IsChecked
    {
      get { return m_bIsChecked; }
      set
      {
        m_bIsChecked = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
        }
      }
    }
  }
}
