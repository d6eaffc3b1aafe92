/*
 * View model for the template-image dialog. Key and Value pass through to one KeyAndValue instance
 * that holds the edit fields, and Kavc holds the list. Each setter raises PropertyChanged with its
 * own property name so bindings refresh.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Garmerel.AvxPrint
{
  public class TemplateImageFileNameWindowVm : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
   
    public TemplateImageFileNameWindowVm()
    {
      m_kav = new KeyAndValue();
      m_kavc = new KeyAndValueCollectionVm();
    }

    private KeyAndValue m_kav;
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

    private KeyAndValueCollectionVm m_kavc;
    public KeyAndValueCollectionVm Kavc
    {
      get { return m_kavc; }
      set
      {
        m_kavc = value;
        OnPropertyChanged("Kavc");
      }
    }
  }
}
