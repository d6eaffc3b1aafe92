using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Garmerel.AvxPrint
{
  /// <summary>
  /// One template image entry: Key is the name shown in the template box, Value the image file.
  /// </summary>
  public class KeyAndValue
  {
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
  }

  /// <summary>
  /// An entry of the template image list, shown by the list and the combo box.
  /// </summary>
  public class KeyAndValueVm : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    public KeyAndValueVm(string key, string value)
    {
      m_kav.Key = key;
      m_kav.Value = value;
    }

    private KeyAndValue m_kav = new KeyAndValue();
    public string Key
    {
      get { return m_kav.Key; }
      set
      {
        m_kav.Key = value;
        OnPropertyChanged("Key");
      }
    }

    public string Value
    {
      get { return m_kav.Value; }
      set
      {
        m_kav.Value = value;
        OnPropertyChanged("Value");
      }
    }

    /// <summary>
    /// Exchanges the keys and values of the two entries.
    /// </summary>
    public void Swap(KeyAndValueVm other)
    {
      string strKey = Key;
      string strValue = Value;
      Key = other.Key;
      Value = other.Value;
      other.Key = strKey;
      other.Value = strValue;
    }
  }

  /// <summary>
  /// The template image list. Text holds it as one entry a line, key and value split by a tab.
  /// </summary>
  public class KeyAndValueCollectionVm : ObservableCollection<KeyAndValueVm>
  {
    public void AddItem(string key, string value)
    {
      Add(new KeyAndValueVm(key, value));
    }

    public string Text
    {
      get
      {
        string[] lines = new string[Count];
        for (int i = 0; i < Count; i++)
        {
          lines[i] = this[i].Key + "\t" + this[i].Value;
        }
        return string.Join("\r\n", lines);
      }
      set
      {
        Clear();
        foreach (string line in value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
          string[] kv = line.Split(new[] { '\t' }, 2);
          AddItem(kv[0], kv.Length > 1 ? kv[1] : "");
        }
      }
    }
  }
}
