/*
 * A progress overlay. Start shows the pbg overlay with a caption, keeps the bar hidden and
 * disables the enclosing user control. Update redraws a percentage, and Stop hides the overlay and
 * re-enables that control. Start must run before Update, because Update divides by the maximum
 * that Start stores.
 */
using System.Windows;
using System.Windows.Controls;
using MgCommon;

namespace ZalleRix
{
    /// <summary>
    /// Interaction logic for ProgressPanel.xaml
    /// </summary>
    public partial class ProgressPanel : UserControl
    {
        #region Constructor
        //*******************
        //  コンストラクタ  
        //*******************
        public ProgressPanel()
        {
            InitializeComponent();
        }
        #endregion
        #region Variable Member
        //*************
        //  メンバー
        //*************
        double m_nMaximum;
        Control m_ctrl;
        #endregion
        #region Method
        //***********
        //  メソッド
        //***********
        public void Start(string strFormat, double nMaximum)
        {
            pbbar.Minimum = 0;
            // This is the divisor in Update; a value of 0 makes the percentage infinite or NaN.
            pbbar.Maximum = m_nMaximum = nMaximum;
            pbbar.Value = 0;
            pbtxt.Text = strFormat;
            pbg.Visibility = Visibility.Visible;
            pbbar.Visibility = Visibility.Hidden;
            m_ctrl = CMisc.FindParentUserControl(this) as Control;
            if (m_ctrl != null)
            {
                m_ctrl.IsEnabled = false;
            }
        }

        public void Update(string strFormat, double nValue)
        {
            // Invoke is synchronous, so a worker thread blocks until the dispatcher runs this at
            // Background priority.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                // For example, the format "{0:F0}%" with a maximum of 200 and a value of 50 gives
                // "25%". The bar first appears here.
                this.pbtxt.Text = string.Format(strFormat, nValue * 100 / m_nMaximum);
                this.pbbar.Visibility = Visibility.Visible;
                this.pbbar.Value = nValue;
            }));
        }

        public void Stop()
        {
            pbg.Visibility = Visibility.Hidden;
            // The control disabled by Start is re-enabled here, if Start found one.
            if (m_ctrl != null)
            {
                m_ctrl.IsEnabled = true;
            }
        }
        #endregion
    }
}
