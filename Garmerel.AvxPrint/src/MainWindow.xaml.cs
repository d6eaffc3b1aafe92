/*
 * Runs a tray-resident WPF window that lists data files from a configured folder, shows and prints
 * them, and drives a separate print-watcher process. The constructor passes init and shutdown
 * actions to StartMainWindow, which runs init at once and hooks the shutdown actions to dispatcher
 * events. First activation hides the window to the tray and starts the watcher. Watcher messages
 * arrive through DataSender callbacks and feed UpdateListBox and DoFileChanged, which parses a
 * file into m_p2 and hands its pages to ucAvxPrint1. Toolbar buttons and the tray menu share the
 * same list, m_p2 and the Variable.Default settings, which are saved on demand and at shutdown.
 */
using Garmerel.AvxPrint.Properties;
using Garmerel.AvxPrintService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WF = System.Windows.Forms;

namespace Garmerel.AvxPrint
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region グローバル変数
        // タスクトレイアイコン
        WF.NotifyIcon               m_notifyIcon;
        // メインウィンドウ
        static Window               m_mainWindow = null;
        // 印刷監視プログラム
        Process                     m_prPrintLooker = null;
        // フォーム呼び出し管理
        private bool                m_b1stActivated;
        // 設定変更
        bool                        m_bVariableModified;
        // データ送受信
        ServiceHost?                m_host = null;
        /// <summary>
        /// Set only when the watcher connects through DataSender.OnSetReceiver, and cleared in
        /// Window_Closing, so a null value means no watcher link and messages to the watcher are
        /// skipped.
        /// </summary>
        DataSender?                 m_dataSender = null;
        /// <summary>
        /// Holds the parser for the last file loaded by DoFileChanged; the Save button uses it and
        /// does nothing while it is still null.
        /// </summary>
        PL201?                      m_p2;
        #endregion
        /// <summary>
        /// Gives other code the single window that StartMainWindow stores; it throws if no
        /// MainWindow has been built yet.
        /// </summary>
        public static Window GetMainWindow()
        {
            if (m_mainWindow == null)
            {
                throw new Exception("GetMainWindow");
            }
            return m_mainWindow;
        }
        #region ウインドウ関係

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {

            // メインウインドウ管理
            StartMainWindow(
            new Action(() =>
                {
                    // Initializing code goes here.
                    InitializeComponent();

                    // バックグラウンドでデータ受信開始
                    m_host = Helper.CreateServiceHost();
                    // The service host is opened before any toolbar or watcher code runs, and the
                    // shutdown action closes it.
                    m_host.Open();

                    // ツールバーイベント設定
                    ucAvxMainToolBar1.SetEvents(e =>
                    {
                        // Each toolbar button press arrives here as one enum value, and each case
                        // reads the toolbar's current toggle state or the list selection.
                        switch (e)
                        {
                            case UcAvxMainToolBar.EButtons.IsPrintLooker:
                                // The toggle has already changed when this runs, so its new value
                                // chooses whether watching starts or stops.
                                if (ucAvxMainToolBar1.IsPrintLooker)
                                {
                                    LookStart();
                                }
                                else
                                {
                                    LookStop();
                                }
                                break;
                            case UcAvxMainToolBar.EButtons.IsAutoPrintout:
                                Variable.Default.IsAutoPrintout = ucAvxMainToolBar1.IsAutoPrintout;
                                break;
                            case UcAvxMainToolBar.EButtons.IsDispMessage:
                                Variable.Default.IsDispMessage = ucAvxMainToolBar1.IsDispMessage;
                                break;
                            case UcAvxMainToolBar.EButtons.Delete:
                                // Checked items take priority: when any are checked, only those
                                // are deleted; otherwise the selection sets a cutoff.
                                int cc = GetCheckedCount();
                                if (cc > 0)
                                {
                                    if (MessageBox.Show($"チェックした {cc:#,##0}件のデータを削除しますか？", "削除確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    {
                                        // チェックされた物を削除する
                                        if (lbData.ItemsSource is List<AvxPrintData> apl)
                                        {
                                            // Deletes the files behind each checked entry, then
                                            // rebuilds the list from the folder, so the removed
                                            // entries disappear.
                                            foreach (var p in apl)
                                            {
                                                if (p.IsChecked) File.Delete(p.FullName);
                                            }
                                            UpdateListBox();
                                        }
                                    }
                                }
                                else
                                {
                                    if (lbData.ItemsSource is List<AvxPrintData> apl)
                                    {
                                        if (lbData.SelectedItem is AvxPrintData apd)
                                        {
                                            decimal id;
                                            var al = new List<string>();
                                            // The cutoff works only for file names that parse as
                                            // numbers; if the selected name does not parse, al
                                            // stays empty and nothing is deleted.
                                            if (decimal.TryParse(Path.GetFileNameWithoutExtension(apd.FullName), out id))
                                            {
                                                // 選択アイテム以前のリストアイテムを削除すのに使用
                                                foreach (var p in apl)
                                                {
                                                    decimal idp;
                                                    if (decimal.TryParse(Path.GetFileNameWithoutExtension(p.FullName), out idp))
                                                    {
                                                        // Collects every file whose numeric name is at or
                                                        // below the selected one, the selection included.
                                                        // Example: selecting 105 in a list of 107, 106, 105,
                                                        // 104 gives 105 and 104, two files.
                                                        if (id >= idp)
                                                        {
                                                            al.Add(p.FullName);
                                                        }
                                                    }
                                                }
                                            }
                                            if (al.Count > 0)
                                            {
                                                // 削除前に確認する
                                                string strMessage = "";
                                                // The prompt depends on the count: one file names
                                                // the selection, a count equal to the whole list
                                                // asks to delete everything, and any other count
                                                // names the selection as the cutoff with the number
                                                // of files.
                                                if (al.Count == 1) strMessage = "「{0}」を削除しますか？";
                                                else if (al.Count == apl.Count) strMessage = "リストのすべてのデータ ({1:#,##0}件) を削除しますか？";
                                                else strMessage = "「{0}」以前に作成された\n{1:#,##0}件のデータを削除しますか？";
                                                if (MessageBox.Show(string.Format(strMessage, apd.ShortName, al.Count), "削除確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                                {
                                                    foreach (var p in al)
                                                    {
                                                        File.Delete(p);
                                                    }
                                                    UpdateListBox();
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            case UcAvxMainToolBar.EButtons.Load:
                                // With checked items, the first checked file replaces the view and
                                // each later one is appended, because b1 is true only on the first
                                // pass; each checked flag is cleared as it is loaded.
                                if (GetCheckedCount() > 0)
                                {
                                    // チェックした中で１つだけ内容を表示する
                                    if (lbData.ItemsSource is List<AvxPrintData> apl)
                                    {
                                        bool b1 = true;
                                        foreach (var p in apl)
                                        {
                                            if (p.IsChecked)
                                            {
                                                DoFileChanged(p, !b1);
                                                p.IsChecked = false;
                                                b1 = false;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With nothing checked, the selected item is loaded with no
                                    // append.
                                    DoFileChanged();
                                }
                                break;
                            case UcAvxMainToolBar.EButtons.Looker:
                                PrintLookerWindowActivate();
                                break;
                            case UcAvxMainToolBar.EButtons.CheckClear:
                                // Clears the checked flags in place without rebuilding the list,
                                // so the list order and the selection stay as they are.
                                if (lbData.ItemsSource is List<AvxPrintData> apl2)
                                {
                                    foreach (var p in apl2)
                                    {
                                        if (p.IsChecked)
                                        {
                                            p.IsChecked = false;
                                        }
                                    }
                                }
                                break;
                            case UcAvxMainToolBar.EButtons.Printout:
                                int c = GetCheckedCount();
                                if (c > 0)
                                {
                                    if (MessageBox.Show($"チェックした {c:#,##0}件のファイルを印刷しますか？", "印刷確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    {
                                        // チェックした中で１つだけ内容を印刷する
                                        if (lbData.ItemsSource is List<AvxPrintData> apl)
                                        {
                                            bool b1 = true;
                                            // Auto-print is turned off during the batch so
                                            // DoFileChanged only loads each file and printing
                                            // happens once, here; the old value is restored after
                                            // the loop, including after an early break.
                                            bool ip = Variable.Default.IsAutoPrintout;
                                            ucAvxPrint1.IsForcePrintout = Variable.Default.IsAutoPrintout = false;
                                            foreach (var p in apl)
                                            {
                                                if (p.IsChecked)
                                                {
                                                    // Moving the selection to each file as it is printed
                                                    // keeps the list in step with the view.
                                                    lbData.SelectedItem = p;
                                                    if (!DoFileChanged(p))
                                                    {
                                                        // A file that did not load stops the batch
                                                        // rather than printing the pages shown before.
                                                        MessageBox.Show($"「{p.ShortName}」を印刷できませんでした。", "印刷エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                                                        break;
                                                    }
                                                    // The first file prints with IsForcePrintout false
                                                    // and every later one with it true.
                                                    ucAvxPrint1.IsForcePrintout = !b1;
                                                    // A false return from DoPrintout ends the batch and
                                                    // leaves the remaining checked files unprinted.
                                                    if (!ucAvxPrint1.DoPrintout(ucAvxPrintToolBar1.IsPaperSizeA4 ? "A4" : "B4"))
                                                    {
                                                        break;
                                                    }
                                                    b1 = false;
                                                }
                                            }
                                            ucAvxPrint1.IsForcePrintout = Variable.Default.IsAutoPrintout = ip;
                                            UpdateWindowTitle();
                                        }
                                    }
                                }
                                else
                                {
                                    // With nothing checked, the page already in the view is
                                    // printed once, using the current auto-print setting as the
                                    // force flag.
                                    ucAvxPrint1.IsForcePrintout = Variable.Default.IsAutoPrintout;
                                    ucAvxPrint1.DoPrintout(ucAvxPrintToolBar1.IsPaperSizeA4 ? "A4" : "B4");
                                    UpdateWindowTitle();
                                }
                                break;
                            case UcAvxMainToolBar.EButtons.Save:
                                if (!(m_p2 == null))
                                {
                                    // apd is null when nothing is selected; the dereference in the
                                    // try then throws, and the catch falls back to the file name
                                    // last saved.
                                    var apd = lbData.SelectedItem as AvxPrintData;
                                    Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                                    sfd.InitialDirectory = Path.GetDirectoryName(Variable.Default.SaveFilePathName);
                                    try
                                    {
                                        sfd.FileName = Path.GetFileNameWithoutExtension(apd.FullName) + ".txt";
                                    }
                                    catch
                                    {
                                        sfd.FileName = Path.GetFileName(Variable.Default.SaveFilePathName);
                                    }
                                    sfd.DefaultExt = ".txt";
                                    sfd.Filter = "Text documents (.txt)|*.txt";
                                    if (sfd.ShowDialog() == true)
                                    {
                                        Variable.Default.SaveFilePathName = sfd.FileName;
                                        if (apd != null)
                                        {
                                            // Writes a header of lines beginning with ';' that
                                            // describes the selected file, its size, the page
                                            // count, its description, its path and the save time.
                                            m_p2.WriteToText(sfd.FileName, $";\r\n;         表示名    ：{apd.ShortName}\r\n;         サイズ    ：{apd.SizeString0}\r\n;         印刷頁数  ：{ucAvxPrint1.GetPageCount()}ページ\r\n;         説明      ：{apd.Description}\r\n;         ファイル名：{apd.FullName}\r\n;         保存日時  ：{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\n;");
                                        }
                                        else
                                        {
                                            // With no selection there is nothing to describe, so
                                            // the text is written with an empty header.
                                            m_p2.WriteToText(sfd.FileName, "");
                                        }
                                    }
                                }
                                break;
                            case UcAvxMainToolBar.EButtons.SettingsSave:
                                // Size and position are stored only in the Normal state, so
                                // maximized bounds never replace the last normal bounds.
                                if (WindowState == WindowState.Normal)
                                {
                                    Variable.Default.MainWindowSize = new Size(Width, Height);
                                    Variable.Default.MainWindowPosition = new System.Windows.Point(Left, Top);
                                }
                                Variable.Default.MainWindowState = WindowState;
                                Variable.Default.IsPrintLooker = ucAvxMainToolBar1.IsPrintLooker;
                                Variable.Default.IsAutoPrintout = ucAvxMainToolBar1.IsAutoPrintout;
                                Variable.Default.IsDispMessage = ucAvxMainToolBar1.IsDispMessage;
                                Variable.Default.FontFamilyName = ucAvxPrintToolBar1.FontFamilyName;
                                Variable.Default.IsHorizontalAdjustment = ucAvxPrintToolBar1.IsHorizontalAdjustment;
                                Variable.Default.IsVerticalAdjustment = ucAvxPrintToolBar1.IsVerticalAdjustment;
                                Variable.Default.IsLandscapeAdjustment = ucAvxPrintToolBar1.IsLandscapeAdjustment;
                                // Lets the print view push its own values into Variable.Default
                                // before the single Save call writes everything.
                                ucAvxPrint1.UpdateVariables(true);
                                Variable.Default.Save();
                                break;
                        }
                    });
                    // Restores the saved toolbar toggles after the event handler is in place.
                    ucAvxMainToolBar1.IsPrintLooker = Variable.Default.IsPrintLooker;
                    ucAvxMainToolBar1.IsAutoPrintout = Variable.Default.IsAutoPrintout;
                    ucAvxMainToolBar1.IsDispMessage = Variable.Default.IsDispMessage;
                    ucAvxPrintToolBar1.IsHorizontalAdjustment = Variable.Default.IsHorizontalAdjustment;
                    ucAvxPrintToolBar1.IsVerticalAdjustment = Variable.Default.IsVerticalAdjustment;
                    ucAvxPrintToolBar1.IsLandscapeAdjustment = Variable.Default.IsLandscapeAdjustment;
                }),
            new Action(() =>
                {
                    // Tray icon teardown happens during dispatcher shutdown; the icon is disposed
                    // and the field is nulled.
                    if (m_notifyIcon != null)
                    {
                        m_notifyIcon.Visible = false;
                        m_notifyIcon.Visible = true;
                        m_notifyIcon.Visible = false;
                        m_notifyIcon.Dispose();
                        m_notifyIcon = null;
                    }
                    // The watcher is stopped and the service host closed before the toolbar state
                    // is copied back to settings for the next run.
                    LookerProcessStop();
                    if (m_host != null)
                    {
                        m_host.Close();
                    }
                    Variable.Default.IsPrintLooker = ucAvxMainToolBar1.IsPrintLooker;
                    Variable.Default.IsAutoPrintout = ucAvxMainToolBar1.IsAutoPrintout;
                    Variable.Default.IsDispMessage = ucAvxMainToolBar1.IsDispMessage;
                    Variable.Default.FontFamilyName = ucAvxPrintToolBar1.FontFamilyName;
                    Variable.Default.IsHorizontalAdjustment = ucAvxPrintToolBar1.IsHorizontalAdjustment;
                    Variable.Default.IsVerticalAdjustment = ucAvxPrintToolBar1.IsVerticalAdjustment;
                    Variable.Default.IsLandscapeAdjustment = ucAvxPrintToolBar1.IsLandscapeAdjustment;
                }),
            new Action(() =>
                {
                }));

            // 設定変更フラグオフ
            m_bVariableModified = false;
            // Variable内の設定値の変更を監視ハンドラ
            Variable.Default.SettingChanging += new System.Configuration.SettingChangingEventHandler((o, e) =>
            {
                // Variableに登録されているプロパティで何か変更があればここを通ります。
                if ((!m_bVariableModified) && (Variable.Default[e.SettingName].ToString() != e.NewValue.ToString()))
                {
                    // Sets the flag only when a setting's new value differs as a string from its
                    // current one, and does not set it again once raised.
                    m_bVariableModified = true;
                }
            });
            // 画面表示をしないように設定する
            ShowInTaskbar = false;


            // The icon must exist before UpdateWindowTitle, which writes its tooltip text; that
            // call also needs the toolbar built by InitializeComponent inside StartMainWindow
            // above.
            m_notifyIcon = new WF.NotifyIcon();
            // The tooltip is set here, before the icon becomes visible, so it appears with its
            // page-settings text.
            m_notifyIcon.Icon = Properties.Resources.AvxPrint;
            UpdateWindowTitle();
            m_notifyIcon.Visible = true;
            m_notifyIcon.ContextMenuStrip = CreateTaskTrayIconMenu();
            m_notifyIcon.MouseClick += new WF.MouseEventHandler((s, e) =>
                {
                    // Only a left click opens the window; a right click shows the context menu.
                    if (e.Button == WF.MouseButtons.Left)
                    {
                        ShowWindow();
                    }
                });
            // Clicking a balloon message also brings the window back from the tray.
            m_notifyIcon.BalloonTipClicked +=new EventHandler((s,e)=>
                {
                    ShowWindow();
                });

            // XAMLタグで読み込めない場合は代わりの処理をここに書く
            if (Variable.Default.DataPathName.Length==0)
            {
                // An empty data folder setting falls back to an AvxPrintData folder on the
                // desktop.
                Variable.Default.DataPathName = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\AvxPrintData";
            }
        }

        /// <summary>
        /// メインウインドウのアプリケーションルーチンを呼び出す
        /// 引数を直接送る場合は、
        ///   StartMainWindow(() => InitializeComponent(){ ... }, () => ShutdownStart(){ ... });
        /// StartMainWindowメソッド内で、先にMainWindowの停止方法を設定して待機状態にしておきます。
        /// </summary>
        /// <param name="initializeComponent">メインウインドウ関数InitializeComponent</param>
        /// <param name="ShutdownStarted">MainWindow の Dispatcher.ShutdownStarted</param>
        /// <param name="ShutdownFinished">MainWindow の Dispatcher.ShutdownFinished</param>
        private void StartMainWindow(Action? initializeComponent, Action? ShutdownStarted, Action? ShutdownFinished)
        {
            // The static reference is stored before init runs, so GetMainWindow works during
            // InitializeComponent and the toolbar setup.
            m_mainWindow = this;

            // ビルドしなおしたときに変数を再現する
            if (Variable.Default.UpdateRequired)
            {
                // When UpdateRequired is true, settings from the previous build are copied forward
                // and the flag is cleared and saved, so the copy happens once per build.
                Variable.Default.Upgrade();
                Variable.Default.UpdateRequired = false;
                Variable.Default.Save();
            }
            // 関数内での初期化
            initializeComponent?.Invoke();
            // 非表示モードにしておく
            WindowVisibility = Visibility.Hidden;
            // A negative saved X or Y marks a first run. Example on a 1920x1080 screen: 1728x972
            // at Left 96, Top 54, centred at 90 percent.
            if (Variable.Default.MainWindowPosition.X < 0 ||
                Variable.Default.MainWindowPosition.Y < 0)
            {
                // 初回起動時には画面中央に表示
                Width = SystemParameters.PrimaryScreenWidth * 0.9; ;
                Height = SystemParameters.PrimaryScreenHeight * 0.9;
                Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
                Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            }
            else
            {
                Width = Variable.Default.MainWindowSize.Width;
                Height = Variable.Default.MainWindowSize.Height;
                Left = Variable.Default.MainWindowPosition.X;
                Top = Variable.Default.MainWindowPosition.Y;
            }

            // Main関数から引き出された場合の処理
            this.Dispatcher.ShutdownStarted += (o, e) =>
            {
                // Geometry is taken on shutdown only in the Normal state, so a maximized window
                // keeps the last normal size and position.
                if (WindowState == WindowState.Normal)
                {
                    Variable.Default.MainWindowSize = new Size(Width, Height);
                    Variable.Default.MainWindowPosition = new System.Windows.Point(Left, Top);
                }
                Variable.Default.MainWindowState = WindowState;
                // The caller's shutdown action runs after the geometry is stored.
                ShutdownStarted?.Invoke();
            };
            // Main関数から引き出された場合の処理
            this.Dispatcher.ShutdownFinished += (o, e) =>
            {
                // Runs the caller's action once the dispatcher has shut down; the constructor
                // passes an empty one.
                ShutdownFinished?.Invoke();
            };
        }

        /// <summary>
        /// Builds the window title and tray tooltip from the page settings of the current paper
        /// size, creating and storing defaults when none are saved.
        /// </summary>
        private void UpdateWindowTitle()
        {
            // A4 and B4 keep separate settings strings, so the choice follows the paper-size
            // toggle.
            string strPageSettings = ucAvxPrintToolBar1.IsPaperSizeA4 ? Variable.Default.PageSettingsA4UcAvxPrintView : Variable.Default.PageSettingsB4UcAvxPrintView;
            if (strPageSettings.Length == 0)
            {
                strPageSettings = MgView.MgViewerPrinting.GetDefaultPrintoutProperties();
                if (ucAvxPrintToolBar1.IsPaperSizeA4)
                    Variable.Default.PageSettingsA4UcAvxPrintView = strPageSettings;
                else
                    Variable.Default.PageSettingsB4UcAvxPrintView = strPageSettings;
            }
            // Example: settings a<TAB>b give the title AvxPrint [a | b].
            Title = "AvxPrint [" + strPageSettings.Replace("\t", " | ") + "]";
            string[] ss = strPageSettings.Split('\t');
            // The tooltip shows only the first tab field; text of 64 characters or more falls back
            // to plain AvxPrint.
            string str = (ss.Length > 0) ? "AvxPrint\n[" + ss[0] + "]" : "";
            if ((str.Length == 0) || (str.Length >= 64)) str = "AvxPrint";
            m_notifyIcon.Text = str;
        }
        #endregion

        #region プロセス管理

        /// <summary>
        /// 印刷監視プログラム起動
        /// </summary>
        private void StartPrintLooker()
        {
            // The receiver callback is registered before the watcher process starts, so the
            // connection it makes finds the handlers in place.
            DataSender.OnSetReceiver = (x) =>
            {
                m_dataSender = x;
                // A faulted link turns the monitor toggle off on the UI thread; a
                // TaskCanceledException from the dispatcher is ignored.
                m_dataSender.OnFaulted = () =>
                {
                    try
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ucAvxMainToolBar1.IsPrintLooker = false;
                        });
                    }
                    catch (TaskCanceledException)
                    {
                    }
                };
                m_dataSender.OnReceiveData = (pm) =>
                {
                    switch (pm.Command)
                    {
                        // INIT and WINDOWPOSITION get the same reply: the request is sent back
                        // with the data and file paths filled in.
                        case Parameters.ECommand.INIT:
                        case Parameters.ECommand.WINDOWPOSITION:
                            // あえてここでreturn以外で戻さない
                            pm.DataPathName = string.IsNullOrEmpty(Variable.Default.DataPathName) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + Variable.Default.DataPathNameOrg : Variable.Default.DataPathName;
                            pm.FilePathName = string.IsNullOrEmpty(Variable.Default.FilePathName) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + Variable.Default.FilePathNameOrg : Variable.Default.FilePathName;
                            m_dataSender.DoSendData(pm);
                            break;
                        case Parameters.ECommand.FILEPARAM:
                            bool b1;
                            // The new data folder is stored, and the list is rebuilt only when it
                            // differs from the current one; the file path is stored either way.
                            if (Variable.Default.DataPathName != pm.DataPathName)
                            {
                                b1 = true;
                                Variable.Default.DataPathName = pm.DataPathName;
                            }
                            else
                            {
                                b1 = false;
                            }
                            Variable.Default.FilePathName = pm.FilePathName;
                            Variable.Default.Save();
                            if (b1) UpdateListBox();
                            break;
                        case Parameters.ECommand.ADDNEW:
                            // A new file is inserted at the top checked, the list is rebuilt from
                            // the folder, and with auto-print on it is loaded, which prints it,
                            // before its checked flag is cleared.
                            if (lbData.ItemsSource is List<AvxPrintData> li)
                            {
                                AvxPrintData asd = new AvxPrintData(pm.DataPathName);
                                asd.IsChecked = true;
                                li.Insert(0, asd);
                                UpdateListBox();
                                if (ucAvxMainToolBar1.IsAutoPrintout)
                                    DoFileChanged(asd);
                                asd.IsChecked = false;
                            }
                            break;
                    }
                };
            };
            // A null result leaves m_prPrintLooker null, so a later LookStart tries again.
            m_prPrintLooker = Start("Garmerel.AvxPrintLooker.exe");
            // 印刷監視プログラムの起動待ち
            m_prPrintLooker?.WaitForInputIdle();
        }

        /// <summary>
        /// Starts an executable from the folder of this assembly and returns its process, or null
        /// when the file is absent or the start throws, in which case the exception text is shown.
        /// An empty name closes this process's main window instead.
        /// </summary>
        private Process? Start(string strExeName, string strArguments = "")
        {
            Process? pr = null;
            if (strExeName.Length == 0)
            {
                // 引数なしの場合は、このプロセスを終了する
                Process.GetCurrentProcess().CloseMainWindow();
            }
            else
            {
                // 印刷監視プログラムを起動する
                string str = $"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\{strExeName}";
                if (File.Exists(str))
                {
                    ProcessStartInfo ps = new ProcessStartInfo();
                    ps.FileName = str;
                    ps.Arguments = strArguments;
                    try
                    {
                        pr = Process.Start(ps);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                }
            }
            return pr;
        }

        /// <summary>
        /// タスクトレイのメニュー作成
        /// </summary>
        /// <returns>作成したメニュー</returns>
        private WF.ContextMenuStrip CreateTaskTrayIconMenu()
        {
            // The tray menu has two commands split by a separator: show the watcher window, and
            // quit.
            WF.ContextMenuStrip m = new WF.ContextMenuStrip();
            var mi = new WF.ToolStripMenuItem();
            mi.Text = "監視ウィンドウ表示";
            m.Items.Add(mi);
            mi.Click += (s, e) =>
            {
                PrintLookerWindowActivate();
            };
            m.Items.Add(new WF.ToolStripSeparator());
            var miq = new WF.ToolStripMenuItem();
            miq.Text = "終了";
            m.Items.Add(miq);
            miq.Click += (s, e) =>
            {
                // Shutting down the application fires the Dispatcher.ShutdownStarted handler from
                // StartMainWindow, which saves geometry and runs the teardown action.
                Application.Current.Shutdown();
            };

            return m;
        }
        /// <summary>
        /// 印刷監視プログラムのウインドウを表示する
        /// </summary>
        private void PrintLookerWindowActivate()
        {
            // Needs both a running watcher and a live link; otherwise the request is dropped
            // without a message.
            if (m_prPrintLooker != null)
            {
                if (m_dataSender != null)
                {
                    Parameters pm = new Parameters();
                    pm.Command = Parameters.ECommand.ACTIVATE;
                    // The watcher is told to show its window at the lower-left point of the Looker
                    // button.
                    Point pt = ucAvxMainToolBar1.GetLeftBottomPoint(UcAvxMainToolBar.EButtons.Looker); ;
                    pm.Left = pt.X;
                    pm.Top = pt.Y;
                    m_dataSender.DoSendData(pm);
                }
            }
        }
        #endregion

        #region 共通メソッド群
        private string ApplicationName
        {
            get { return "AvxPrint"; }
        }
        /// <summary>
        /// Wraps Visibility so that hiding also removes the window from the taskbar and showing
        /// restores a minimized window, activates it and puts it back on the taskbar.
        /// </summary>
        private Visibility WindowVisibility
        {
            get
            {
                return this.Visibility;
            }
            set
            {
                Visibility = value;
                if (value == Visibility.Hidden)
                {
                    // フォームを非表示にした場合はタスクバーから削除する
                    ShowInTaskbar = false;
                }
                else if (value == Visibility.Visible)
                {
                    // Failures while restoring or activating are swallowed.
                    try
                    {
                        if (WindowState == WindowState.Minimized)
                        {
                            WindowState = WindowState.Normal;
                        }
                        Activate();
                        // フォームを表示する場合はタスクバーに表示する
                        ShowInTaskbar = true;
                    }
                    catch { }

                }
            }
        }
        /// <summary>
        /// フォーム起動
        /// </summary>
        private void ShowWindow()
        {
            // Resets opacity, resize mode, border style and state before showing, so the window
            // always returns in its normal form.
            Opacity = 1;
            ResizeMode = ResizeMode.CanResize;
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowState = WindowState.Normal;
            WindowVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Minimizing hides the window to the tray; the state is set back to Normal first so the
        /// next ShowWindow does not bring it back minimized.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // フォームが最小にされたら通常サイズに戻してから非表示にする
                WindowState = WindowState.Normal;
                WindowVisibility = Visibility.Hidden;
            }
        }
        #endregion

        //--------------------------------------------------------
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing asks for confirmation only when messages are enabled; answering No cancels
            // the close.
            try
            {
                // 終了を確認するメッセージを表示
                if (IsDispMessage && (MessageBox.Show("AvxPrint を終了しますか？ ", "AvxPrint 終了確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No))
                {
                    // 「いいえ」が選択された時
                    e.Cancel = true;
                }
                if (!e.Cancel)
                {
                    // The watcher callbacks are detached before the process is stopped, so
                    // messages arriving during teardown run no handlers.
                    if (m_dataSender != null)
                    {
                        m_dataSender.OnClosed = null;
                        m_dataSender.OnReceiveData = null;
                        m_dataSender.OnFaulted = null;
                        m_dataSender = null;
                    }
                    LookerProcessStop();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// ウインドウがアクティブになった直後に１度だけ呼び出すため
        /// ウインドウ起動時に１度だけ呼び出ししたい処理がある場合に使う
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            // First-activation setup runs once; the flag keeps later activations from repeating
            // it.
            if (!m_b1stActivated)
            {
                m_b1stActivated = true;
                // 印刷待機の有無
                lbData.IsEnabled = !(ucAvxMainToolBar1.IsPrintLooker);
                if (Variable.Default.SaveFilePathName.Length==0)
                {
                    Variable.Default.SaveFilePathName = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\saved001.txt";
                }
                // 自動印刷の有無
                ucAvxMainToolBar1.IsAutoPrintout = Variable.Default.IsAutoPrintout;

                // After the first activation the window resets to Normal and hides, so the app
                // runs from the tray.
                WindowState = WindowState.Normal;
                WindowVisibility = Visibility.Hidden;

                // 印刷監視プログラムが使用することになる
                LookStart();

                // The print view is linked to its toolbar, and the callback refreshes the title
                // whenever the view reports a change.
                ucAvxPrint1.SetAvxPrintToolBar(ucAvxPrintToolBar1, () =>
                {
                    UpdateWindowTitle();
                });
                ucAvxPrintToolBar1.FontFamilyName = Variable.Default.FontFamilyName;
                UpdateWindowTitle();

                // アクティベイト時に一回だけ呼び出される

                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.First);
                // For the object with current keyboard focus, 
                // move focus to next control in tab sequence. 
                MoveFocus(tRequest);
            }
        }

        /// <summary>
        /// Lists every file in the data folder in descending string order of full path, so names
        /// that sort last come first; a missing folder gives an empty list.
        /// </summary>
        private List<AvxPrintData> GetList()
        {
            List<AvxPrintData> li = new List<AvxPrintData>();
            if (Directory.Exists(Variable.Default.DataPathName))
            {
                var fs = new SortedSet<string>(Directory.GetFiles(Variable.Default.DataPathName));
                foreach (var f in fs.Reverse())
                {
                    li.Add(new AvxPrintData(f));
                }
            }
            return li;
        }
        /// <summary>
        /// The list always gets a new object built from the folder, so changes made to the old
        /// list, such as the checked flags, are dropped.
        /// </summary>
        private void UpdateListBox()
        {
            lbData.ItemsSource = GetList();
            // リストに１つめの項目を選択状態にする
            if (lbData.Items.Count > 0)
            {
                // Selects the first entry, which is the last file in sort order.
                lbData.SelectedIndex = 0;
            }
        }

        private bool IsDispMessage
        {
            get { return ucAvxMainToolBar1.IsDispMessage; }
            set { ucAvxMainToolBar1.IsDispMessage = value; }
        }
        #region 印刷動作

        /// <summary>
        /// 更新指示で内容を変更、印刷開始を実行
        /// </summary>
        /// <returns>The view holds this file's pages: true</returns>
        private bool DoFileChanged(AvxPrintData? apd = null, bool bAppendMode = false)
        {
            // With no argument the selected item is used and bForce is set, which suppresses the
            // balloon messages; a passed item, such as a new arrival from the watcher, shows them.
            bool bForce = false;
            bool bLoaded = false;
            try
            {
                if (apd == null)
                {
                    bForce = true;
                    apd = lbData.SelectedItem as AvxPrintData;
                }
                string strPathName = (apd != null) ? apd.FullName : "";
                if ((strPathName.Length > 0) && File.Exists(strPathName))
                {
                    FileInfo fi = new FileInfo(strPathName);
                    bool b1 = true;
                    // Files over 1 MB ask first, only when messages are enabled. Example:
                    // 1,048,577 bytes asks, 1,048,576 bytes does not.
                    if (fi.Length > 1024 * 1024 && IsDispMessage)
                    {
                        b1 = (MessageBox.Show("ファイルサイズが 1MB以上あります。\n表示に時間がかかりますが表示しますか？", "表示確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                    }
                    if (b1)
                    {
                        var c = this.Cursor; // カーソルを保存
                        try
                        {
                            int n = -1;
                            byte[]? databuffer = null;
                            this.Cursor = System.Windows.Input.Cursors.Wait;
                            using (FileStream f = fi.OpenRead())
                            {
                                databuffer = new byte[fi.Length];
                                // A single Read; n is compared with the file length later to
                                // choose the Info or Warning icon for the message.
                                n = f.Read(databuffer, 0, databuffer.Length);
                            }
                            txbMessage.Text = Path.GetFileName(strPathName);
                            if (!bForce)
                            {
                                if (fi.Length == n)
                                {
                                    // 正常に読めた
                                    ShowBalloonTip($"「{Path.GetFileName(strPathName)}」を印刷しました。", WF.ToolTipIcon.Info);
                                }
                                else
                                {
                                    // 送りでうまく解析できなかったらしい
                                    ShowBalloonTip($"「{Path.GetFileName(strPathName)}」を印刷しました。", WF.ToolTipIcon.Warning);
                                }
                            }

                            if (databuffer != null)
                            {
                                m_p2 = new PL201(databuffer);
                                PL201N pn;
                                do
                                {
                                    // Parses nodes one at a time into dt until the End code
                                    // appears; any parse exception is caught below.
                                    pn = m_p2.Parse();
                                    m_p2.dt.Add(pn);
                                } while (pn.Code != EPL201.End);

                                // Append mode must be set before Pages is assigned, so the view
                                // knows whether to replace or add to what it holds.
                                ucAvxPrint1.AppendMode = bAppendMode;
                                ucAvxPrint1.Pages = new PL201Pages(m_p2.dt);
                                // bLoaded turns true only once the pages are in the view; an
                                // exception before this point makes the method return false.
                                bLoaded = true;

                                if (!bForce)
                                {
                                    if ((ucAvxPrint1.Pages.Description.Length > 0) && (fi.Length == n))
                                    {
                                        // 正常に読めていて説明もあるから、その情報を追加表示する
                                        ShowBalloonTip(ucAvxPrint1.Pages.Description + "\n" + $"「{Path.GetFileName(strPathName)}」を印刷しました。", WF.ToolTipIcon.Info);
                                    }
                                }
                                // A file with nothing printable is deleted and the list refreshed,
                                // but the title is still set and auto-print still runs below.
                                if (!ucAvxPrint1.Pages.IsPrintable)
                                {
                                    // 印刷データがないので削除して終了
                                    File.Delete(strPathName);
                                    UpdateListBox();
                                }
                            }

                            if (apd != null)
                                ucAvxPrint1.SetTitle(apd);
                            // With auto-print on, every load also prints, which is why the batch
                            // print turns it off first.
                            if (Variable.Default.IsAutoPrintout)
                            {
                                ucAvxPrint1.IsForcePrintout = Variable.Default.IsAutoPrintout;
                                ucAvxPrint1.DoPrintout(ucAvxPrintToolBar1.IsPaperSizeA4 ? "A4" : "B4");
                            }
                        }
                        finally
                        {
                            // Restores the saved cursor whether loading succeeds or throws.
                            this.Cursor = c; // カーソルを元に戻す
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Each failure is written to the console and swallowed, so the caller learns of it
                // only from the return value.
                System.Console.WriteLine("***** FileNotFoundException" );
            }
            catch (IOException)
            {
                System.Console.WriteLine("***** IOException");
            }
            catch (IndexOutOfRangeException)
            {
                System.Console.WriteLine("***** IndexOutOfRangeException");
            }
            catch (PL201Exception pl2e)
            {
                System.Console.WriteLine("***** " + pl2e.ToString());
            }
            catch(Exception e)
            {
                System.Console.WriteLine("***** " + e.ToString());
            }
            return bLoaded;
        }
        #endregion

        #region トレイタスク

        /// <summary>
        /// 印刷待機を開始
        /// </summary>
        private void LookStart()
        {
            // A second watcher is not started while one is tracked; the list is refreshed and the
            // message shown either way.
            if (m_prPrintLooker == null)
            {
                StartPrintLooker();
            }
            UpdateListBox();
            lbData.IsEnabled = !(ucAvxMainToolBar1.IsPrintLooker);
            txbMessage.Text = "印刷データを監視しています。";
            ShowBalloonTip(txbMessage.Text, WF.ToolTipIcon.Info);
        }
        /// <summary>
        /// 印刷待機を終了
        /// </summary>
        private void LookStop()
        {
            // Stops the watcher process after the message, and the list is enabled again when the
            // toggle is off.
            lbData.IsEnabled = !(ucAvxMainToolBar1.IsPrintLooker);
            txbMessage.Text = "印刷データを監視していません。";
            ShowBalloonTip(txbMessage.Text, WF.ToolTipIcon.Info);
            LookerProcessStop();
        }
        private void ShowBalloonTip(string strMessage, WF.ToolTipIcon icon = WF.ToolTipIcon.Info)
        {
            if (IsDispMessage)
            {
                // The icon is hidden and shown again before each balloon, which stays for 2000 ms;
                // nothing is shown when messages are off.
                m_notifyIcon.Visible = false;
                m_notifyIcon.Visible = true;
                m_notifyIcon.ShowBalloonTip(2000, ApplicationName, strMessage, icon);
            }
        }
        /// <summary>
        /// Asks the watcher to quit, then kills it right away; an exception from either step, such
        /// as the process exiting in between, is logged. The process is then released and nulled so
        /// LookStart can start a new one.
        /// </summary>
        private void LookerProcessStop()
        {
            if ((m_prPrintLooker != null))
            {
                if (!m_prPrintLooker.HasExited)
                {
                    try
                    {
                        m_dataSender?.DoSendCommand(Parameters.ECommand.QUIT);
                        m_prPrintLooker.Kill();
                    }
                    catch (Exception e)
                    {
                        Log.LogWrite($"LookerProcessStop : {e.ToString()}");
                    }
                }
                m_prPrintLooker.Close();
                m_prPrintLooker.Dispose();
                m_prPrintLooker = null;
            }
        }
        #endregion

        #region メニューボタンの押下

        private void lbData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DoFileChanged();
        }
        /// <summary>
        /// Counts checked entries in the current list; it returns 0 when the list source is not an
        /// AvxPrintData list.
        /// </summary>
        public int GetCheckedCount()
        {
            int n = 0;
            if (lbData.ItemsSource is List<AvxPrintData> apl)
            {
                foreach (var p in apl)
                {
                    if (p.IsChecked)
                    {
                        ++n;
                    }
                }
            }
            return n;
        }
        #endregion
    }
}
