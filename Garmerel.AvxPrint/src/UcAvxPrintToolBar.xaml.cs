/*
 * Provides the print settings panel: character size, paper size, margins, font, template image and
 * the position-adjustment flags, each read from and written to its control through properties.
 * Control change handlers don't redraw anything here. They call OnUpdateView or
 * OnPaperSizeChanged, so nothing happens until the owning view assigns those callbacks. The
 * constructor fills the font and template lists first, then waits 200 ms to select the saved font
 * and template from Variable.Default. The adjustment handlers also write their flags back to
 * Variable.Default.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Garmerel.AvxPrint
{
  /// <summary>
  /// AVXデータをプリント出力するためのツールボックス
  /// </summary>
  public partial class UcAvxPrintToolBar:UserControl
  {
    /// <summary>
    /// The argument asks the receiver to recalculate pages: the adjustment checkboxes pass true,
    /// and every other change passes false.
    /// </summary>
    public Action<bool> OnUpdateView;
    public Action OnPaperSizeChanged;
    public UcAvxPrintToolBar()
    {
      InitializeComponent();

      UpdateFontList();
      UpdateTemplateFileNameList();
      // Bindingで設定した値がこのタイミングで表示できないので、表示を少し遅らせる
      m_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
      m_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
      // The timer fires once: it is stopped, the saved selections are applied, and the field is
      // cleared so it is not reused.
      m_dispatcherTimer.Tick += new EventHandler((s, e) =>
      {
        m_dispatcherTimer.IsEnabled = false;
        m_dispatcherTimer.Stop();
        // 初期設定
        FontFamilyName = Variable.Default.FontFamilyName;
        TemplateImageKey = Variable.Default.TemplateImageKey;
        m_dispatcherTimer = null;
      });;
      m_dispatcherTimer.Start();

    }
    private System.Windows.Threading.DispatcherTimer m_dispatcherTimer;
    private const double m_cnDefaultCharSizeStd = 0.24;

    /// <summary>
    /// 文字サイズ
    /// </summary>
    public double CharSize
    {
      // The slider holds a position and the property exposes size = position × 0.24, so slider 5
      // gives 1.2 and the setter turns 1.2 back into 5.
      get { return sldFontSize.Value * m_cnDefaultCharSizeStd; }
      set { sldFontSize.Value = value/ m_cnDefaultCharSizeStd; }
    }

    /// <summary>
    /// A4サイズ指定されているか
    /// </summary>
    public bool IsPaperSizeA4
    {
      get { return rboA4.IsChecked ?? false; }
      set 
      {
        // Setting false selects B4 rather than clearing A4, so one of the two buttons is always
        // set by this setter.
        if (value)
        {
          rboA4.IsChecked = true;
        }
        else
        {
          rboB4.IsChecked = true;
        }
      }
    }

    /// <summary>
    /// B4サイズ指定されているか
    /// </summary>
    public bool IsPaperSizeB4
    {
      get { return rboB4.IsChecked ?? false; }
      set
      {
        // Mirror of IsPaperSizeA4: false selects A4.
        if (value)
        {
          rboB4.IsChecked = true;
        }
        else
        {
          rboA4.IsChecked = true;
        }
      }
    }

    /// <summary>
    /// 余白
    /// </summary>
    public Thickness PaperMargin
    {
      // Thickness takes left, top, right, bottom in that order, matching the four sliders.
      get { return new Thickness(sldLeftMargin.Value, sldTopMargin.Value, sldRightMargin.Value, sldBottomMargin.Value); }
      set 
      {
        sldLeftMargin.Value = value.Left;
        sldTopMargin.Value = value.Top;
        sldRightMargin.Value = value.Right;
        sldBottomMargin.Value = value.Bottom;
      }
    }

    /// <summary>
    /// フォント名
    /// </summary>
    public string FontFamilyName
    {
      get
      {
        // With no selection the getter falls back to "MS Gothic", the same final fallback
        // UpdateFontList uses.
        return cmbFontFamilyName.SelectedValue == null ? "MS Gothic" : cmbFontFamilyName.SelectedValue.ToString();
      }
      set
      {
        // Matches value against each item's Key and selects its index; an unknown name or an unset
        // ItemsSource leaves the current selection unchanged.
        var src = cmbFontFamilyName.ItemsSource as IEnumerable<NameAndKey>;
        if (src != null)
        {
          int i = 0;
          foreach (var it in src)
          {
            if (it.Key == value)
            {
              cmbFontFamilyName.SelectedIndex = i;
              break;
            }
            ++i;
          }
        }
      }
    }

    /// <summary>
    /// テンプレート ファイル名
    /// </summary>
    public string TemplateImageFileName
    {
      get
      {
        var itm = cboTemplateFileName.SelectedItem as KeyAndValueVm;
        // An empty string means no template is selected, and CreatePage then draws no background
        // image.
        return itm == null ? "" : itm.Value;
      }
    }
    /// <summary>
    /// テンプレート ファイル名キー
    /// </summary>
    public string TemplateImageKey
    {
      get
      {
        var itm = cboTemplateFileName.SelectedItem as KeyAndValueVm;
        return itm == null ? "" : itm.Key;
      }
      set
      {
        // Same linear key search as FontFamilyName, over the template collection.
        var src = cboTemplateFileName.ItemsSource as KeyAndValueCollectionVm;
        if (src != null)
        {
          int i = 0;
          foreach (var it in src)
          {
            if (it.Key == value)
            {
              cboTemplateFileName.SelectedIndex = i;
              break;
            }
            ++i;
          }
        }
      }
    }

    /// <summary>
    /// 文字サイズ
    /// </summary>
    private void FontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (OnUpdateView != null)
        OnUpdateView(false);
    }
    /// <summary>
    /// 用紙サイズ
    /// </summary>
    private void PaperSize_CheckChanged(object sender, RoutedEventArgs e)
    {
      if (OnPaperSizeChanged != null)
        OnPaperSizeChanged();
    }
    /// <summary>
    /// 余白
    /// </summary>
    private void Margin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (OnUpdateView != null)
        OnUpdateView(false);
    }
    /// <summary>
    /// 余白を標準値に戻す
    /// </summary>
    private void btnMargin_Click(object sender, RoutedEventArgs e)
    {
      // Setting PaperMargin writes all four sliders, one after another.
      PaperMargin = Variable.Default.DefaultPaperMargin;
    }
    /// <summary>
    /// 文字サイズを標準値に戻す
    /// </summary>
    private void btnCharSize_Click(object sender, RoutedEventArgs e)
    {
      // This setter takes a size, not a slider position, so the stored position is multiplied
      // by 0.24: the default 5 gives 1.2.
      CharSize = Variable.Default.DefaultCharSize * m_cnDefaultCharSizeStd;
    }

    /// <summary>
    /// テンプレート ファイル名のリストUI更新
    /// </summary>
    private void UpdateTemplateFileNameList()
    {
      // When no list is saved, a single placeholder entry for "無し" is used so the combo box is
      // never empty.
      var itm = new KeyAndValueCollectionVm();
      if (string.IsNullOrEmpty(Variable.Default.TemplateImageFileNameList))
      {
        itm.Text = "無し\t";
      }
      else
      {
        itm.Text = Variable.Default.TemplateImageFileNameList;
      }
      cboTemplateFileName.ItemsSource = itm;
    }
    /// <summary>
    /// フォント名リストUI更新
    /// </summary>
    private void UpdateFontList()
    {
      // Keyed by the Japanese family name, so the list is shown sorted by that name; only families
      // that have a ja-jp name are included.
      var lst = new SortedList<string, NameAndKey>();

      System.Windows.Markup.XmlLanguage japaneseLang = System.Windows.Markup.XmlLanguage.GetLanguage("ja-jp");
      foreach (var ff in Fonts.SystemFontFamilies)
      {
        foreach (KeyValuePair<XmlLanguage, string> name in ff.FamilyNames)
        {
          if (name.Key.Equals(japaneseLang))
          {
            // The NameAndKey Key is the font's Source and the Name is its Japanese display name;
            // later matching compares against Source.
            lst.Add(name.Value, new NameAndKey(ff.Source, name.Value));
          }
        }
      }

      // 設定変数に一致するフォント名を抽出する
      string fontName = "";
      // The saved FontFamilyName is kept only if some listed font has that Source.
      foreach (var result in lst.Values)
      {
        if (result.Key == Variable.Default.FontFamilyName)
        {
          fontName = result.Key;
          break;
        }
      }
      // 一致するフォント名が無い場合、よく使われるフォント名を抽出する
      if (fontName.Length == 0)
      {
        // Fallbacks are tried in this order, and the first one found among the listed fonts wins.
        string[] fontNames = { "Meiryo", "MS UI Gothic", "MS PGothic" };
        for (int i = 0; i < fontNames.Length; ++i)
        {
          foreach (var result in lst.Values)
          {
            if (result.Key == fontNames[i])
            {
              fontName = result.Key;
              break;
            }
          }
          if (fontName.Length > 0)
            break;
        }
        // それでも見つからない場合、よく見かけるフォント名
        if (fontName.Length == 0)
        {
          // This value is used even if it is not in the list, so the saved setting may name an
          // unlisted font.
          fontName = "MS Gothic";
        }
        // 選択されたフォント名を保管する
        Variable.Default.FontFamilyName = fontName;
      }
      cmbFontFamilyName.ItemsSource = lst.Values;
    }

    /// <summary>
    /// コンボボックス変更
    /// </summary>
    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (OnUpdateView != null)
        OnUpdateView(false);
    }
    /// <summary>
    /// 水平方向の位置調整
    /// </summary>
    private void HorizontalAdjustment_CheckChanged(object sender, RoutedEventArgs e)
    {
      if (OnUpdateView != null)
      {
        // The flag is saved only when a view is attached, because it sits inside the null check.
        Variable.Default.IsHorizontalAdjustment = IsHorizontalAdjustment;
        OnUpdateView(true);
      }
    }
    /// <summary>
    /// 垂直方向の位置調整
    /// </summary>
    private void VerticalAdjustment_CheckChanged(object sender, RoutedEventArgs e)
    {
      if (OnUpdateView != null)
      {
        Variable.Default.IsVerticalAdjustment = IsVerticalAdjustment;
        OnUpdateView(true);
      }
    }

    /// <summary>
    /// 水平方向の位置調整
    /// </summary>
    public bool IsHorizontalAdjustment
    {
      get { return chkIsHorizontalAdjustment.IsChecked ?? false; }
      set { chkIsHorizontalAdjustment.IsChecked = value; }
    }
    /// <summary>
    /// 垂直方向の位置調整
    /// </summary>
    public bool IsVerticalAdjustment
    {
      get { return chkIsVerticalAdjustment.IsChecked ?? false; }
      set { chkIsVerticalAdjustment.IsChecked = value; }
    }
    /// <summary>
    /// 横向きデフォルト印刷
    /// </summary>
    public bool IsLandscapeAdjustment
    {
      get { return chkIsLandscapeAdjustment.IsChecked ?? false; }
      set { chkIsLandscapeAdjustment.IsChecked = value; }
    }

    /// <summary>
    /// テンプレート ファイル名の制御
    /// </summary>
    private void btnTemplateFileName_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new TemplateImageFileNameWindow() { Owner = Window.GetWindow(this) };
      if (dlg.ShowDialog() == true)
      {
        // The list is rebuilt only when the dialog returns true; cancelling keeps the current
        // items.
        UpdateTemplateFileNameList();
      }
    }
    /// <summary>
    /// テンプレート ファイル名
    /// </summary>
    private void cboTemplateFileName_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (OnUpdateView != null)
        OnUpdateView(false);
    }
    /// <summary>
    /// 横向きデフォルト印刷
    /// </summary>
    private void LandscapeAdjustment_CheckChanged(object sender, RoutedEventArgs e)
    {
      if (OnUpdateView != null)
      {
        // Same pattern as the other adjustment flags: save the setting, then ask for a page
        // recalculation.
        Variable.Default.IsLandscapeAdjustment = IsLandscapeAdjustment;
        OnUpdateView(true);
      }
    }

  }

  /// <summary>
  /// Nameに対してKeyを結びつける
  /// </summary>
  public class NameAndKey : System.ComponentModel.INotifyPropertyChanged
  {
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
    public NameAndKey()
    {
    }
    public NameAndKey(string strKey, string strName)
    {
      Key = strKey;
      Name = strName;
    }

    private string _key;
    /// <summary>
    /// The Key and Name setters do not call OnPropertyChanged.
    /// </summary>
    public string Key
    {
      get { return _key; }
      set { _key = value; }
    }
    private string _name;
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }
  }
}
