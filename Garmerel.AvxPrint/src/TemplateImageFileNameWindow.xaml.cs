/*
 * Dialog that edits a key/value list kept as text in Variable.Default.TemplateImageFileNameList.
 * On load it creates a new view model and fills its collection from that setting, or from a
 * default entry when the setting is empty. The buttons change the collection through the list box
 * selection and the Key/Value edit fields. Only OK writes the collection text back to the setting;
 * Cancel closes without saving it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Garmerel.AvxPrint
{
  public partial class TemplateImageFileNameWindow : Window
  {
    public TemplateImageFileNameWindow()
    {
      InitializeComponent();
    }
    private KeyAndValueVm SelectedItem
    {
      get { return lbData.SelectedItem as KeyAndValueVm; }
      set { lbData.SelectedItem = value; }
    }

    /// <summary>
    /// Copies the selected entry into the edit fields, which Add and Update then read.
    /// </summary>
    private void lbData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var kav = SelectedItem;
      if (kav != null)
      {
        Wvm.Key = kav.Key;
        Wvm.Value = kav.Value;
      }
    }

    /// <summary>
    /// The view model is the DataContext and is null until Window_Loaded assigns it.
    /// </summary>
    public TemplateImageFileNameWindowVm Wvm
    {
      get { return this.DataContext as TemplateImageFileNameWindowVm; }
      set { this.DataContext = value; }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      Wvm = new TemplateImageFileNameWindowVm();
      UpdateTemplateFileNameList();

    }

    private void UpdateTemplateFileNameList()
    {
      if (string.IsNullOrEmpty(Variable.Default.TemplateImageFileNameList))
      {
        Wvm.Kavc.Text = "無し\t";
      }
      else
      {
        Wvm.Kavc.Text = Variable.Default.TemplateImageFileNameList;
      }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      Variable.Default.TemplateImageFileNameList = Wvm.Kavc.Text;
      this.DialogResult = true;
      this.Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    /// <summary>
    /// Entries with an empty key can be neither deleted nor updated.
    /// </summary>
    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
      var kav = SelectedItem;
      if (kav != null)
      {
        if (kav.Key.Length > 0)
        {
          Wvm.Kavc.Remove(kav);
        }
      }
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      Wvm.Kavc.AddItem(Wvm.Key, Wvm.Value);
    }

    private void btnUpdate_Click(object sender, RoutedEventArgs e)
    {
      var kav = SelectedItem;
      if (kav != null)
      {
        if (kav.Key.Length > 0)
        {
          kav.Key = Wvm.Key;
          kav.Value = Wvm.Value;
        }
      }
    }

    /// <summary>
    /// Walks the collection while remembering the previous entry. On finding the selection it calls
    /// Swap with that predecessor and moves the selection to it. The first entry has no
    /// predecessor, so nothing changes.
    /// </summary>
    private void btnUp_Click(object sender, RoutedEventArgs e)
    {
      var kav = SelectedItem;
      if (kav != null)
      {
        KeyAndValueVm kav1 = null;
        foreach (var kav2 in Wvm.Kavc)
        {
          if (kav.Equals(kav2))
          {
            if (kav1 != null)
            {
              kav.Swap(kav1);
              SelectedItem = kav1;
            }
            break;
          }
          kav1 = kav2;
        }
      }
    }

    /// <summary>
    /// Sets a flag when the selection is seen, then calls Swap with the next entry visited; the
    /// last entry has no successor, so nothing happens.
    /// </summary>
    private void btnDown_Click(object sender, RoutedEventArgs e)
    {
      var kav = SelectedItem;
      if (kav != null)
      {
        bool f = false;
        foreach (var kav1 in Wvm.Kavc)
        {
          if (f)
          {
            kav.Swap(kav1);
            SelectedItem = kav1;
            break;
          }
          if (kav.Equals(kav1))
          {
            f = true;
          }
        }
      }
    }

    /// <summary>
    /// Starts the picker in the folder of Value when that file exists, otherwise on the desktop; a
    /// confirmed choice replaces only Value, not Key.
    /// </summary>
    private void btnSelectFile_Click(object sender, RoutedEventArgs e)
    {
      var ofd = new Microsoft.Win32.OpenFileDialog();
      if (System.IO.File.Exists(Wvm.Value))
      {
        ofd.InitialDirectory = System.IO.Path.GetDirectoryName(Wvm.Value);
        ofd.FileName = System.IO.Path.GetFileName(Wvm.Value);
      }
      else
      {
        ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        ofd.FileName = "";
      }
      ofd.Title = "画像ファイルを指定してください。";
      ofd.Filter = "画像ファイル|*.jpg;*.png;*.bmp;*.gif|jpg| *.jpg|png| *.png|bmp| *.bmp|gif| *.gif";
      ofd.DefaultExt = "*.png";
      if (ofd.ShowDialog() == true)
      {
        Wvm.Value = ofd.FileName;
      }
    }
  }
}
